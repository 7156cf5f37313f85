/*
 * Deploys a plugin project by copying its whole directory tree into a folder named after the
 * project under the plugins root. Any earlier copy there is deleted first. AreSettingsValid reads
 * the output path from PluginGeneratorSettings and checks that the required metamodels, the
 * Manifest namespace and the entry transformation can be located. Execute runs only the
 * deployment. GeneratePlugin builds a plugin declaration and an export model from the Manifest
 * namespace, renders two C# sources from templates and compiles them into a DLL. Problems and the
 * deployment message collect in the errors list, which ReportErrors prints to the code generation
 * output.
 */
using System;
using System.Collections.Generic;
using Essential.Core;
using Essential.Core.Services;
using System.CodeDom.Compiler;
using Essential.Model.Trx;
using Essential.Model.EssentialLang;
using Essential.Runtime.TransformationInterpreter;
using Essential.Model.Project;
using Essential.Core.Types;
using System.Linq;
using System.IO;
using File = System.IO.File;

namespace Essential.Runtime.Plugins
{    
    public class PluginGenerator: IGenerator
    {
        /// <summary>
        /// Parent folder for deployed plugins; each plugin goes into a subfolder named after its
        /// project.
        /// </summary>
        private String PluginsRootDirectory;
        EssentialProject pluginProject;
        IOutputService log;
        IResourceLocator ResourceLocator;
        String OutputPath;
        /// <summary>
        /// Holds failures and also the "deployed" message, so ReportErrors shows success as well.
        /// </summary>
        List<string> errors = new List<string>();

        public PluginGenerator(string pluginsRootDirectory, EssentialProject project, IOutputService outputService, IResourceLocator resourceLocator)
        {
            PluginsRootDirectory = pluginsRootDirectory;
            pluginProject = project;
            log = outputService;
            this.ResourceLocator = resourceLocator;
            // A null project is recorded as an error here; DeployPlugin then copies nothing and
            // ReportErrors shows it.
            if (pluginProject == null) errors.Add("Project not found!");
        }

        #region IGenerator Members

        public GenerationSettings Settings
        {
            get;
            set;
        }

        public bool AreSettingsValid
        {
            get
            {
                bool hasErrors = false;
                // This getter has side effects. It requires Settings to be a
                // PluginGeneratorSettings, stores OutputPath for GeneratePlugin, and appends an
                // error on each read that finds something missing.
                this.OutputPath = ((PluginGeneratorSettings)Settings).OutputPath;
                // All four checks run even after one fails, so every missing item is reported
                // together.
                if (ResourceLocator.LoadMetadataNameSpace("Essential.Metamodel").Count == 0) { errors.Add("Metamodel 'Essential.Metamodel' not found!"); hasErrors = true; }
                if (ResourceLocator.LoadMetadataNameSpace("Essential.Plugin").Count == 0) { errors.Add("Metamodel 'Essential.Plugin' not found!"); hasErrors = true; }
                if (ResourceLocator.LocateModelElement<NameSpace>("Manifest").Count == 0) { errors.Add("Namespace 'Manifest' not found!"); hasErrors = true; }
                if (ResourceLocator.LocateModelElement<Transformation>("Plugin.ConvertMetamodel").Count == 0) { errors.Add("Entrypoint transformation 'Plugin.ConvertMetamodel(model, plugin)' not found!"); hasErrors = true; }
                return !hasErrors;
            }
        }

        public void ReportErrors()
        {            
            log.ActiveSource = EOutputMessageSource.CodeGeneration;
            log.Clear();
            log.Focus();                            
            foreach (String s in errors) log.WriteLine(EOutputMessageSource.CodeGeneration, s);
        }

        public void Execute()
        {
            this.DeployPlugin();
                        
        }

        private void DeployPlugin()
        {
            if (pluginProject == null) return;
            // Copia masiva de carpetas.
            DirectoryInfo originDir = new DirectoryInfo(pluginProject.LoadFromDirectory);
            // The destination is PluginsRootDirectory plus the project name, for example
            // "plugins/MyPlugin".
            DirectoryInfo destinationDir = new DirectoryInfo(Path.Combine(PluginsRootDirectory, pluginProject.Name));
            if (destinationDir.Exists)
            {
                try
                {
                    // Deletes the previous deployment recursively. If deletion fails the error is
                    // recorded and copying is still attempted over what remains.
                    destinationDir.Delete(true);
                }
                catch (Exception e)
                {
                    errors.Add(e.ToString());
                    errors.Add(e.StackTrace);
                }
            }
            try
            {
                // Any exception while copying stops the copy and skips the success message.
                CopyDirectories(originDir.FullName, destinationDir.FullName);
                errors.Add(String.Format("Plugin {0} deployed.", pluginProject.Name));
            }
            catch (Exception e)
            {
                errors.Add(e.ToString());
                errors.Add(e.StackTrace);                
            }
        }

