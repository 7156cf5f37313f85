namespace Essential.Core
{
    /// <summary>
    /// Level of error that can occur in a build of grammar
    /// </summary>
    public enum ErrorLevel
    {
        /// <summary>
        /// Being first, Error is the default for any ErrorInformation whose Level is never set.
        /// </summary>
        Error,
        Warning,
        DeprecationWarning,
        Message,
    }
}
