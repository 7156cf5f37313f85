using System;
using System.Globalization;

namespace Essential.Runtime
{
    /// <summary>
    /// Formats a value for the format modifier of templated strings: upper, lower and cap for
    /// text; any other format is handed to an IFormattable value.
    /// </summary>
    public class StringUtilRenderer
    {
        private static readonly StringUtilRenderer _instance = new StringUtilRenderer();

        public static StringUtilRenderer Instance
        {
            get { return _instance; }
        }

        public string Render(object value, string formatName)
        {
            if (value == null)
                return null;

            var text = value.ToString();
            switch (formatName)
            {
                case "upper":
                    return text.ToUpperInvariant();
                case "lower":
                    return text.ToLowerInvariant();
                case "cap":
                    return text.Length == 0 ? text : Char.ToUpperInvariant(text[0]) + text.Substring(1);
            }

            var formattable = value as IFormattable;
            return formattable != null ? formattable.ToString(formatName, CultureInfo.InvariantCulture) : text;
        }
    }
}
