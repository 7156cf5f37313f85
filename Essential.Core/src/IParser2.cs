/*
 * Parses a named input text into an untyped object and passes any problems to the given error
 * reporter.
 */
using System;

namespace Essential.Core
{
    public interface IParser2
	{
		Object Parse(String fileName, String inputText, IErrorReporter errorReporter);
	}
}
