using System;
using System.Collections.Generic;
using System.Linq;
using Essential.Core;
using Essential.Core.Types;
using Essential.Model.EssentialLang;

namespace Essential.Parser.ModelCheck.EssentialRules
{
    /// <summary>
    /// Check for valid definition and usage of type definitions
    /// </summary>
    public static class TypeDefinitionRules
    {
        /// <summary>
        /// Validates that the type is defined as a local type or is defined in scope by using/extends sentence.
        /// </summary>
        [ValidationRule]
        public static void RefTypeDefined_Rule(RefType item, ValidationContext context)
        {
            EssentialValidationContext essentialValidationContext = context as EssentialValidationContext;

            // Local types are found first, without a scope search.
            if (!essentialValidationContext.LocalTypes.ContainsKey(item.Name))
            {
                IList<string> uniqueTypeNames = EssentialValidationContext.GetUniqueTypeNames(essentialValidationContext.LocateTypeDefInScope(item.Name, item));

                // type not found
                if (uniqueTypeNames.Count == 0)
                {
                    context.ErrorReporter.Error(item.SourceLocation, "{0} type undefined. Perhaps a using/extends declaration is missing.", item.Name);                   
                    return;
                }

                // if more than 1 type was found the choice is ambiguous
                if (uniqueTypeNames.Count > 1)
                {
                    // The message only names the first two namespaces found, even when there are
                    // more.
                    context.ErrorReporter.Error(item.SourceLocation, "Ambiguous choice: {0} type is defined in namespaces {1} and {2}.",
                        item.Name, uniqueTypeNames[0], uniqueTypeNames[1]);
                }
            }            
        }

        [ValidationRule]
        public static void InstanceStoreType_Rule(Instance item, ValidationContext context)
        {
            EssentialValidationContext essentialValidationContext = context as EssentialValidationContext;
            
            // the store type defines the current type that is the active context when validate properties values inside an instance
            essentialValidationContext.CurrentInstanceType = item.Type.FullTypeName;

            // type must be defined localy or referenced by using/extends sentences
            IList<TypeDef> targetTypes = essentialValidationContext.LocateTypeDefInScope(item.Type.FullTypeName, item);
            
            if (targetTypes.Count == 0)
            {
                context.ErrorReporter.Error(GetInstanceNameSourceLocation(item), "Type {0} not found.", item.Type.FullTypeName);
                return;
            }

            // we need to find this type on the resource set / workspace location
            ICompositeType targetEssentialType = essentialValidationContext.ResourceLocator.GetCompositeType(targetTypes[0].ElementInfo.FullQualifiedName, false);

            if (targetEssentialType == null)
            {
                context.ErrorReporter.Error(GetInstanceNameSourceLocation(item), "Type {0} not found.", item.Type.FullTypeName);
                return;
            }
                
            // The resolved full name is stored on the instance so later stages can use it.
            item.FullQualifiedTypeName = targetEssentialType.FullQualifiedName;

            // check for abstract class, those are not allowed to create instances
            if (targetEssentialType.Abstract)
            {
                context.ErrorReporter.Error(item.SourceLocation, "{0} is an abstract class and can't be instanciated.", targetEssentialType.Name);
                return;
            }

            // Duplicate instances are reported at both locations, and the property checks are
            // skipped.
            Instance actualInstance = essentialValidationContext.IsThereAnInstanceAlreadyRegistered(item);

            // element already registered...error duplicated
            if (actualInstance != null)
            {
                // An instance with no namespace shows as ".Name" in the message.
                string nameSpace = item.NameSpace != null ? item.NameSpace.Name : string.Empty;

                context.ErrorReporter.Error(actualInstance.SourceLocation, "{1}.{0} is defined in two locations in the same namespace scope.", actualInstance.Name, nameSpace);
                context.ErrorReporter.Error(item.SourceLocation, "{1}.{0} is defined in two locations in the same namespace scope.", item.Name, nameSpace);

                return;
            }    

            foreach (IPropertyValue propertyValue in item.Properties)  // of cada propiedad seteada en el modelo                 
            {
                PropertyValueCheck_Rule((PropertyValue)propertyValue, essentialValidationContext);
            }
        }   

