namespace Essential.Core
{
    /// <summary>
    /// A wrapper that defines a unique location in the input files or strings
    /// </summary>
    public class SourceLocation
    {
        #region Constructors
        /// <summary>
        /// FileName may be null; nothing checks it.
        /// </summary>
        public SourceLocation(SourceSpan span, string filename)
        {
            FileName = filename;
            Span = span;
        }

        #endregion

        #region Properties
        public string FileName { get; set; }
        public SourceSpan Span { get; set; }
        #endregion
    }
}
