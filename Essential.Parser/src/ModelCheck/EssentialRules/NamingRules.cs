/*
 * Enforces naming rules on type definitions: the reserved name "this" is rejected, and property
 * names must be unique within a type regardless of case.
 */
using System;
using System.Collections.Generic;
using Essential.Core;
using Essential.Core.Types;
using Essential.Model.EssentialLang;

namespace Essential.Parser.ModelCheck.EssentialRules
{
    /// <summary>
    /// Naming convention checks.
    /// 
    /// It's not allowed to use 'this' as the name of a 
    /// typedef, enumdef or instance
    /// </summary>
    public static class NamingRules
    {     
        /// <summary>
        /// The comparison is exact, so "This" or "THIS" isn't caught by this rule.
        /// </summary>
        [ValidationRule]
        public static void TypeDef_NamingRule(TypeDef item, ValidationContext context)
        {
            if ("this".Equals(item.Name))
            {
                context.ErrorReporter.Error(item.SourceLocation, "{0} is a reserved name and can't be used.", item.Name);
            }
        }

        [ValidationRule]
        public static void TypeDef_CheckForUniqueProperties(TypeDef item, ValidationContext context)
        {
            // The case-insensitive comparer makes "Name" and "name" count as the same property.
            Dictionary<string, PropertyDef> defAlreadyFound = new Dictionary<string, PropertyDef>(StringComparer.OrdinalIgnoreCase);

            foreach (IProperty propDef in item.TypeDefinitions)
            {
                PropertyDef propertyDefLocal = propDef as PropertyDef;
                // Definitions that aren't PropertyDef are ignored and take no part in duplicate
                // detection.
                if (propertyDefLocal == null) 
                    continue;

                if (defAlreadyFound.ContainsKey(propertyDefLocal.Name) == false)
                {
                    defAlreadyFound.Add(propertyDefLocal.Name, propertyDefLocal);
                    continue;
                }
                // show the error

                context.ErrorReporter.Error(propertyDefLocal.SourceLocation, "Property {0} duplicated in type {1}", propertyDefLocal.Name, item.Name);
                
                // Both the duplicate and the first definition seen are reported. With three
                // copies, the first one is reported twice, once for each later copy.
                PropertyDef alreadyFoundProp = defAlreadyFound[propertyDefLocal.Name];

                context.ErrorReporter.Error(alreadyFoundProp.SourceLocation, "Property {0} duplicated in type {1}", alreadyFoundProp.Name, item.Name);
            }
        }
    }
}
