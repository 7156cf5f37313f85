/*
 * Holds the validation state for one Essential model file. The constructor indexes the file's own
 * types, enums and instances, then registers the types of every other model part in a
 * namespace-keyed definition locator, first stripping each file's earlier contributions. Rule
 * methods receive this context and use it to infer the type of a property value and to decide
 * whether that value fits the property's declared type, covering primitive literals, lists, enum
 * members, references and direct inheritance. They also use it to find instances by walking
 * outward through enclosing namespaces and to check which constructs the file extension permits.
 * Instance name uniqueness is tracked across calls by a collector that registers each name the
 * first time it is seen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Essential.Core;
using Essential.Core.Types;
using Essential.Model.EssentialLang;

namespace Essential.Parser.ModelCheck
{
    public class EssentialValidationContext : ValidationContext
    {
        /// <summary>
        /// Filled only from this file's own namespaces in the constructor. LocateInstance reads
        /// nothing else, so instances of other model parts are never returned by
        /// FindLocalInstanceByName.
        /// </summary>
        Dictionary<string, Instance> dicLocalInstances = new Dictionary<string, Instance> (); // Key: fully qualified instance name

        public Dictionary<string, IModel> ModelParts { get; set; }

        public string FilePath { get; set; }

        public string CurrentInstanceType { get; set; }

        /// <summary>
        /// Namespace names are compared case-insensitively here. Entries inside each list are
        /// matched by the definition's simple Name using ordinal, case-sensitive equality.
        /// </summary>
        Dictionary<string, List<DefLocatorEntry>> definitionLocator = new Dictionary<string, List<DefLocatorEntry>> (StringComparer.OrdinalIgnoreCase); //NameSpace > Lista de DefLocatorEntry
        Dictionary<string, IDefinition> externalTypes = new Dictionary<string, IDefinition> (StringComparer.OrdinalIgnoreCase); // type name, TypeDef
        /// <summary>
        /// Both type maps use simple names as case-insensitive keys. A later type with the same
        /// name in another namespace or part overwrites the earlier one, for example "a.Person"
        /// then "b.Person" leaves only the second under "person".
        /// </summary>
        Dictionary<string, IDefinition> localTypes = new Dictionary<string, IDefinition>(StringComparer.OrdinalIgnoreCase); // type name, TypeDef

        public Dictionary<string, List<DefLocatorEntry>> DefinitionLocator { get { return definitionLocator; } }

        public Dictionary<string, IDefinition> ExternalTypes { get { return externalTypes; } }

        public Dictionary<string, IDefinition> LocalTypes { get { return localTypes; } }

        /// <summary>
        /// These are used as sets with the default case-sensitive comparer. Each Add method reports
        /// whether the name was new.
        /// </summary>
        Dictionary<string, string> UsingNamespaces = new Dictionary<string, string>();
        Dictionary<string, string> ExtendedNamespaces = new Dictionary<string, string>();

        /// <summary>
        /// Holds the first instance registered under each fully qualified name. Only
        /// IsThereAnInstanceAlreadyRegistered writes to it.
        /// </summary>
        IDictionary<string, Instance> InstanceCollector = new Dictionary<string, Instance> (); // Key: Fully Qualified name, Value: Instance

        [CLSCompliant (false)]
        public EssentialValidationContext (Dictionary<string, IModel> modelParts, string filePath, IModel model, IErrorReporter errorReporter, IResourceLocator resourceLocator)
            : base (model, errorReporter, resourceLocator)
        {
            FilePath = filePath;
            ModelParts = modelParts;

            RemoveDefinitionsFromFile (filePath);

            // AllElements is the base class's list of the current model's elements. Type and enum
            // definitions are attributed to filePath, and instances are keyed by their fully
            // qualified name.
            foreach (NameSpace ns in AllElements.Where (item => item is NameSpace)) {
                foreach (IDefinition tipo in ns.GetAll().Where (item => item is TypeDef || item is EnumDef)) {
                    InsertTypeInLocator (filePath, ns, tipo);
                    LocalTypes[tipo.Name] = tipo;
                }
                foreach (Instance instance in ns.GetAll().Where (item => item is Instance)) {
                    dicLocalInstances[instance.ElementInfo.FullQualifiedName] = instance;
                }
            }

            // A null ModelParts and null parts are skipped. From the parts, only type and enum
            // definitions are indexed; their instances are not.
            if (ModelParts != null) {
                foreach (IModel modelPart in ModelParts.Values) {
                    if (modelPart != null) {
                        // The part's file is first stripped from every entry, so an entry whose
                        // only file was this one is dropped and then rebuilt from the part's
                        // namespaces below.
                        RemoveDefinitionsFromFile(modelPart.FileName);

                        foreach (NameSpace ns in modelPart.GetAll().Where (item => item is NameSpace)) {
                            foreach (IDefinition tipo in ns.GetAll().Where (item => item is TypeDef || item is EnumDef)) {
                                InsertTypeInLocator (modelPart.FileName, ns, tipo);
                                ExternalTypes[tipo.Name] = tipo;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes a one-entry search space of "*" to the resource locator. Returns the first enum
        /// whose Name equals the argument exactly, or null when nothing matches.
        /// </summary>
        internal EnumDef FindEnum(string fullTypeName)
        {
            IList<string> nspace = new List<string>();
            nspace.Add("*");
            IList<EnumDef> enumsFound = ResourceLocator.LocateModelElementByType<EnumDef>(nspace);
            if (enumsFound != null)
            {
                foreach (EnumDef ed in enumsFound)
                {
                    if (fullTypeName.Equals (ed.Name))
                    {
                        return ed;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Infers a type name from the value's shape. Inline instances give "List&lt;T&gt;" from
        /// the first instance's type, and an expression gives "bool", "long" or "string". A
        /// reference gives its target's type only when exactly one instance matches. In every other
        /// case the result is "null", because an expression has already returned earlier.
        /// </summary>
        public string TypeOfValue(PropertyValue propValue)
        {
            if (propValue.Instances != null && propValue.Instances.Count > 0)
            {
                Instance element = propValue.Instances.First();
                return String.Format(CultureInfo.InvariantCulture, "List<{0}>", element.Type.FullTypeName);
            }


            if (propValue.Expression != null)
            {
                IExpression exp = propValue.Expression;
                string typeRepr = exp.FullText;
                if ("true".Equals(typeRepr) || "false".Equals(typeRepr))
                {
                    return "bool";
                }
                long num;
                // Whole-number text such as "42" or "-7" yields "long", while "3.5" or "abc" falls
                // through to "string".
                if (Int64.TryParse(typeRepr, out num))
                {
                    return "long";
                }
                return "string";
            }

            if (propValue.Refs.Count > 0)
            {
                // Only the first reference is resolved. Zero or several matches leave the method
                // returning "null".
                IList<Instance> foundRes = ResourceLocator.LocateModelElementByName<Instance>(propValue.Refs.First().Ref, propValue.ElementInfo.SearchSpace);
                if (foundRes.Count == 1)
                {
                    return foundRes[0].Type.FullTypeName;
                }
            }
            if (propValue.Expression != null)
            {
                return "unknown type";
            }
            else
            {
                return "null";
            }
        }

        /// <summary>
        /// The checks run in a fixed order: primitive types, an absent value on an optional
        /// property, an exact type-name match, list element types, enum members, and a single
        /// reference whose instance type is the declared type or a direct subtype.
        /// </summary>
        public bool IsValueAssignable(PropertyDef propType, PropertyValue propertyValue)
        {
            if (propType.Type is PrimitiveType)
            {
                return IsValueAssignableToPrimitiveType(propType, propertyValue);
            }

            string valueType = TypeOfValue(propertyValue);
            // "null" from TypeOfValue is accepted only when the property's minimum cardinality is
            // 0.
            if (valueType == "null" && propType.Cardinality.MinimunCardinality == 0 )
            {
                return true;
            }

            if (propType.Type.FullTypeName.Equals (valueType))
            {
                return true;
            }

            if (propType.Type is ListType)
            {
                IType elementType = ((ListType)propType.Type).ValueType;
                // Inline instances give "List<T>"; their element type T is what must fit.
                if (propertyValue.ValueAreInstances)
                    valueType = propertyValue.Instances.First().Type.FullTypeName;
                // For a reference value, valueType is the resolved instance type or "null". For
                // example, a List<Animal> filled with inline Dog instances checks whether "Dog" is
                // "Animal" or a direct subtype of it.
                return IsTypeValueAssignable(elementType, valueType, propertyValue.ElementInfo.SearchSpace);
            }

            EnumDef tEnum = FindEnum(propType.Type.FullTypeName);
            // Accepts a single reference such as "Color.Red" when the property's type resolves to
            // an enum with an item keyed "Red".
            if (tEnum != null && propertyValue.Refs.Count == 1 && IsDefinedInEnum(tEnum, propertyValue.Refs.First().Ref))
            {
                return true;
            }
            if (propertyValue.Refs.Count == 1)
            {
                var refItem = propertyValue.Refs.First();
                var targetType = ResourceLocator.LocateModelElementByName<Instance>(refItem.Ref , ((ModelElement)refItem).ElementInfo.SearchSpace);
                // A reference matching zero or several instances is accepted at this point rather
                // than rejected.
                if (targetType.Count != 1)
                {
                    return true;
                }

                var targetInstance = targetType[0];
                if (IsSameOrSubtypeOf(targetInstance.Type.FullTypeName, propType.Type.FullTypeName, propertyValue.ElementInfo.SearchSpace)) {
                    return true;
                }
            }

            return false;
        }

        private bool IsTypeValueAssignable(IType targetType, string valueType, IList<string> searchSpace) {
            return IsSameOrSubtypeOf(valueType, targetType.FullTypeName, searchSpace);
        }

        /// <summary>
        /// Plain string equality is tried first. Otherwise both names are resolved to composite
        /// types and compared by fully qualified name. After that, only the types listed directly
        /// in the subtype's Inheritance are compared; their own ancestors are not visited.
        /// </summary>
        private bool IsSameOrSubtypeOf(string subType, string baseType, IList<string> searchSpace) {
            // IsType check for subType : baseType
            if (subType.Equals(baseType)) {
                return true;
            }
            var subCompoType = GetCompoTypeFor (subType, searchSpace);
            var baseCompoType = GetCompoTypeFor (baseType, searchSpace);
            if (subCompoType == null || baseCompoType == null) {
                return false;
            }
            if (subCompoType.FullQualifiedName == baseCompoType.FullQualifiedName) {
                return true;
            }
            foreach (var reference in subCompoType.Inheritance) {
                var referencedType = GetCompoTypeFor(reference.FullTypeName, reference.ElementInfo.SearchSpace);
                if (referencedType != null && referencedType.FullQualifiedName == baseCompoType.FullQualifiedName) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the first TypeDef found in the search space and asks the composite type provider
        /// for it by its fully qualified name. Returns null when no TypeDef matches.
        /// </summary>
        private ICompositeType GetCompoTypeFor(string typeName, IList<string> searchSpace) {
            var typeDefs = ResourceLocator.LocateModelElementByName<ITypeDef>(typeName, searchSpace);
            if (typeDefs == null || typeDefs.Count == 0) {
                return null;
            }
            return ResourceLocator.CompositeTypeProvider.GetType(typeDefs[0].ElementInfo.FullQualifiedName);

        }

        /// <summary>
        /// Inline instances and references never fit a primitive, while an absent expression always
        /// does. Otherwise the literal kind must match the declared name. Numeric types also need
        /// IsValid and a non-null value of the matching width. "date", "time" and "datetime" all
        /// accept any valid DateTimeLiteral, and any other primitive name fails.
        /// </summary>
        private static bool IsValueAssignableToPrimitiveType(PropertyDef propType, PropertyValue propertyValue)
        {
            PrimitiveType declarationType = (PrimitiveType) propType.Type;
            if (propertyValue.ValueAreInstances || propertyValue.ValueAreReferences)
            {
                return false;
            }
            if (propertyValue.Expression == null)
            {
                return true;
            }

            IExpression exp = propertyValue.Expression;
            Essential.Model.EssentialLang.NumericLiteral num = exp as NumericLiteral;
            Essential.Model.EssentialLang.DateTimeLiteral dat = exp as DateTimeLiteral;

            switch (declarationType.FullTypeName)
            {
                case "string":
                    return (propertyValue.Expression is StringLiteral);
                case "int":
                    if (num != null && num.IsValid())
                    {
                        return (num.IntValue != null);
                    }
                    return false;
                case "long":
                    if (num != null && num.IsValid())
                    {
                        return (num.LongValue != null);
                    }
                    return false;
                case "decimal":
                    if (num != null && num.IsValid())
                    {
                        return (num.DecimalValue != null);
                    }
                    return false;
                case "char":
                    Essential.Model.EssentialLang.CharLiteral cl = exp as CharLiteral;
                    return (cl != null && cl.IsValid());
                case "bool":
                    Essential.Model.EssentialLang.BoolLiteral bl = exp as BoolLiteral;
                    return (bl != null && bl.IsValid());
                case "date":
                    return (dat != null && dat.IsValid());
                case "time":
                    return (dat != null && dat.IsValid());
                case "datetime":
                    return (dat != null && dat.IsValid());
                default:
                    return false;
            }
        }

        /// <summary>
        /// The key must split into exactly two dot-separated parts, and only the second part is
        /// compared case-sensitively with item keys. "Color.Red" checks "Red", while "Red" or
        /// "x.Color.Red" fails. The first part is not compared with the enum's name.
        /// </summary>
        static bool IsDefinedInEnum(EnumDef tEnum, string key)
        {
            string[] parts = key.Split('.');
            if (parts.Length != 2)
            {
                return false;
            }
            string item = parts[1];
            foreach (EnumItem enumItem in tEnum.Items)
            {
                if (enumItem.Key.Equals(item))
                {
                    return true;
                }
            }
            return false;
        }

        public NameSpace CurrentNamespace { get; set; }

        /// <summary>
        /// Returns false when the namespace was already recorded and true when it is newly added.
        /// </summary>
        public bool AddNamespaceUsing(string ns)
        {
            if (UsingNamespaces.ContainsKey (ns))
                return false;
            
            UsingNamespaces[ns] = ns;
            return true;
        }
        public bool AddNamespaceExtends(string ns)
        {
            if (ExtendedNamespaces.ContainsKey(ns))
                return false;
            
            ExtendedNamespaces[ns] = ns;
            return true;
        }

        /// <summary>
        /// Derived from the file extension without its dot, so "model.meta" gives "meta". Case is
        /// kept, so ".META" matches neither mode below.
        /// </summary>
        public string ParsingMode { 
            get{ 
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(FilePath);
                return fileInfo.Extension.TrimStart ('.');
            }
        }

        /// <summary>
        /// Files in "meta" mode allow type, enum and extends definitions, and "ess" mode allows
        /// instances. Both modes allow using, and any other extension allows none of these.
        /// </summary>
        public bool TypeDefinitionsAllowed()
        {
            return IsMetaParsingMode ();
        }

        public bool EnumDefinitionsAllowed()
        {
            return TypeDefinitionsAllowed();
        }

        public bool InstacesAllowed()
        {
            return IsInstanceParsingMode ();
        }

        public bool ExtendsKeywordAllowed()
        {
            return IsMetaParsingMode();
        }

        public bool UsingKeywordAllowed()
        {
            return IsInstanceParsingMode () || IsMetaParsingMode ();
        }

        private bool IsMetaParsingMode()
        {
            return "meta".Equals (ParsingMode);
        }

        private bool IsInstanceParsingMode()
        {
            return "ess".Equals (ParsingMode);
        }

        /// <summary>
        /// Creates the namespace's list on first use. An existing entry with the same simple name
        /// only gains the file; its Definition keeps the first one inserted.
        /// </summary>
        private void InsertTypeInLocator(string file, NameSpace ns, IDefinition type)
        {
            if (!DefinitionLocator.ContainsKey(ns.Name))
            {
                DefinitionLocator.Add(ns.Name, new List<DefLocatorEntry>());
            }
            DefLocatorEntry lItem = LocateDefLocatorEntry(DefinitionLocator[ns.Name], type);
            if (lItem != null)
            {
                lItem.AddFile(file);
            }
            else
            {
                DefLocatorEntry entry = new DefLocatorEntry { Definition = type, DefinitionNameSpace = ns.Name };
                entry.AddFile(file);
                DefinitionLocator[ns.Name].Add(entry);
            }
        }

        static DefLocatorEntry LocateDefLocatorEntry(List<DefLocatorEntry> list, IDefinition tipo)
        {
            foreach (DefLocatorEntry lItem in list)
            {
                if (lItem.Definition.Name == tipo.Name)
                {
                    return lItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Removal runs in two phases because removing from a list or dictionary while enumerating
        /// it throws. Emptied entries are removed after each namespace's scan, and emptied
        /// namespaces are removed after the outer loop.
        /// </summary>
        private void RemoveDefinitionsFromFile(string file)
        {
            List<DefLocatorEntry> itemsToRemove = new List<DefLocatorEntry>();
            IList<string> keysToRemove = new List<string>();
            foreach (KeyValuePair<string, List<DefLocatorEntry>> entry in DefinitionLocator)
            {
                foreach (DefLocatorEntry lItem in entry.Value)
                {
                    lItem.RemoveFile(file);
                    if (lItem.DefinedInFiles.Count == 0)
                    {
                        itemsToRemove.Add(lItem);
                    }
                }
                foreach (DefLocatorEntry item in itemsToRemove)
                {
                    entry.Value.Remove(item);
                }
                // The buffer is reused for every namespace, so it must be cleared before the next
                // one is scanned.
                itemsToRemove.Clear();
                if (entry.Value.Count == 0)
                {
                    keysToRemove.Add(entry.Key);
                }
            }
            foreach (string key in keysToRemove)
            {
                DefinitionLocator.Remove(key);
            }
        }

        /// <summary>
        /// Tries the name as given first. It then prefixes each enclosing namespace from innermost
        /// to outermost, so from "a.b.c" the name "x" tries "x", "a.b.c.x", "a.b.x" and "a.x".
        /// Finally it tries every namespace of this model, as "ns.x".
        /// </summary>
        public Instance FindLocalInstanceByName(string instanceLocalName, IModelElement fromElement)
        {
            Instance instance = LocateInstance(instanceLocalName);
            if (instance != null)
                return instance;
            var namespaceParts = fromElement.ElementInfo.Namespace.Split('.');
            for (int i = namespaceParts.Length; i > 0 ; i-- ){
                string ns = MergeNamespaceParts(namespaceParts, i);
                string key = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.{1}", ns, instanceLocalName);
                instance = LocateInstance(key);
                if (instance != null)
                    return instance;
            }

            foreach(NameSpace ns in AllElements.Where (item => item is NameSpace)){
                string key = String.Format(CultureInfo.InvariantCulture, "{0}.{1}", ns.Name, instanceLocalName);
                instance = LocateInstance(key) ;
                if (instance != null)
                    return instance;
            }
            return null;
        }

        /// <summary>
        /// Joins the first itemCount parts with dots, so ["a","b","c"] with 2 gives "a.b".
        /// </summary>
        private string MergeNamespaceParts(string[] nsParts, int itemCount)
        {
            StringBuilder sb = new StringBuilder ();
            string prefix = "";
            for (int i = 0; i < itemCount; i++) {
                sb.AppendFormat ("{0}{1}", prefix, nsParts [i]);
                prefix = ".";
            }
            return sb.ToString ();
        }

        Instance LocateInstance(string key)
        {
            if (this.dicLocalInstances.ContainsKey (key))
                return dicLocalInstances [key];

            return null;
        }

        /// <summary>
        /// The three scope lookups delegate to the resource locator using the requesting element's
        /// search space.
        /// </summary>
        public IList<Instance> LocateInstanceInScope(string localIdentifier, IModelElement fromElement)
        {
            return ResourceLocator.LocateModelElementByName<Instance>(localIdentifier, fromElement.ElementInfo.SearchSpace);
        }

        public IList<TypeDef> LocateTypeDefInScope(string typeName , IModelElement fromElement)
        {
            return ResourceLocator.LocateModelElementByName<TypeDef>(typeName, fromElement.ElementInfo.SearchSpace);
        }

        public IList<EnumDef> LocateEnumDefInScope(string enumDefName, IModelElement fromElement)
        {
            return ResourceLocator.LocateModelElementByName<EnumDef>(enumDefName, fromElement.ElementInfo.SearchSpace);
        }

        /// <summary>
        /// Collapses partial definitions to distinct fully qualified names, using the dictionary
        /// keys as a set. Two "a.Person" partials and one "b.Person" give two names.
        /// </summary>
        public static IList<string> GetUniqueTypeNames(IList<TypeDef> partialDefs) {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (TypeDef tpdfRef in partialDefs)
            {
                result[tpdfRef.ElementInfo.FullQualifiedName ] = null;
            }
            return result.Keys.ToList<string>();
        }

        /// <summary>
        /// Returns the instance already registered under the same fully qualified name and leaves
        /// the collector unchanged. Otherwise it registers the item and returns null, so calling it
        /// twice with the same item returns that item the second time.
        /// </summary>
        internal Instance IsThereAnInstanceAlreadyRegistered(Instance item)
        {
            string key = item.FullQualifiedInstanceName;
            if (InstanceCollector.ContainsKey(key))
                return InstanceCollector[key];
            InstanceCollector.Add(key, item);
            return null;
        }
    }
}
