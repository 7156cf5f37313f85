#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

#endregion

namespace Essential.Runtime.TransformationInterpreter
{
    /// <summary>
    ///   Class that encapsulates the methods needed to create and clone a directory, replacing
    ///   variables in the cloned files
    /// </summary>
    public class FileCloner
    {
        private readonly string InDir;

        private readonly string OutDir;

        /// <summary>
        ///   Regular expressions with the text that will be replaced in the clone files,
        ///   linked with the text that will be set as the result of the replacing process
        /// </summary>
        private readonly IDictionary<string, string> Replaces;

        /// <summary>
        ///   Extensions of the files whose contents will be processed for replacements
        /// </summary>
        private readonly IDictionary<string, string> ExtensionsToReplace;

        private readonly IDictionary<string, Encoding> ExtensionsEncoding;

        private readonly IList<Regex> Exclusions;

        private static string ReplaceTargetName(string filename) {
            // A leading "_." is matched ignoring case and only the underscore is cut, so
            // "_.gitignore" is written out as ".gitignore". Every other name is kept as it is.
            return filename == null ? null : filename.StartsWith("_.", StringComparison.OrdinalIgnoreCase) ? filename.Substring(1) : filename;
        }

        public string EscapePrefix { get; set; }
        public string EscapePostFix { get; set; }

        public FileCloner(string inDir, string outDir, IDictionary<string, string> replaces, IDictionary<string, string> extensionsToReplace)
            : this(inDir, outDir, replaces, extensionsToReplace, null, null) {
        }

        public FileCloner(string inDir, string outDir, IDictionary<string, string> replaces, IDictionary<string, string> extensionsToReplace, IDictionary<string, Encoding> extensionsEncodings, IList<Regex> exclusions) {
            // Separators are turned into the platform's one, as ProcessDir builds child paths with
            // Path.Combine.
            InDir = inDir.Replace('/', Path.DirectorySeparatorChar);
            OutDir = outDir.Replace('/', Path.DirectorySeparatorChar);
            Replaces = replaces;
            ExtensionsToReplace = extensionsToReplace;
            ExtensionsEncoding = extensionsEncodings;
            Exclusions = exclusions;

            if (ExtensionsToReplace == null) {
                ExtensionsToReplace = new Dictionary<string, string>();
                ExtensionsToReplace.Add(".cs", "cs");
                ExtensionsToReplace.Add(".java", "java");
                ExtensionsToReplace.Add(".properties", "properties");
                ExtensionsToReplace.Add(".c", "c");
                ExtensionsToReplace.Add(".h", "h");
                ExtensionsToReplace.Add(".cpp", "cpp");
                ExtensionsToReplace.Add(".js", "js");
                ExtensionsToReplace.Add(".ts", "ts");
                ExtensionsToReplace.Add(".html", "html");
                ExtensionsToReplace.Add(".cshtml", "cshtml");
                ExtensionsToReplace.Add(".json", "json");
                ExtensionsToReplace.Add(".yml", "yml");
                ExtensionsToReplace.Add(".txt", "txt");
                ExtensionsToReplace.Add(".md", "md");
                // The empty key matches files that have no extension, since FileInfo.Extension
                // gives "" for them, so their contents also get replacements.
                ExtensionsToReplace.Add("", "");
            }

            EscapePrefix = @"\$";
            EscapePostFix = @"\$";
        }

        /// <summary>
        ///   Do the copy, replacing the variables in the files.
        /// </summary>
        public void Execute() {
            ProcessDir(InDir, OutDir);
        }

        private void ProcessDir(string inDir, string outDir) {
            // If the source folder is missing, nothing is created and nothing happens.
            if (!Directory.Exists(inDir))
                return;
            if (!Directory.Exists(outDir)) {
                var outDirInfo = new DirectoryInfo(outDir);
                outDirInfo.Create();
            }

            var currentDir = new DirectoryInfo(inDir);

            // First process directories
            foreach (var d in currentDir.GetDirectories()) {
                if (IsAnExcludedFile(d.Name)) {
                    continue;
                }

                var od = new DirectoryInfo(Path.Combine(outDir, d.Name));
                od.Create();
                // Recursion passes od.FullName, so from here down every output path is absolute.
                ProcessDir(d.FullName, od.FullName);
            }

            // Then process the files
            foreach (var fi in currentDir.GetFiles()) {
                if (IsAnExcludedFile(fi.Name)) {
                    continue;
                }

                var target = ReplaceTargetName(fi.Name);

                var outFI = new FileInfo(Path.Combine(outDir, target));
                if (EsReemplazable(fi.Extension)) {
                    Encoding encoding = LocateEncoding(fi.Extension);
                    ReplaceAndCopy(fi.FullName, outFI.FullName, encoding);
                }
                else {
                    // Files whose extension is not a replace key are copied byte for byte, and an
                    // existing target is overwritten.
                    File.Copy(fi.FullName, outFI.FullName, true);
                }
            }
        }

        private bool IsAnExcludedFile(string inPath) {
            if (Exclusions == null) {
                return false;
            }

            // Folder and file names are both passed through FileInfo and matched only on the final
            // name part, never on the whole path.
            var filename = new FileInfo(inPath).Name;

            foreach (var aregex in Exclusions) {
                if (aregex.Match(filename).Success) {
                    return true;
                }
            }

            return false;
        }

        private Encoding LocateEncoding(string extension) {
            var defaultEncoding = Encoding.UTF8;

            // Extension keys include the dot, for example ".cs", and are looked up the same way as
            // ExtensionsToReplace. Any extension not listed is read and written as UTF-8.
            if ((ExtensionsEncoding == null) || (!ExtensionsEncoding.ContainsKey(extension))) {
                return defaultEncoding;
            }

            return ExtensionsEncoding[extension];
        }

        private bool EsReemplazable(string fext) {
            return ExtensionsToReplace != null && ExtensionsToReplace.ContainsKey(fext);
        }

        private void ReplaceAndCopy(string inFile, string outFile, Encoding encoding) {
            // The whole file is read into memory, and it is closed before the output is opened, so
            // the output never shares a handle with the input.
            var aInFile = new StreamReader(File.OpenRead(inFile), encoding);
            string contents = aInFile.ReadToEnd();
            aInFile.Close();

            if (Replaces != null)
                foreach (string variable in Replaces.Keys) {
                    // Each key is put between EscapePrefix and EscapePostFix and read as a regex,
                    // so with the defaults the key "name" matches the text "$name$". A key with
                    // regex metacharacters in it matches as a pattern, not as literal text; the
                    // value is written as it is.
                    var r = new Regex(EscapePrefix + "(" + variable + ")" + EscapePostFix);
                    contents = r.Replace(contents, Replaces[variable].Replace("$", "$$"));
                }

            // The same encoding is used for reading and writing, so the file keeps its encoding.
            // The writer truncates any existing target.
            var aOutFile = new StreamWriter(outFile, false, encoding);
            aOutFile.Write(contents);
            aOutFile.Close();
        }
    }
}
