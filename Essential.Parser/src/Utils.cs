/*
 * Exposes the full path of the directory containing the process's entry assembly file, read on
 * each access.
 */
using System.IO;
using System.Reflection;

namespace Essential.Parser
{
    public static class Utils
    {
        public static string AppPath
        {
            get
            {
                var fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                return fileInfo.Directory.FullName;
            }
        }
    }
}
