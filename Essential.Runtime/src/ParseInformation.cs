/*
 * Carries, as one value, what a single parse needs: the parser, the file name, its input text,
 * where to report errors, and the resource locator.
 */
using System;
using Essential.Core;

namespace Essential.Runtime
{
    internal struct ParseInformation
    {
        public IParser2 Parser;
        public String FileName;
        public String Input;
        public IErrorReporter ErrorReporter;
        public IResourceLocator ResourceLocator;
    }
}
