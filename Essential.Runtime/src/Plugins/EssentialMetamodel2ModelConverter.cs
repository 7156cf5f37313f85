/*
 * Turns the namespaces found through a resource locator into a metamodel description: one model
 * instance, then Namespace, Class, Property, Enum and EnumItem instances, all added to a single
 * root namespace. ConvertModel first fills three maps shared across the class: type and enum
 * definitions keyed by full name, and qualifying namespaces keyed by unique id. The emitters then
 * walk those maps and number each instance with running counters. Cross-references are plain name
 * strings such as CL2 or EN1IT3, so the counters in different methods must advance in the same
 * order. ModelInfoBuilder runs last over the finished file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Essential.Core;
using Essential.Core.Naming;
using Essential.Core.Types;
using Essential.Model.EssentialLang;

namespace Essential.Runtime.Plugins
{
    /// <summary>
    /// Each call to Convert uses a new converter, so the type, enum and namespace maps start empty
    /// every time.
    /// </summary>
    class EssentialMetamodel2ModelConverter 
    {
        /// <summary>
        /// Converts a Essential Model to a Essential Metamodel Instance 
        /// </summary>
        internal static EssentialFile Convert(IResourceLocator iResourceLocator, out Instance rootObjectModel)
        {
            // The converter object carries the maps filled during ConvertModel; the caller gets
            // the whole file as the return value and the root model instance through the out
            // parameter.
            EssentialMetamodel2ModelConverter conv = new EssentialMetamodel2ModelConverter(iResourceLocator);
            return conv.ConvertModel(out rootObjectModel);
        }

        /// <summary>
        /// Used twice: to enumerate namespaces in ConvertModel, and to resolve each class's
        /// composite type by full name in AddTypeAsInstance.
        /// </summary>
        private IResourceLocator ResourceLocator;

        private EssentialMetamodel2ModelConverter(IResourceLocator iResourceLocator)
        {
            ResourceLocator = iResourceLocator;
        }


        /// <summary>
        /// Builds a flat namespace "Model" of Instance definitions that refer to each other by
        /// generated names: "model", NSn, CLn, CLnPRm, ENn and ENnITm.
        /// </summary>
        private EssentialFile ConvertModel( out Instance rootObjectModel )
        {
            var model = new EssentialFile();
            // The generated file carries a using reference to Essential.Metamodel alongside the
            // Model namespace that receives every instance.
            model.NamespaceReferences.Add(new UsingRef { Namespace = "Essential.Metamodel" });
            var root = new NameSpace() { Name = "Model" };
            model.NameSpaces.Add(root);

            // Definitions are keyed by full name and namespaces by element, so a name used in two
            // namespaces, or a namespace split over two files, keeps every definition.
            foreach (var ns in ResourceLocator.LocateModelElementByType<NameSpace>(new List<string> {"*"}))
            {
                // Becomes true once the namespace holds at least one type or enum definition.
                bool hasDefinition = false;

                foreach(IDefinition def in ns.Defs)
                {
                    // Both casts are tried, but the type branch is checked first, so a definition
                    // that is both is recorded only as a type.
                    ITypeDef type = def as ITypeDef;
                    IEnumDef enumDef = def as IEnumDef;
                    if (type != null)
                    {
                        // A later definition with the same full name replaces the earlier one, so
                        // only one class is numbered for that name.
                        this.types[type.ElementInfo.FullQualifiedName] = type;
                        hasDefinition = true;
                    }
                    else if (enumDef != null)
                    {
                        this.enums[enumDef.ElementInfo.FullQualifiedName] = enumDef;
                        hasDefinition = true;
                    }
                }

                // Namespaces holding only other kinds of definitions are left out and get no NS
                // number.
                if (hasDefinition)
                {
                    // Keying by unique id means the same namespace element met twice is stored
                    // only once.
                    nsDic[ns.UniqueId.ToString()] = ns;
                }
            }
            
            // NS numbers here and in AddNamespaceInstances both come from enumerating nsDic.Values
            // in the same order, so NS1 in the model's list is the namespace emitted as NS1.
            rootObjectModel = AddEssentialModelInstance( root, nsDic);

            //Classes
            AddNamespaceInstances(root, nsDic);

            // Pre-increment below makes numbering start at 1, so the first type in the map becomes
            // CL1.
            int classCount = 0;
            // The class numbers follow the order of the types map, counted over all namespaces,
            // as are the CL refs that namespace instances hold.
            foreach (ITypeDef type in this.types.Values)
            {
                AddTypeAsInstance(root, type, ++classCount);

                // The property counter restarts for each class, so a class numbered 2 with three
                // properties yields CL2PR1, CL2PR2 and CL2PR3, matching the refs AddTypeAsInstance
                // writes.
                int propertyCount = 0;
                foreach (IProperty prop in type.TypeDefinitions)
                {
                    AddPropertyAsInstance(root, prop, classCount, ++propertyCount);
                }
            }

            //Enumerations
            int enumCount = 0;
            foreach (IEnumDef enumDef in this.enums.Values)
            {
                // Enums follow the same scheme as classes: the first enum in the map is EN1 and
                // its items are EN1IT1, EN1IT2 and so on.
                AddEnumAsInstance(root, enumDef, ++enumCount);

                int itemCount = 0;
                foreach (IEnumItem item in enumDef.Items)
                {
                    AddEnumItemAsInstance(root, item, enumCount, ++itemCount);
                }
            }


            // Model info is built only after every instance has been added, so all references can
            // resolve.
            ModelInfoBuilder.BuildModel( model );            
            
            // By this point the root namespace holds, in order, the model instance, every
            // namespace instance, then class/property groups and enum/item groups.
            return model;
        }

        /// <summary>
        /// The class and enum counters run across all namespaces rather than per namespace; for
        /// example, NS1 with two types refers to CL1 and CL2, and NS2 with one type refers to CL3.
        /// </summary>
        private void AddNamespaceInstances(NameSpace rootNs, Dictionary<string, NameSpace> nsDic)
        {
            int nsCount = 0;
            int classCount = 0;
            int enumCount = 0;
            foreach (var ns in nsDic.Values)
            {
                var nsInstance = new Instance();
                nsInstance.Type = new PrimitiveType { Name = "Namespace" };
                nsInstance.Name = BuildReferenceForNamespace(++nsCount); 
                nsInstance.AddProperty("Name", ns.Name);
                // The Classes property is added even when empty, so a namespace holding only enums
                // still gets a Classes entry with no refs.
                var propClase = new PropertyValue();
                nsInstance.Properties.Add(propClase);
                propClase.Name = "Classes";
                foreach (IDefinition type in ns.Defs)
                {
                    if (type is ITypeDef)
                    {
                        // Builds the same CL string shape as BuildReferenceForClass, inline.
                        propClase.Refs.Add(new ValueRef() { Ref = String.Format("CL{0}", ++classCount) });
                    }
                }
                var propEnum = new PropertyValue();
                nsInstance.Properties.Add(propEnum);
                propEnum.Name = "Enums";
                // A second pass over the same definitions collects the enum refs, so Classes is
                // always written before Enums.
                foreach (IDefinition type in ns.Defs)
                {
                    if (type is IEnumDef)
                    {
                        propEnum.Refs.Add(new ValueRef() { Ref = String.Format("EN{0}", ++enumCount) });
                    }
                }
                // Each namespace instance is named NSn with the same counter order as the model's
                // Namespaces list.
                rootNs.Defs.Add(nsInstance);
            }
        }

        /// <summary>
        /// Creates the single instance named "model" that lists every namespace by its NS
        /// reference.
        /// </summary>
        private Instance AddEssentialModelInstance(NameSpace rootNs, IDictionary<string, NameSpace> nsDic)
        {
            var inst = new Instance();
            inst.Type = new PrimitiveType { Name = "EssentialModel" };
            inst.Name = BuildReferenceModel();
            // The Name property is a fixed value, not taken from any input.
            inst.AddProperty("Name", "name");
            // Sortable "s" format, for example 2000-01-31T13:45:00, in local time.
            inst.AddProperty("GenerationTimestamp", DateTime.Now.ToString("s"));

            var propColl = new PropertyValue();
            inst.Properties.Add(propColl);
            propColl.Name = "Namespaces";

            // This counter restarts at 1 and walks nsDic.Values just as AddNamespaceInstances
            // does, so the refs line up.
            int nsCount = 0;
            foreach (NameSpace ns in nsDic.Values)
            {
                propColl.Refs.Add(new ValueRef() { Ref = BuildReferenceForNamespace(++nsCount) });
            }

            // Added before any namespace instance, so it is the first definition in the root
            // namespace.
            rootNs.Defs.Add(inst);
            return inst;
        }

        private Instance AddTypeAsInstance(NameSpace rootNs, ITypeDef type, int classIndex)
        {
            // The class name comes from the composite type provider, not from type.Name; a null
            // result would throw on cType.Name.
            ICompositeType cType = ResourceLocator.CompositeTypeProvider.GetType(type.ElementInfo.FullQualifiedName);
            var inst = new Instance();
            inst.Type = new PrimitiveType { Name = "Class" };
            inst.Name = BuildReferenceForClass(classIndex); 
            // The Name is taken from cType, while the property refs below come from
            // type.TypeDefinitions.
            inst.AddProperty("Name", cType.Name);
            var prop = new PropertyValue();
            inst.Properties.Add(prop);
            prop.Name = "Properties";
            int propertyCount=0;
            // Property refs use the same running count as ConvertModel, so CL3PR2 is the second
            // property of the third class.
            foreach(IProperty property in type.TypeDefinitions)
            {
                prop.Refs.Add(new ValueRef() { Ref = BuildReferenceForClassProperty(classIndex, ++propertyCount) });
            }
            rootNs.Defs.Add(inst);
            return inst;
        }

        private Instance AddEnumAsInstance(NameSpace rootNs, IEnumDef enumDef, int enumIndex)
        {
            var inst = new Instance();
            inst.Type = new PrimitiveType { Name = "Enum" };
            inst.Name = BuildReferenceForEnum(enumIndex);
            // Unlike classes, an enum's name comes directly from the definition.
            inst.AddProperty("Name", enumDef.Name);
            var prop = new PropertyValue();
            inst.Properties.Add(prop);
            prop.Name = "Items";
            int itemCount = 0;
            foreach (IEnumItem item in enumDef.Items)
            {
                prop.Refs.Add(new ValueRef() { Ref = BuildReferenceForEnumItem(enumIndex, ++itemCount) });
            }
            rootNs.Defs.Add(inst);
            return inst;
        }

        private Instance AddPropertyAsInstance(NameSpace rootNs, IProperty property, int classIndex, int propertyIndex)
        {
            var inst = new Instance();
            inst.Type = new PrimitiveType { Name = "Property" };
            // The name must match the ref written for this property by AddTypeAsInstance, built
            // from the same two indices.
            inst.Name = BuildReferenceForClassProperty(classIndex, propertyIndex);

            inst.AddProperty("Name", property.Name);
            inst.AddProperty("Type", property.Type.FullTypeName);
            // A property counts as an attribute only when its type is a PrimitiveType; lists and
            // dictionaries are neither attributes nor, for dictionaries, lists.
            bool isAttribute = IsAttributeValueForProperty(property.Type);
            bool isList = IsListValueForProperty(property.Type);
            inst.AddProperty("IsAttribute", isAttribute);
            inst.AddProperty("IsList", isList);

            ICardinality customCard;
            // Defaults for an undefined cardinality: primitives 1..1, lists 0..*, anything else,
            // including dictionaries, 0..1.
            if (property.Cardinality.IsUndefined)
            {
                customCard = new Cardinality();
                if (isAttribute)
                {
                    customCard.MinCard = "1";
                    customCard.MaxCard = "1";
                }
                else if (isList)
                {
                    customCard.MinCard = "0";
                    customCard.MaxCard = "*";
                }
                else
                {
                    customCard.MinCard = "0";
                    customCard.MaxCard = "1";
                }
            }
            else
                customCard = property.Cardinality;

            // For example, a dictionary property with undefined cardinality gets IsAttribute
            // false, IsList false, cardinality 0..1 and a ValueType naming the dictionary's value
            // type.
            var valueType = GetValueType(property.Type);
            if (valueType != null)
            {
                inst.AddProperty("ValueType", valueType);
            }

            // Min and max come from the defaulted cardinality when the declared one was undefined,
            // so they are always written.
            inst.AddProperty("MinimunCardinality", customCard.MinimunCardinality);
            inst.AddProperty("MaximunCardinality", customCard.MaximunCardinality);
            inst.AddProperty("Cardinality", customCard.ToString());
            inst.AddProperty("Composition", property.IsComposition);
            // The four Opposite properties are written only when the property has an opposite;
            // otherwise the instance has none of them.
            if (property.Opposite != null)
            {
                ICardinality customInvCard;
                // An opposite with an undefined cardinality defaults to 0..*, whatever its type.
                if (property.Opposite.Cardinality.IsUndefined)
                {
                    customInvCard = new Cardinality();
                    customInvCard.MinCard = "0";
                    customInvCard.MaxCard = "*";
                }
                else
                    customInvCard = property.Opposite.Cardinality;


                inst.AddProperty("OppositeRole", property.Opposite.Name);
                inst.AddProperty("OppositeMinimunCardinality", customInvCard.MinimunCardinality);
                inst.AddProperty("OppositeMaximunCardinality", customInvCard.MaximunCardinality);
                inst.AddProperty("OppositeCardinality", customInvCard.ToString());
            }
            rootNs.Defs.Add(inst);

            return inst;
        }

        /// <summary>
        /// Uses an is-test, so types derived from PrimitiveType also count as attributes.
        /// </summary>
        static bool IsAttributeValueForProperty(IType type)
        {
            if (type is PrimitiveType)
            {
                return true;
            }
            return false;
        }

        static bool IsListValueForProperty(IType iType)
        {
            return iType is ListType;
        }

        static bool IsDictinaryValueForProperty(IType iType)
        {
            return iType is DictionaryType;
        }

        static string GetValueType(IType iType)
        {
            // Lists and dictionaries report the type of their values; for any other type no
            // ValueType property is written.
            var ltype = iType as ListType;
            if (ltype != null)
            {
                return ltype.ValueType.FullTypeName;
            }

            var dtype = iType as DictionaryType;
            if(dtype != null)
            {
                return dtype.ValueType.FullTypeName;
            }
            return null;
        }

        /// <summary>
        /// Each item instance records only its Key and Order.
        /// </summary>
        private Instance AddEnumItemAsInstance(NameSpace rootNs, IEnumItem item, int enumIndex, int itemIndex)
        {
            var inst = new Instance();
            inst.Type = new PrimitiveType { Name = "EnumItem" };
            inst.Name = BuildReferenceForEnumItem(enumIndex, itemIndex);     
            inst.AddProperty("Key", item.Key);
            inst.AddProperty("Order", item.Order);
            rootNs.Defs.Add(inst);
            return inst;
        }


        /// <summary>
        /// Keyed by full qualified name; filled once in ConvertModel, then enumerated to assign CL
        /// numbers.
        /// </summary>
        Dictionary<string, ITypeDef> types = new Dictionary<string, ITypeDef>();
        /// <summary>
        /// Keyed by full qualified name; its enumeration order assigns EN numbers.
        /// </summary>
        Dictionary<string, IEnumDef> enums = new Dictionary<string, IEnumDef>();
        /// <summary>
        /// Keyed by namespace unique id; both AddEssentialModelInstance and AddNamespaceInstances
        /// enumerate it to assign NS numbers.
        /// </summary>
        Dictionary<string, NameSpace> nsDic = new Dictionary<string, NameSpace>();


        private static string BuildReferenceModel()
        {
            return "model";
        }

        private static string BuildReferenceForNamespace(int index)
        {
            // For index 1 this returns "NS1".
            return string.Format("NS{0}", index);
        }


        private static string BuildReferenceForClass(int classIndex)
        {
            return string.Format("CL{0}", classIndex);
        }

        private static string BuildReferenceForEnum(int enumIndex)
        {
            return string.Format("EN{0}", enumIndex);
        }

        private static string BuildReferenceForClassProperty(int classIndex, int propertyIndex)
        {
            // For class 1 and property 4 this returns "CL1PR4".
            return string.Format("CL{0}PR{1}", classIndex, propertyIndex);
        }

        private static string BuildReferenceForEnumItem(int enumIndex, int itemIndex)
        {
            // For enum 2 and item 1 this returns "EN2IT1".
            return string.Format("EN{0}IT{1}", enumIndex, itemIndex);
        }
    }
}
