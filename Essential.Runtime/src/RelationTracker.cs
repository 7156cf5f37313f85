/*
 * Tracks relations at two levels. At type level it records each type's property definitions, and a
 * property's opposite is read from its PropertyDef. At instance level each link (source, property,
 * target) is kept in a table keyed by the link's hash code and in two nested indexes. One index is
 * keyed by source name and property name. The other is used only when the source type's property
 * has an opposite, and is keyed by target name and the opposite's name. Properties must be
 * registered before Link and still registered at unlinking for the opposite side to be recorded
 * and removed.
 */
using System;
using System.Collections.Generic;
using Essential.Core;
using Essential.Core.Types;
using Essential.Model.EssentialLang;

namespace Essential.Runtime
{

	/// <summary>
	/// Service in charge of keeping track of direct and opposite properties and relations
	/// </summary>
	public class RelationTracker : IRelationTracker
	{
	    #region IRelationTracker Members

		/// <summary>
		/// Maps a type name to its properties in registration order. RegisterProperty appends
		/// without checking for duplicates, so GetDirectProperty returns the first property with a
		/// matching name.
		/// </summary>
		private Dictionary<string, List<PropertyDef>> dicDirectRelations = new Dictionary<string, List<PropertyDef>>();
		private Dictionary<string, List<IOppositeProperty>> dicOppositeRelations = new Dictionary<string, List<IOppositeProperty>>();
		

		public void ClearAllMetaRelations()
		{
			dicDirectRelations.Clear();
			dicOppositeRelations.Clear();
		}

		public void RegisterProperty(string fullQualifiedTypeName, PropertyDef prop)
		{
			List<PropertyDef> directProperties;

			if (dicDirectRelations.ContainsKey(fullQualifiedTypeName))
			{
				directProperties = dicDirectRelations[fullQualifiedTypeName];
			}
			else
			{
				directProperties = new List<PropertyDef>();
				dicDirectRelations[fullQualifiedTypeName] = directProperties;
			}

			directProperties.Add(prop);
		}

		/// <summary>
		/// Removes only the type-level entries; links already made through this type's properties
		/// stay in the link indexes.
		/// </summary>
		public void UnregisterAllPropertiesForType(string fullQualifiedTypeName)
		{
			if (dicDirectRelations.ContainsKey(fullQualifiedTypeName))
			{
				dicDirectRelations.Remove(fullQualifiedTypeName);
			}

			if (dicOppositeRelations.ContainsKey(fullQualifiedTypeName))
			{
				dicOppositeRelations.Remove(fullQualifiedTypeName);
			}
		}

		public IList<PropertyDef> GetDirectProperties(string fullQualifiedTypeName)
		{
			if (dicDirectRelations.ContainsKey(fullQualifiedTypeName))
			{
				return dicDirectRelations[fullQualifiedTypeName];
			}

			// Returns null, not an empty list, when the type has no registered properties.
			return null;
		}

		public IList<IOppositeProperty> GetOppositeProperties(string fullQualifiedTypeName)
		{
			if (dicOppositeRelations.ContainsKey(fullQualifiedTypeName))
			{
				return dicOppositeRelations[fullQualifiedTypeName];
			}

			return null;
		}

		public PropertyDef GetDirectProperty(string fullQualifiedTypeName, string directPropertyName)
		{
			if (dicDirectRelations.ContainsKey(fullQualifiedTypeName))
			{
				foreach (PropertyDef p in dicDirectRelations[fullQualifiedTypeName])
				{
					if (p.Name == directPropertyName)
					{
						return p;
					}
				}
			}

			return null;
		}

		public IOppositeProperty GetOppositeProperty(string fullQualifiedTypeName, string directPropertyName)
		{
			// The opposite is reached through PropertyDef.Opposite, not through
			// dicOppositeRelations. The result is null if the property is missing or has no
			// opposite.
			PropertyDef propDef = GetDirectProperty(fullQualifiedTypeName, directPropertyName);

			if (propDef != null)
			{
				return propDef.Opposite;
			}

			return null;
		}

        #endregion
		#region Model Links
		/***************************************************************************************/
		/***************************************************************************************/
		/******************************** Model Links ******************************************/
		/***************************************************************************************/
		/***************************************************************************************/


		private readonly Dictionary<string, Dictionary<string, List<ObjectLink>>> _dicDirectLink = new Dictionary<string, Dictionary<string, List<ObjectLink>>>();

		/// <summary>
		/// Mirrors _dicDirectLink, but the outer key is the target's name and the inner key is the
		/// opposite property's name, so a target can find the links pointing at it.
		/// </summary>
		private readonly Dictionary<string, Dictionary<string, List<ObjectLink>>> _dicOppositeLink = new Dictionary<string, Dictionary<string, List<ObjectLink>>>();

		private readonly Dictionary<Int64, ObjectLink> _dicObjectLinks = new Dictionary<long, ObjectLink>();

