/*
 * Appends timestamped lines to a log file under the application directory. Each Log overload
 * returns at once when LogErrors is false. Otherwise it builds one line that starts with
 * DateTime.Now and ends in CRLF, and passes it to WriteLog, which creates the log folder if needed
 * and then appends. ErrorLogFilePath and AppPath are resolved on first use and cached in static
 * fields, so the path stays fixed for the rest of the process.
 */
using System;
using System.IO;
using System.Reflection;

namespace Essential.Core
{
    /// <summary>
    /// Logging facility for Essential
    /// </summary>
    public class Logger
    {
        public static void Log(string format, params Object[] args)
        {
            if (!LogErrors)
            {
                return;
            }

            string message = String.Format(format, args);
            WriteLog(String.Format("{0}: {1}\r\n", DateTime.Now, message));
        }

        public static void Log(string format, Exception ex)
        {
            if (!LogErrors)
            {
                return;
            }

            string message;
            if (IncludeStackTrace)
            {
                // With stack info on, only the first stack-trace line is kept: Split('\n')[0]
                // takes it and Trim drops its trailing '\r'. It is appended right after the
                // message, e.g. "Parse: Bad   at X.Y()".
                message = String.Format("{0}: {1}{2}", format, ex.Message, (ex.StackTrace ?? String.Empty).Split('\n')[0].Trim('\r', '\n'));
            }
            else
            {
                message = String.Format("{0}: {1}", format, ex.Message);
            }

            WriteLog(String.Format("{0}: {1}\r\n", DateTime.Now, message));
        }

        public static void Log(Exception ex)
        {
            if (!LogErrors)
            {
                return;
            }

            string message;
            if (IncludeStackTrace)
            {
                // Formatting the exception itself uses its ToString, which carries the type, the
                // message and the full stack trace, possibly over several lines.
                message = String.Format("{0}: {1}\r\n", DateTime.Now, ex);
            }
            else
            {
                message = String.Format("{0}: {1}\r\n", DateTime.Now, ex.Message);
            }

            WriteLog(message);
        }

        private static void WriteLog(string data)
        {
            try
            {
                // Creating the folder first lets the write succeed when the log folder does not
                // exist yet; AppendAllText creates the file if it is missing.
                if (!ErrorLogFilePath.Directory.Exists)
                {
                    ErrorLogFilePath.Directory.Create();
                }
                // Only IOException is swallowed, so a failed write leaves no trace; other
                // exceptions, such as an access denial, reach whoever called Log.
                System.IO.File.AppendAllText(ErrorLogFilePath.FullName, data);
            }
            catch (IOException)
            {
                // Do nothing
            }
        }

        public const string ErrorLogFile = @"log\errors.log";
        private static bool LogErrors = true;
        private static bool IncludeStackTrace = true;

        private static FileInfo _errorFilePath;

        public static FileInfo ErrorLogFilePath
        {
            get
            {
                if (_errorFilePath==null)
                {
                	_errorFilePath = new FileInfo(Path.Combine(AppPath, ErrorLogFile));
                }
                return _errorFilePath;
            }
        }

    	private static string _appPath;
    	public static string AppPath
        {
            get
            {
                if (_appPath==null)
                {
                	// GetCallingAssembly names the assembly of the method that called this getter;
                	// the first caller's result is cached for every later read.
                	_appPath = new FileInfo(Assembly.GetCallingAssembly().Location).Directory.FullName;
                }
                return _appPath;
            }
        }
    }
}
