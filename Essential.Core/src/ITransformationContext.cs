/*
 * Transformation run contract: a validity check, an Execute call that returns a bool, error
 * reporting and formatted logging.
 */
using System;

namespace Essential.Core
{
    public interface ITransformationContext
	{
		bool IsValid { get; }

		bool Execute();

		void ReportErrors();

		void Log(String format, params Object[] args);
	}
}
