/*
 * Parses Essential specification text into a model tree. A fresh EssentialPegParser writes its
 * diagnostics into a StringWriter, and on success EssentialAstBuilder builds the tree from the PEG
 * root. Failures go to ErrorsUtil for the caller's reporter, and null is returned. PegParse
 * instead hands back the raw PEG root and the parser itself.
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
    public class EssentialParser2 : IParser2
    {
        /// <summary>
        /// Replaced by each ParseAst or PegParse call, so it holds the parser of the latest parse.
        /// </summary>
        private EssentialPegParser _parser;

        #region IParser Members

        public void CreateParser()
        {
        }

        public object Parse(string fileName, string inputText)
        {
            // With a null reporter ErrorsUtil returns at once, so a failure here yields only null.
            return ParseAst(fileName, inputText, null);
        }

        [CLSCompliant(false)]
        public object Parse(string fileName, string inputText, IErrorReporter errorReporter)
        {
            var result = ParseAst(fileName, inputText, errorReporter);

            var melem = result as IModelElement;
            // The file name is stamped on every visited element only when the root has none.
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
            _parser = new EssentialPegParser(inputText, errors);
            try
            {
                // A successful match with a null root falls through to return null with nothing
                // reported.
                if (_parser.EssentialSpec())
                {
                    var root = _parser.GetRoot();
                    if (root != null)
                    {
                        var builder = new EssentialAstBuilder(fileName, inputText);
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
                ErrorsUtil.ReportException(fileName, ex, errorReporter, errors.ToString());
            }

            return null;
        }

        internal PegNode PegParse(string inputText, TextWriter errors, out PegCharParser parser)
        {
            _parser = new EssentialPegParser(inputText, errors);
            parser = _parser;

            try
            {
                // The success flag is ignored, so whatever root the parser holds is returned.
                _parser.EssentialSpec();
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
