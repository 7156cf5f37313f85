namespace Essential.Core
{
    using Essential.Core.Naming;

    /// <summary>
    /// The root of a parsed file.
    /// </summary>
    public interface IModel : IModelElement, INamespaceResolver
    {
    }
}
