using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Essential.Core;
using Essential.Core.Services;
using Essential.Core.Types;
using Essential.Model.EssentialLang;
using Essential.Model.Project;

namespace Essential.Runtime
{
	/// <summary>
	/// Finds models and named elements of the loaded project through the ProjectCache. A search
	/// space entry "" means the name as given, "*" means any namespace.
	/// </summary>
	public class ResourceLocator : IResourceLocator
	{
		private ProjectCache _cache;
		private IParsingService _parsingService;
		private CompositeTypeProvider _compositeTypeProvider;
		private List<string> _derivedFiles = new List<string>();
		private int _sequence;

		public ResourceLocator(ProjectCache cache, IParsingService parsingService)
		{
			_cache = cache;
			_parsingService = parsingService;
			_compositeTypeProvider = new CompositeTypeProvider(this);
		}

		#region IResourceLocator Members

		public void InitForProject(object project)
		{
			_cache.Project = (EssentialProject)project;
			Clear();
		}

		public IModel LocateModel(string file)
		{
			return LocateModel(file, null);
		}

		public IModel LocateModel(string file, IErrorReporter errorReporter)
		{
			FileDataCache before = _cache.GetFileData(file);
			IModel model = _cache.LocateModel(file, null, errorReporter, _parsingService);

			// A parse or a dropped entry changes the indexed types.
			if (before == null || before.ParsedContent != model)
			{
				_compositeTypeProvider.ClearCache();
			}

			return model;
		}

		public IList<IModelElement> LocateModelElement(string fullQualifiedName)
		{
			return _cache.GetModelItems(fullQualifiedName);
		}

		public IList<T> LocateModelElement<T>(string identifier) where T : IModelElement
		{
			return _cache.GetModelItems(identifier).OfType<T>().ToList();
		}

		/// <summary>
		/// Search spaces may repeat entries, so each element is returned once; partial definitions
		/// from different files are different elements.
		/// </summary>
		public IList<T> LocateModelElementByName<T>(string identifier, IList<string> searchSpace) where T : IModelElement
		{
			var result = new List<T>();
			var seen = new HashSet<object>();

			foreach (string ns in searchSpace)
			{
				IEnumerable<IModelElement> items;

				if (ns == "*")
				{
					items = _cache.GetAllModelItems<IModelElement>().Where(item =>
						item.ElementInfo.FullQualifiedName == identifier || item.ElementInfo.FullQualifiedName.EndsWith("." + identifier));
				}
				else
				{
					items = _cache.GetModelItems(ns == "" ? identifier : ns + "." + identifier);
				}

				foreach (T item in items.OfType<T>())
				{
					if (seen.Add(item))
					{
						result.Add(item);
					}
				}
			}

			return result;
		}

		public IList<string> LocateUniqueFullQualifiedNamesForTypes(string typeName, IList<string> searchSpace)
		{
			return GetQualifiedNamesFor<ITypeDef>(typeName, searchSpace);
		}

		public IList<T> LocateModelElementByType<T>(IList<string> searchSpace) where T : IModelElement
		{
			IEnumerable<T> items = _cache.GetAllModelItems<T>();

			if (!searchSpace.Contains("*"))
			{
				items = items.Where(item => searchSpace.Contains(item.ElementInfo.Namespace));
			}

			return items.Distinct().ToList();
		}

		/// <summary>
		/// The project content is located when the project loads, so the models are already in the
		/// cache; empty when no model defines the namespace.
		/// </summary>
		public IList<IModel> LoadMetadataNameSpace(string nameSpace)
		{
			return _cache.GetModelItems(nameSpace).OfType<NameSpace>().Select(ns => ns.ElementInfo.ModelRoot).Distinct().ToList();
		}

		public IEnumerable<T> GetAllModelItems<T>() where T : IModelElement
		{
			return _cache.GetAllModelItems<T>();
		}

		public void Clear()
		{
			_cache.ClearAll();
			_derivedFiles.Clear();
			_compositeTypeProvider.ClearCache();
			_sequence = 0;
		}

		/// <summary>
		/// Plain numbers, since they end up in identifiers and namespace names.
		/// </summary>
		public string GetUniqueId()
		{
			_sequence++;
			return _sequence.ToString(CultureInfo.InvariantCulture);
		}

		public void ResetSequences()
		{
			_sequence = 0;
		}

		public void RemoveModel(IModel model)
		{
			_cache.RemoveModel(model);
			_compositeTypeProvider.ClearCache();
		}

		public void RemoveFileModel(string filePath)
		{
			_cache.RemoveFile(filePath);
			_compositeTypeProvider.ClearCache();
		}

		/// <summary>
		/// The path must be an existing file or start with "inmemoryfile-" or "derivedModel-", or
		/// the cache indexes nothing.
		/// </summary>
		public void AddParsedFileModel(string filePath, IModel model, bool derived = false)
		{
			_cache.InsertFile(filePath, model, _parsingService);
			if (derived)
			{
				_derivedFiles.Add(filePath);
			}
			_compositeTypeProvider.ClearCache();
		}

		public void ClearAllDerivedModels()
		{
			foreach (string file in _derivedFiles)
			{
				_cache.RemoveFile(file);
			}
			_derivedFiles.Clear();
			_compositeTypeProvider.ClearCache();
		}

		public IList<string> GetAllNamespacesInProject()
		{
			var derived = _derivedFiles.Select(file => _cache.GetFileData(file)).Where(fdc => fdc != null).Select(fdc => fdc.ParsedContent).ToList();

			return _cache.GetAllModelItems<IModelElement>()
				.Where(item => (item is NameSpace || item is Essential.Model.Trx.Namespace) && !derived.Contains(item.ElementInfo.ModelRoot))
				.Select(item => item.ElementInfo.FullQualifiedName)
				.Distinct()
				.ToList();
		}

		public ICompositeTypeProvider CompositeTypeProvider
		{
			get { return _compositeTypeProvider; }
		}

		public IList<string> GetQualifiedNamesFor<T>(string id, IList<string> searchSpace) where T : IModelElement
		{
			return LocateModelElementByName<T>(id, searchSpace).Select(item => item.ElementInfo.FullQualifiedName).Distinct().ToList();
		}

		public ICompositeType GetCompositeType(string fullQualifiedName, bool flattenHierarchy)
		{
			return _compositeTypeProvider.GetType(fullQualifiedName, flattenHierarchy);
		}

		/// <summary>
		/// When the id resolves to several types, the first one found is used.
		/// </summary>
		public ICompositeType GetCompositeType(string id, bool flattenHierarchy, IList<string> searchSpace)
		{
			IList<string> names = GetQualifiedNamesFor<ITypeDef>(id, searchSpace);
			if (names.Count == 0)
			{
				return null;
			}

			return GetCompositeType(names[0], flattenHierarchy);
		}

		public IEnumerable<string> GetTemplateFiles()
		{
			return _cache.GetTemplateFiles();
		}

		#endregion
	}
}
