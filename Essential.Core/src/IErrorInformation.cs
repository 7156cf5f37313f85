/*
 * Contract for one build diagnostic: its code, level, message with format arguments, location,
 * file span and help keyword; ErrorInformation implements it with every member settable.
 */
using System.Collections.Generic;

namespace Essential.Core
{
	public interface IErrorInformation
	{
		int Code { get; set; }
		SourceLocation Location { get; set; }
		string Message { get; set; }
		int ColumnNumber { get; }
		IList<object> Arguments { get; }
		int EndColumnNumber { get; }
		int EndLineNumber { get; }
		string FileName { get; }
		string HelpKeyword { get; set; }
		ErrorLevel Level { get; set; }
		int LineNumber { get; }
		string Subcategory { get; set; }
	}
}
