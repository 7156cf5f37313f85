/*
 * Collects build diagnostics into three lists: Errors, Warnings and Messages. Each entry point
 * builds or receives an ErrorInformation, adds it to the list chosen by its level, and then calls
 * InvokeOnError. InvokeOnError applies the warning filters and hands the item to the virtual
 * OnError under a lock. Subclasses react to diagnostics by overriding OnError, and Standard
 * supplies one shared instance created on first read.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Essential.Core
{
	public class PegErrorReporter : IErrorReporter
	{
		#region Constructors
		public PegErrorReporter()
		{
		}
		#endregion

		#region Public methods
		public static IErrorReporter Standard
		{
			get 
			{
				if (_standard == null)
				{
					_standard = new PegErrorReporter();
				}
				return _standard;
			}
		}

		private void InvokeOnError(ErrorInformation errorInformation)
		{
			// Filtering runs after the item is already stored, so an ignored warning stays in
			// Warnings and a promoted one stays there too, now with Level Error. Only Level
			// Warning is filtered; DeprecationWarning passes through unchanged.
			if (errorInformation.Level == ErrorLevel.Warning)
			{
                // Ignore unwanted warnings
				if (WarningsToIgnore != null && WarningsToIgnore.Contains(errorInformation.Code))
				{
					return;
				}

                // Treat warnings as Errors
                if (TreatWarningsAsErrors || (WarningsToTreatAsErrors != null && WarningsToTreatAsErrors.Contains(errorInformation.Code)))
				{
					errorInformation.Level = ErrorLevel.Error;
				}
			}
			// The lock serializes OnError calls on this instance, so an override need not guard
			// its own state against concurrent reports.
			lock (syncRoot)
			{
				OnError(errorInformation);
			}
		}
		#endregion

		#region Properties
		public string FirstErrorMessage
		{
			get
			{
				if (Errors.Count > 0)
				{
					return String.Format("<{0},{1}>{2}:{3}", Errors[0].LineNumber, Errors[0].ColumnNumber, "ERROR", Errors[0].Message);
				}
				return String.Empty;
			}
		}

		public IList<ErrorInformation> Errors
		{
			get { return _errors; }
		}

		public IList<ErrorInformation> Warnings
		{
			get { return _warnings; }
		}

		public IList<ErrorInformation> Messages
		{
			get { return _messages; }
		}
		#endregion

		#region Public methods
		public virtual void Clear()
		{
			_errors.Clear();
			_warnings.Clear();
		}

		public void Error(SourceLocation sourceLocation, string format, params string[] arguments)
		{
			// Level is not set, so it keeps the enum default, ErrorLevel.Error, which is the first
			// member. The format is stored unformatted alongside its arguments.
			var err = new ErrorInformation
			          	{
			          		Location = sourceLocation,
			          		Message = format,
			          		Arguments = arguments
			          	};
			_errors.Add(err);
			InvokeOnError(err);
		}

		public void Error(string format, params string[] arguments)
		{
			Error(null, format, arguments);
		}

		public void Message(string format, params object[] arguments)
		{
			var msg = new ErrorInformation
			          	{
			          		Level = ErrorLevel.Message,
			          		Message = format,
			          		Arguments = arguments
			          	};
			_messages.Add(msg);
			InvokeOnError(msg);
		}

		public void Report(SourceLocation location, ErrorInformation errorInfo)
		{
			errorInfo.Location = location;
			Report(errorInfo);
		}

		public void Report(ErrorInformation errorInfo)
		{
			// DeprecationWarning and Message both go to Messages. Routing uses the level as given,
			// before InvokeOnError may promote a warning.
			if (errorInfo.Level == ErrorLevel.Error)
			{
				_errors.Add(errorInfo);
			}
			else if (errorInfo.Level == ErrorLevel.Warning)
			{
				_warnings.Add(errorInfo);
			}
			else
			{
				_messages.Add(errorInfo);
			}
			InvokeOnError(errorInfo);
		}

		public void Warning(SourceLocation sourceLocation, string format, params string[] arguments)
		{
			var warn = new ErrorInformation
			           	{
			           		Level = ErrorLevel.Warning,
			           		Location = sourceLocation,
			           		Message = format,
			           		Arguments = arguments
			           	};
			_warnings.Add(warn);
			InvokeOnError(warn);
		}

		public void Warning(string format, params string[] arguments)
		{
			Warning(null, format, arguments);
		}
		#endregion
		#region Optional extra Parameters
		/// <summary>
		/// DeprecationWarningCount and HasDeprecationWarnings are plain values set by callers; no
		/// method here updates them.
		/// </summary>
		public int DeprecationWarningCount { get; set; }
		public int ErrorCount
		{
			get { return _errors.Count; }
		}
		public string ErrorPrefix { get; set; }
		public bool HasDeprecationWarnings { get; set; }
		public bool HasErrors
		{
			get { return _errors.Count > 0;}
		}

		public bool HasMessages
		{
			get { return _messages.Count > 0; }
		}
		public bool HasWarnings
		{
			get { return _warnings.Count > 0; } 
		}

		public int MessageCount
		{
			get { return _messages.Count; }
		}

		public string SenderName { get; set; }
		public bool TreatWarningsAsErrors { get; set; }
		public int WarningCount
		{
			get { return _warnings.Count; }
		}
			
		/// <summary>
		/// A null list in either property means no code is ignored or promoted, while
		/// TreatWarningsAsErrors promotes every warning that was not ignored.
		/// </summary>
		public IList<int> WarningsToIgnore { get; set; }
		public IList<int> WarningsToTreatAsErrors { get; set; }
		#endregion

		#region Private fields

		private readonly IList<ErrorInformation> _errors = new List<ErrorInformation>();
		private readonly IList<ErrorInformation> _warnings = new List<ErrorInformation>();
		private readonly IList<ErrorInformation> _messages = new List<ErrorInformation>();
		private static IErrorReporter _standard;
		private object syncRoot = new object();
		#endregion

		protected virtual void OnError(ErrorInformation errorInformation)
		{
		}
	}
}
