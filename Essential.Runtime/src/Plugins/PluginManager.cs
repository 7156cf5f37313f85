/*
 * Finds plugin projects and runs them against the current project's metamodel. PluginRepository
 * scans a directory tree for ".essprj" files and keys an entry by each file name. ExecutePlugin
 * loads the plugin's project in its own project manager, converts the caller's metamodel into an
 * in-memory model, and swaps it in for the plugin project's own metamodel models. It then runs the
 * first "ConvertMetamodel" transformation with the metamodel instance and the plugin manifest as
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Essential.Model.Project;
using System.IO;
using System.Linq;
using Essential.Model.EssentialLang;
using Essential.Model.Trx;
using Essential.Core.Services;
using Essential.Runtime.TransformationInterpreter;
using Essential.Core;

namespace Essential.Runtime.Plugins
{
    public class PluginRepository
    {
        /// <summary>
        /// Keyed by project file name without extension; when two projects share a name, the one
        /// found later replaces the earlier.
        /// </summary>
        public IDictionary<String, PluginEntry> Plugins = new Dictionary<String, PluginEntry>();

        public PluginRepository(DirectoryInfo searchDirectory)
        {
            // A missing directory leaves the dictionary empty instead of throwing.
            if (!searchDirectory.Exists) return;
            foreach (FileInfo fi in searchDirectory.GetFiles("*.essprj", SearchOption.AllDirectories))
            {
                String pluginName = Path.GetFileNameWithoutExtension(fi.Name);
                 // The file name serves as name, description and label alike, and the author and
                 // version are fixed values.
                 PluginEntry  plug = new PluginEntry(pluginName, pluginName, pluginName, "pj", "0.1", fi, true);

                this.Plugins[pluginName] = plug; 
            }

        }

        public static void ExecutePlugin(Essential.Runtime.Plugins.PluginEntry plug, EssentialProject essentialProject, String outputBaseDir, IResourceLocator iResourceLocator, IOutputService output)
        {
            ProjectManagerRuntimeService pm = new ProjectManagerRuntimeService();
            pm.LoadProject( plug.Location.FullName );
            pm.Output = output;
            // If the plugin project fails validation, nothing is converted or executed.
            if (!pm.ValidateProject())
            {
                return;
            }
            Instance metamodel = null;
            // The metamodel comes from the caller's resource locator, not from the plugin project,
            // and is also returned as an instance through the out parameter.
            EssentialFile model = EssentialMetamodel2ModelConverter.Convert(iResourceLocator, out metamodel);
            // Throws if the plugin project has no instance in the Manifest namespace.
            Instance manifest = pm.ResourceLocator.LocateModelElementByType<Instance>(new List<string> { "Manifest" }).First();

            // Collects the model roots of every EssentialModel instance, each root only once.
            // ToArray materializes the list before any model is removed.
            IModel [] toRemove = pm.ResourceLocator
                .GetAllModelItems<Instance>()
                .Where(ins => ins.Type.FullTypeName == "EssentialModel")
                .Select(ins => ins.ElementInfo.ModelRoot)
                .Distinct()
                .ToArray();
            foreach(IModel modelRoot in toRemove)
                pm.ResourceLocator.RemoveModel(modelRoot);
            // The converted caller metamodel replaces the removed models, registered under a fixed
            // file name.
            pm.ResourceLocator.AddParsedFileModel("inmemoryfile-metadata", model, false);

            IList<Transformation> transformations = pm.ResourceLocator.LocateModelElementByName<Transformation>("ConvertMetamodel", new List<string>{"*"});
            // When no transformation is found the method returns without writing anything.
            if (transformations.Count > 0)
            {
                Transformation transformation = transformations.First();
                //Configurar la transformacion Settings
                TrxInterpreterSettings transformationSettings = new TrxInterpreterSettings();
                transformationSettings.BaseOutputDir = outputBaseDir;
                transformationSettings.DeepLevel = 2;
                transformationSettings.ProjectBasePath = pm.ProjectPath;                
                transformationSettings.Trace = true;

                //Invocar al Interprete de la transformacion.
                output.ActiveSource = EOutputMessageSource.CodeGeneration;
                output.WriteLine(EOutputMessageSource.CodeGeneration, "Executing plugin {0}", plug.Name);                
                DateTime start = DateTime.Now;
                TrxExecutor trxe = new TrxExecutor(transformation, transformationSettings, pm.ResourceLocator, output, 
                    new List<Object>{metamodel,manifest});
                // An exception is written to the output instead of propagating, and the elapsed
                // time is still reported afterwards.
                try
                {
                    trxe.Execute();
                }
                catch (Exception e)
                {
                    output.WriteLine(EOutputMessageSource.CodeGeneration, "Error: {0}", e.ToString());
                    output.WriteLine(EOutputMessageSource.CodeGeneration, "{0}", e.StackTrace);
                }
                TimeSpan elapsedTime = DateTime.Now - start;
                // Elapsed wall-clock time is truncated to whole milliseconds.
                output.WriteLine(EOutputMessageSource.CodeGeneration, "Transformed in {0} ms.", (int)elapsedTime.TotalMilliseconds);
            }
        }
    }
    /// <summary>
    /// Describes one discovered plugin; private setters make every value fixed once it is
    /// constructed.
    /// </summary>
    public class PluginEntry
    {
        public PluginEntry(string name, string desc, string label, string author, string version, FileInfo location, bool loadPlugin)
        {
            this.Name        = name;
            this.Description = desc;
            this.Label       = label;
            this.Author      = author;
            this.Version     = version;
            this.Location    = location;
            this.LoadPlugin  = loadPlugin;
        }

        public string Name   { get; private set; }
        public string Description { get; private set; }
        public string Label  { get; private set; }
        public string Author { get; private set; }
        public string Version{ get; private set; }
        public FileInfo Location { get; private set; }
        public Boolean LoadPlugin { get; private set; }
    }    
}
