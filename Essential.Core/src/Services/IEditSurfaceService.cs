/*
 * Editor-surface contract for opening, closing, saving and navigating files, for clipboard
 * actions, and for hosting editor windows keyed by file path or unique id.
 */
using System;

namespace Essential.Core.Services
{
	public interface IEditSurfaceService
{
        void OpenFile(String filepath);

		/// <summary>
		/// Positions the caret by line and column, while OpenFileAndSelect positions by character
		/// index and length.
		/// </summary>
		void OpenFileAndGoto(String filepath, int line, int column);

        void OpenFileAndSelect(String filepath, int index, int length);

        bool CloseFile(string filepath);

        bool CloseAll();

        bool CloseAllButThis(string filepath);

        /// <summary>
        /// The form is typed as object, so this interface depends on no UI library.
        /// </summary>
        void CreateContainerForEditor(string title, string filePath, object form);

        void CloseEditorContainer(string filepath);

        void SaveAll();

        void JumpToLocation(Core.IModelElement modelElement);

        string SaveCurrentEditingFile();

        void RegisterWindow(object form, string uniqueId);

        void Cut();

        void Copy();

        void Paste();

        void OpenProjectProperties();

        string  GetCurrentContentForFile(string file);
    }
}
