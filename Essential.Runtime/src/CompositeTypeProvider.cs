using System;
using System.Collections.Generic;
using System.Linq;
using Essential.Core;
using Essential.Core.Types;
using Essential.Model.EssentialLang;

namespace Essential.Runtime
{
	/// <summary>
	/// Merges the partial TypeDefs of a fully qualified name into one CompositeTypeDef. The
	/// composite shares the partials' own inheritance references and property objects, so it is
	/// never passed to ModelInfoBuilder.
	/// </summary>
	public class CompositeTypeProvider : ICompositeTypeProvider
	{
		private IResourceLocator _resourceLocator;
		private Dictionary<Tuple<string, bool>, ICompositeType> _types = new Dictionary<Tuple<string, bool>, ICompositeType>();

		public CompositeTypeProvider(IResourceLocator resourceLocator)
		{
			_resourceLocator = resourceLocator;
		}

		/// <summary>
		/// Called by the locator whenever a file is inserted or removed.
		/// </summary>
		internal void ClearCache()
		{
			_types.Clear();
		}

		#region ICompositeTypeProvider Members

		public ICompositeType GetType(string fullQualifiedId)
		{
			return GetType(fullQualifiedId, false);
		}

		/// <summary>
		/// Returns null when no TypeDef has the name.
		/// </summary>
		public ICompositeType GetType(string fullQualifiedId, bool flattenHierarchy)
		{
			var key = Tuple.Create(fullQualifiedId, flattenHierarchy);
			ICompositeType type;

			if (!_types.TryGetValue(key, out type))
			{
				type = BuildType(fullQualifiedId, flattenHierarchy);
				_types[key] = type;
			}

			return type;
		}

		public IList<ICompositeType> GetParents(ITypeDef type)
		{
			return GetParents(type, false);
		}

		public IList<ICompositeType> GetParents(ITypeDef type, bool allLevels)
		{
			var parents = new List<ICompositeType>();
			CollectParents(type.Inheritance, allLevels, new HashSet<string>(), parents);
			return parents;
		}

		/// <summary>
		/// Finds every property with an opposite whose type, or list or dictionary value type,
		/// resolves to typeName (a full or a short name). The info's Type is the opposite end: a
		/// list of the declaring type when the opposite cardinality is many or undefined,
		/// otherwise the declaring type.
		/// </summary>
		public IList<IOppositePropertyInfo> GetOppositeProperties(string typeName)
		{
			var result = new List<IOppositePropertyInfo>();

			foreach (ITypeDef typeDef in _resourceLocator.GetAllModelItems<ITypeDef>())
			{
				foreach (IProperty property in typeDef.TypeDefinitions)
				{
					if (property.Opposite == null)
					{
						continue;
					}

					IRefType target = ValueTypeOf(property.Type) as IRefType;
					if (target == null)
					{
						continue;
					}

					IList<string> names = _resourceLocator.GetQualifiedNamesFor<ITypeDef>(target.CalculatedFullTypeName ?? target.FullTypeName, property.ElementInfo.SearchSpace);
					if (!names.Any(name => name == typeName || name.EndsWith("." + typeName)))
					{
						continue;
					}

					IType oppositeType = new RefType { Name = typeDef.Name };
					if (property.Opposite.Cardinality.IsMultipleValued)
					{
						oppositeType = new ListType { ValueType = oppositeType };
					}

					result.Add(new OppositePropertyInfo { Property = property, Type = oppositeType });
				}
			}

			return result;
		}

		#endregion

		private ICompositeType BuildType(string fullQualifiedId, bool flattenHierarchy)
		{
			IList<ITypeDef> partials = _resourceLocator.LocateModelElement<ITypeDef>(fullQualifiedId);
			if (partials.Count == 0)
			{
				return null;
			}

			var type = new CompositeTypeDef
			{
				Name = partials[0].Name,
				Namespace = partials[0].ElementInfo.Namespace,
				FullQualifiedName = fullQualifiedId
			};

			foreach (ITypeDef partial in partials)
			{
				type.Abstract |= partial.Abstract;
				type.PartialDefinitions.Add(partial);
				foreach (IRefType parent in partial.Inheritance)
				{
					type.Inheritance.Add(parent);
				}
				foreach (IProperty property in partial.TypeDefinitions)
				{
					type.TypeDefinitions.Add(property);
				}
			}

			// Inheritance keeps the direct parents only; the ancestors' properties are appended
			// nearest first, and a property hides any later one of the same name.
			if (flattenHierarchy)
			{
				var ancestors = new List<ICompositeType>();
				CollectParents(type.Inheritance, true, new HashSet<string> { fullQualifiedId }, ancestors);
				foreach (ICompositeType ancestor in ancestors)
				{
					foreach (IProperty property in ancestor.TypeDefinitions)
					{
						if (!type.TypeDefinitions.Any(own => own.Name == property.Name))
						{
							type.TypeDefinitions.Add(property);
						}
					}
				}
			}

			return type;
		}

		/// <summary>
		/// Resolves each reference in its own search space (the first match wins); visited guards
		/// against inheritance cycles.
		/// </summary>
		private void CollectParents(IEnumerable<IRefType> inheritance, bool allLevels, HashSet<string> visited, IList<ICompositeType> parents)
		{
			foreach (IRefType reference in inheritance)
			{
				string name = _resourceLocator.GetQualifiedNamesFor<ITypeDef>(reference.CalculatedFullTypeName ?? reference.FullTypeName, reference.ElementInfo.SearchSpace).FirstOrDefault();
				if (name == null || !visited.Add(name))
				{
					continue;
				}

				ICompositeType parent = GetType(name, false);
				parents.Add(parent);
				if (allLevels)
				{
					CollectParents(parent.Inheritance, true, visited, parents);
				}
			}
		}

		private static IType ValueTypeOf(IType type)
		{
			if (type is ListType)
			{
				return ((ListType)type).ValueType;
			}
			if (type is DictionaryType)
			{
				return ((DictionaryType)type).ValueType;
			}
			return type;
		}
	}
}
