using System;

namespace Essential.Core.Services
{
    /// <summary>
    /// Interface used to integrate the client program with a new editor window.
    /// </summary>
    public interface IEditorService
    {
        /// <summary>
        /// Raised when the underlying edit buffer has changed.
        /// </summary>
        event EventHandler IsDirtyChanged;

        /// <summary>
        /// Opens an editor document from a file.
        /// </summary>
        /// <param name="filePath">The file to open.</param>
        void OpenFile(String filePath);

        /// <summary>
        /// Shuts a document file. If the document is dirty, the user will
        /// be asked for save confirmations.
        /// </summary>
        /// <returns>True on success or false if the document shutdown failed.</returns>
        bool CloseEditor();

        /// <summary>
        /// Triggers a save dialog to let the user save the current document.
        /// </summary>
        void SaveFile();

        /// <summary>
        /// The current editor, or null.
        /// </summary>
        Object Editor { get; }

        /// <summary>
        /// The file path of the current document.
        /// </summary>
        String FilePath { get; set; }

        /// <summary>
        /// Determines if the underlying text is dirty.
        /// </summary>
        bool IsDirty { get; }

        /// <summary>
        /// The current contentfor the current document.
        /// </summary>
        String Content { get; set; }

        /// <summary>
        /// Cuts a selected text.
        /// </summary>    
        void Cut();

        /// <summary>
        /// Copies a selected text.
        /// </summary>       
        void Copy();

        /// <summary>
        /// Pastes text from the clip board.
        /// </summary>
        void Paste();

        /// <summary>
        /// Selects the source text covered by the element's Span.
        /// </summary>
        void SelectText(IModelElement modelElement);

        /// <summary>
        /// Jump to a location with the line and column. Lines are
        /// 0-based. Columns are 1-based.
        /// </summary>
        /// <param name="line">The 0-based line.</param>
        /// <param name="column">the column - 1-based.</param>
        void JumpToLocation(int line, int column);

        /// <summary>
        /// Highlights (by selecting them) a segment of the text
        /// started at the index for a specific lenght.
        /// </summary>
        /// <param name="index">The initial index.</param>
        /// <param name="lenght">The lenght or size.</param>
        void JumpToIndex(int index, int lenght);
    }
}
