/*
 * Edits a given IModel, returns a model through GetModel, and uses a settable resource locator.
 */
namespace Essential.Core.Services
{
    public interface IObjectEditor
    {
        void EditModel(IModel model);

        IModel GetModel();

        IResourceLocator ResourceLocator { get; set; }
    }
}