        private void CopyDirectories(String source, String target)
        {
            // Creating the target first lets the recursion copy into folders that do not exist
            // yet.
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source, "*.*"))
            {
                FileInfo fi = new FileInfo(file);
                // Existing files are overwritten, which matters when the earlier delete failed.
                File.Copy(file, Path.Combine(target, fi.Name), true);
            }
            foreach (string directory in Directory.GetDirectories(source))
            {
                DirectoryInfo dir = new DirectoryInfo(directory);                
                // Each subdirectory is copied under a folder of the same name, reproducing the
                // whole tree.
                CopyDirectories(directory, Path.Combine(target, dir.Name));
            }
        }

        private void GeneratePlugin()
        {
            // Both builders read the Manifest namespace; the declaration supplies the DLL name and
            // version for the log.
            PluginAttribute manifest = this.BuildPluginDeclaration();
            EssentialModel model = this.BuildExportMetaModel();

            this.log.ActiveSource = EOutputMessageSource.CodeGeneration;
            this.log.WriteLine(EOutputMessageSource.CodeGeneration, "Generating plugin {0} v. {1}", manifest.Name, manifest.Version);            

            // Generar cada uno de los fuentes del plugin en C#.
            TemplateHelper tplHelper = new TemplateHelper(null, this.GetType().Assembly, "Essential.Runtime.Plugins.Templates");
            String AssemblyInfoSrc = GenerateAsmInfo(model, manifest, tplHelper);
            String MetastructuresSrc = GenerateMetastructures(model, tplHelper);
            String [] sourceCode = { AssemblyInfoSrc, MetastructuresSrc };

            // Invocar al compilador de C#.
            CodeDomProvider provider = CodeDomProvider.CreateProvider("c#");

            // A manifest named "Foo" produces "Foo.EssentialPlugin.dll" in the settings' output
            // path, so AreSettingsValid must have been read first to set OutputPath.
            string outputFile = System.IO.Path.Combine(this.OutputPath, manifest.Name + ".EssentialPlugin.dll");
            System.IO.Directory.CreateDirectory(this.OutputPath);
            // The generated code can reference only mscorlib, System and System.Xml; the third
            // argument requests debug information.
            CompilerParameters cp = new CompilerParameters(new string[] { "mscorlib.dll", "System.dll", "System.Xml.dll" }, outputFile, true);

            // Both generated sources are compiled together into one assembly.
            CompilerResults cr = provider.CompileAssemblyFromSource(cp, sourceCode);

            // Every entry in Errors is logged, warnings included; only errors stop the success
            // message from being logged.
            if (cr.Errors.Count > 0)
            {
                foreach (CompilerError ce in cr.Errors)
                {
                    log.WriteLine(EOutputMessageSource.CodeGeneration, "{0}", ce.ToString());
                }
                if (cr.Errors.HasErrors) return;
            }
            log.WriteLine(EOutputMessageSource.CodeGeneration, "Assembly generated: {0}", outputFile);
        }


        /// <summary>
        /// Renders the "generateFile" template of the "AssemblyInfo" group with the export model
        /// and the declaration.
        /// </summary>
        private String GenerateAsmInfo(EssentialModel metamodel, PluginAttribute dec, TemplateHelper tplHelper)
        {
            Antlr3.ST.StringTemplate st = tplHelper.GetInstaceOf("AssemblyInfo", "generateFile");
            st.SetAttribute("model", metamodel);
            st.SetAttribute("manifest", dec);            
            return st.ToString();
        }

        /// <summary>
        /// Renders the "genMetastructures" template of the "Metastructure" group from the export
        /// model.
        /// </summary>
        private String GenerateMetastructures(EssentialModel metamodel, TemplateHelper tplHelper)
        {
            Antlr3.ST.StringTemplate st = tplHelper.GetInstaceOf("Metastructure", "genMetastructures");
            st.SetAttribute("model", metamodel);
            return st.ToString();
        }

        private PluginAttribute BuildPluginDeclaration()
        {
            PluginAttribute result = new PluginAttribute();

            // Only the first definition in the first Manifest namespace is read. First throws if
            // no Manifest namespace exists or it has no definitions.
            Instance Manifest = ResourceLocator.LocateModelElement<NameSpace>("Manifest").First().Defs.First() as Instance;
            // If that definition is not a PluginDeclaration instance, the declaration is returned
            // with every field left at its default.
            if (Manifest != null && Manifest.Type.FullTypeName == "PluginDeclaration")
            {
                result.Name = GetStringProperty(Manifest, "Name");
                result.Description = GetStringProperty(Manifest, "Description");
                result.Author = GetStringProperty(Manifest, "Author");
                result.Version = GetStringProperty(Manifest, "Version");
                result.Mode = PluginType.MetamodelGenerator;
            }
            return result;
        }

        /// <summary>
        /// Matches the property name ignoring case and returns the expression's full text
        /// unchanged, or null when the property is absent.
        /// </summary>
        private String GetStringProperty(Instance manifest, String property)
        {
            foreach (IPropertyValue p in manifest.Properties)
            {
                if (property.Equals(p.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    return p.Expression.FullText;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a one-namespace export model from the Manifest namespace, named after it.
        /// </summary>
        private EssentialModel BuildExportMetaModel()
        {            
            EssentialModel result = new EssentialModel();
            NameSpace metamodel = ResourceLocator.LocateModelElement<NameSpace>("Manifest").First();
            result.ModelName = "Essential.Metamodel";
            result.GenerationTimestamp = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss zzzzzz", System.Globalization.CultureInfo.InvariantCulture);
            result.Namespaces = new List<Essential.Runtime.Plugins.Namespace>();            
            Namespace ns = new Namespace();
            ns.Name = metamodel.Name;
            ns.Classes = new List<Class>();
            ns.Enums = new List<Enum>();
            result.Namespaces.Add(ns);
            
            // Type definitions become classes and enum definitions become enums; any other kind of
            // definition is left out.
            foreach (IDefinition d in metamodel.Defs)
            {
                TypeDef tdef = d as TypeDef;
                if (tdef != null)
                {
                    Class c = this.BuildClass(tdef);
                    ns.Classes.Add(c);
                }
                else
                {
                    EnumDef enumDef = d as EnumDef;
                    if (enumDef != null)
                    {
                        Enum e = this.BuildEnum(enumDef);
                        ns.Enums.Add(e);
                    }
                }
            }
            return result;
        }

        private Class BuildClass(TypeDef typeDef)
        {
            Class cs = new Class();
            cs.Name = typeDef.Name;
            cs.Properties = new List<Property>();

            foreach (IProperty pv in typeDef.TypeDefinitions)
            {
                Property pr = this.BuildProperty(pv);
                cs.Properties.Add(pr);
            }
            return cs;
        }        

        private Enum BuildEnum(EnumDef enumDef)
        {
            Enum en = new Enum();
            en.Name = enumDef.Name;
            en.Items = new List<EnumItem>();
            // Ordinals follow declaration order, so items A, B, C get 0, 1, 2, replacing the 0 set
            // in BuildEnumItem.
            int ix = 0;
            foreach (IEnumItem item in enumDef.Items)
            {
                // The cast throws InvalidCastException for any item that is not an IEnumDef.
                IEnumDef enumeralDef = (IEnumDef)item;
                EnumItem enumItem = this.BuildEnumItem(enumeralDef);
                enumItem.Ordinal = ix++;
                en.Items.Add(enumItem);
            }
            return en;
        }

        private EnumItem BuildEnumItem(IEnumDef item)
        {
            return new EnumItem
            {
                Key = item.Name,
                Ordinal = 0
            };
        }

        private Property BuildProperty(IProperty pv)
        {
            Property prop = new Property
            {
                Name = pv.Name,
                IsList = IsListValueForProperty(pv.Type),
                MinCardinality = pv.Cardinality.MinimunCardinality,
                MaxCardinality = pv.Cardinality.MaximunCardinality
            };
            // IsAttribute is still false after the initializer, so this sets it to true for every
            // property.
            prop.IsAttribute = !prop.IsAttribute;
            // Only list and dictionary types give a value type; any other property type leaves it
            // null.
            prop.ValueType = GetValueType(pv.Type);
            return prop;
        }

        static private Boolean IsListValueForProperty(IType iType)
        {
            return (iType is ListType);
        }

        static private Boolean IsDictinaryValueForProperty(IType iType)
        {
            return (iType is DictionaryType);
        }

        /// <summary>
        /// Returns the element type name for lists and the value type name for dictionaries;
        /// dictionary keys are not reported.
        /// </summary>
        private static String GetValueType(IType iType)
        {
            if (iType is ListType)
            {
                ListType l = (ListType)iType;
                return l.ValueType.FullTypeName;
            }
            if (iType is DictionaryType)
            {
                DictionaryType d = (DictionaryType)iType;
                return d.ValueType.FullTypeName;
            }
            return null;
        }


        #endregion
    }
}
