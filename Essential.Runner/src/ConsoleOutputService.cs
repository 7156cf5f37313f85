/*
 * Sends the host's output to the console. Both WriteLine overloads print to standard output
 * whatever the source. Focus, Clear and ScrollToEnd do nothing.
 */
using System;
using Essential.Core.Services;

namespace Essential.Runner
{
    /// <summary>
    /// The host's output window: every channel is written to the console.
    /// </summary>
    public class ConsoleOutputService : IOutputService
    {
        /// <summary>
        /// The value is only stored; neither WriteLine reads it.
        /// </summary>
        public EOutputMessageSource ActiveSource { get; set; }

        public void Focus()
        {
        }

        public void Clear()
        {
        }

        public void ScrollToEnd()
        {
        }

        public void WriteLine(EOutputMessageSource source, string data)
        {
            Console.WriteLine(data);
        }

        public void WriteLine(EOutputMessageSource source, string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }
    }
}
