/*
 * Output-window contract: writes lines tagged with their source, clears, focuses, scrolls to the
 * end, and tracks an active source.
 */
using System;

namespace Essential.Core.Services
{
    public interface IOutputService
	{
        void Focus();

        void Clear();

        void WriteLine(EOutputMessageSource source, String data);

        void WriteLine(EOutputMessageSource source, String format, params Object[] args);

        EOutputMessageSource ActiveSource { get; set; }

        void ScrollToEnd();
    }
}
