/*
 * Validates and runs a model transformation found by its id, and reports progress to an output
 * service. TrxInterpreterSettings keeps its options in the keyed GenerationSettings store, and its
 * typed properties fall back to null, false or 0 when a key is absent. On TrxInterpreter, IsValid
 * must be read before Execute. IsValid looks up the transformation, checks that the number of
 * supplied parameters matches its formal parameters, and stores it in _trx. Execute then resets
 * the resource locator, loads user libraries, hands the work to TrxExecutor and logs the elapsed
 * time.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Essential.Core;
using Essential.Core.Services;
using Essential.Model.Trx;

namespace Essential.Runtime.TransformationInterpreter
{
    [Serializable]
    public class TrxInterpreterSettings : GenerationSettings
    {
        /// <summary>
        /// Keys under which each option is stored in the underlying settings dictionary; the
        /// properties below read and write only through them.
        /// </summary>
        private const string TRX_ID = "TRX_ID";
        private const string BASE_PROJECTDIR = "BASE_PROJECTDIR";
        private const string BASE_OUTPUTDIR = "BASE_OUTPUTDIR";
        private const string TRACE_INTERPRETER = "TRACE_INTERPRETER";
        private const string DEEP_LEVEL = "DEEP_LEVEL";
        private const string TRX_PARAMS = "TRX_PARAMS";

        public TrxInterpreterSettings()
        {
        }

        public string TransformationId
        {
            get
            {
                // An absent key gives null rather than an exception, and IsValid treats null the
                // same as an empty id.
                if (!ContainsKey(TRX_ID))
                    return null;
                return (string)this[TRX_ID];
            }
            set
            {
                this[TRX_ID] = value;
            }
        }

        public string BaseOutputDir
        {
            get
            {
                if (!ContainsKey(BASE_OUTPUTDIR))
                    return null;
                return (string)this[BASE_OUTPUTDIR];
            }
            set
            {
                this[BASE_OUTPUTDIR] = value;
            }
        }

        public string ProjectBasePath
        {
            get
            {
                if (!ContainsKey(BASE_PROJECTDIR))
                    return null;
                return (string)this[BASE_PROJECTDIR];
            }
            set
            {
                this[BASE_PROJECTDIR] = value;
            }
        }

        public bool Trace
        {
            get
            {
                if (!ContainsKey(TRACE_INTERPRETER))
                    return false;
                return (bool)this[TRACE_INTERPRETER];
            }
            set
            {
                this[TRACE_INTERPRETER] = value;
            }
        }

        public int DeepLevel
        {
            get
            {
                if (!ContainsKey(DEEP_LEVEL))
                    return 0;
                return (int)this[DEEP_LEVEL];
            }
            set
            {
                this[DEEP_LEVEL] = value;
            }
        }

        public IList<object> TransformationParameters
        {
            get
            {
                // Null here means no parameters, and TrxInterpreter.IsValid counts it as zero.
                if (!ContainsKey(TRX_PARAMS))
                    return null;

                return (IList<object>)this[TRX_PARAMS];
            }
            set
            {
                this[TRX_PARAMS] = value;
            }
        }

        /// <summary>
        /// Only the transformation id and output directory are required; without a project base
        /// path Execute loads no userEscapes.
        /// </summary>
        public bool IsValid()
        {
            if (String.IsNullOrEmpty(TransformationId))
                return false;
            if (String.IsNullOrEmpty(BaseOutputDir))
                return false;
            return true;
        }
    }

    /// <summary>
    /// Holds the located transformation in _trx between the IsValid check and Execute.
    /// </summary>
    public class TrxInterpreter : ITransformationContext
    {
        private readonly List<string> _errors = new List<string>();

        private readonly IOutputService _log;
        private readonly IResourceLocator _resourceLocator;

        /// <summary>
        /// Assigned only by the IsValid getter. Until that getter has returned true, this is null
        /// or left over from an earlier check, and Execute passes it to TrxExecutor as it is.
        /// </summary>
        private Transformation _trx;

        /// <summary>
        /// Replaced with a new manager on each Execute; being internal, code in this assembly can
        /// read it.
        /// </summary>
        internal UserEscape.ExternalLibraryManager LibraryManager;

        public TrxInterpreter(TrxInterpreterSettings settings, IOutputService logService, IResourceLocator resourceLocator)
        {
            Settings = settings;
            _log = logService;
            _resourceLocator = resourceLocator;
        }

        /// <summary>
        /// Both static properties only pass on the license state held by TrxExecutor.
        /// </summary>
        public static DateTime Expiration
        {
            get
            {
                return TrxExecutor.LicenseExpiration;
            }
        }

        public static Boolean Expired
        {
            get
            {
                return TrxExecutor.LicenseExpired;
            }
        }

        #region ITransformationContext Members

        public GenerationSettings Settings
        {
            get;
            set;
        }

        /// <summary>
        /// Is this context valid?
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Reading this property has side effects: it switches the log to the
                // transformation source, clears the log and may set _trx.
                _log.ActiveSource = EOutputMessageSource.Transformation;

                _log.Clear();
                var s = Settings as TrxInterpreterSettings;
                if (s != null && s.IsValid())
                {
                    // When several elements match the id, only the first one is used.
                    var trxs = _resourceLocator.LocateModelElement<Transformation>(s.TransformationId);

                    if (trxs == null || trxs.Count == 0)
                    {
                        _log.WriteLine(EOutputMessageSource.Transformation,
                                        "Transformation {0}() not found", s.TransformationId);
                        return false;
                    }

                    _trx = trxs[0];

                    // Example: a transformation with two formal parameters and a null parameter
                    // list gives 0 against 2, so validation fails with the unresolved-parameters
                    // message.
                    int paramCount = s.TransformationParameters == null ? 0 : s.TransformationParameters.Count;
                    int trxParamCount = _trx.FormalParams.Count();

                    if (trxParamCount != paramCount)
                    {
                        _log.WriteLine(EOutputMessageSource.Transformation,
                                        "Transformation {0}() has unresolved input parameters. Recieved {1}. Expected {2}",
                            s.TransformationId, paramCount, trxParamCount);
                        return false;
                    }

                    return true;
                }
                return false;
            }
        }

        public bool Execute()
        {
            var start = DateTime.Now;

            // Sequences and derived models are reset before the run so each execution starts from
            // the same locator state, and derived models are cleared again at the end.
            this._resourceLocator.ResetSequences();
            this._resourceLocator.ClearAllDerivedModels();

            // This is a direct cast, so Settings of any other GenerationSettings type throws
            // InvalidCastException here.
            TrxInterpreterSettings options = (TrxInterpreterSettings)Settings;

            // The executor is built before the libraries are loaded, but it only runs after the
            // load below.
            var trexec = new TrxExecutor(_trx, options, _resourceLocator, this._log, options.TransformationParameters);

            _log.WriteLine(EOutputMessageSource.Transformation, "Output base directory: {0}", options.BaseOutputDir);

            //! Load external libraries before anything else
            LibraryManager = new UserEscape.ExternalLibraryManager();
            // Libraries are loaded from a userEscapes folder under the project base path, if any.
            if (!String.IsNullOrEmpty(options.ProjectBasePath))
                LibraryManager.ScanAdnLoadLibrariesFromDirectory(Path.Combine(options.ProjectBasePath, "userEscapes"));

            bool result = trexec.Execute();

            TimeSpan total = DateTime.Now.Subtract(start);
            // The cast truncates to whole milliseconds; for example, 1.2349 seconds is logged as
            // 1234 ms.
            _log.WriteLine(EOutputMessageSource.Transformation, "Transformed in {0} ms.", (int)total.TotalMilliseconds);
            _log.ScrollToEnd();
            // Reached only when trexec.Execute returns; if it throws, this cleanup and the timing
            // log are skipped.
            this._resourceLocator.ClearAllDerivedModels();
            return result;
        }

        public void Log(string format, params object[] args)
        {
            _log.WriteLine(EOutputMessageSource.Transformation, format, args);
        }

        #endregion ITransformationContext Members

        public void ReportErrors()
        {
            // Brings the log into focus, then writes each message in _errors in insertion order.
            this._log.Focus();
            foreach (string error in _errors)
            {
                this._log.WriteLine(EOutputMessageSource.Transformation, error);
            }
        }
    }
}
