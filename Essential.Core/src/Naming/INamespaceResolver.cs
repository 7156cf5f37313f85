/*
 * Single-operation contract for resolving namespaces; the call takes no input and returns nothing.
 */
namespace Essential.Core.Naming
{
    public interface INamespaceResolver
    {
        void ResolveNamespaces();
    }
}
