/*
 * Turns Essential model elements into nested Hashtables so generators can read property values by
 * name. The public ToHashTable overloads dispatch on the element kind. Files and namespaces are
 * walked for their instances, and each instance's properties become entries holding literal
 * values, nested tables or lists of tables. Nested instances and references are converted by
 * recursion through the same methods. IsUnivaluatedProperty decides between a single table and a
 * list, and ResolveReferenceInModel finds a referenced element by name. All three caches are
 * static, so every converter instance shares them until ClearCache empties them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Essential.Core;
using Essential.Core.Types;
using Essential.Model.EssentialLang;

namespace Essential.Runtime.Model2Hashtable
{
    /// <summary>
    /// This is an utility class that helps convert a model element to a C# Hashtable.
    /// This will allow you in your generator to then generate things in a simpler way.
    /// </summary>
    public class Model2HashTableConverter
    {
        #region private fields

        /// <summary>
        /// Supplies type definitions and element lookups; when null, properties take the list
        /// branch and unresolved references give null.
        /// </summary>
        IResourceLocator ResourceLocator;
        #endregion private fields

        /// <summary>
        /// Initializes a new instance of the <see cref="Model2HashTableConverter" /> class.
        /// </summary>
        public Model2HashTableConverter(IResourceLocator resourceLocator)
        {
            ResourceLocator = resourceLocator;
        }

        #region private fields

        /// <summary>
        /// The already converted cache
        /// </summary>
        private static readonly Dictionary<Guid, Hashtable> AlreadyConvertedCache = new Dictionary<Guid, Hashtable>();

        /// <summary>
        /// In "Essential" property cardinality supports multivalue (can be collection),
        /// this dictionary cache tells you if a property is univalued (single value) or multivalued (collection)
        /// </summary>
        private static readonly IDictionary<string, bool> UnivaluatedPropertyCache = new Dictionary<string, bool>();

        /// <summary>
        /// Maps a key built from the source element's qualified name, the reference name and the
        /// source's unique id to the resolved element; only successful resolutions are stored.
        /// </summary>
        private static readonly IDictionary<string, IModelElement> ResolvedRefInModelCache = new Dictionary<string, IModelElement>();

        #endregion private fields

        /// <summary>
        /// Clears the cache.
        /// </summary>
        public void ClearCache()
        {
            // The caches are static, so clearing through any instance empties them for every
            // converter in the process.
            AlreadyConvertedCache.Clear();
            UnivaluatedPropertyCache.Clear();
            ResolvedRefInModelCache.Clear();
        }

        /// <summary>
        /// Converts an Essential model element to a hashtable
        /// </summary>
        /// <param name="modelItem">The model item.</param>
        /// <returns></returns>
        public Hashtable ToHashTable(IModelElement modelItem)
        {
            // Dispatches on the runtime type; any other element kind yields null.
            if (modelItem is Instance)
            {
                return ToHashTable(modelItem as Instance);
            }
            if (modelItem is NameSpace)
            {
                return ToHashTable(modelItem as NameSpace);
            }
            if (modelItem is EssentialFile)
            {
                return ToHashTable(modelItem as EssentialFile);
            }

            return null;
        }

        /// <summary>
        /// Converts an Essential model to a hashtable
        /// </summary>
        /// <returns></returns>
        public Hashtable ToHashTable(EssentialFile model)
        {
            if (model == null)
            {
                return null;
            }

            // Keys are namespace-qualified so that instances with the same name in different
            // namespaces do not collide; a repeated qualified name keeps the last instance
            // converted.
            var rootHash = new Hashtable();
            foreach (var ns in model.NameSpaces)
            {
                foreach (var element in ns.Defs)
                {
                    // Only Instance definitions become entries; other definitions are skipped.
                    if (element is Instance)
                    {
                        var instance = element as Instance;
                        var instanceHash = ToHashTable(instance);
                        // For namespace Shop and instance Cart the key is Shop.Cart; an empty
                        // namespace name gives just Cart.
                        string instanceName = CreateQualifiedName(ns.Name, instance.Name);
                        rootHash[instanceName] = instanceHash;
                    }
                }
            }
            return rootHash;
        }

        /// <summary>
        /// Converts an Essential namespace to a hashtable
        /// </summary>
        /// <returns></returns>
        public Hashtable ToHashTable(NameSpace ns)
        {
            if (ns == null)
            {
                return null;
            }
            // Unlike the file overload, keys here are bare instance names, so two equally named
            // instances keep only the later one.
            var rootHash = new Hashtable();
            foreach (var element in ns.Defs)
            {
                if (element is Instance)
                {
                    var instance = element as Instance;
                    var instanceHash = ToHashTable(instance);
                    string instanceName = instance.Name;
                    rootHash[instanceName] = instanceHash;
                }
            }
            return rootHash;
        }

        private static string CreateQualifiedName(string ns, string name)
        {
            // A null or empty namespace returns the bare name, avoiding a leading dot.
            if (string.IsNullOrEmpty(ns))
            {
                return name;
            }

            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", ns, name);
        }

        /// <summary>
        /// Converts an Essential instance to a hashtable
        /// </summary>
        /// <param name="instance">Essential instance</param>
        /// <returns></returns>
        public Hashtable ToHashTable(Instance instance)
        {
            if (instance == null)
            {
                return null;
            }
            // The unique id keys the conversion cache, so the same instance reached from several
            // places maps to one shared table.
            var guid = instance.UniqueId;

            Hashtable ht = null;
            if (AlreadyConvertedCache.ContainsKey(guid))
            {
                return AlreadyConvertedCache[guid];
            }

            ht = new Hashtable();
            // The table is cached before its properties are filled, so a chain of references
            // leading back to this instance returns this same, partly built table instead of
            // recursing without end.
            AlreadyConvertedCache[guid] = ht;

            foreach (var prop in instance.Properties)
            {
                // Each property is read as exactly one kind, checked in order: a literal
                // expression, nested instances, then references; the first present kind wins.
                if (prop.Expression != null)
                {
                    var exp = prop.Expression;
                    object obj = null;

                    // Strings keep their full source text; booleans, dates, chars and numbers are
                    // stored as typed values, with every number held as a decimal.
                    if (exp is StringLiteral)
                    {
                        obj = exp.FullText;
                    }
                    else if (exp is BoolLiteral)
                    {
                        obj = (exp as BoolLiteral).BoolValue;
                    }
                    else if (exp is DateTimeLiteral)
                    {
                        obj = (exp as DateTimeLiteral).DateTimeValue;
                    }
                    else if (exp is CharLiteral)
                    {
                        obj = (exp as CharLiteral).CharValue;
                    }
                    else if (exp is NumericLiteral)
                    {
                        obj = (exp as NumericLiteral).DecimalValue;
                    }
                    // An expression of any other kind still adds the key, with a null value.
                    ht[prop.Name] = obj;
                }
                else if (prop.Instances != null && prop.Instances.Count > 0)
                {
                    // A single nested instance becomes a table only when the declared property is
                    // univalued; otherwise even one instance is wrapped in a list, so collection
                    // properties give templates a list.
                    if (prop.Instances.Count == 1 && IsUnivaluatedProperty(instance, prop))
                    {
                        ht[prop.Name] = ToHashTable(prop.Instances.First());
                    }
                    else
                    {
                        IList<Hashtable> hlist = new List<Hashtable>();
                        foreach (var innerInstance in prop.Instances)
                        {
                            hlist.Add(ToHashTable(innerInstance));
                        }
                        ht[prop.Name] = hlist;
                    }
                }
                else if (prop.Refs != null && prop.Refs.Count > 0)
                {
                    if (prop.Refs.Count == 1 && IsUnivaluatedProperty(instance, prop))
                    {
                        // The reference is resolved by name relative to this instance, then
                        // converted through the dispatching overload, so an unresolved target
                        // gives a null entry.
                        IModelElement target = ResolveReferenceInModel(instance, prop.Refs.First().Ref);
                        ht[prop.Name] = ToHashTable(target);
                    }
                    else
                    {
                        // List elements keep the order of the references; unresolved ones appear
                        // as null entries.
                        IList<Hashtable> hlist = new List<Hashtable>();
                        foreach (var innerValue in prop.Refs)
                        {
                            IModelElement target = ResolveReferenceInModel(instance, innerValue.Ref);
                            hlist.Add(ToHashTable(target));
                        }
                        ht[prop.Name] = hlist;
                    }
                }
            }

            // Properties with no expression, instances or references add no key, so templates see
            // them as missing rather than null.
            return ht;
        }

        /// <summary>
        /// Determine if a property is univalued property e.g. multi-valued or single valued
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="propValue">The prop value.</param>
        /// <returns></returns>
        private bool IsUnivaluatedProperty(Instance instance, IPropertyValue propValue)
        {

            // Without a locator the answer is false, which leads to the list branch.
            if (ResourceLocator == null)
            {
                return false;
            }

            IType metaType = instance.Type;
            // The key joins the type's full name and the property name, for example
            // Shop.Cart.Items, so the type lookup runs once per type and property.
            string key = string.Format("{0}.{1}", metaType.FullTypeName, propValue.Name);
            if (!UnivaluatedPropertyCache.ContainsKey(key))
            {
                // The type definition is looked up in the instance's own search space.
                var typeDef = ResourceLocator.GetCompositeType(metaType.FullTypeName, true, instance.ElementInfo.SearchSpace);
                var property = typeDef.GetTypeDefition(propValue.Name);
                // Only list and dictionary properties can be multivalued, and they count as
                // univalued when their maximum cardinality is 1; every other type is univalued.
                if (property.Type is ListType || property.Type is DictionaryType)
                {
                    UnivaluatedPropertyCache[key] = property.Cardinality.MaximunCardinality == 1;
                }
                else
                {
                    UnivaluatedPropertyCache[key] = true;
                }
            }
            return UnivaluatedPropertyCache[key];
        }

        /// <summary>
        /// Resolves a reference in the Model.
        /// </summary>
        /// <param name="from">The reference.</param>
        /// <param name="referenceName">Name of the reference.</param>
        /// <returns></returns>
        private IModelElement ResolveReferenceInModel(IModelElement from, string referenceName)
        {
            // The key includes the source's unique id, so two elements with the same qualified
            // name and reference name are resolved and cached separately.
            string key = string.Format("{0}::{1}-{2}", from.ElementInfo.FullQualifiedName, referenceName, from.UniqueId);
            if (!ResolvedRefInModelCache.ContainsKey(key))
            {
                // lazy resolution of reference
                if (ResourceLocator == null)
                {
                    return null;
                }

                // The locator's result is used only when it finds exactly one instance; zero or
                // several matches fall through to a scan of the model root.
                var elements = ResourceLocator.LocateModelElementByName<Instance>(referenceName, from.ElementInfo.SearchSpace);
                if (elements.Count == 1)
                {
                    ResolvedRefInModelCache[key] = elements.First();
                }
                else if (from != null && from.ElementInfo != null && from.ElementInfo.ModelRoot != null)
                {
                    // The fallback takes the first named element in the model whose element name
                    // equals the reference name.
                    var objects = from.ElementInfo.ModelRoot.GetAll()
                              .Where(it => it.HasName() && it.ElementInfo.ElementName == referenceName);
                    if (objects.Count() > 0)
                    {
                        var target = objects.First();
                        ResolvedRefInModelCache[key] = target;
                    }
                    else
                    {
                        // A failed lookup is not cached, so later calls try again.
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            return ResolvedRefInModelCache[key];
        }
    }
}
