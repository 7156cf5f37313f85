/*
 * Hands a file name together with its IModel to the implementation.
 */
namespace Essential.Core.Services
{
    public interface IModelExplorerService
	{
        void Update(string fileName, IModel model);
    }
}
