using System.Collections.Generic;
using System.IO;
using System.Linq;
using Essential.Core;
using Essential.Core.Services;
using Essential.Model.Project;
using Essential.Parser.ModelCheck;
using Essential.Runtime.TransformationInterpreter;

namespace Essential.Runtime
{
    /// <summary>
    /// Loads a project without an editor: wires the cache, parsing service and resource locator
    /// together and locates every file of the project's content.
    /// </summary>
    public class ProjectManagerRuntimeService
    {
        private readonly PegErrorReporter _loadErrors = new PegErrorReporter();
        private EssentialProject _project;

        public IOutputService Output { get; set; }

        public IResourceLocator ResourceLocator { get; private set; }

        /// <summary>
        /// The folder of the loaded project file.
        /// </summary>
        public string ProjectPath
        {
            get { return _project.LoadFromDirectory; }
        }

        public void LoadProject(string projectFile)
        {
            _project = EssentialLoader.LoadModel(Path.GetFullPath(projectFile));
            ResourceLocator = new ResourceLocator(new ProjectCache(), new ParsingService());
            ResourceLocator.InitForProject(_project);
            _loadErrors.Clear();
            foreach (var file in _project.Content.File)
            {
                ResourceLocator.LocateModel(file.Path, _loadErrors);
            }
        }

        /// <summary>
        /// Checks every .meta/.ess and .trx model of the project, then writes each error found while
        /// loading or checking to Output as "file(line,col): message"; true when there is none.
        /// </summary>
        public bool ValidateProject()
        {
            var checkErrors = new PegErrorReporter();
            foreach (var file in _project.Content.File)
            {
                var model = ResourceLocator.LocateModel(file.Path);
                var extension = Path.GetExtension(file.Path).ToLowerInvariant();
                if (model != null && (extension == ".meta" || extension == ".ess"))
                {
                    ModelChecker.Check(null, file.Path, model, checkErrors, ResourceLocator);
                }
                else if (model != null && extension == ".trx")
                {
                    ModelChecker.CheckTrx(file.Path, model, checkErrors, ResourceLocator);
                }
            }
            foreach (var error in _loadErrors.Errors.Concat(checkErrors.Errors))
            {
                Output.WriteLine(EOutputMessageSource.FullValidation, FormatError(error));
            }
            return _loadErrors.ErrorCount == 0 && checkErrors.ErrorCount == 0;
        }

        /// <summary>
        /// A transformation context for the transformation with the given full name, writing under
        /// targetDir and taking args as its parameters.
        /// </summary>
        public ITransformationContext GetTransformationContextForTrx(string targetDir, string fullQualifiedTrxName, params string[] args)
        {
            var settings = new TrxInterpreterSettings
                {
                    TransformationId = fullQualifiedTrxName,
                    BaseOutputDir = targetDir,
                    ProjectBasePath = ProjectPath,
                    TransformationParameters = args.Cast<object>().ToList()
                };
            return new TrxInterpreter(settings, Output, ResourceLocator);
        }

        private static string FormatError(ErrorInformation error)
        {
            var fileName = error.FileName;
            var line = error.LineNumber;
            var column = error.ColumnNumber;
            if (error.Location != null)
            {
                fileName = fileName ?? error.Location.FileName;
                line = error.Location.Span.Start.Line;
                column = error.Location.Span.Start.Column;
            }
            var message = error.Arguments == null || error.Arguments.Count == 0
                ? error.Message
                : string.Format(error.Message, error.Arguments.ToArray());
            return string.Format("{0}({1},{2}): {3}", fileName, line, column, message);
        }
    }
}
