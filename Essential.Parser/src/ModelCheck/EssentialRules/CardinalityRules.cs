/*
 * Checks property cardinalities, both as declared on property definitions and as used by the
 * values that instances supply for them. PropertyDefCardinality_Rule validates one definition on
 * its own. InstanceMissingCompulsory_Rule resolves an instance's type through the validation
 * context, reports required properties that have no values, and then hands each supplied value to
 * PropertyValueCardinality_Rule to check its count. Both paths call ResolveDefaultCardinality
 * first, and it writes the defaults into the shared ICardinality object in place.
 * PropertyValueCardinality_Rule takes the owning type from the context's CurrentInstanceType,
 * which InstanceStoreType_Rule sets.
 */
using System;
using System.Collections.Generic;
using Essential.Core;
using Essential.Core.Types;
using Essential.Model.EssentialLang;

namespace Essential.Parser.ModelCheck.EssentialRules
{
   public static class CardinalityRules
    {
       [ValidationRule]       
       public static void PropertyDefCardinality_Rule(PropertyDef item, ValidationContext context)
       {
           EssentialValidationContext essentialValidationContext = context as EssentialValidationContext;
           ICardinality typeCard = item.Cardinality;
           IType typeOfProperty =   item.Type;
           // Defaults are filled in before the comparisons, so an undeclared cardinality is judged
           // by its type. For example, an undeclared List property becomes 0..* and passes both
           // checks below.
           ResolveDefaultCardinality(typeCard, typeOfProperty);

           // An inverted range such as 3..1 is reported, and the type check in the else branch is
           // then skipped for that definition.
           if (typeCard.MinimunCardinality > typeCard.MaximunCardinality)
           {
               essentialValidationContext.ErrorReporter.Error(item.SourceLocation, "Invalid cardinality {0} for item {1}."
                                                              , typeCard.ToString(), item.Name);
           }
           else
           {    
              // Only list and dictionary types may allow more than one value. A primitive or
              // reference property declared with a maximum of 5 is reported here.
              if ((typeCard.MaximunCardinality > 1) &&
                  !((typeOfProperty is ListType) || (typeOfProperty is DictionaryType)))
              {
                  context.ErrorReporter.Error(item.SourceLocation, 
                                              "Cardinality greater than 1 can only be used with type: List<T>"
                                              );
              }                                 
           }
         }
       
       /// <summary>
       /// An undeclared cardinality is marked by "-1" in both MinCard and MaxCard. Lists and
       /// dictionaries default to 0..*, and references and primitives default to 1..1. Other types,
       /// and cardinalities where only one bound is "-1", are left unchanged.
       /// </summary>
       private static void ResolveDefaultCardinality(ICardinality card, IType typeOfProperty)
       {            
           if (card.MinCard == "-1" && card.MaxCard == "-1")
           {
               if ((typeOfProperty is ListType) || (typeOfProperty is DictionaryType))
               {
                   card.MinCard = "0";
                   card.MaxCard = "*";
                   return;
               }

               if ((typeOfProperty is RefType) || (typeOfProperty is PrimitiveType))
               {
                   card.MinCard = "1";
                   card.MaxCard = "1";
                   return;
               }   
           }
       }

       [ValidationRule]
       public static void InstanceMissingCompulsory_Rule(Instance item, ValidationContext context)
       {
           EssentialValidationContext essentialValidationContext = context as EssentialValidationContext;


           // If the instance's type can't be found in scope, this rule skips the instance
           // silently; InstanceStoreType_Rule reports the unknown type.
           IList<TypeDef> targetTypes = essentialValidationContext.LocateTypeDefInScope(
               item.Type.FullTypeName, item);

           if (targetTypes.Count == 0)
               return;

           // Only the first matching type definition is used when scope lookup returns several.
           ICompositeType compositeType = essentialValidationContext.ResourceLocator.GetCompositeType(
               targetTypes[0].ElementInfo.FullQualifiedName, true);

           if (compositeType == null) // composite type not found
               return;

           foreach (PropertyDef definition in compositeType.TypeDefinitions)
           {
               // Any nonzero minimum makes the property compulsory. IsDefinedProperty treats an
               // assignment that carries zero values the same as an absent one.
               if (definition.Cardinality.MinimunCardinality != 0)
               {
                   if (!IsDefinedProperty(definition.Name, item))
                   {
                       context.ErrorReporter.Error(item.SourceLocation,
                                                   "Compulsory property {0} is missing in {1}.",
                                                   definition.Name, item.Name);
                   }
               }
           }

           // Each property value set on the instance is checked against its own definition's
           // range.
           foreach (PropertyValue propertyValue in item.Properties)    // of cada propiedad seteada en el modelo                 
           {
               PropertyValueCardinality_Rule(propertyValue, essentialValidationContext);               
           }
       }

