namespace Essential.Core
{
    using System.Collections.Generic;

    using Essential.Core.Types;

    /// <summary>
    /// Finds models and model elements across the files of the loaded project, and keeps the cache
    /// of parsed models.
    /// </summary>
    public interface IResourceLocator
    {
        /// <summary>
        /// Must be called with the current project before any lookup, so the locator knows which
        /// files belong to it.
        /// </summary>
        void InitForProject(object project);

        IModel LocateModel(string file);

        /// <summary>
        /// Locate a model for a file, but if none is found, 
        /// create a new model with an error reporter. The
        /// model must not be derived (derived models are used
        /// for information never expected to be shown).
        /// </summary>
        /// <param name="file">The file to find a model for.</param>
        /// <param name="errorReporter">The reporter used when instantiating a new model.</param>
        IModel LocateModel(string file, IErrorReporter errorReporter);

        /// <summary>
        /// Returns a list, because the same fully qualified name can resolve to several elements.
        /// </summary>
        IList<IModelElement> LocateModelElement(string fullQualifiedName);

        IList<T> LocateModelElement<T>(string identifier) where T : IModelElement;

        /// <summary>
        /// Resolves a short name by trying it against each namespace prefix in the search space.
        /// </summary>
        IList<T> LocateModelElementByName<T>(string identifier, IList<string> searchSpace) where T : IModelElement;
        /// <summary>
        /// Returns only the distinct fully qualified names that a short type name can resolve to
        /// within the search space.
        /// </summary>
        IList<string> LocateUniqueFullQualifiedNamesForTypes(string typeName, IList<string> searchSpace);

        IList<T> LocateModelElementByType<T>(IList<string> searchSpace) where T : IModelElement;

        IList<IModel> LoadMetadataNameSpace(string nameSpace);

        IEnumerable<T> GetAllModelItems<T>() where T : IModelElement;

        void Clear();

        /// <summary>
        /// Returns a new identifier each time; ResetSequences restarts the counters it draws from.
        /// </summary>
        string GetUniqueId();

        void ResetSequences();

        void RemoveModel(IModel model);

        /// <summary>
        /// Drops the cached model for a file path, so that the next lookup parses the file again.
        /// </summary>
        void RemoveFileModel(string filePath);

        /// <summary>
        /// With derived set to true, the model is kept out of lookups meant for display and is
        /// removed by ClearAllDerivedModels.
        /// </summary>
        void AddParsedFileModel(string filePath, IModel model, bool derived = false);

        /// <summary>
        /// Clears all models that has the flag Derived equals to true. Note
        /// that models added with the method AddParsedFileModel() has that flag
        /// set by default.
        /// </summary>
        void ClearAllDerivedModels();

        IList<string> GetAllNamespacesInProject();

        Core.Types.ICompositeTypeProvider CompositeTypeProvider { get; }

        /// <summary>
        /// Retrieves a list of unique names that could replace the input
        /// id. The unique names are those that have the searchSpace
        /// as a postfix.
        /// 
        /// Example: If the searchSpace is:
        ///     A.B.C
        ///     
        /// When given the input "F2" the method could return the list
        /// containg values "F1.F2" and "F2.F2" to specify the one F2 that F2.F2
        /// points to and the other F2 that F1.F2 points to.
        /// </summary>
        /// <typeparam name="T">The type of model elements that they must be.</typeparam>
        /// <param name="id">The id to search for.</param>
        /// <param name="searchSpace">The search space to create combinations around.</param>
        /// <returns>A list containing all full qualified names.</returns>
        IList<string> GetQualifiedNamesFor<T>(string id, IList<string> searchSpace) where T : IModelElement;

        /// <summary>
        /// Retrieves the composite type for the composite type by the given
        /// full qualified name.
        /// 
        /// This method uses a larger memory overhead but is faster than
        /// creating a hierarchy for each time requested.
        /// </summary>
        /// <param name="fullQualifiedName">The name of the composite type
        /// to retrieve.</param>
        /// <param name="flattenHierarchy">should the hierarchy be flattened.</param>
        /// <returns>The composite type instance.</returns>
        ICompositeType GetCompositeType(string fullQualifiedName, bool flattenHierarchy);

        /// <summary>
        /// Retrieves the composite type for the composite type by the given
        /// full qualified name with the use of a search spaces. 
        /// </summary>
        /// <param name="id">The name of the composite type</param>
        /// <param name="flattenHierarchy">should the hierarchy be flattened.</param>
        /// <param name="searchSpace">The search space used to resolve model
        /// references.</param>
        /// <returns>The composite type instance.</returns>
        ICompositeType GetCompositeType(string id, bool flattenHierarchy, IList<string> searchSpace);

        /// <summary>
        /// Returns the files used to generate metadata.
        /// </summary>
        /// <returns>a list of all file names.</returns>
        IEnumerable<string> GetTemplateFiles();
    }
}
