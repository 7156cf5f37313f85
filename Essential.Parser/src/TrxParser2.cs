/*
 * Runs the TrxSpec rule on the input, writing parser messages to a StringWriter. A match with a
 * root goes to TrxAstBuilder together with the file name and text. On failure, the collected
 * messages or the exception reach the caller's IErrorReporter through ErrorsUtil, and null is
 * returned. PegParse returns the raw root and exposes the parser through its out parameter.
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
    /// <summary>
    /// Parses transformation scripts into a model tree through TrxPegParser and TrxAstBuilder.
    /// </summary>
    public class TrxParser2 : IParser2
    {
        /// <summary>
        /// Holds the parser from the most recent call, since ParseAst and PegParse each create a
        /// new one.
        /// </summary>
        private TrxPegParser _parser;

        #region IParser Members

        public void CreateParser()
        {
        }

        public object Parse(string fileName, string inputText)
        {
            return ParseAst(fileName, inputText, null);
        }

        [CLSCompliant(false)]
        public object Parse(string fileName, string inputText, IErrorReporter errorReporter)
        {
            var result = ParseAst(fileName, inputText, errorReporter);

            var melem = result as IModelElement;
            if (melem != null && String.IsNullOrEmpty(melem.FileName))
            {
                // Visit runs the lambda over the tree's elements to set the file name. This
                // happens only when the root's FileName is empty.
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
            _parser = new TrxPegParser(inputText, errors);
            try
            {
                // False means the input did not match. Its messages are then reported, and no tree
                // is built.
                if (_parser.TrxSpec())
                {
                    var root = _parser.GetRoot();
                    if (root != null)
                    {
                        var builder = new TrxAstBuilder(fileName, inputText);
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
                ErrorsUtil.ReportErrors(fileName, errorReporter, errors.ToString());
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                // The exception is logged first, then reported as one error with code -13 at
                // position 1,1 carrying the exception's message.
                ErrorsUtil.ReportException(fileName, ex, errorReporter, errors.ToString());
            }

            return null;
        }

        internal PegNode PegParse(string inputText, TextWriter errors, out PegCharParser parser)
        {
            _parser = new TrxPegParser(inputText, errors);
            parser = _parser;

            try
            {
                // Unlike ParseAst, the rule's result is not checked here.
                _parser.TrxSpec();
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