        /// <summary>
        /// Errors point at the type reference when it has a source location, and otherwise at the
        /// whole instance.
        /// </summary>
        private static SourceLocation GetInstanceNameSourceLocation(Instance item)
        {
            ModelElement entry = item.Type as ModelElement;
            if (entry != null)            
                return entry.SourceLocation;

            return item.SourceLocation;
        }

        private static void PropertyValueCheck_Rule(PropertyValue item, ValidationContext context)
        {
            EssentialValidationContext essentialValidationContext = context as EssentialValidationContext;

            string ownerType = essentialValidationContext.CurrentInstanceType;
            
            // if there is not a valid type context this condition could raise m phantom errors
            if (string.IsNullOrEmpty(ownerType))
                return;
            
            IList<TypeDef> targetTypes = essentialValidationContext.LocateTypeDefInScope(ownerType, item);
            
            if (targetTypes.Count == 0)
            {
                context.ErrorReporter.Error(item.SourceLocation, "Type {0} not found.", ownerType);

                // don't make sense to continue checking this property if the container type is not defined
                return;
            }
            
            // we need to find this type on the workspace location
            ICompositeType targetEssentialType = essentialValidationContext.ResourceLocator.GetCompositeType(targetTypes[0].ElementInfo.FullQualifiedName, true);

            // search for the property definition inside the composite type
            PropertyDef property = LocateProperty(item, targetEssentialType);

            if (property == null)
            {
                context.ErrorReporter.Error(item.SourceLocation, "{0} is not defined in type {1}.", item.Name, ownerType);
                
                // don't make sense to continue checking this property if the container type is not defined
                return;
            }

            string typeOfProperty = property.Type.FullTypeName;

            // check value assignemnt when value is an expression (when value are instances or references the assigment rules are cheked in the next block)
            if (!essentialValidationContext.IsValueAssignable(property, item))
            {    
                context.ErrorReporter.Error(item.SourceLocation,
                    "{0} is defined as type {1} and doesn't accept the value: '{2}'", item.Name, property.Type.FullTypeName,
                    item.Expression != null? item.Expression.FullText : "null");
                
                return;
            }

            // check instance assignment
            if (item.ValueAreInstances == false && item.ValueAreReferences == true)
            {
                bool validPropertyAssignemnt = true;
                
                // validate the correct assigment in terms of not allowing to assign the deferred flag on a none deferred instance
                foreach (IValueRef valueRef in item.Refs)
                {
                    // Every reference is checked so that each one reports its own errors; the
                    // combined result is not used.
                    validPropertyAssignemnt &=  CheckInstanceReference((ValueRef)valueRef, typeOfProperty, essentialValidationContext);
                }

                return;
            }
        }

