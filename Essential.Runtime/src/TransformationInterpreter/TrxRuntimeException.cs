/*
 * Exception raised while running a transformation, with the standard constructors and
 * serialization support. The params overload formats its message with the invariant culture and
 * also writes it to debug output.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;
using System.Globalization;

namespace Essential.Runtime.TransformationInterpreter
{
    [Serializable]
    public class TrxRuntimeException : Exception
    {
        public TrxRuntimeException()
        {
        }

        protected TrxRuntimeException(
          SerializationInfo info,
          StreamingContext context)
            : base(info, context)
        {
        }

        public TrxRuntimeException(string message)
            : base(message)
        {
        }

        public TrxRuntimeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// A single string argument binds to the message constructor, and a string with an
        /// Exception binds to the inner-exception one, so only calls with format arguments reach
        /// this constructor.
        /// </summary>
        public TrxRuntimeException(string format, params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, format, args))
        {
            Debug.WriteLine(this.Message);
        }

    }
}
