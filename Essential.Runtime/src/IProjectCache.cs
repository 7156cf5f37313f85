using System;
using System.Collections.Generic;
using Essential.Core;
using Essential.Core.Services;
using Essential.Model.Project;

namespace Essential.Runtime
{
    /// <summary>
    /// Represents the cache for projects where are stored all project loaded files and data.
    /// </summary>
    public interface IProjectCache
    {
        /// <summary>
        /// Project whose files and model elements this cache holds.
        /// </summary>
        EssentialProject Project { get; set; }

        /// <summary>
        /// Registers a parsed model under its file path and returns the cache entry created for it.
        /// </summary>
        FileDataCache InsertFile(string file, IModel model, IParsingService parsingService);
        void RemoveFile(string file);
        void RemoveModel(IModel model);
        Boolean ContainsFileKey(string file);
        /// <summary>
        /// Gets the modeling element info stored into the cache under the specified file path.
        /// </summary>
        /// <param name="file"></param>
        /// <remarks>
        /// Returns null if the file key was not found.
        /// </remarks>
        FileDataCache GetFileData(string file);
        /// <summary>
        /// Used by locators functions which behaves as lazy cache loaders.
        /// </summary>
        /// <param name="file">
        /// File path to be associated 
        /// </param>
        /// <param name="forceInsertion">
        /// Use false when inserting model temporaries, in the temporary inserts the file name.
        /// In this cases pass the previously registered FileDataCache fdc associated to this path
        /// If this is null a arbitrary cache entry will be created.
        /// </param>
        /// <param name="errorReporter">
        /// Where to report errors in the parsing process.
        /// </param>
        IModel LocateModel(string file, FileDataCache forceInsertion, IErrorReporter errorReporter, IParsingService parsingService);
        /// <summary>
        /// Clears all the cached items and model used for project loading.
        /// </summary>
        void ClearAll();

        /// <summary>
        /// Model elements are keyed by fully qualified id. GetModelItems returns a list because one
        /// id may map to several elements.
        /// </summary>
        Boolean ContainsModelItemKey(string fullQualifiedId);
        void InsertModelItem(IModelElement item, FileDataCache fdc);
        IList<IModelElement> GetModelItems(string fullQualifiedId);
        IEnumerable<T> GetAllModelItems<T>() where T : IModelElement;
        IEnumerable<String> GetTemplateFiles();
    }
}
