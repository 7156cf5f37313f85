using System.Collections.Generic;

namespace Essential.Core
{
    /// <summary>
    /// Reports errors to an error list and other classes that care
    /// stream-oriented output.  It is also the error receiving component
    /// of the deprecation context.  This interface is specifically not
    /// derived from TextWriter because we don't want web services to have
    /// to reference System.Xml.  Also it limits classes that are merely
    /// flushing errors, but if it were derived from Text Writer, they would
    /// have to keep track of when they stopped writing, flush, and then
    /// start up writing again.
    /// </summary>
    public interface IErrorReporter
    {
        /// <summary>
        /// Clears all errors associated with the current uniqueId.
        /// </summary>
        void Clear();

        /// <summary>
        /// The number of deprecation warning messages that have been
        /// accumulated so far.
        /// </summary>
        int DeprecationWarningCount { get; set; }

        /// <summary>
        /// Reports an error associated with a particular source, with a
        /// particular line number and column number.
        /// </summary>
        void Error(SourceLocation sourceLocation, string format, params string[] arguments);

        /// <summary>
        /// Reports an error that is not associated with a source location.
        /// </summary>
        void Error(string format, params string[] arguments);

        /// <summary>
        /// The number of errors encountered so far.
        /// </summary>
        int ErrorCount { get; }

        /// <summary>
        /// An optional prefix that is added to each error string reported
        /// to report that the error message is something special, like an
        /// internal compiler error, an external program error, or a system
        /// configuration error.
        /// </summary>
        string ErrorPrefix { get; set; }

        /// <summary>
        /// Determines whether any deprecation warning messages were reported.
        /// </summary>
        bool HasDeprecationWarnings { get; }

        /// <summary>
        /// Determines whether any errors were reported.
        /// </summary>
        bool HasErrors { get; }

        /// <summary>
        /// Determines whether any miscellaneous messages were reported.
        /// </summary>
        bool HasMessages { get; }

        /// <summary>
        /// Determines whether any warning messages were reported.
        /// </summary>
        bool HasWarnings { get; }

        /// <summary>
        /// The number of informational messages that have been accumulated
        /// so far.
        /// </summary>
        int MessageCount { get; }

        /// <summary>
        /// Reports a general message to the compiler for display or
        /// actionable.
        /// </summary>
        void Message(string format, params object[] arguments);

        /// <summary>
        /// The name of the object that is sending error messages created by
        /// this instance.  This string is automatically prepended to each
        /// Report() call before reporting to the error receiving streams.
        /// </summary>
        string SenderName { get; set; }

        /// <summary>
        /// If True, any warning message is treated as an error message. 
        /// </summary>
        bool TreatWarningsAsErrors { get; set; }

        /// <summary>
        /// Reports a warning associated with a particular source, with a
        /// particular line number and column number.
        /// </summary>
        void Warning(SourceLocation sourceLocation, string format, params string[] arguments);

        /// <summary>
        /// Reports a warning that is not associated with a source location.
        /// </summary>
        void Warning(string format, params string[] arguments);

        /// <summary>
        /// The number of warning messages that have been accumulated so far.
        /// </summary>
        int WarningCount { get; }

        /// <summary>
        /// An array of warnings that are ignored when SuppressAllWarnings is
        /// false.
        /// </summary>
        IList<int> WarningsToIgnore { get; }

        /// <summary>
        /// An array of warnings that are treated as errors when
        /// SuppressAllWarnings is false and WarningsAsErrors is true.
        /// </summary>
        IList<int> WarningsToTreatAsErrors { get; }

        /// <summary>
        /// The base reporting functionality for all reports commands.
        /// </summary>
        /// <param name="location">The location in the input source file
        /// that triggered the report.</param>
        /// <param name="errorInfo">The Report object that contains the
        /// reporting classification, the error code, the severity and the
        /// default error message.</param>
        void Report(SourceLocation location, ErrorInformation errorInfo);

        /// <summary>
        /// Reports an exception.
        /// </summary>
        /// <param name="errorInfo">The Report object that contains the
        /// reporting classification, the error code, the severity and the
        /// default error message.</param>
        void Report(ErrorInformation errorInfo);
    }
}
