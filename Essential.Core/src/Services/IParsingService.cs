using System;

namespace Essential.Core.Services
{
    /// <summary>
    /// Turns text into models, either from editor content or from a file on disk.
    /// </summary>
    public interface IParsingService
    {
        /// <summary>
        /// Parses the model from the text content from the input editor
        /// </summary>
        /// <param name="file">The file name</param>
        /// <param name="content">The text content from the current editing file</param>
        /// <param name="editorService">The reference to the editor service</param>
        /// <returns>A reference to an Essential.Core.IModel instance</returns>
        IModel Parse(String file, String content, IEditorService editorService);

        /// <summary>
        /// Parses the model from a file on the disk. Do not utilize the Project Manager content service.        
        /// </summary>
        /// <param name="file">The full qualified file name</param>
        /// <param name="errorReporter">The reference to the Essential.Core.IErrorReporter instance</param>
        /// <returns>A reference to an Essential.Core.IModel instance</returns>
        IModel Parse(String file, IErrorReporter errorReporter);

        /// <summary>
        /// Discards parser state that was kept between calls.
        /// </summary>
        void Clear();
    }
}
