using System;

namespace Essential.Core.Services
{
    /// <summary>
    /// Fills the error list from exceptions or from formatted ErrorInformation records.
    /// </summary>
    public interface IErrorListService
    {
        void ShowError(Exception ex);

        void Clear();

        /// <summary>
        /// Reports an error to the error list. The reporter should be formatted
        /// with the use of the ErrorInformation class.
        /// </summary>
        /// <param name="errorInformation">The error information.</param>
        void ReportError(ErrorInformation errorInformation);
    }
}