		/// <summary>
		///     Clears all relational context. It's used when a new full context is loaded.
		/// </summary>
		public void ClearAllModelLinks()
		{
			_dicObjectLinks.Clear();
			_dicDirectLink.Clear();
			_dicOppositeLink.Clear();
		}

		#region IRelationTracker Members

		public void Link(Instance source, string propertyName, Instance target)
		{
			var oLink = new ObjectLink(source, propertyName, target);

			// Linking the same triple twice overwrites this slot but appends a second copy to each
			// bucket; a later Unlink removes just one copy.
			_dicObjectLinks[oLink.GetHashCode()] = oLink;

			// The instance's own fully qualified name keys the link index, while the opposite
			// lookup below uses its type name.
			var dicDirectLinkLastPart = GetOrCreateLinkBucketIn(_dicDirectLink, source.ElementInfo.FullQualifiedName);
			var bucket = GetOrCreateLinkBucketIn(dicDirectLinkLastPart, propertyName);

			bucket.Add(oLink);

			// We'll see if we have an opposite property
			IOppositeProperty iOp = GetOppositeProperty(source.FullQualifiedTypeName, propertyName);
			// Without a registered opposite, the link can only be found from the source side.
			if (iOp != null)
			{
				var dicOppositeLinkLastPart = GetOrCreateLinkBucketIn(_dicOppositeLink, target.ElementInfo.FullQualifiedName);
				var oppositeBucket = GetOrCreateLinkBucketIn(dicOppositeLinkLastPart, iOp.Name);

				oppositeBucket.Add(oLink);
			}
		}


		public void Unlink(Instance source, string propertyName, Instance target)
		{
			// A new ObjectLink is enough to find the stored one, because Equals and GetHashCode
			// compare the source and target names and the property name rather than object
			// identity.
			var oLink = new ObjectLink(source, propertyName, target);

			RemoveLink(oLink);
		}

		public void UnlinkAllPropertiesOf(Instance instance)
		{
			// Both lists are copies taken before any removal, because RemoveLink edits the bucket
			// lists that would otherwise be under enumeration. A link in both lists is removed
			// once; the second RemoveLink finds nothing and changes nothing.
			var listLinks = CollectAllDirectLinksFor(instance);
			var listOpLinks = CollectAllOppositeLinksFor(instance);

			foreach (var oLink in listLinks)
			{
				RemoveLink(oLink);
			}

			foreach (var oLink in listOpLinks)
			{
				RemoveLink(oLink);
			}
		}

		public void UnlinkAllInstancesInNamespace(string nameSpace)
		{
			// Works like UnlinkAllPropertiesOf. Links whose source or target is directly in the
			// namespace are collected first, then RemoveLink clears each one from both indexes.
			var listLinks = CollectAllDirectLinksInNamespace(nameSpace);
			var listOpLinks = CollectAllOppositeLinksInNamespace(nameSpace);

			foreach (var oLink in listLinks)
			{
				RemoveLink(oLink);
			}

			foreach (var oLink in listOpLinks)
			{
				RemoveLink(oLink);
			}
		}

		public IList<ObjectLink> GetDirectLinksFor(Instance instance)
		{
			return CollectAllDirectLinksFor(instance);
		}

		public IList<ObjectLink> GetOppositeLinksFor(Instance instance)
		{
			return CollectAllOppositeLinksFor(instance);
		}

		public IList<ObjectLink> GetDirectLinksInNamespace(string namesSpace)
		{
			return CollectAllDirectLinksInNamespace(namesSpace);
		}

		public IList<ObjectLink> GetOppositeLinksInNamespace(string namesSpace)
		{
			return CollectAllOppositeLinksInNamespace(namesSpace);
		}

		#endregion

		/// <summary>
		/// Returns the existing value or stores a new empty one. Here T is either an inner
		/// dictionary or a link list.
		/// </summary>
		private static T GetOrCreateLinkBucketIn<T>(Dictionary<string, T> dic, string key)
			where T : class, new()
		{
			T lastlevelBucket;

			if (dic.ContainsKey(key))
			{
				lastlevelBucket = dic[key];
			}
			else
			{
				lastlevelBucket = new T();
				dic[key] = lastlevelBucket;
			}

			return lastlevelBucket;
		}

		private static T GetLinkBucketIn<T>(Dictionary<string, T> dic, string key)
			where T : class, new()
		{
			T lastlevelBucket = null;

			if (dic.ContainsKey(key))
			{
				lastlevelBucket = dic[key];
			}

			return lastlevelBucket;
		}

		/// <summary>
		/// Only the property-level entry is removed when its list empties. The outer entry for the
		/// instance stays, even when it holds no properties.
		/// </summary>
		private static void CleanBucketIfEmpty<T>(Dictionary<string, List<T>> dicContaniner, List<T> relBucket, string key)
		{
			if (relBucket.Count == 0)
			{
				dicContaniner.Remove(key);
			}
		}