       private static void PropertyValueCardinality_Rule(PropertyValue item, ValidationContext context)
       {
           EssentialValidationContext essentialValidationContext = context as EssentialValidationContext;

           // The owning type comes from the context, not from the value. An empty type aborts the
           // check, so the value isn't compared against an unknown definition.
           string ownerType = essentialValidationContext.CurrentInstanceType;

           if (string.IsNullOrEmpty(ownerType))
               return;

           IList<TypeDef> targetTypes = essentialValidationContext.LocateTypeDefInScope(ownerType, item);

           if (targetTypes.Count == 0) // Type not found
               return;

           ICompositeType compositeType = essentialValidationContext.ResourceLocator.GetCompositeType(
               targetTypes[0].ElementInfo.FullQualifiedName, true);

           if (compositeType == null) // composite type not found
               return;

           PropertyDef property = LocateProperty(item, compositeType);

           if (property == null) // property not found
               return;

           IType propertyType = property.Type;
           ICardinality assignmentCardinality = property.Cardinality;
           // The same in-place default resolution as for definitions applies here, so a property
           // with no declared cardinality still gets a range to check against.
           ResolveDefaultCardinality(assignmentCardinality, propertyType);

           int countPropertyValues = CountValueItems(item);

           // For collections the value count must fall within min..max. For example, a list
           // declared 1..3 and given four references is reported.
           if (propertyType is ListType || propertyType is DictionaryType)
           {
               if ((countPropertyValues < assignmentCardinality.MinimunCardinality) ||
                   (countPropertyValues > assignmentCardinality.MaximunCardinality))
               {
                   context.ErrorReporter.Error(item.SourceLocation, "Cardinality error: {0} needs {1} instances/references.",
                                               item.Name, assignmentCardinality.ToString());
               }
           }
           else
           {
               // With the 1..1 default, supplying no value fails the minimum, which is why the
               // message says the property can't be null.
               if ((propertyType is RefType) || (propertyType is PrimitiveType))
               {
                   if ((countPropertyValues < assignmentCardinality.MinimunCardinality) ||
                      (countPropertyValues > assignmentCardinality.MaximunCardinality))
                   {
                       context.ErrorReporter.Error(item.SourceLocation, "Property {0} can't be null.",
                                               item.Name);
                   }
               }
               else // unknowt type
               {
                   // Any property type other than list, dictionary, reference or primitive is
                   // reported.
                   context.ErrorReporter.Error(item.SourceLocation, "Cardinality error: unknowt type\type.");
               }
           }
       }

       /// <summary>
       /// Names are matched exactly. The method returns true only when some entry with that name
       /// carries at least one value, and it keeps scanning past empty entries that share the name.
       /// </summary>
       private static bool IsDefinedProperty(string propName, Instance instance)
       {
           foreach (IPropertyValue propertyValue in instance.Properties)
           {
               if (propertyValue.Name == propName)
               {
                   if (CountValueItems((PropertyValue)propertyValue) > 0)
                       return true;
               }
           }

           return false;
       }

       /// <summary>
       /// Instances take precedence over references, and an expression counts as one value only if
       /// it has text. For example, three references give 3, an expression gives 1, and null or an
       /// empty value gives 0.
       /// </summary>
       private static int CountValueItems(PropertyValue propValue)
       {
           if (propValue == null)
               return 0;

           // prop value is instance
           if (propValue.ValueAreInstances)
               return propValue.Instances.Count;

           // prop value is a ref              
           if (propValue.ValueAreReferences)               
               return propValue.Refs.Count;   

           // prop value is expression        
            if ((propValue.Expression != null) && (propValue.Expression.FullText != null))
               return 1;      
            
            return 0;       
       }

       /// <summary>
       /// Returns the first definition whose name equals the value's name with case-sensitive
       /// string equality, or null if none matches. Every definition is cast to PropertyDef.
       /// </summary>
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
