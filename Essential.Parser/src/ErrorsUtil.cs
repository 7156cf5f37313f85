using System;
using System.Text.RegularExpressions;
using Essential.Core;

namespace Essential.Parser
{
    static class ErrorsUtil
    {
        static readonly Regex PegError = new Regex(@"<(?<line>\d+),(?<col>\d+)>(?<type>\w+):(?<desc>.*)", RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        internal static void ReportErrors(string fileName, IErrorReporter errorReporter, string errors)
        {
            if (errorReporter == null || string.IsNullOrEmpty(errors))
                return;

            // Splitting on both characters turns each \r\n into an empty entry, which the check
            // below skips.
            var parts = errors.Split('\n', '\r');
            foreach (var part in parts)
            {
                if (string.IsNullOrEmpty(part))
                    continue;

                var error = new ErrorInformation();
                var match = PegError.Match(part);
                if (match.Success)
                {
                    error.Code = -1;
                    error.FileName = fileName;
                    error.LineNumber = int.Parse(match.Groups["line"].Value);
                    error.ColumnNumber = int.Parse(match.Groups["col"].Value);
                    // The span collapses to a single point because the pattern carries no end
                    // position.
                    error.EndColumnNumber = error.ColumnNumber;
                    error.EndLineNumber = error.LineNumber;
                    error.Message = match.Groups["desc"].Value;
                    error.Location = new SourceLocation(new SourceSpan(new SourcePoint(error.LineNumber, error.ColumnNumber), new SourcePoint(error.EndLineNumber, error.EndColumnNumber)), fileName);

                    var errorType = match.Groups["type"].Value;
                    // Any other type word leaves Level at its default.
                    if (errorType == "FATAL")
                        error.Level = ErrorLevel.Error;
                    else if (errorType == "WARNING")
                        error.Level = ErrorLevel.Warning;
                    else if (errorType == "ERROR")
                        error.Level = ErrorLevel.Error;
                }
                else
                {
                    // Lines that do not match are still reported, with only the raw text as the
                    // message.
                    error.Message = part;
                }

                errorReporter.Report(error);
            }
        }

        internal static void ReportException(string fileName, Exception ex, IErrorReporter errorReporter, string errors)
        {
            if (errorReporter == null)
                return;

            var error = new ErrorInformation();
            error.Code = -13;
            error.FileName = fileName;
            error.LineNumber = 1;
            error.ColumnNumber = 1;
            error.EndColumnNumber = 1;
            error.EndLineNumber = 1;
            error.Message = ex.Message;
            error.Location = new SourceLocation(new SourceSpan(new SourcePoint(error.LineNumber, error.ColumnNumber), new SourcePoint(error.EndLineNumber, error.EndColumnNumber)), fileName);
            error.Level = ErrorLevel.Error;
            errorReporter.Report(error);
        }
    }
}
