using System;
using System.Runtime.Serialization;
using System.Globalization;

namespace Essential.Runtime
{
    /// <summary>
    /// Raised by the runtime outside a single transformation statement; the message is formatted
    /// like TrxRuntimeException's.
    /// </summary>
    [Serializable]
    public class EssentialRuntimeException : Exception
    {
        public EssentialRuntimeException()
        {
        }

        protected EssentialRuntimeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public EssentialRuntimeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public EssentialRuntimeException(string format, params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, format, args))
        {
        }
    }
}
