/*
 * Keeps parsed models per project file and indexes their named elements by fully qualified name.
 * LocateModel is the entry point. It returns the cached model while the file's write time is
 * unchanged; otherwise it drops the old entry, parses the file again and indexes the result
 * through IndexInCache, which fills both dictionaries. RemoveFile undoes this, taking each element
 * out of the name index before dropping the file entry. Paths are turned into project-relative
 * keys and absolute disk paths using Project.LoadFromDirectory as the root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Essential.Core;
using Essential.Core.Services;
using Essential.Model.Project;
using File = System.IO.File;

namespace Essential.Runtime
{


	public class ProjectCache : IProjectCache
	{
		/// <summary>
		/// Keyed by the relative path from BuildRelativePath. Every lookup converts its argument
		/// the same way, so absolute and relative spellings of one file under the root reach the
		/// same entry.
		/// </summary>
		private Dictionary<string, FileDataCache> _modelFiles = new Dictionary<string, FileDataCache>();
		/// <summary>
		/// Maps a fully qualified name to its definitions across files. A name stays here only
		/// while at least one file still contributes an element to it (see RemoveModelItem).
		/// </summary>
		private Dictionary<string, ModelElementPartialDefs> _modelItemsCache = new Dictionary<string, ModelElementPartialDefs>();

		#region IProjectCache Members

		public EssentialProject Project { get; set; }

		/// <summary>
		/// Registers an already built model without parsing it: LocateModel receives the new entry
		/// as forceInsertion, which replaces any cached entry for the file. If the file is not on
		/// disk and its name lacks either prefix checked in LocateModel, nothing is indexed, though
		/// the entry is still returned.
		/// </summary>
		public FileDataCache InsertFile(string file, IModel model, IParsingService parsingService)
		{
			string relative = BuildRelativePath(file);
			string absolute = BuildAbsolutePath(file);

			var fdc = new FileDataCache
			{
				File = relative,
				FullPath = absolute,
				LastModification = DateTime.Now,
				ParsedContent = model
			};

			LocateModel(relative, fdc, null, parsingService);

			return fdc;
		}

		public void RemoveFile(string file)
		{
			string relative = BuildRelativePath(file);

			if (_modelFiles.ContainsKey(relative))
			{
				FileDataCache fdc = _modelFiles[relative];

				IModel model = fdc.ParsedContent;

				// remove all its contents from the model items cache first
				if (model != null)
				{
					foreach (var item in model.GetAll())
					{
						if (item.ElementInfo != null && !string.IsNullOrEmpty(item.ElementInfo.FullQualifiedName))
						{
							RemoveModelItem(item.ElementInfo.FullQualifiedName, fdc);
						}
					}
				}

				// and finally remove the file
				_modelFiles.Remove(relative);
			}
		}

		public void RemoveModel(IModel model)
		{
			// The paths are copied into an array first because RemoveFile changes _modelFiles,
			// which can't be modified while its Values are enumerated. The model is matched by
			// reference, and RemoveFile maps each FullPath back to its relative key.
			var keys = _modelFiles.Values.Where(entry => (entry.ParsedContent == model)).Select(entry => entry.FullPath).ToArray();

			foreach (var key in keys)
			{
				RemoveFile(key);
			}
		}

		public FileDataCache GetFileData(string file)
		{
			string relative = BuildRelativePath(file);

			if (_modelFiles.ContainsKey(relative))
			{
				return _modelFiles[relative];
			}

			return null;
		}

		public bool ContainsFileKey(string file)
		{
			string relative = BuildRelativePath(file);

			return _modelFiles.ContainsKey(relative);
		}

		public IModel LocateModel(string file, FileDataCache forceInsertion, IErrorReporter errorReporter, IParsingService parsingService)
		{
			string absolute = BuildAbsolutePath(file);
			string relative = BuildRelativePath(file);

			// Dropping the old entry first makes the GetFileData lookup below miss, so the
			// freshness check is skipped and the supplied entry is indexed instead of parsing the
			// file.
			if (forceInsertion != null)
			{
				RemoveFile(relative);
			}

			if (!File.Exists(absolute))
			{
                // Names with these prefixes continue with fdc left null. Without forceInsertion,
                // they are therefore parsed again on every call.
                if (!file.StartsWith("inmemoryfile-") && !file.StartsWith("derivedModel-"))
                {
                    if (errorReporter != null)
                    {
                        errorReporter.Error("File {0} doesn't exists.", absolute);
                    }
                    return null;
                }
			}

            DateTime lastModificationTime;
		    FileDataCache fdc = null;

		    if (File.Exists(absolute))
            {
                lastModificationTime = File.GetLastWriteTime(absolute);
                fdc = GetFileData(relative);
            }
		    else
		    {
		        lastModificationTime = DateTime.Now;
		    }

			// Compare last modification time. If different, then remove file from cache
			if (fdc != null)
			{
				// Example: a file cached at write time T1 that is still at T1 returns the same
				// model object. After a save moves it to T2, the entry and its element index are
				// removed and the file is reparsed below.
				if (lastModificationTime == fdc.LastModification)
				{
					return fdc.ParsedContent;
				}

                // else -> last modification time is different, file needs to be reparsed.
                RemoveFile(relative);
			}

			IModel model = null;

			if (forceInsertion == null)
			{
				try
				{
					model = parsingService.Parse(absolute, errorReporter);
				}
				catch (Exception exc)
				{
					model = null;

					if (errorReporter != null)
					{
					    // A TargetInvocationException wraps the underlying error, so only its
					    // inner message is reported with the file name. Either way the model stays
					    // null, nothing is cached and null is returned.
					    TargetInvocationException invEx = exc as TargetInvocationException;
						if (invEx != null && invEx.InnerException != null)
						{
							errorReporter.Error("{0} in {1}", invEx.InnerException.Message, file);
						}
						else
						{
							errorReporter.Error("Exception when searching for: {0}\n{1}", file, exc.ToString());
						}
					}
				}

				if (model != null)
				{
					fdc = new FileDataCache()
					{
						File = relative,
						FullPath = absolute,
						LastModification = lastModificationTime,
						ParsedContent = model
					};

					// Stored with the disk write time, so the next LocateModel can compare against
					// it.
					IndexInCache(fdc, errorReporter);
				}
			}
			else
			{
				IndexInCache(forceInsertion, errorReporter);
				model = forceInsertion.ParsedContent;
			}

			return model;
		}

		public void ClearAll()
		{
			_modelFiles.Clear();
			_modelItemsCache.Clear();
		}

		public IList<IModelElement> GetModelItems(string fullQualifiedId)
		{
			if (_modelItemsCache.ContainsKey(fullQualifiedId))
			{
				return _modelItemsCache[fullQualifiedId].ModelItemDefinitions;
			}

			// Returns a new empty list rather than null, so callers can iterate or count the
			// result without a null check.
			return new List<IModelElement>(); // Empty List
		}

		public IEnumerable<T> GetAllModelItems<T>()
			where T : IModelElement
		{
			// Evaluated lazily while the caller enumerates. Inserting or removing files during
			// that enumeration makes the dictionary enumerator throw InvalidOperationException.
			foreach (var modelItemsPartialsFromFile in _modelItemsCache.Values)
			{
				foreach (var modelElement in modelItemsPartialsFromFile.ModelItemDefinitions)
				{
					if (modelElement is T)
					{
						yield return (T)modelElement;
					}
				}
			}
		}


		public bool ContainsModelItemKey(string fullQualifiedId)
		{
			return _modelItemsCache.ContainsKey(fullQualifiedId);
		}

		public void InsertModelItem(IModelElement item, FileDataCache fdc)
		{
			// Empty names pass this check; only a missing item, ElementInfo or name is rejected.
			if (item == null || item.ElementInfo == null || item.ElementInfo.FullQualifiedName == null)
			{
				throw new ArgumentNullException("item");
			}

			ModelElementPartialDefs partialDefs;

			string fullQualifiedId = item.ElementInfo.FullQualifiedName;

			if (_modelItemsCache.ContainsKey(fullQualifiedId))
			{
				partialDefs = _modelItemsCache[fullQualifiedId];
			}
			else
			{
				partialDefs = new ModelElementPartialDefs();
				_modelItemsCache[fullQualifiedId] = partialDefs;
			}

			// The element is filed under fdc.File, so reindexing the same file replaces its
			// earlier element for this name.
			partialDefs.InsertItem(item, fdc);
		}

		public IEnumerable<string> GetTemplateFiles()
		{
			foreach (FileDataCache fdc in _modelFiles.Values)
			{
				// The extension test is case-sensitive, so a path ending in .STG is not listed.
				if (fdc.FullPath.EndsWith(".stg") || fdc.FullPath.EndsWith(".sta"))
				{
					yield return fdc.FullPath;
				}
			}
		}

		#endregion

		private void IndexInCache(FileDataCache fdc, IErrorReporter errorReporter)
		{
			try
			{
				// The file entry is stored before its elements. If an insert throws part-way, the
				// file stays registered with only some elements indexed, and the exception is
				// reported and rethrown.
				_modelFiles[fdc.File] = fdc;

                if(fdc.ParsedContent != null)
				    foreach (var modelItem in fdc.ParsedContent.GetAll())
				    {
				        // Only elements for which HasName is true go into the name index.
				        if (modelItem.HasName())
				        {
				            InsertModelItem(modelItem, fdc);
				        }
				    }
			}
			catch (Exception exc)
			{
				if (errorReporter != null)
				{
					errorReporter.Error("Error indexing model {0}.\n{1}", fdc.File, exc.ToString());
				}
				throw;
			}
		}

		private void RemoveModelItem(string fullQualifiedId, FileDataCache fdc)
		{
			if (_modelItemsCache.ContainsKey(fullQualifiedId))
			{
				var modelElementPartialDefs = _modelItemsCache[fullQualifiedId];

				modelElementPartialDefs.RemoveItem(fdc);

				// ModelItemDefinitions builds a new list, so its Count includes the removal just
				// made. The name is dropped once no file contributes to it.
				if (modelElementPartialDefs.ModelItemDefinitions.Count == 0)
				{
					_modelItemsCache.Remove(fullQualifiedId);
				}
			}
		}

		private string BuildAbsolutePath(string file)
		{
			if (Path.IsPathRooted(file))
			{
				return file;
			}
			else
			{
				// Example: m.ess with LoadFromDirectory C:\proj gives C:\proj\m.ess.
				return Path.Combine(Project.LoadFromDirectory, file);
			}
		}

		private string BuildRelativePath(string filePath)
		{
			if (Path.IsPathRooted(filePath))
			{
				var file = new FileInfo(filePath);
				var path = Project.LoadFromDirectory;
				// DirectoryInfo rejects an empty path, so an empty project root is read as the
				// current directory.
				if (path == "")
                    path = ".";
                var dir = new DirectoryInfo(path);
				// Strips the project directory plus a separator from the full path, e.g.
				// C:\proj\a\m.ess with root C:\proj gives a\m.ess; a path outside the root stays
				// absolute.
				return file.FullName.Replace(dir.FullName + Path.DirectorySeparatorChar, "");
			}
			else
			{
				return filePath;
			}
		}
	}

	/// <summary>
	/// FileData stored in IModelProvider
	/// </summary>
	public class FileDataCache
	{
		/// <summary>
		/// The project-relative path, used as the key in _modelFiles and in each
		/// ModelElementPartialDefs.
		/// </summary>
		public string File
        {
            get; set;
        }

        public string FullPath
        {
            get; set;
        }

        /// <summary>
        /// For parsed files this is the write time, which LocateModel compares for equality.
        /// InsertFile stores the insertion time instead.
        /// </summary>
        public DateTime LastModification { get; set; }

        public IModel ParsedContent { get; set; }

	}
}
