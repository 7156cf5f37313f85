namespace Essential.Core
{
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>
	/// Represents the error that occurred during build time.
	/// </summary>
	public class ErrorInformation : IErrorInformation
	{
		/// <summary>
		/// Arguments are stored beside the message and are not applied by the reporter.
		/// </summary>
		public IList<object> Arguments { get; set; } // arguments for formatting error message

		public int Code { get; set; }

		public int ColumnNumber { get; set; }

		public int EndColumnNumber { get; set; }

		public int EndLineNumber { get; set; }

		public string FileName { get; set; }

		public string HelpKeyword { get; set; } // A keyword used to access help from Help, similar to F1 hot keys

		/// <summary>
		/// Defaults to Error, the first ErrorLevel member, when not set.
		/// </summary>
		public ErrorLevel Level { get; set; }

		public int LineNumber { get; set; }
	
		public SourceLocation Location { get; set; }

		public string Message { get; set; } // The user visible error message

		/// <summary>
		/// Indicates contextual information about the error
		/// Only used for parsing errors
		/// </summary>
		public string Subcategory { get; set; }
	}
}
