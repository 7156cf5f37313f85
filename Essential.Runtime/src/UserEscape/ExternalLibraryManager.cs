/*
 * Loads user libraries from a directory, compiling C# sources into assemblies, records each
 * library's public methods and runs a method on request. LoadLibrary registers a LibraryInfo
 * before compiling, because Compile only works on registered names. Compile writes the assembly to
 * a temp file and indexes its functions. Execute recompiles when the source is newer than the
 * image, then loads the image bytes into a fresh AppDomain, calls the method there and unloads the
 * domain. LibraryInfo, MethodSignature and MethodParameter hold this state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Essential.Runtime.UserEscape.CSharp;

namespace Essential.Runtime.UserEscape
{
    class ExternalLibraryManager
    {
        /// <summary>
        /// Keyed by library name, the file name without extension; loading the same name again
        /// replaces the entry.
        /// </summary>
        readonly Dictionary<string, LibraryInfo> _loadedLibraries = new Dictionary<string, LibraryInfo>();

        public Dictionary<string, LibraryInfo> LoadedLibraries { get { return _loadedLibraries; } }

        internal void DiscardAllLibraries()
        {
            _loadedLibraries.Clear();
        }

        internal int ScanAdnLoadLibrariesFromDirectory(string directory)
        {
            DirectoryInfo path = new DirectoryInfo(directory);
            if (!path.Exists) { return 0; }

            int count = 0;

            // Sources are scanned first, then assemblies; a directory holding Util.cs and Util.dll
            // loads Util twice, counts up to 2 and keeps the second entry.
            foreach (FileInfo file in path.GetFiles("*.cs"))
            {
                if (this.LoadLibrary(Path.GetFileNameWithoutExtension(file.Name), path.FullName))
                {
                    count++;
                }
            }

            foreach (FileInfo file in path.GetFiles("*.dll"))
            {
                if (this.LoadLibrary(Path.GetFileNameWithoutExtension(file.Name), path.FullName))
                {
                    count++;
                }
            }

            return count;
        }

        internal bool LoadLibrary(string libraryName, string directory)
        {
            DateTime lastCompiledImageTimestamp = DateTime.MinValue;
            DateTime lastSourceTimestamp = DateTime.MinValue;

            bool shouldInspectImageDate = false;

            // Timestamps start at DateTime.MinValue, standing for never compiled or unknown.
            LibraryInfo library = new LibraryInfo()
            {
                Name = libraryName,
                LastCompilation = DateTime.MinValue,
                LastSourceChanged = DateTime.MinValue
            };

            // Registering before compiling is required, because Compile returns false for names
            // not in the dictionary.
            this._loadedLibraries[libraryName] = library;

            string imageFile = Path.Combine(directory, string.Format("{0}.dll", libraryName));
            if (File.Exists(imageFile))
            {
                library.CompiledImageFilename = imageFile;
                library.LastCompilation = File.GetLastWriteTime(imageFile);
            }

            string sourceFile = Path.Combine(directory, string.Format("{0}.cs", libraryName));
            if (File.Exists(sourceFile))
            {
                library.SourceCodeFilename = sourceFile;

                shouldInspectImageDate = true;
                lastSourceTimestamp = File.GetLastWriteTime(sourceFile);
            }

            // Compilation happens only when a source file exists and its write time is later than
            // lastCompiledImageTimestamp; with no source file the library is marked valid.
            if ((shouldInspectImageDate && (lastSourceTimestamp > lastCompiledImageTimestamp)))
            {
                library.IsValid = Compile(libraryName, sourceFile);
                // A failed compile resets the last compilation time to DateTime.MinValue.
                library.LastCompilation = library.IsValid ? DateTime.Now : DateTime.MinValue;
            }
            else
            {
                library.IsValid = true;
            }

            return library.IsValid;
        }

        private bool Compile(string libraryName, string sourceFile)
        {
            if (!this._loadedLibraries.ContainsKey(libraryName)) { return false; }

            LibraryInfo library = this._loadedLibraries[libraryName];

            // GetTempFileName creates an empty temp file and returns its path; the compiler writes
            // the assembly there, so each compile gets a new image path.
            string imageFilename = Path.GetTempFileName();

            string sourceCode = File.ReadAllText(sourceFile);
            // No assemblies are referenced, and compile errors leave this method as a
            // CompileErrorException.
            Assembly assembly = CSharpCompiler.CompileAssembly(imageFilename, sourceCode, new string[] { });

            if (assembly == null)
            {
                library.Assembly = null;
                library.LastCompilation = DateTime.MinValue;
                library.CompiledImageFilename = string.Empty;
                return false;
            }
            else
            {
                library.Assembly = assembly;
                library.CompiledImageFilename = imageFilename;
                library.LastCompilation = DateTime.Now;

                // The function index is rebuilt only after a successful compile.
                IndexLibrary(library);

                return true;
            }
        }

        /// <summary>
        /// Returns null for an unknown library or function name instead of throwing.
        /// </summary>
        internal MethodSignature LibraryContainsFunction(string library, string functionName)
        {
            if (!this._loadedLibraries.ContainsKey(library)) { return null; }
            if (this._loadedLibraries[library].Functions.ContainsKey(functionName))
            {
                return this._loadedLibraries[library].Functions[functionName];
            }
            else
            {
                return null;
            }
        }


        internal object Execute(string library, string method, params object[] args)
        {
            if (!this._loadedLibraries.ContainsKey(library)) { throw new Exception("Unable to load library: " + library); }

            LibraryInfo libraryInfo = this._loadedLibraries[library];

            // Recompiling here lets edits to the source be picked up on the next call.
            if (IsLibraryDirty(libraryInfo))
            {
                if (!Compile(libraryInfo.Name, libraryInfo.SourceCodeFilename))
                {
                    throw new Exception("Unable to compile library: " + library + " with source file: " + libraryInfo.SourceCodeFilename);
                }
            }

            string fileLocation = libraryInfo.CompiledImageFilename;

            AppDomainSetup domaininfo = new AppDomainSetup();
            domaininfo.ShadowCopyFiles = "true";

            AppDomain domain = null;
            object obj = null;
            try
            {
                // A new domain per call lets the loaded assembly be dropped by unloading the
                // domain afterwards.
                domain = AppDomain.CreateDomain("userEscapeDomain");

                byte[] assBytes = LoadFile(fileLocation);
                // The type name repeats the library name, so library Util creates an instance of
                // Util.Util, which needs a public parameterless constructor.
                obj = domain.Load(assBytes).CreateInstance(library + "." + library);
                return obj.GetType().GetMethod(method).Invoke(obj, args);
            }
            finally
            {
                obj = null;
                // The domain is unloaded even when loading, creation or the call throws.
                if (domain != null)
                {
                    AppDomain.Unload(domain);
                    domain = null;
                }
            }
        }

        private static bool IsLibraryDirty(LibraryInfo lib)
        {
            // A source with no image, or a source newer than its image, counts as dirty; with no
            // source file the library is never dirty.
            if (File.Exists(lib.SourceCodeFilename) && !File.Exists(lib.CompiledImageFilename)) { return true; }
            if (File.Exists(lib.SourceCodeFilename) && File.Exists(lib.CompiledImageFilename)
                && File.GetLastWriteTime(lib.SourceCodeFilename) > File.GetLastWriteTime(lib.CompiledImageFilename))
            {
                return true;
            }
            return false;
        }

        private static byte[] LoadFile(string filename)
        {
            byte[] bytes;

            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                bytes = new byte[(int)fs.Length];
                fs.Read(bytes, 0, bytes.Length);
                fs.Close();
            }

            return bytes;
        }

        private static void IndexLibrary(LibraryInfo lib)
        {

            lib.Functions.Clear();
            // For library Util the indexed class is Util.Util, the same type Execute instantiates.
            string fullyQualifiedClassName = string.Format("{0}.{0}", lib.Name);
            // GetMethods lists every public method, including inherited ones such as ToString;
            // overloads share a name, so only the last one seen stays in the index.
            foreach(MethodInfo method in lib.Assembly.GetType(fullyQualifiedClassName).GetMethods())
            {
                Essential.Runtime.UserEscape.MethodSignature signature = BuildMethodSignature(method);
                lib.Functions[signature.Name] = signature;
            }
        }

        private static MethodSignature BuildMethodSignature(MethodInfo mi)
        {
            MethodSignature signature = new MethodSignature();
            signature.Name = mi.Name;
            // Types are recorded by short name, such as String or Int32, not by full name.
            signature.ReturnType = mi.ReturnType.Name;

            foreach (ParameterInfo par in mi.GetParameters())
            {
                MethodParameter parameter = BuildParameterInfo(par);
                signature.Parameters.Add(parameter);
            }

            return signature;
        }

        private static MethodParameter BuildParameterInfo(ParameterInfo par)
        {
            return new MethodParameter()
                {
                    Name = par.Name,
                    Type = par.ParameterType.Name
                };
        }
    }

    /// <summary>
    /// Describes one library: where its source and image live, when it was last compiled, whether
    /// it loaded and its indexed functions.
    /// </summary>
    public class LibraryInfo
    {
        public LibraryInfo()
        {
            this.Functions = new Dictionary<string, MethodSignature>();
        }

        public string SourceCodeFilename { get; set; }
        public string CompiledImageFilename { get; set; }

        public DateTime LastCompilation { get; set; }
        public DateTime LastSourceChanged { get; set; }

        public bool IsValid { get; set; }
        public string Name { get; set; }

        public Dictionary<string, MethodSignature> Functions { get; set; }

        public Assembly Assembly { get; set; }
    }

    /// <summary>
    /// Name, return type and parameters of one indexed public method, with types given as short
    /// names.
    /// </summary>
    public class MethodSignature
    {
        public MethodSignature()
        {
            this.Parameters = new List<MethodParameter>();
        }
        public string Name { get; set; }
        public IList<MethodParameter> Parameters { get; set; }
        public string ReturnType { get; set; }
    }

    public class MethodParameter
    {
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
