/*
 * Single-operation contract that runs a model check; the call takes no arguments and returns
 * nothing.
 */
namespace Essential.Core.Services
{
	public interface IModelCheckService
{
        void CheckModel();
    }
}