		private void RemoveLink(ObjectLink link)
		{
			var hashCode = link.GetHashCode();

			if (_dicObjectLinks.ContainsKey(hashCode))
			{
				_dicObjectLinks.Remove(hashCode);
			}

			BreakOneDirectionLink(_dicDirectLink, link.Source.ElementInfo.FullQualifiedName, link.DirectPropertyName, link);

			IOppositeProperty iOp = GetOppositeProperty(link.Source.FullQualifiedTypeName, link.DirectPropertyName);

			if (iOp != null)
			{
				// The opposite side is found again from the source type. If the property or its
				// opposite was unregistered after Link, the entry under the target stays in
				// _dicOppositeLink.
				BreakOneDirectionLink(_dicOppositeLink, link.Target.ElementInfo.FullQualifiedName, iOp.Name, link);
			}
		}

		private static void BreakOneDirectionLink(Dictionary<string, Dictionary<string, List<ObjectLink>>> dic, string key, string propertyName, ObjectLink link)
		{
			var propertyBuckets = GetLinkBucketIn(dic, key);

			if (propertyBuckets != null)
			{
				var linksBucket = GetLinkBucketIn(propertyBuckets, propertyName);

				if (linksBucket != null)
				{
					// List.Remove uses ObjectLink.Equals and removes only the first matching copy.
					// A link that isn't present leaves the list unchanged.
					linksBucket.Remove(link);
					CleanBucketIfEmpty(propertyBuckets, linksBucket, propertyName);
				}
			}
		}

		private IList<ObjectLink> CollectAllDirectLinksFor(Instance instance)
		{
			var theList = new List<ObjectLink>();
			// Builds a new list joining every property bucket in which this instance is the
			// source; it is empty when there are none.
			var fullQualifiedName = instance.ElementInfo.FullQualifiedName;

			if (_dicDirectLink.ContainsKey(fullQualifiedName))
			{
				foreach (var bucket in _dicDirectLink[fullQualifiedName].Values)
				{
					theList.AddRange(bucket);
				}
			}

			return theList;
		}

		private IList<ObjectLink> CollectAllOppositeLinksFor(Instance instance)
		{
			var theList = new List<ObjectLink>();
			// Gathers the links whose target is this instance from every opposite-property bucket.
			var fullQualifiedName = instance.ElementInfo.FullQualifiedName;

			if (_dicOppositeLink.ContainsKey(fullQualifiedName))
			{
				foreach (var bucket in _dicOppositeLink[fullQualifiedName].Values)
				{
					theList.AddRange(bucket);
				}
			}

			return theList;
		}

		private IList<ObjectLink> CollectAllDirectLinksInNamespace(string nameSpace)
		{
			var theList = new List<ObjectLink>();

			foreach (string key in _dicDirectLink.Keys)
			{
				// Replacing the namespace and its dot with a marker keeps only keys that begin with
				// it and have no further dot, e.g. namespace a.b matches a.b.x but not a.b.x.y.
				string sName = key.StartsWith(nameSpace + ".", StringComparison.Ordinal) ? "#" + key.Substring(nameSpace.Length + 1) : key;

				if (sName.StartsWith("#", StringComparison.Ordinal) && !sName.Contains("."))
				{
					foreach (var bucket in _dicDirectLink[key].Values)
					{
						theList.AddRange(bucket);
					}
				}
			}

			return theList;
		}

		private IList<ObjectLink> CollectAllOppositeLinksInNamespace(string nameSpace)
		{
			var theList = new List<ObjectLink>();

			foreach (string key in _dicOppositeLink.Keys)
			{
				// Applies the same namespace rule as the direct version, but to target names in
				// the opposite index.
				string sName = key.StartsWith(nameSpace + ".", StringComparison.Ordinal) ? "#" + key.Substring(nameSpace.Length + 1) : key;

				if (sName.StartsWith("#", StringComparison.Ordinal) && !sName.Contains("."))
				{
					foreach (var bucket in _dicOppositeLink[key].Values)
					{
						theList.AddRange(bucket);
					}
				}
			}

			return theList;
		}

		#endregion
	}


	public class ObjectLink
	{
		public ObjectLink(Instance source, string propertyName, Instance target)
		{
			Source = source;
			DirectPropertyName = propertyName;
			Target = target;
		}

		public Instance Source { get; private set; }

		public Instance Target { get; private set; }

		public string DirectPropertyName { get; private set; }

		public override int GetHashCode()
		{
			// Sums the three string hashes; int addition is unchecked by default, so overflow
			// wraps instead of throwing. Equal links always produce equal sums, which the
			// _dicObjectLinks key relies on.
			return Source.ElementInfo.FullQualifiedName.GetHashCode() + DirectPropertyName.GetHashCode() + Target.ElementInfo.FullQualifiedName.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			// Endpoints are compared by fully qualified name, so two Instance objects with the
			// same name count as the same endpoint.
			var other = obj as ObjectLink;
			return other != null
				&& other.Source.ElementInfo.FullQualifiedName == Source.ElementInfo.FullQualifiedName
				&& other.DirectPropertyName == DirectPropertyName
				&& other.Target.ElementInfo.FullQualifiedName == Target.ElementInfo.FullQualifiedName;
		}
	}
}
