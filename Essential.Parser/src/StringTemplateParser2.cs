/*
 * Parses string template group text into a model tree with StringTemplatePegParser, starting at
 * the STSpecGroup rule, and StringTemplateAstBuilder. Parser messages are gathered in a
 * StringWriter and passed to ErrorsUtil when the rule fails or throws, and the caller then gets
 * null. PegParse skips tree building and returns the PEG root along with the parser that produced
 * it.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using Essential.Core;
using Essential.Model;
using Essential.Parser.AstBuilder;
using Peg.Base;

namespace Essential.Parser
{
    public class StringTemplateParser2 : IParser2
    {
        /// <summary>
        /// Each parse overwrites this with a new parser bound to that call's input.
        /// </summary>
        private StringTemplatePegParser _parser;

        #region IParser Members

        public void CreateParser()
        {
        }

        public object Parse(string fileName, string inputText)
        {
            // No reporter is passed, so ErrorsUtil drops any messages.
            return ParseAst(fileName, inputText, null);
        }

        [CLSCompliant(false)]
        public object Parse(string fileName, string inputText, IErrorReporter errorReporter)
        {
            var result = ParseAst(fileName, inputText, errorReporter);

            var melem = result as IModelElement;
            // Elements get the file name only if the root's FileName is null or empty. A root that
            // already has a name leaves the whole tree untouched.
            if (melem != null && String.IsNullOrEmpty(melem.FileName))
            {
                melem.Visit(item =>
                                {
                                    item.FileName = fileName;
                                });
            }

            return result;
        }

        private object ParseAst(string fileName, string inputText, IErrorReporter errorReporter)
        {
            var errors = new StringWriter();
            _parser = new StringTemplatePegParser(inputText, errors);
            try
            {
                if (_parser.STSpecGroup())
                {
                    var root = _parser.GetRoot();
                    // If the rule succeeds but yields no root, null comes back without any report.
                    if (root != null)
                    {
                        var builder = new StringTemplateAstBuilder(fileName, inputText);
                        return builder.BuildTree(root);
                    }
                }
                else
                {
                    ErrorsUtil.ReportErrors(fileName, errorReporter, errors.ToString());
                }
            }
            catch (PegException)
            {
                // A PegException reports whatever messages the parser wrote before it was thrown.
                ErrorsUtil.ReportErrors(fileName, errorReporter, errors.ToString());
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                ErrorsUtil.ReportException(fileName, ex, errorReporter, errors.ToString());
            }

            return null;
        }

        internal PegNode PegParse(string inputText, TextWriter errors, out PegCharParser parser)
        {
            _parser = new StringTemplatePegParser(inputText, errors);
            parser = _parser;

            try
            {
                // Returns the root even when STSpecGroup returns false. A PegException is printed
                // to the console and gives null.
                _parser.STSpecGroup();
                return _parser.GetRoot();
            }
            catch (PegException pex)
            {
                Console.WriteLine(pex.ToString());
            }

            return null;
        }

        #endregion
    }
}
