/*
 * Bundles an Essential project and the files it lists into a zip archive with the ".esspack"
 * extension, and extracts such an archive again. Pack loads the project, collects the project file
 * plus every content file resolved against the project's load directory, and passes the list to
 * ZipFiles. Entry names in the archive are relative to the parent of the project folder. UnPack
 * extracts into a folder named after the package, and UnZipFiles skips entries that are rooted or
 * that would resolve outside that folder.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;
using Essential.Model.Project;
using System.Collections;
using System.Collections.Generic;
using File = System.IO.File;

namespace Essential.Runtime.Packages
{
    public class PackageManager
    {
        // Se crea el paquete recibiendo la ruta al archivo de proyecto
        public bool Pack(string projectFilePath, string outputPath)
        {
            string[] filenames;

            // Se carga el proyecto
            projectFilePath = Path.GetFullPath(projectFilePath);
            // The path is made absolute first so that the strip length computed in ZipFiles is
            // measured against a full path.
            EssentialProject prj = EssentialLoader.LoadModel(projectFilePath);
            if (prj == null)
            {
                // A project that fails to load produces no archive.
                return false;
            }

            // Se genera la lista de archivos a empaquetar, incluyendo el archivo de proyecto mismo
            filenames = GetFilesToPack(prj, projectFilePath);

            // Se genera el nombre del archivo empaquetado y su ruta
            string outputPathAndFile = Path.Combine(outputPath, prj.Name) + ".esspack";

            // Se empaquetan los archivos
            ZipFiles(filenames, outputPathAndFile, null);

            // Only project loading is checked. Failures while zipping surface as exceptions.
            return true;
        }

        // Se obtiene una lista de los archivos a incluir en el paquete
        private static string[] GetFilesToPack(EssentialProject prj, string projectFilePath)
        {
            // The project file is added first because ZipFiles derives the entry name prefix from
            // the first path.
            List<string> filenames = new List<string>();

            // El archivo de proyecto mismo será parte del paquete: se agrega a la lista
            filenames.Add(projectFilePath);

            foreach (Essential.Model.Project.File prjFile in prj.Content.File)
            {
                // Content paths are relative to the directory the project was loaded from.
                filenames.Add(Path.Combine(prj.LoadFromDirectory, prjFile.Path));
            }

            return filenames.ToArray();
        }

        // Se desempaqueta el paquete en la ruta recibida
        public void UnPack(string packageFilePath, string outputDirectory)
        {
            string outputPath;
            // The package "C:\pk\Demo.esspack" with outputDirectory "C:\out" extracts into
            // "C:\out\Demo".
            outputPath = Path.Combine(outputDirectory, Path.GetFileNameWithoutExtension(packageFilePath));
            // No password is used, and false keeps the package file after extraction.
            UnZipFiles(packageFilePath, outputPath, null, false);
        }

        // Se empaqueta en formato zip
        private static void ZipFiles(string[] files, string outputPathAndFile, string password)
        {
            // Se especifica la posición de inicio
            int strip = Directory.GetParent(Path.GetDirectoryName(files[0])).ToString().Length;
            // The extra character drops the separator after the parent directory. For
            // "C:\work\proj\p.essprj" the parent is "C:\work" (7 chars), strip is 8 and the entry
            // becomes "proj\p.essprj". Every file is assumed to lie under that same parent.
            strip++;

            // The archive file is created, or overwritten, before any entry is written.
            ZipOutputStream zipStream = new ZipOutputStream(File.Create(outputPathAndFile));
            try
            {
                // Pack passes null, so archives it produces are not password protected.
                if (password != null && password != String.Empty)
                {
                    zipStream.Password = password;
                }
                zipStream.SetLevel(Deflater.BEST_COMPRESSION);

                ZipEntry entry;
                byte[] buffer;
                foreach (string s in files)
                {
                    // Each entry keeps the path below the parent of the project folder, so
                    // subfolders are preserved in the archive.
                    entry = new ZipEntry(s.Remove(0, strip));
                    zipStream.PutNextEntry(entry);

                    //Are we dealing with a file, or a "Directory"? if is a directory we only put the directory as an entry with no attached data

                    if (!s.EndsWith("/"))
                    {
                        // Each file is read into one buffer of its full length and written as the
                        // entry's data.
                        using (FileStream fs = File.OpenRead(s))
                        {
                            buffer = new byte[fs.Length];
                            fs.Read(buffer, 0, buffer.Length);
                            zipStream.Write(buffer, 0, buffer.Length);
                        }
                    }
                }
                // Finish writes the archive's closing directory; Close in the finally block also
                // releases the underlying file stream.
                zipStream.Finish();
            }
            finally
            {
                zipStream.Close();
            }
        }

        /// <summary>
        /// Recursively lists every file under Dir. A directory with neither files nor
        /// subdirectories is added as its path plus "/", the marker that ZipFiles writes as an
        /// entry without data. For example, an empty "a/b" yields "a/b/".
        /// </summary>
        private static ArrayList GenerateFileList(string Dir)
        {
            ArrayList files = new ArrayList();
            bool Empty = true;

            foreach (string file in Directory.GetFiles(Dir))
            {
                files.Add(file);
                Empty = false;
            }
            if (Empty)
            {
                if (Directory.GetDirectories(Dir).Length == 0)
                {
                    files.Add(Dir + "/");
                }
            }
            foreach (string subDir in Directory.GetDirectories(Dir))
            {
                foreach (object file in GenerateFileList(subDir))
                {
                    files.Add(file);
                }
            }
            return files;
        }

        // Se desempaqueta el zip
        private static void UnZipFiles(string zipPathAndFile, string outputFolder, string password, bool deleteZipFile)
        {
            // Extracts each entry into outputFolder, keeping the entry's relative path.
            ZipInputStream inputStream = new ZipInputStream(File.OpenRead(zipPathAndFile));
            try
            {
                if (password != null && password != String.Empty)
                {
                    inputStream.Password = password;
                }
                ZipEntry entry;
                // The trailing separator keeps the containment check below from accepting a
                // sibling such as "out2" when the base is "out".
                string baseFullPath = Path.GetFullPath(outputFolder + Path.DirectorySeparatorChar);
                while ((entry = inputStream.GetNextEntry()) != null)
                {
                    // Every entry starts from the same output folder, which is created before any
                    // file is written.
                    string directoryName = outputFolder;
                    string fileName = Path.GetFileName(entry.Name);

                    // Create directory 
                    if (directoryName != "")
                    {
                        Directory.CreateDirectory(directoryName);
                    }

                    // Entries with no file name, such as directory entries, are skipped, as is any
                    // entry whose name contains ".ini".
                    if (fileName != String.Empty && entry.Name.IndexOf(".ini") < 0)
                    {
                        // Rooted entry names are skipped so they cannot write to an absolute
                        // location.
                        if (Path.IsPathRooted(entry.Name))
                        {
                            continue;
                        }
                        // Removes a space that directly follows a separator.
                        string fullPath = Path.Combine(directoryName, entry.Name).Replace(Path.DirectorySeparatorChar + " ", Path.DirectorySeparatorChar.ToString());
                        // An entry like "../x.txt" resolves outside the output folder and is
                        // skipped. The comparison ignores case.
                        if (!Path.GetFullPath(fullPath).StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        string fullDirPath = Path.GetDirectoryName(fullPath);
                        // Creates the entry's subfolders, which the archive may not list as
                        // separate entries.
                        if (!Directory.Exists(fullDirPath)) Directory.CreateDirectory(fullDirPath);

                        using (FileStream fs = File.Create(fullPath))
                        {
                            // Copies the current entry's data in 2048-byte chunks until Read
                            // returns 0, which marks the end of that entry.
                            int size = 2048;
                            byte[] data = new byte[2048];
                            while (true)
                            {
                                size = inputStream.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    fs.Write(data, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                inputStream.Close();
            }
            // Deletion happens only after the input stream is closed, so the file is no longer
            // held open.
            if (deleteZipFile)
            {
                File.Delete(zipPathAndFile);
            }
        }
    }
}
