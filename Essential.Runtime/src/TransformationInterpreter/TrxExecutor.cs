/*
 * Interprets one model transformation. Execute opens symbol-table scopes, binds the actual
 * arguments to the formal parameters, then runs the statements one at a time. Each statement goes
 * by kind to a declaration, foreach, if, template-application, nested-call or serialization
 * handler. These handlers evaluate expressions through EvaluateExpression, which reads the symbol
 * table and finds model elements through the resource locator. Nested calls build a new
 * TrxExecutor that shares the same settings object, so DeepLevel is one counter for the whole run
 * and sets the log indentation. The built-in Clone and Expand are kept in a static list and copy
 * directory trees through FileCloner instead of running statements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Antlr3.ST;
using Antlr3.ST.Language;
using Essential.Core;
using Essential.Core.Services;
using Essential.Core.Types;
using Essential.Model.EssentialLang;
using Essential.Model.Trx;
using StringLiteral = Essential.Model.Trx.StringLiteral;
using BoolLiteral = Essential.Model.Trx.BoolLiteral;
using NumericLiteral = Essential.Model.Trx.NumericLiteral;
using Essential.Runtime.Model2Hashtable;
using Essential.Runtime.Model2Text;
using Essential.Runtime.Model2Xml;

namespace Essential.Runtime.TransformationInterpreter
{
    ///<summary>
    /// Transformation Executor.
    ///</summary>
    internal class TrxExecutor
    {
        #region constructor

        /// <summary>
        /// Called by TransformationInterpreter
        /// </summary>
        internal TrxExecutor(Transformation trx,  TrxInterpreterSettings settings
                            ,IResourceLocator resourceLocator
                            ,IOutputService log, IList<object> parameters)
        {
            _trx            = trx;
            _settings       = settings;
            _resourceLocator= resourceLocator;
            _log            = log;
            // A null argument list becomes an empty list. The count check in
            // ResolveFormalParameters then still works, and only a transformation with no formal
            // parameters passes it.
            _parameters     = parameters ?? new List<object>();
            // The expiry check runs on every construction, including each nested call from
            // TransformationCallStatementExecute. The log line is written only when a log is
            // given, but the exception is thrown either way.
            if (LicenseExpired)
            {
                if (log != null)
                    _log.WriteLine(EOutputMessageSource.MsTransform, "Evaluation version expired.");
                throw new TrxRuntimeException("Evaluation version expired.");
            }
        }

        /// <summary>
        /// Compares the local current time with LicenseExpiration each time the property is read.
        /// </summary>
        internal static bool LicenseExpired
        {
            get { return DateTime.Now > LicenseExpiration; }
        }

        /// <summary>
        /// Static and writable, so one value is shared by all executors and is read by every
        /// constructor call.
        /// </summary>
        internal static DateTime LicenseExpiration = new DateTime(9014, 4, 7).AddDays(269);

        #endregion

        #region fields
        /// <summary>
        /// The transformation being run. Its FormalParams and Statements drive Execute. For Clone
        /// and Expand it is the cached built-in object itself, which is what
        /// IsPredefinedTransformation compares against.
        /// </summary>
        private readonly Transformation _trx;

        /// <summary>
        /// Shared with every nested TrxExecutor and M2MTrxExecutor created from this one. DeepLevel
        /// is changed in place, so nesting depth counts across the whole run, not per executor.
        /// </summary>
        private readonly TrxInterpreterSettings _settings;

        /// <summary>
        /// Resolves names to model elements, template files and composite types. Every lookup by
        /// name passes the namespace list built by SearchNamespacesFor.
        /// </summary>
        private readonly IResourceLocator _resourceLocator;

        /// <summary>
        /// Receives traces and error messages. Only the expiry path in the constructor checks it
        /// for null; every other method writes to it directly.
        /// </summary>
        private readonly IOutputService _log;

        /// <summary>
        /// Argument values matched by position to FormalParams. ExecuteClone and ExecuteExpand
        /// accept either a string or an Expression in the two path positions and evaluate an
        /// Expression themselves.
        /// </summary>
        private readonly IList<object> _parameters;

        /// <summary>
        /// Each executor has its own table. A nested call sees only its own parameters and
        /// declarations, never the caller's variables.
        /// </summary>
        readonly SymbolTable _symbolTable = new SymbolTable();

        /// <summary>
        /// Built on first use by GetPredefinedTransformations and kept for the process lifetime.
        /// The identity of these objects is what marks a transformation as built-in.
        /// </summary>
        private static IList<Transformation> _predefinedTransformations;

        #endregion fields

        #region public methods

        /// <summary>
        /// Execute the actual transformation.
        /// </summary>
        public bool Execute()
        {
            // predefined transformation: Clone()
            if (IsPredefinedTransformation(_trx, "Clone"))
            {
                // Clone runs in one transformation scope. ExecuteClone binds inDir and outDir into
                // that scope through ResolveFormalParameters.
                _symbolTable.EnteringNewScope(EDefinitionScope.TransformationBlock);

                // Exceptions from ExecuteClone are not caught here. They reach the caller of
                // Execute instead of turning into a false result.
                ExecuteClone();

                // deallocate symbol table
                _symbolTable.LeavingScope();

                return true;
            }

            // predefined transformation: Expand()
            if (IsPredefinedTransformation(_trx, "Expand"))
            {
                // Expand uses the same single-scope setup as Clone. Its exceptions also pass
                // through to the caller uncaught.
                _symbolTable.EnteringNewScope(EDefinitionScope.TransformationBlock);

                ExecuteExpand();

                // deallocate symbol table
                _symbolTable.LeavingScope();

                return true;
            }


            // DeepLevel is shared through _settings with every nested executor, so it drives both
            // indentation and the top-level check just below; a failure restores it to deepLevel.
            int deepLevel = _settings.DeepLevel;
            // Example: a top-level run starts at 0 and becomes 1 here. The start line is then
            // logged even without Trace, and IdentLevel gives an empty prefix.
            _settings.DeepLevel++;

            if (_settings.Trace || _settings.DeepLevel == 1)
                _log.WriteLine(EOutputMessageSource.MsTransform, "{0}Executing transformation {1}()", IdentLevel(), _trx.Name);

            // push new globals context for the execution of transformation
            _symbolTable.EnteringNewScope(EDefinitionScope.FileBlock);

            // push new local variables context for this block
            _symbolTable.EnteringNewScope(EDefinitionScope.NamespaceBlock);

            // push new context for the transformation block
            _symbolTable.EnteringNewScope(EDefinitionScope.TransformationBlock);

            // allocate formal parameters
            if (!ResolveFormalParameters())
            {
                // ResolveFormalParameters has already logged the mismatch. Returning false lets a
                // calling TransformationCallStatementExecute raise its own failure message.
                _settings.DeepLevel = deepLevel;
                return false;
            }

            // evaluates statements
            foreach (var statement in _trx.Statements)
            {
                // Each statement is guarded on its own. The first TrxRuntimeException stops the
                // remaining statements and is logged with that statement's span. Other exception
                // types are not caught here.
                try
                {
                    StatementExecutor(statement);
                }
                catch (TrxRuntimeException trxRtex)
                {
                    _log.WriteLine(EOutputMessageSource.MsTransform, "Runtime Error: in {0}.\n{1}\n{2}", statement.Span.ToString(), trxRtex.Message, trxRtex.StackTrace);
                    _settings.DeepLevel = deepLevel;
                    return false;
                }
            }

            // deallocate symbol table
            _symbolTable.LeavingScope();
            // The three LeavingScope calls undo the three EnteringNewScope calls above, in reverse
            // order.
            _symbolTable.LeavingScope();
            _symbolTable.LeavingScope();

            // Decrements instead of restoring. A balanced set of nested blocks has already brought
            // DeepLevel back to deepLevel + 1 by this point.
            _settings.DeepLevel--;
            return true;
        }
        #endregion public methods

        #region transformation calls
        private void ExecuteClone()
        {
            // Binds inDir and outDir against Clone's two string parameters. On a count or type
            // mismatch the error is logged and nothing is copied.
            if (!ResolveFormalParameters())
                return;

            // Indexes 0 and 1 exist here because ResolveFormalParameters has matched the count
            // against Clone's two formal parameters.
            var inDirParam = _parameters[0];
            var outDirParam = _parameters[1];


            // drill down parameters
            var inDir = (inDirParam is string) ? (string)inDirParam : EvaluateExpression(_parameters[0] as Expression) as string;
            var outDir = (outDirParam is string) ? (string)outDirParam : EvaluateExpression(_parameters[1] as Expression) as string;


            // check parameters
            if (string.IsNullOrEmpty(inDir))
                throw new TrxRuntimeException("Invalid {0} parameter.", "InDir");
            // The two checks fail on different names, so the message shows which path was missing
            // or empty.
            if (string.IsNullOrEmpty(outDir))
                throw new TrxRuntimeException("Invalid {0} parameter.", "outDir");


            // compose full paths
            var realInDir = Path.Combine(_settings.ProjectBasePath, inDir);
            // The input path is relative to ProjectBasePath and the output path to BaseOutputDir.
            // Path.Combine returns the second argument unchanged when it is rooted, so an absolute
            // inDir or outDir replaces its base.
            var realOutDir = Path.Combine(_settings.BaseOutputDir, outDir);

            // Only the input directory must exist. Creating the output directory is left to
            // FileCloner.
            if (!Directory.Exists(realInDir))
                throw new TrxRuntimeException("Directory {0} doesn't exists.", realInDir);

            // The regexes are unanchored. They match these fragments anywhere in the text
            // FileCloner tests, so '\.git' also matches inside '.gitignore'.
            IList<Regex> excludePatterns = new List<Regex>
                {
                    new Regex(@"\.svn", RegexOptions.Compiled | RegexOptions.Singleline),
                    new Regex(@"\.hg", RegexOptions.Compiled | RegexOptions.Singleline),
                    new Regex(@"\.git", RegexOptions.Compiled | RegexOptions.Singleline),
                    new Regex(@"\.copyarea\.db", RegexOptions.Compiled | RegexOptions.Singleline),
                };


            // instances clone Object
            var cloneObject = new FileCloner(realInDir, realOutDir, 
                                             null, null, // no properties for tokens or names.
                                             null, // no encodings for files
                                             excludePatterns);
            // Clone passes null for properties, name mapping and encodings. Expand passes a
            // property dictionary in that position.
            cloneObject.Execute();

            // Logged only under Trace and only after the copy returns, so a copy that throws
            // leaves no trace line.
            if (_settings.Trace)
                _log.WriteLine(EOutputMessageSource.MsTransform, "{0}Cloning files: {1} -> {2}",IdentLevel(), inDir, outDir);
        }

        private void ExecuteExpand()
        {
            // Binds inDir, outDir and config against Expand's three parameters. A mismatch logs
            // and copies nothing.
            if (!ResolveFormalParameters())
                return;

            var inDirParam = _parameters[0];
            var outDirParam = _parameters[1];
            var configParam = _parameters[2];


            // drill down path parameters
            var inDir = (inDirParam is string) ? (string)inDirParam : EvaluateExpression(_parameters[0] as Expression) as string;
            var outDir = (outDirParam is string) ? (string)outDirParam : EvaluateExpression(_parameters[1] as Expression) as string;
            // config is taken as given, with no evaluation. Any value that is not an Instance,
            // including an Expression, becomes null and fails the check below.
            var config = configParam as Instance;

            

            // check parameters
            if (string.IsNullOrEmpty(inDir))
                throw new TrxRuntimeException("Invalid {0} parameter.", "InDir");
            if (string.IsNullOrEmpty(outDir))
                throw new TrxRuntimeException("Invalid {0} parameter.", "outDir");
            // config is the only parameter here that must be an Instance.
            if (config == null)
                throw new TrxRuntimeException("Invalid {0} parameter. Cannot be null.", "config");


            // compose full paths
            var realInDir = Path.Combine(_settings.ProjectBasePath, inDir);
            var realOutDir = Path.Combine(_settings.BaseOutputDir, outDir);

            if (!Directory.Exists(realInDir))
                throw new TrxRuntimeException("Directory {0} doesn't exists.", realInDir);

            IList<Regex> excludePatterns = new List<Regex>
                {
                    new Regex(@"\.svn", RegexOptions.Compiled | RegexOptions.Singleline),
                    new Regex(@"\.hg", RegexOptions.Compiled | RegexOptions.Singleline),
                    new Regex(@"\.git", RegexOptions.Compiled | RegexOptions.Singleline),
                    new Regex(@"\.copyarea\.db", RegexOptions.Compiled | RegexOptions.Singleline),
                };


            // drill out properties in the parameter config Object
            Dictionary<string, string> properties = new Dictionary<string, string>();
            // Each property of config becomes a dictionary entry keyed by its name. The value is
            // the text of the property's expression, or an empty string when there is no usable
            // expression. Dictionary.Add throws ArgumentException if a name appears twice, and
            // that exception is not a TrxRuntimeException.
            foreach (var prop in config.Properties)
            {
                var key = prop.Name;

                string exprText = null;
                try
                {
                    // A null Expression makes this line throw NullReferenceException, and the
                    // catch turns that into an empty value.
                    exprText = prop.Expression.ToString();
                }
                catch
                {
                    exprText = null;
                }

                var value = (exprText==null)?string.Empty: exprText;

                properties.Add(key, value);
            }

            // instances Expand Object
            var expandObject = new FileCloner(realInDir, realOutDir,
                                              properties,
                                              null, // no name mapping here
                                              null, // no encodings for files
                                              excludePatterns);
            expandObject.Execute();

            if (_settings.Trace)
                _log.WriteLine(EOutputMessageSource.MsTransform, "{0}Expanding files: {1} -> {2}", IdentLevel(), inDir, outDir);
        }

        #endregion 

        #region identLevel
        /// <summary>
        /// One space per nesting level past the first. DeepLevel 1 gives an empty string and
        /// DeepLevel 3 gives two spaces. DeepLevel must be at least 1, or the string constructor
        /// gets a negative count and throws.
        /// </summary>
        private string IdentLevel()
        {
            return new string(' ', _settings.DeepLevel - 1);
        }
        #endregion identLevel

        #region ResolveFormalParameters
        /// <summary>
        /// Checks the number and types of the arguments against FormalParams. It then adds one
        /// TransformationParameter symbol per formal parameter, in order, to the current scope. It
        /// logs and returns false at the first mismatch, so symbols for earlier parameters may
        /// already have been added.
        /// </summary>
        private bool ResolveFormalParameters()
        {
            // check count
            if (_parameters.Count != _trx.FormalParams.Count)
            {
                _log.WriteLine(EOutputMessageSource.MsTransform, "Error: transformation {0}() expects {1} params and {2} was passed."
                                                            , _trx.Name, _trx.FormalParams.Count, _parameters.Count);
                return false;
            }

            // check types
            int count = 0;
            foreach (var formalParam in _trx.FormalParams)
            {
                // After the count check the index is always in range, so this returns the argument
                // at the same position.
                var actualParam = GetActualParameter(count++);
                // A null argument skips the type check and is bound as null. For example, passing
                // null to a string parameter is accepted.
                if (actualParam != null
                    && !ValueIsAsignable(formalParam.Type.FullText, actualParam, formalParam))
                {
                    _log.WriteLine(EOutputMessageSource.MsTransform, "Error: In transformation {0}(). Param {1} has type {2} and value provided has type {3}."
                                                            , _trx.Name, formalParam.Name, formalParam.Type.FullText, actualParam.GetType().Name);
                    return false;
                }

                // allocate formal parameter as indicated by trx definition
                _symbolTable.AddSymbol(new Symbol(ESymbolType.TransformationParameter, formalParam.Name, formalParam.Type.FullText, actualParam));
            }

            return true;

        }

        /// <summary>
        /// Returns null for an index outside the list instead of throwing.
        /// </summary>
        private object GetActualParameter(int index)
        {
            if (0 <= index && index < _parameters.Count)
                return _parameters[index];
            return null;
        }
        #endregion ResolveFormalParameters

        #region StatementExecutor
        /// <summary>
        /// Picks the handler by runtime type, testing the statement kinds in a fixed order. The
        /// first match handles the statement and returns. A type matching none of them throws.
        /// </summary>
        private void StatementExecutor(Statement sts)
        {
            if (sts == null)
                throw new TrxRuntimeException("Null statement found.");

            var declAsig = sts as DeclarationStatement;
            if (declAsig != null)
            {
                DeclarationStatementExecute(declAsig);
                return;
            }

            var foreachSts = sts as ForeachStatement;
            if (foreachSts != null)
            {
                ForeachStatementExecute(foreachSts);
                return;
            }

            var ifSts = sts as IfStatement;
            if (ifSts != null)
            {
                IfStatementExecute(ifSts);
                return;
            }

            var applySts = sts as ApplyTemplateStatement;
            if (applySts != null)
            {
                ApplyTemplateStatementExecute(applySts);
                return;
            }

            var trxCallSts = sts as TransformationCallStatement;
            if (trxCallSts != null)
            {
                TransformationCallStatementExecute(trxCallSts);
                return;
            }

            var serializeSts = sts as SerializeModelStatement;
            if (serializeSts != null)
            {
                SerializeModelStatementExecute(serializeSts);
                return;
            }

            // uh oh!
            throw new TrxRuntimeException("Statement type {0} unknow.", sts.GetType().ToString());
        }
        #endregion StatementExecutor

        #region DeclarationStatementExecute
        /// <summary>
        /// The symbol is added to the current scope before the initializer runs. While the
        /// initializer is evaluated, the name already exists in the table with a null value.
        /// </summary>
        private void DeclarationStatementExecute(DeclarationStatement sts)
        {
            if (_settings.Trace)
            {
                var initExpr = (sts.InitExpression != null) ? sts.InitExpression.FullText : "null";
                _log.WriteLine(EOutputMessageSource.MsTransform, "{0} {1} {2} = {3};", IdentLevel(), sts.Type.FullText, sts.Name, initExpr);
            }


            // Type holds the declared type text, for example "string". ValueIsAsignable and
            // CheckSymbolType compare against this text later.
            var symbol = new Symbol(ESymbolType.LocalVariable, sts.Name, sts.Type.FullText, null);

            _symbolTable.AddSymbol(symbol);

            if (sts.InitExpression != null)
            {
                var initValue = EvaluateExpression(sts.InitExpression);

                // A null value is always accepted. An int variable set from a number literal
                // passes, because literals evaluate to decimal. A string literal for an int fails
                // with "Type mismatch".
                if(initValue == null || ValueIsAsignable(symbol.Type, initValue, sts))
                    symbol.Value = initValue;
                else
                    throw new TrxRuntimeException("Type mismatch. Type expected {0}, type found {1} at: {2}."
                                                    , symbol.Type, initValue.GetType().Name, sts.SourceLocation.ToString());
            }
        }
        #endregion DeclarationStatementExecute

        #region ForeachStatementExecute
        /// <summary>
        /// Evaluates the collection once and runs the body for each item. The iterator symbol is
        /// updated in place, so statements in the body read the current item through that one
        /// symbol.
        /// </summary>
        private void ForeachStatementExecute(ForeachStatement sts)
        {
            if (_settings.Trace)
                _log.WriteLine(EOutputMessageSource.MsTransform, "{0} foreach ({1} {2} in {3})"
                                                    , IdentLevel(), sts.Type.FullText, sts.Iterator, sts.CollectionExpression.FullText);

            _settings.DeepLevel++;
            // The iterator lives in a ForeachBlock scope, so it and the body's declarations are
            // dropped by LeavingScope after the loop. The same scope is used for every iteration.
            _symbolTable.EnteringNewScope(EDefinitionScope.ForeachBlock);

            var iterator = new Symbol(ESymbolType.ForeachIterator, sts.Iterator, sts.Type.FullText, null);


            _symbolTable.AddSymbol(iterator);

            if (sts.CollectionExpression == null)
                throw new TrxRuntimeException("Collection expression in foreach missing at:{0}", sts.Span.ToString());

            // Only a list of Instances is type-checked in advance, and only through its first
            // item. Other collections and single values are not checked here.
            var collection = EvaluateExpression(sts.CollectionExpression);

            // check types for instance
            CheckCollectionExpression(collection, sts);

            // A null collection runs the body zero times.
            if (collection != null)
            {
                // supports enumerables and single object
                foreach (var item in GetEnumerableForCollection(collection))
                {
                    // A null item stops the loop with an error. Items before it have already been
                    // processed.
                    if (item == null)
                        throw new TrxRuntimeException("Null object in collection found.");

                    // here we must check type and the item..
                    iterator.Value = item;
                    CheckSymbolType(iterator, sts.Type);

                    // execute statements in `foreach` block
                    foreach (var fsts in sts.Statements)
                        StatementExecutor(fsts);
                }
            }

            // pop foreach var frame
            _symbolTable.LeavingScope();
            _settings.DeepLevel--;
        }

        #endregion ForeachStatementExecute

        #region IfStatementExecute
        /// <summary>
        /// ValueOfDeclaredType converts string values by declared type first. A property text
        /// "false" declared bool becomes false; the same text with no declared type stays a string
        /// and counts as true.
        /// </summary>
        private void IfStatementExecute(IfStatement sts)
        {
            // evaluate expression
            var cnd = ValueOfDeclaredType(sts.Condition, EvaluateExpression(sts.Condition));
            bool condition;
            // This is truthiness: null is false, any non-bool value is true (even 0 or ""), and a
            // bool, or a value declared bool, is used as is.
            if (cnd == null)
                condition = false;
            else if ((!(cnd is Boolean)))
                condition = true;
            else
                condition = (bool) cnd;

            _settings.DeepLevel++;

            // Both branches share one IfBlock scope, so declarations in whichever branch runs are
            // dropped when the scope is left.
            _symbolTable.EnteringNewScope(EDefinitionScope.IfBlock);

            if (condition)
            {
                // if true execute then-statements  
                foreach (var tsts in sts.ThenStatements)
                    StatementExecutor(tsts);
            }
            else
            {
                // execute else-statements
                foreach (var fsts in sts.ElseStatements)
                    StatementExecutor(fsts);
            }

            // pop if frame
            _symbolTable.LeavingScope();
            _settings.DeepLevel--;
        }
        #endregion IfStatementExecute

        #region ApplyTemplateStatement
        /// <summary>
        /// Finds the template, binds its arguments, resolves the target file name under
        /// BaseOutputDir, then writes, appends to or skips the file. The trace prefix is built
        /// first and logged together with the file result, so both appear on one line.
        /// </summary>
        private void ApplyTemplateStatementExecute(ApplyTemplateStatement sts)
        {
            // Stays empty when Trace is off. The logged line then holds only the bracketed file
            // name.
            StringBuilder wmsg = new StringBuilder(128);
            if (_settings.Trace)
            {
                // GenOnlyOnce takes precedence over Append for the marker. The write branch below
                // also tests GenOnlyOnce first; when the file does not exist yet, the Append flag
                // then decides.
                var actionModifier = (sts.GenOnlyOnce) ? "|>" : (sts.Append) ? ">>" : ">";
                wmsg.AppendFormat("{0} Apply {1}() {2}", IdentLevel(), sts.TemplateCall.Ref.FullText, actionModifier);
            }

            _settings.DeepLevel++;

            // locate template
            var tpl = RetrieveStringTemplate(sts.TemplateCall);

            // inject parameters
            InjectParametersToStringTemplate(tpl, sts.TemplateCall);

            // evaluate target file name
            var fileName = EvaluateExpression(sts.File) as string;
            // A null or non-string result is rejected. The pending trace prefix is logged first so
            // the failing apply shows up in the log.
            if (fileName == null)
            {
                _log.WriteLine(EOutputMessageSource.MsTransform, "{0}", wmsg.ToString());
                throw new TrxRuntimeException("Unresolved target fileName: {0}", sts.File.FullText);
            }

            // write to file (if writable)
            try
            {
                // Path.Combine places the name under BaseOutputDir, and FileInfo.FullName turns it
                // into an absolute path before TemplateHelper writes.
                var fileToWrite = new FileInfo(Path.Combine(_settings.BaseOutputDir, fileName));
                var fullPath = fileToWrite.FullName;

                // Generate-once mode skips only an existing file. Otherwise it goes on to the
                // normal append or overwrite.
                if (sts.GenOnlyOnce && fileToWrite.Exists)
                {
                    _log.WriteLine(EOutputMessageSource.MsTransform, "{0} [{1}] Skipped: file already exists", wmsg.ToString(), fileName);
                }
                else
                {
                    if (sts.Append)
                    {
                        TemplateHelper.AppendToFile(tpl, fullPath);
                        _log.WriteLine(EOutputMessageSource.MsTransform, "{0} [{1}]", wmsg.ToString(), fileName);
                    }
                    else
                    {
                        TemplateHelper.ToFile(tpl, fullPath);
                        _log.WriteLine(EOutputMessageSource.MsTransform, "{0} [{1}]", wmsg.ToString(), fileName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while writing is logged and rethrown as TrxRuntimeException with the
                // original as inner exception, so Execute's per-statement catch handles it.
                _log.WriteLine(EOutputMessageSource.MsTransform, "ERROR {0}\n", ex.Message);
                throw new TrxRuntimeException(ex.Message, ex);
            }

            _settings.DeepLevel--;
        }

        /// <summary>
        /// First confirms through the model that the reference name exists, then splits it on '.'
        /// into main and sub template names. "Main.Sub" gives "Main" and "Sub". Text after a second
        /// dot is not used. A name with no dot has no parts[1], so the indexing throws
        /// IndexOutOfRangeException, which is not a TrxRuntimeException.
        /// </summary>
        private StringTemplate RetrieveStringTemplate(TemplateCallRef templateCallRef)
        {
            // sure that template is defined
            var templates = _resourceLocator.LocateModelElement<IModelElement>(templateCallRef.Ref.FullText);
            if (templates == null || templates.Count == 0)
                throw new TrxRuntimeException("Template reference {0} not found.", templateCallRef.Ref.FullText);


            // get actual file template
            var templateHelper = TemplateHelper.GetTemplateHelper(_resourceLocator.GetTemplateFiles());
            var parts = templateCallRef.Ref.FullText.Split('.');

            var mainTemplateName = parts[0];
            var subTemplateName = parts[1];

            var tpl = templateHelper.GetInstaceOf(mainTemplateName, subTemplateName);
            // A null result means the template group or sub template was not found, though the
            // model reference existed.
            if (tpl == null)
                throw new TrxRuntimeException("Template file {0} not found.", templateCallRef.Ref.FullText);

            return tpl;
        }

        /// <summary>
        /// Arguments are matched by position after an exact count check: the i-th call expression
        /// binds to the i-th formal argument. Each Instance is converted to a Hashtable with
        /// Model2HashTableConverter. Every other value, including a list of Instances, is set
        /// unchanged.
        /// </summary>
        private void InjectParametersToStringTemplate(StringTemplate tpl, TemplateCallRef templateCallRef)
        {
            // check parameters
            if (tpl.FormalArguments.Count != templateCallRef.Parameters.Count)
                throw new TrxRuntimeException("Expecting {0} parameters and found {1}.", tpl.FormalArguments.Count, templateCallRef.Parameters.Count);


            // add parameters to template
            Model2HashTableConverter converter = new Model2HashTableConverter(_resourceLocator);
            for (int i = 0; i < tpl.FormalArguments.Count; i++)
            {
                FormalArgument fArg = tpl.FormalArguments[i];
                object actualValue = EvaluateExpression(templateCallRef.Parameters.ElementAt(i));

                var actualInstance = actualValue as Instance;
                if (actualInstance != null)
                {
                    Hashtable actualValueAsHashtable = converter.ToHashTable(actualInstance);

                    tpl.SetAttribute(fArg.name, actualValueAsHashtable);
                }
                else
                {
                    tpl.SetAttribute(fArg.name, actualValue);
                }
            } // end for
        }
        #endregion ApplyTemplateStatement

        #region TransformationCallStatement
        /// <summary>
        /// Evaluates every argument in the caller's symbol table, then runs the callee in a new
        /// executor that shares settings, locator and log. Only the argument values pass into the
        /// callee.
        /// </summary>
        private void TransformationCallStatementExecute(TransformationCallStatement sts)
        {
            // Incremented before the callee runs, and the callee's Execute increments again. A
            // call made at top level (DeepLevel 1) runs the callee at 3, so the callee's start
            // line appears only under Trace.
            _settings.DeepLevel++;
            // locate sub transformation
            var transformation = LocateSubTransformation(sts);


            // gather actual parameters
            IList<object> actualParams = new List<object>();
            foreach (var tpExpr in sts.Parameters)
            {
                object tpEval = EvaluateExpression(tpExpr);
                actualParams.Add(tpEval);
            }


            //actual call
            TrxExecutor executor = new TrxExecutor(transformation, _settings, _resourceLocator, _log, actualParams);
            // A failed sub-transformation stops the caller as a runtime error; its own errors are
            // already in the log.
            if (!executor.Execute())
                throw new TrxRuntimeException("Transformation {0}() failed.", sts.TrxName);

            _settings.DeepLevel--;
        }

        /// <summary>
        /// A model transformation is used only when the name resolves to exactly one element and
        /// that element is a Transformation. Otherwise the built-ins Clone and Expand are tried by
        /// exact name. A model transformation named Clone therefore takes precedence over the
        /// built-in, and an ambiguous name falls back to the built-ins before failing.
        /// </summary>
        private Transformation LocateSubTransformation(TransformationCallStatement sts)
        {
            var transformations = LocateModelElement(sts.TrxName, sts);
            if (transformations == null || transformations.Count != 1
                || !(transformations[0] is Transformation))
            {
                // maybe a predefined one ?
                Transformation predefined = FindPredefinedTransformation(sts.TrxName);
                if (predefined != null)
                    return predefined;

                // can not locate transformation
                throw new TrxRuntimeException("Transformation {0}() not found.", sts.TrxName);
            }

            return (Transformation)transformations[0];
        }

        #endregion TransformationCallStatement

        #region SerializeModelStatement
        /// <summary>
        /// Writes the value of a variable as an Essential model file. The extension picks the
        /// format: ".ess" gives text and ".xml" gives XML.
        /// </summary>
        private void SerializeModelStatementExecute(SerializeModelStatement sms)
        {
            _settings.DeepLevel++;

            // extract Model
            var fileName = EvaluateExpression(sms.File) as string;
            // The extension is read before the empty-name check. The comparisons below are
            // case-sensitive, so ".XML" matches neither and the content stays null.
            var fileExt = Path.GetExtension(fileName);
            if (_settings.Trace)
                _log.WriteLine(EOutputMessageSource.MsTransform, "{0}Serialize {1} to file: {2}", IdentLevel(), sms.Variable, fileName);

            if (string.IsNullOrEmpty(fileName))
                throw new TrxRuntimeException("Target filename mising for serialization at {0}.", sms.SourceLocation);

            var targetPath = new FileInfo(Path.Combine(_settings.BaseOutputDir, fileName)).FullName;

            // we build an EsentialFile from the root Instance
            var file = BuildEssentialModel(_symbolTable[sms.Variable].Value);

            // write it as Text or Xml file
            string strFileContent = null;
            if (".ess".Equals(fileExt))
            {
                Model2TextGenerator gen = new Model2TextGenerator();
                strFileContent = gen.Generate(file);
            }
            else if (".xml".Equals(fileExt))
            {
                Model2XmlGenerator gen = new Model2XmlGenerator();
                strFileContent = gen.Generate(file);
            }


            try
            {
                var fiTarget = new FileInfo(targetPath);
                // Creates the target's missing parent directory, so a name like out/model.xml
                // needs no folder prepared in advance.
                if (!fiTarget.Directory.Exists)
                    fiTarget.Directory.Create();

                // WriteAllText replaces any existing file with the new content.
                File.WriteAllText(targetPath, strFileContent, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                _log.WriteLine(EOutputMessageSource.MsTransform, "{0}Unable to write in file: {1} due to {2}\n{3}", IdentLevel(), targetPath
                                                                        , ex.Message, ex.StackTrace);
                throw new TrxRuntimeException(ex.Message, ex);
            }

            _settings.DeepLevel--;
        }

        /// <summary>
        /// An Instance that already sits in a loaded model returns that model's root, as long as
        /// the root is an EssentialFile. Serializing any element of such a model writes the whole
        /// root. Otherwise a new file is built around the instance alone.
        /// </summary>
        private static EssentialFile BuildEssentialModel(object rawModel)
        {
            var rootInstance = rawModel as Instance;
            if (rootInstance != null)
            {
                // if the root instance has an instance already in root (we can get from it)
                if (rootInstance.ElementInfo != null && rootInstance.ElementInfo.ModelRoot != null)
                {
                    return rootInstance.ElementInfo.ModelRoot as EssentialFile;
                }
                // rootInstance is typed Instance, so this call goes to the Instance overload, not
                // back into this method.
                return BuildEssentialModel(rootInstance);
            }
            return null;
        }

        /// <summary>
        /// Wraps root in a new file holding a single namespace. The namespace takes the instance's
        /// name or "Default" when it has none.
        /// </summary>
        private static EssentialFile BuildEssentialModel(Instance root)
        {
            // create a model
            var file = new EssentialFile();

            // give it a namespace (it may be the null ns)
            var strNs = GetNamespace(root) ?? "Default";

            var nns = new NameSpace { Name = strNs };
            file.NameSpaces.Add(nns);

            nns.Defs.Add(root);

            return file;
        }

        private static string GetNamespace(IModelElement root)
        {
            if (root.ElementInfo != null
                && root.ElementInfo.Namespace != null)
                return root.ElementInfo.Namespace;

            return null;
        }
        #endregion SerializeModelStatement

        #region predefined transformations
        /// <summary>
        /// The cache is built once, so FindPredefinedTransformation always returns the same objects
        /// that LocateSubTransformation hands to new executors. That is why a reference comparison
        /// identifies them.
        /// </summary>
        private static bool IsPredefinedTransformation(Transformation trx, string predefinedName)
        {
            // The predefined object itself, so a model transformation of the same name runs its own statements.
            return trx == FindPredefinedTransformation(predefinedName);
        }

        /// <summary>
        /// Builds Clone(string inDir, string outDir) and Expand(string inDir, string outDir, object
        /// config) with no statements. Their behaviour lives in ExecuteClone and ExecuteExpand.
        /// </summary>
        private static IEnumerable<Transformation> GetPredefinedTransformations()
        {
            if (_predefinedTransformations == null)
            {
                // Clone Transformation
                _predefinedTransformations = new List<Transformation>();
                var parCloneInDir = new FormalParam { Name = "inDir", Type = new SimpleTypeRefExpression { TypeName = "string" } };
                var parCloneOutDir = new FormalParam { Name = "outDir", Type = new SimpleTypeRefExpression { TypeName = "string" } };
                var cloneTrx = new Transformation { Name = "Clone" };
                cloneTrx.FormalParams.Add(parCloneInDir);
                cloneTrx.FormalParams.Add(parCloneOutDir);
                _predefinedTransformations.Add(cloneTrx);

                // Expand Transformation
                var parExpandInDir = new FormalParam { Name = "inDir", Type = new SimpleTypeRefExpression { TypeName = "string" } };
                var parExpandOutDir = new FormalParam { Name = "outDir", Type = new SimpleTypeRefExpression { TypeName = "string" } };
                var parConfig = new FormalParam { Name = "config", Type = new SimpleTypeRefExpression { TypeName = "object" } };
                var expandTrx = new Transformation { Name = "Expand" };
                expandTrx.FormalParams.Add(parExpandInDir);
                expandTrx.FormalParams.Add(parExpandOutDir);
                expandTrx.FormalParams.Add(parConfig);
                _predefinedTransformations.Add(expandTrx);
            }

            return _predefinedTransformations;
        }

        /// <summary>
        /// Exact, case-sensitive name match. Returns null for any name other than Clone or Expand.
        /// </summary>
        private static Transformation FindPredefinedTransformation(string trxName)
        {
            foreach (Transformation predfTrx in GetPredefinedTransformations())
            {
                if (trxName == predfTrx.Name)
                    return predfTrx;
            }
            return null;
        }
        #endregion predefined transformations

        #region EvaluateExpression
        /// <summary>
        /// Tries expression kinds in a fixed order and returns at the first match: literals,
        /// template and templated strings, variables, model names, variable property paths, M2M
        /// calls and relational operators. A bare identifier that names a variable wins over a
        /// model element of the same name, because the variable check comes first. Anything
        /// unmatched throws "Unresolved expression".
        /// </summary>
        private object EvaluateExpression(Expression expression)
        {
            // string literal
            var sLiteral = expression as StringLiteral;
            if (sLiteral != null)
            {
                string sVal = sLiteral.Value;
                if (string.IsNullOrEmpty(sVal)) return string.Empty;

                // Escapes for backslash, dollar, double quote and less-than are undone in that
                // order. Because the double backslash is reduced first, the three characters \\$
                // become \$ and then a plain $.
                return sVal.Replace("\\\\", "\\")
                           .Replace("\\$", "$")
                           .Replace("\\\"", "\"")
                           .Replace("\\<", "<");
            }


            // bool literal
            var boolLiteral = expression as BoolLiteral;
            if (boolLiteral != null) 
                return boolLiteral.Value;
            // int literal
            var iLiteral = expression as NumericLiteral;
            // Number literals always come back as decimal, whatever their declared type. This is
            // why ValueIsAsignable accepts decimal for int and long.
            if (iLiteral != null) 
                return iLiteral.DecimalValue;

            // template-literal (formatting functions)
            var stLiteral = expression as TemplateExpression;
            // The inner expression is evaluated first and then formatted by its modifiers.
            if (stLiteral != null)
                return ApplyStModifiersTo(EvaluateExpression(stLiteral.Expression), stLiteral.Modifiers);

            // string expression with chunks
            var templatedStr = expression as TemplatedStringExpresion;
            if (templatedStr != null)
            {
                var sb = new StringBuilder(256);
                // Chunks that are null or evaluate to something other than a string add nothing,
                // so a number or Instance chunk vanishes. An empty chunk list gives "".
                foreach (var chExp in templatedStr.Chunks)
                {
                    if (chExp != null)
                    {
                        var evalExp = EvaluateExpression(chExp) as string;
                        if (evalExp != null)
                            sb.Append(evalExp);
                    }
                }
                return sb.ToString();
            }

            // variable substitution (symbol must already exist)
            var terminal = expression as TerminalExpression;
            // A terminal reads a variable only when it names a symbol. Otherwise it falls through
            // to the model lookup below, since IsDottedId accepts any terminal.
            if (terminal != null && _symbolTable.ContainsKey(terminal.Value))
            {
                return _symbolTable[terminal.Value].Value;
            }


            // a dotted id ? - locate it first in ns/modelspace
            if (IsDottedId(expression))
            {
                // The full dotted text is resolved from the expression's own position, so the
                // namespaces searched depend on where it sits. Zero matches fall through to the
                // variable-property case; more than one is an error.
                var dotted = LocateModelElement(expression.FullText, expression);
                if (dotted != null && dotted.Count != 0)
                {
                    if (dotted.Count == 1)
                        return dotted[0];
                    throw new TrxRuntimeException("Ambiguous reference {0}.", expression.FullText);
                }
            }

            // check if candidate is variable and rest is a property 
            var dotIdExpression = expression as DotIdExpression;
            if (dotIdExpression != null)
            {
                var varExp = dotIdExpression.Left as TerminalExpression;
                var candidateProp = GetCandidateProperty(dotIdExpression.Right);
                var propExp = dotIdExpression.Right;

                // For x.a.b where x is a variable, only the first property's type is recorded: the
                // type of a within x's declared type. The path a.b is then walked on x's value.
                if (varExp != null && candidateProp != null && _symbolTable.ContainsKey(varExp.Value))
                {
                    Symbol symbol = _symbolTable[varExp.Value];
                    var typeofprop = GetTypeOfPropertyInType(candidateProp, symbol.Type, expression);

                    // Assigning Type changes the parsed expression node itself.
                    // ValueOfDeclaredType and ResolveComparerOperator later read it to convert or
                    // compare the value.
                    dotIdExpression.Type = typeofprop;

                    var varValue = symbol.Value;
                    return EvaluateExpressionOn(varValue, propExp);
                }
            }


            // a TransformationCallExpression was found -> M2M, for now
            var trxCallExp = expression as TransformationCallExpression;
            // Only M2M transformations produce a value here. A single match of another kind falls
            // through to the later checks. Any count other than one throws.
            if (trxCallExp != null)
            {
                // uhhh - well... parser tells us its M2M only
                var trxCalRes = LocateModelElement(trxCallExp.Statement.TrxName, trxCallExp);
                if (trxCalRes.Count == 1)
                {
                    var m2mTrx = trxCalRes[0] as ITransformationDef;
                    if (m2mTrx is M2MTransformation)
                    {
                        return ExecuteM2MTransformation((M2MTransformation)m2mTrx, trxCallExp.Statement.Parameters);
                    }
                }
                else
                    throw new TrxRuntimeException("Unresolved TransformationCall: '{0}' at {1}", expression.FullText, expression.Span.ToString());
            }


            // a relational-op ?
            var relExp = expression as RelationalExpression;
            if (relExp != null)
            {
                // evaluate each side.
                object leftValue = null, rightValue = null;

                // Each side is evaluated and converted by its declared type. A missing side stays
                // null. The ! operator reads only the left value.
                if (relExp.Left != null)
                    leftValue = ValueOfDeclaredType(relExp.Left, EvaluateExpression(relExp.Left));

                if (relExp.Right != null)
                    rightValue = ValueOfDeclaredType(relExp.Right, EvaluateExpression(relExp.Right));


                // The result is a nullable bool. Null comes from an ordering operator applied to
                // two bool-like values.
                return ResolveRelationalOperator(relExp, relExp.Operator, leftValue, rightValue);
            }



            throw new TrxRuntimeException("Unresolved expression: '{0}' at {1}", expression.FullText, expression.Span.ToString());
        }

        /// <summary>
        /// A property gives its literal's text; where the expression is declared bool or a number,
        /// that text is read as the declared value.
        /// </summary>
        private static object ValueOfDeclaredType(Expression exp, object value)
        {
            // Values that are not strings pass through unchanged, including decimals from number
            // literals.
            if (!(value is string))
                return value;
            // For bool, text other than true or false in any letter case becomes null.
            if (exp.Type == "bool")
                return ConvertToBoolIfPossible(value);
            // Conversion uses the invariant culture, so "2.50" gives 2.50. Text that is not a
            // number throws FormatException.
            if (exp.Type == "int" || exp.Type == "long" || exp.Type == "decimal")
                return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            return value;
        }

        /// <summary>
        /// ! gives true for false or null and false for true. Any other value gives false: !"abc"
        /// is false and !null is true.
        /// </summary>
        private static bool? ResolveRelationalOperator(RelationalExpression exp, string op, object leftValue, object rightValue)
        {
            if (op == "!")
            {
                
                if (leftValue != null && leftValue is bool)
                    return !((bool)(leftValue));
                if (leftValue == null)
                    return true;
                return false;
            }


            if ((op == "==") || (op=="!=") || (op=="<") || (op==">") || (op=="<=") || (op==">="))
            {
                return ResolveComparerOperator(exp, op, leftValue, rightValue);
            }

            if ((op == "&&") || (op == "||"))
            {
                return ResolveLogicalOperator(exp, op, leftValue, rightValue);
            }

            throw new TrxRuntimeException("Undefined operator: '{0}' at {1}", op, exp.Span.ToString());
        }

        /// <summary>
        /// The caller has already evaluated both operands, so &amp;&amp; and || skip no evaluation;
        /// they only combine the two truth values.
        /// </summary>
        private static bool ResolveLogicalOperator(RelationalExpression exp, string op, object leftValue, object rightValue)
        {
            var leftValBool = ConvertObjectToBool(leftValue);

            if (op == "&&")
            {
                return leftValBool && ConvertObjectToBool(rightValue);
            }
            else if (op == "||")
            {
                if (leftValBool) return true;

                return ConvertObjectToBool(rightValue);
            }

            throw new TrxRuntimeException("Undefined operator: '{0}' at {1}", op, exp.Span.ToString());
        }

        /// <summary>
        /// Non-bool values count as true when not null. Unlike ValueOfDeclaredType, the string
        /// "false" is true here because it is not null.
        /// </summary>
        private static bool ConvertObjectToBool(object value)
        {
            bool boolValue;
            if (value is bool)
                boolValue = (bool)value;
            else
                boolValue = (value != null);
            return boolValue;
        }

        /// <summary>
        /// A null on either side makes every comparison false, including == between two nulls and
        /// != against null.
        /// </summary>
        private static bool? ResolveComparerOperator(RelationalExpression exp, string oper, object leftValue, object rightValue)
        {
            // undefined result as soon as some value is null
            if (leftValue == null || rightValue == null)
                return false;

            // Bool-like values, either a bool or the text true or false in any case, are compared
            // as bools first. "True" == true gives true, and < on them gives null.
            var iLeftVal = ConvertToBoolIfPossible(leftValue);
            var iRightVal = ConvertToBoolIfPossible(rightValue);

            if (iLeftVal != null && iRightVal != null)
            {
                return ResolveComparerOperatorBool(oper, iLeftVal.Value, iRightVal.Value);
            }

            // a enum item pairs ?
            var eLeft = leftValue as EnumItem;
            var eRight = rightValue as EnumItem;
            // Two enum items compare by key.
            if (eLeft != null && eRight != null && (oper == "==" || oper == "!="))
                return eLeft.Key.Equals(eRight.Key) == (oper == "==");


            // evaluate string comparison
            if (exp.Left.Type == "string" || (leftValue is String))
            {
                string strLeftVal = Convert.ToString(leftValue);
                string strRightVal = Convert.ToString(rightValue);

                // An empty left string equals only an empty right string, and ordering operators
                // then give false. Non-empty strings use ordinal Equals but culture-sensitive
                // CompareTo, so < and > follow the current culture's ordering.
                if (string.IsNullOrEmpty(strLeftVal))
                    return (oper == "!=") ? (bool?)!string.IsNullOrEmpty(strRightVal) : ((oper == "==") ? (bool?)string.IsNullOrEmpty(strRightVal) : false);

                if (oper == "==")
                    return strLeftVal.Equals(strRightVal);
                else if (oper == "!=")
                    return !strLeftVal.Equals(strRightVal);
                else if (oper == "<")
                    return strLeftVal.CompareTo(strRightVal) < 0;
                else if (oper == ">")
                    return strLeftVal.CompareTo(strRightVal) > 0;
                else if (oper == "<=")
                    return strLeftVal.CompareTo(strRightVal) <= 0;
                else if (oper == ">=")
                    return strLeftVal.CompareTo(strRightVal) >= 0;
            }
            // evaluate boolean expression
            else if (exp.Left.Type == "bool")
            {
                // Reached when the left side is declared bool but its value is neither a bool nor
                // a string, for example a decimal. Convert.ToBoolean reads a decimal as true when
                // it is non-zero.
                bool bLeftVal = Convert.ToBoolean(leftValue);
                bool bRightVal = Convert.ToBoolean(rightValue);

                if (oper == "==")
                    return bLeftVal == bRightVal;
                if (oper == "!=")
                    return !(bLeftVal == bRightVal);
                throw new TrxRuntimeException("Operator {0} can not be used with a boolean expression: '{1}'", oper, exp.Span.ToString());
            }
            // evaluate numeric expression
            else if ((exp.Left.Type == "int" || exp.Left.Type == "long" || exp.Left.Type == "decimal"))
            {
                // Both sides become decimal. For a string operand Convert.ToDecimal uses the
                // current culture, so a decimal left side and a right-side text "3" compare as
                // numbers.
                decimal decLeftVal = Convert.ToDecimal(leftValue);
                decimal decRightVal = Convert.ToDecimal(rightValue);

                if (oper == "==")
                    return decLeftVal == decRightVal;
                else if (oper == "!=")
                    return decLeftVal != decRightVal;
                else if (oper == "<")
                    return decLeftVal < decRightVal;
                else if (oper == ">")
                    return decLeftVal > decRightVal;
                else if (oper == "<=")
                    return decLeftVal <= decRightVal;
                else if (oper == ">=")
                    return decLeftVal >= decRightVal;
            }

            // Reached for declared types not listed above, such as a model type on the left with
            // no enum pair.
            throw new TrxRuntimeException("Unsupported type {0} for operator: '{1}' at {2}", exp.Left.Type, oper, exp.Span.ToString());
        }

        /// <summary>
        /// Ordering has no meaning for bools, so &lt;, &gt;, &lt;= and &gt;= give null.
        /// IfStatementExecute and ConvertObjectToBool both treat that null as false.
        /// </summary>
        private static bool? ResolveComparerOperatorBool(string oper, bool left, bool right)
        {
            if (oper == "==")
                return (left == right);
            else if (oper == "!=")
                return !(left == right);
            else if (oper == "<")
                return null;
            else if (oper == ">")
                return null;
            else if (oper == "<=")
                return null;
            else if (oper == ">=")
                return null;
            return null;
        }

        /// <summary>
        /// Case-insensitive: "TRUE" gives true, "yes" gives null, and any value that is neither a
        /// string nor a bool gives null.
        /// </summary>
        private static bool? ConvertToBoolIfPossible(object value)
        {
            if (value is bool)
                return (bool)value;
            else
            {
                if (value is string)
                {
                    var strVal = (string)value;
                    if ("true" == strVal.ToLowerInvariant())
                        return true;
                    if ("false" == strVal.ToLowerInvariant())
                        return false;
                }
            }

            return null;
        }

        /// <summary>
        /// Only the first "format" modifier applies, and it returns at once. Other modifier names
        /// are ignored; with no match the value comes back unformatted.
        /// </summary>
        private static object ApplyStModifiersTo(object result, ICollection<EvaluatorModifier> modifiers)
        {
            if (modifiers.Count == 0)
                return result;

            foreach (var mod in modifiers)
            {
                // format
                if (mod.Modifier.Equals("format"))
                {
                    return StringUtilRenderer.Instance.Render(result, mod.Value.FullText);
                }
            }

            return result;
        }

        /// <summary>
        /// Finds the first property with the given name, case-sensitive, and returns in priority
        /// order: the expression's source text, the nested instance list, or the resolved
        /// references. Literals come back as text, which ValueOfDeclaredType converts later. The
        /// first reference decides the kind: if it resolves to an Instance, all are resolved as
        /// instances, otherwise all as enum items.
        /// </summary>
        private object GetValueOfProperty(Instance ins, string property)
        {
            foreach (var propVal in ins.Properties)
            {
                if (propVal.Name.Equals(property))
                {
                    if (propVal.Expression != null) return propVal.Expression.FullText;
                    if (propVal.Instances.Count > 0) return propVal.Instances;
                    if (propVal.Refs.Count > 0)
                    {
                        if (IsInstance(propVal.Refs.First(), ins))
                        {
                            var instanceResolvedRefs = ResolveInstanceRefs(propVal, ins);
                            // A single resolved reference is unwrapped to the element itself;
                            // several stay a list.
                            if (instanceResolvedRefs.Count == 1) return instanceResolvedRefs[0];
                            return instanceResolvedRefs;
                        }
                        var enumResolvedRefs = ResolveEnumItemRefs(propVal, ins);
                        if (enumResolvedRefs.Count == 1) return enumResolvedRefs[0];
                        return enumResolvedRefs;
                    }
                    // A property with no expression, instances or references gives null, the same
                    // as a missing property.
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// True only when the reference resolves to exactly one element and that element is an
        /// Instance. The lookup uses fromPoint's namespaces.
        /// </summary>
        private bool IsInstance(IValueRef iValueRef, Instance fromPoint)
        {
            var resolvedInstance = LocateModelElement(iValueRef.Ref, fromPoint);
            if (resolvedInstance != null && resolvedInstance.Count == 1 && resolvedInstance[0] is Instance)
                return true;
            return false;
        }

        /// <summary>
        /// Each reference must resolve to exactly one element. The cast assumes every reference
        /// resolves to an Instance, like the first one that IsInstance checked.
        /// </summary>
        private IList<Instance> ResolveInstanceRefs(IPropertyValue propVal, Instance fromPoint)
        {
            var resolvedValues = new List<Instance>();
            foreach (var evReference in propVal.Refs)
            {
                var resolvedInstance = LocateModelElement(evReference.Ref, fromPoint);
                if (resolvedInstance != null && resolvedInstance.Count == 1)
                    resolvedValues.Add((Instance)resolvedInstance[0]);
                else
                    throw new TrxRuntimeException("Unresolved reference {0} at {1}", evReference.Ref, fromPoint.SourceLocation);
            }

            return resolvedValues;
        }

        /// <summary>
        /// Same resolution as ResolveInstanceRefs, but every single match is cast to EnumItem.
        /// </summary>
        private IList<EnumItem> ResolveEnumItemRefs(IPropertyValue propVal, Instance fromPoint)
        {
            var resolvedValues = new List<EnumItem>();
            foreach (var evReference in propVal.Refs)
            {
                var resolvedEnum = LocateModelElement(evReference.Ref, fromPoint);
                if (resolvedEnum != null && resolvedEnum.Count == 1)
                    resolvedValues.Add((EnumItem)resolvedEnum[0]);
                else
                    throw new TrxRuntimeException("Unresolved reference {0} at {1}", evReference.Ref, fromPoint.SourceLocation);
            }

            return resolvedValues;
        }

        /// <summary>
        /// Walks a property path one step at a time. A terminal reads that property from the
        /// current instance; a dotted step reads the left property and recurses on the rest. A list
        /// of instances is narrowed to its first item, so an empty list throws
        /// ArgumentOutOfRangeException. Any other value, such as a string or null, ends the walk
        /// with null.
        /// </summary>
        private object EvaluateExpressionOn(object objectRoot, Expression expRest)
        {
            var insRoot = objectRoot as Instance;
            if (insRoot == null && objectRoot is IList<Instance>)
                insRoot = ((IList<Instance>)(objectRoot))[0];

            if (insRoot != null)
            {
                var terminal = (expRest as TerminalExpression);
                if (terminal != null)
                {
                    var property = terminal.Value;
                    return GetValueOfProperty(insRoot, property);
                }

                var dom = (expRest as DotIdExpression);
                if (dom != null)
                {
                    // resolve element property
                    var left = dom.Left as TerminalExpression;
                    if (left != null)
                    {
                        var property = left.Value;
                        var objOfAtt = GetValueOfProperty(insRoot, property);
                        return EvaluateExpressionOn(objOfAtt, dom.Right);
                    }
                    throw new TrxRuntimeException("TerminalExpression expected under DotIdExpression: '{0}' at {1}", dom.FullText, dom.Span.ToString());
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first name of a property path: "a" for both a and a.b. Anything else gives
        /// null.
        /// </summary>
        private static string GetCandidateProperty(Expression exp)
        {
            var term = exp as TerminalExpression;
            if (term != null)
                return term.Value;

            var dotted = exp as DotIdExpression;
            if (dotted != null)
            {
                var left = dotted.Left as TerminalExpression;
                if (left != null)
                {
                    return left.Value;
                }
                return null;
            }

            return null;
        }

        /// <summary>
        /// True for a single identifier or identifiers joined by dots, such as a.b.c. A literal or
        /// operator anywhere in the chain makes it false.
        /// </summary>
        private static bool IsDottedId(Expression expression)
        {
            if (expression == null) return false;

            // if Terminal then it must be an Id
            if (expression is TerminalExpression) return true;

            // for composite expression we evaluate sub-expressions
            var dom = expression as DotIdExpression;
            if (dom != null)
                return (IsDottedId(dom.Left) && IsDottedId(dom.Right));

            return false;
        }

        /// <summary>
        /// Always returns a new list, possibly empty, so callers may test Count without a null
        /// check.
        /// </summary>
        private IList<IModelElement> LocateModelElement(string id, IModelElement fromElement)
        {
            var searchInNamespaces = SearchNamespacesFor(fromElement);

            var resolvedItems = new List<IModelElement>();
            resolvedItems.AddRange(_resourceLocator.LocateModelElementByName<IModelElement>(id, searchInNamespaces));
            return resolvedItems;
        }

        /// <summary>
        /// Climbs from item through ParentElement to the root, after starting with the default
        /// namespace "". It collects enclosing namespace names and the namespace or using
        /// references of the containing files. Order follows the climb, innermost first, and
        /// duplicates are kept. Every element visited needs a non-null ElementInfo, which is read
        /// without a check.
        /// </summary>
        private static IList<string> SearchNamespacesFor(IModelElement item) 
        {
            var namespaces = new List<string>{""}; // always the null (default) namespace

            while (item != null)
            {
                var nsItem = item as NameSpace;
                var eFile = item as EssentialFile;
                var trxNsItem = item as Essential.Model.Trx.Namespace;
                var trx = item as TransformationFile;
                if (nsItem != null)
                {
                    namespaces.Add(nsItem.Name);
                }
                else if (eFile != null)
                {
                    foreach (var nRef in eFile.NamespaceReferences)
                        namespaces.Add(nRef.Namespace);
                }
                else if (trxNsItem != null)
                {
                    namespaces.Add(trxNsItem.Name);
                }
                else if (trx != null)
                {
                    foreach (var nRef in trx.UsingDeclarations)
                        namespaces.Add(nRef.Ref.FullText);
                }
                item = item.ElementInfo.ParentElement;
            }

            return namespaces;
        }

        /// <summary>
        /// Compares the target type text with the value's type name: the full type name for an
        /// Instance, otherwise the CLR short type name. "string" with "x" matches String ignoring
        /// case, "bool" with true passes the second rule, "decimal" with a literal matches Decimal,
        /// and "object" accepts anything. "int" with a string fails.
        /// </summary>
        private static bool ValueIsAsignable(string targetRefType, object value, IModelElement position)
        {
            // Null fits any target and is accepted before the target text is checked, even when
            // that text is empty.
            if (value == null)
                return true;

            string valueRefType;
            var instVal = value as Instance;
            valueRefType = (instVal != null) ? instVal.Type.FullTypeName : value.GetType().Name;

            if (string.IsNullOrEmpty(targetRefType))
                throw new TrxRuntimeException("Type undefined at {0}", position.Span.ToString());
            if (string.IsNullOrEmpty(valueRefType))
                throw new TrxRuntimeException("Type undefined at {0}", position.Span.ToString());

            // type bool, string, int, long, decimal
            if (targetRefType.Equals(valueRefType, StringComparison.OrdinalIgnoreCase))
                return true;
            // bool values are Boolean, and number literals evaluate to decimal
            if ((targetRefType == "bool" && value is bool) || ((targetRefType == "int" || targetRefType == "long") && value is decimal))
                return true;

            // get-out if forced object
            if (targetRefType.Equals("object"))
                return true;


            // not asignable
            return false;
        }

        /// <summary>
        /// Ordinal, case-sensitive comparison of the symbol's type text with the type expression's
        /// text.
        /// </summary>
        private static void CheckSymbolType(Symbol symbol, TypeExpression typeExpression)
        {
            if (symbol.Type.Equals(typeExpression.FullText, StringComparison.Ordinal))
                return;

            throw new TrxRuntimeException("Type mismatch in {0}. Expected type: {1} but found {2}."
                                                    , symbol.Name, symbol.Type, typeExpression.Span.ToString());
        }

        /// <summary>
        /// Uses the non-generic ICollection, so lists, arrays and Hashtables qualify. A Hashtable
        /// yields DictionaryEntry items.
        /// </summary>
        private static IEnumerable<object> GetEnumerableForCollection(object collection)
        {
            var iCollection = collection as ICollection;
            if (iCollection != null)
                return iCollection.Cast<object>();

            return new List<object>() { collection };
        }

        /// <summary>
        /// An empty list passes. For a non-empty list only item 0 is tested against the loop's
        /// declared type text; values that are not lists of Instances are not checked.
        /// </summary>
        private static void CheckCollectionExpression(object collection, ForeachStatement sts)
        {
            var refType = sts.Type.FullText;

            var iColl = collection as IList<Instance>;
            if (iColl != null)
            {
                if (iColl.Count == 0) return;

                var firstItem = iColl[0];
                if (!ValueIsAsignable(refType, firstItem, sts.CollectionExpression))
                    throw new TrxRuntimeException("Item in collection {0} not evaluable to {1} at {2}"
                                                , sts.CollectionExpression.FullText, refType, sts.CollectionExpression.Span.ToString());
            }
        }

        /// <summary>
        /// Primitive types have no properties and give null at once. Otherwise the first TypeDef
        /// found by name is expanded through GetCompositeType using its fully qualified name, and
        /// its member definitions are searched by exact name. A miss at any step gives null.
        /// </summary>
        private string GetTypeOfPropertyInType(string candidateProperty, string type, IModelElement fromItem)
        {
            if (IsPrimitiveType(type))
                return null;

            // get candidate type
            var foundTypeDef = _resourceLocator.LocateModelElementByName<TypeDef>(type, SearchNamespacesFor(fromItem));
            if (foundTypeDef.Count > 0)
            {
                var theTypeDef = _resourceLocator.GetCompositeType(foundTypeDef.First().ElementInfo.FullQualifiedName, true);
                foreach (var prop in theTypeDef.TypeDefinitions)
                {
                    if (prop.Name.Equals(candidateProperty))
                        return prop.Type.FullTypeName;
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Matches exact lowercase type names only. Any other text is treated as a type to look up.
        /// </summary>
        private static bool IsPrimitiveType(string leftType)
        {
            switch (leftType)
            {
                case "int":
                case "long":
                case "char":
                case "bool":
                case "date":
                case "time":
                case "string":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Arguments are evaluated in this executor's scope. An M2MTrxExecutor sharing the
        /// settings, locator and log then runs the model-to-model transformation, and its result
        /// becomes the value of the expression.
        /// </summary>
        private object ExecuteM2MTransformation(M2MTransformation trx, IEnumerable<Expression> callExp)
        {
            IList<object> actualParams = new List<object>();
            foreach (var expression in callExp)
            {
                var paramValue = EvaluateExpression(expression);
                actualParams.Add(paramValue);
            }

            M2MTrxExecutor executor = new M2MTrxExecutor(trx, _settings, _resourceLocator, _log, actualParams);
            return executor.Execute();
        }
        #endregion EvaluateExpression
    }
}