        /// <summary>
        /// The lookup order is local instance, then scoped instance, then enum. The enum uses the
        /// part of the name before the first '.', so "Color.Red" looks up "Color".
        /// </summary>
        private static bool CheckInstanceReference(ValueRef vRef, string typeOfProperty, EssentialValidationContext ctx)
        {
            // try to find the instance in the generated model (when part of the namespace is represented as metadata)
            Instance instance = ctx.FindLocalInstanceByName(vRef.Ref, vRef);
                
            // find it in the main model
            if (instance == null)
            {
                IList<Instance> targetInstances = ctx.LocateInstanceInScope(vRef.Ref, vRef);

                IList<EnumDef> targetEnums = null;
                
                // check for enum reference
                if (targetInstances.Count == 0)
                {
                    var enumContextAndValue = vRef.Ref.Split('.');
                    targetEnums = ctx.LocateEnumDefInScope(enumContextAndValue[0], vRef);
                    
                    // if we wanted to be more precise type of the enum def would be check now
                    
                    if (targetEnums.Count == 1)                         // enum found
                    {
                        if (!IsEnumValueAssignable(typeOfProperty, targetEnums.First()))  // is assignable ?
                        {
                            ctx.ErrorReporter.Error(vRef.SourceLocation, "Enum value: {0} of type {1} cannot be assigned. Type {2} expected.",
                                                        vRef.Ref, targetEnums.First().Name, typeOfProperty);
                            
                            return false;
                        }

                        return true;
                    }
                }

                // If instances were found, targetEnums is still null here. The check is safe only
                // because the && skips it once the count is not 0.
                if (targetInstances.Count == 0 && targetEnums.Count == 0)
                {
                    ctx.ErrorReporter.Error(vRef.SourceLocation, "Reference: {0} not found.", vRef.Ref);

                    // don't make sense to continue checking this property value
                    return false;
                }

                if (targetInstances.Count > 1)
                {                    
                    ctx.ErrorReporter.Error(vRef.SourceLocation, "Ambiguous reference: {0}. Defined here: {1} and here: {2}",
                                            vRef.Ref, targetInstances[0].ElementInfo.FullQualifiedName,
                                            targetInstances[1].ElementInfo.FullQualifiedName);

                    // don't make sense to continue checking this property value
                    return false;
                }                

                // A single instance found through scope is type checked like a local one.
                if (targetInstances.Count == 1)
                    instance = targetInstances[0];
            }
            
            if (instance != null)
            {
                if (!IsRefAssignable(ctx, typeOfProperty, instance))
                {
                    ctx.ErrorReporter.Error(vRef.SourceLocation, "Reference: {0} of type {1} cannot be assigned. Type {2} expected.", 
                                                vRef.Ref, instance.Type.FullTypeName, typeOfProperty);

                    return false;
                }                
            }

            return true;
        }

        private static string GetValueType(string listType)
        {
            if (listType.StartsWith("List<") && listType.EndsWith(">"))
            {                
                // "List<Foo>" gives "Foo", by removing the 5-character prefix and the final '>'.
                // Other strings, including Dictionary types, are returned unchanged.
                return listType.Substring(5, listType.Length - 6);
            }

            return listType;
        }

        private static bool IsRefAssignable(EssentialValidationContext ctx, string typeOfListValue, Instance instance)
        {
            if (instance == null)
                return false;

            string listValueType = GetValueType(typeOfListValue);
            string instanceType  = instance.Type.FullTypeName;

            if (instanceType.Equals(listValueType))
                return true;

            if (listValueType.Equals(instanceType))
                return true;

            if (IsSubtypeOf(ctx, instance.Type, listValueType))
                return true;

            return false;            
        }

        /// <summary>
        /// Only the direct parents of the first match are checked, so a grandparent doesn't count
        /// as a supertype.
        /// </summary>
        private static bool IsSubtypeOf(EssentialValidationContext ctx, IType subtype, string parentType)
        {
            IList<string> targetTypes = ctx.ResourceLocator.LocateUniqueFullQualifiedNamesForTypes(subtype.FullTypeName,
                                                                                                   subtype.ElementInfo.SearchSpace);
            // type defined
            if (targetTypes.Count >= 1)
            {
                ICompositeType targetEssentialType = ctx.ResourceLocator.GetCompositeType(targetTypes[0], true);
                if (targetEssentialType == null || targetEssentialType.Inheritance == null)
                {
                    return false;
                }
            
                foreach (IRefType type in targetEssentialType.Inheritance)
                {
                    if (type.FullTypeName.Equals(parentType))
                        return true;                    
                }
            }

            return false;
        }

        private static bool IsEnumValueAssignable(string typeOfValue, EnumDef enumDef)
        {
            if (enumDef == null)
                return false;

            // An enum can only be assigned when the property's type name equals the enum's name
            // exactly.
            if (enumDef.Name.Equals(typeOfValue))
                return true;

            return false;
        }

        private static PropertyDef LocateProperty(PropertyValue item, ICompositeType compositeType)
        {
            foreach (IProperty definition in compositeType.TypeDefinitions)
            {
                PropertyDef propertyDef = (PropertyDef)definition;
                if (propertyDef.Name.Equals(item.Name))
                    return propertyDef;
            }
            return null;
        }        
    }
}
