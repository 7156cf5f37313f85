using System.Collections.Generic;

namespace Essential.Core.Services
{
    /// <summary>
    /// Manages the open project and its files, and creates the services that work on them.
    /// </summary>
    public interface IProjectManagerService
    {
        /// <summary>
        /// Creates a project file in a full qualified path
        /// </summary>
        /// <param name="filePath">The DSL full qualified file path</param>
        /// <returns>true if the project file is created, false otherwise</returns>
        bool CreateProject(string filePath);

        /// <summary>
        /// Loads a DSL file (a project file) from a full qualified path. If the path is
        /// an empty string, a call to LoadProject() is triggered with no arguments
        /// </summary>
        /// <param name="filePath">The DSL full qualified file path</param>
        /// <returns>true if the project file is loaded, false otherwise</returns>
        bool LoadProject(string filePath);

        /// <summary>
        /// Loads a DSL file (a project file) from a dialog box
        /// </summary>
        /// <returns>true if the project file is loaded, false otherwise</returns>
        bool LoadProject();

        /// <summary>
        /// Unloads a DSL project file
        /// </summary>
        void UnloadProject();

        /// <summary>
        /// Saves a current project file to a full qualified file path if there is
        /// and existing DSL project file
        /// </summary>
        void SaveProject();

        /// <summary>
        /// Saves a current project file to a file path chosen in a dialog box if there is
        /// and existing DSL project file
        /// </summary>
        void SaveProjectFile();

        /// <summary>
        /// Returns whether the loaded project is consistent enough to work with.
        /// </summary>
        bool ValidateProject();

        /// <summary>
        /// Saves the current model file editor content to disk
        /// </summary>
        void SaveCurrentEditingFile();

        /// <summary>
        /// Creates a file in the project
        /// </summary>
        /// <param name="fileName">The full qualifield file path</param>
        /// <returns>true if the file is created, false otherwise</returns>
        bool CreateFile(string fileName);

        /// <summary>
        /// Lets the user choose a file to add to the project.
        /// </summary>
        void AddFileToProject();

        /// <summary>
        /// Adds an existing file path to the project without opening it.
        /// </summary>
        void InsertFileInProject(string fileName);

        /// <summary>
        /// Opens a model dsl file in the content service, if the file is not
        /// part of the project it will be inserted into the project
        /// </summary>
        /// <param name="file">The full qualified DSL file path</param>
        void OpenFile(string file);

        /// <summary>
        /// Line and column follow the IEditorService.JumpToLocation convention.
        /// </summary>
        void OpenFileAndGoto(string file, int line, int column);

        /// <summary>
        /// Index and length count characters from the start of the file content.
        /// </summary>
        void OpenFileAndSelect(string file, int index, int length);

        /// <summary>
        /// When askForConfirmation is false, the file is deleted without prompting the user.
        /// </summary>
        void DeleteFile(string file, bool askForConfirmation);

        /// <summary>
        /// Gets the reference to the parsing service implementation
        /// </summary>
        /// <param name="mode">Information about the editing mode ("dsl" or "metadata")</param>
        /// <returns>A reference to the parsing service</returns>
        IParsingService GetParserForMode(string mode);

        /// <summary>
        /// Holds an untyped image list used for code completion icons.
        /// </summary>
        object CodeCompletionImageList { get; set; }

        string ProjectPath { get; }

        /// <summary>
        /// Gets the transformation context from the trx (transformation) file specified
        /// as the first argument of the method
        /// </summary>
        /// <param name="file">The full qualified file path of the trx (transformation) file</param>
        /// <returns>A reference to a transformation context implementation</returns>
        ITransformationContext GetTransformationContext(string file);

        /// <summary>
        /// Gets the transformation context from the trx (transformation) file that is in the Essential.Metadata "generic"
        /// </summary>
        /// <param name="targetDir">The target transformation folder</param>
        /// <param name="fullQualifiedTrxName">The full qualified trx (transformation) name</param>
        /// <returns>A reference to a transformation context implementation</returns>
        ITransformationContext GetTransformationContextForTrx(string targetDir, string fullQualifiedTrxName, params string[] args);

        /// <summary>
        /// Shows the compiler error output window
        /// </summary>
        /// <param name="key">The key name for this output window Ex.: For Essential key is 'Essential'</param>
        void ShowOutputWindow(string key);

        /// <summary>
        /// Returns a generator for the input file, picked by generatorSelector.
        /// </summary>
        IGenerator GetGenerator(string inputFile, string generatorSelector);

        /// <summary>
        /// Shows the project properties window
        /// </summary>
        void ShowProjectProperties();

        /// <summary>
        /// Returns the paths of all files in the project.
        /// </summary>
        IList<string> GetProjectFiles();

        /// <summary>
        /// Prefers unsaved editor content over the file on disk.
        /// </summary>
        string GetCurrentContentForFile(string file);
    }
}
