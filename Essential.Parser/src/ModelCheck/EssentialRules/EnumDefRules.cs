/*
 * Reports duplicated item keys and duplicated explicit order values within a single enum
 * definition, in one pass over its items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Essential.Core;
using Essential.Core.Types;
using Essential.Model.EssentialLang;

namespace Essential.Parser.ModelCheck.EssentialRules
{
    /// <summary>
    /// Check for valid enum definitions.
    /// 
    /// Enums items can't be dulicated.
    /// </summary>
    public static class EnumDefRules
    {
        [ValidationRule]
        public static void EnumDefNonDuplicates_Check(EnumDef item, ValidationContext context)
        {
            var essentialValidationContext = (context as EssentialValidationContext);

            // check non duplicated keys and order values            
            Dictionary<string, IEnumItem> keys = new Dictionary<string, IEnumItem>();
            // Maps each explicit order value to the first item that declared it, so that later
            // clashes can name both items.
            Dictionary<long, IEnumItem> orders = new Dictionary<long, IEnumItem>();
            
            foreach (IEnumItem enumItem in item.Items)
            {
                // Only the first occurrence of a key is stored, so every later copy of that key
                // produces its own error.
                if (keys.ContainsKey(enumItem.Key))
                {
                    essentialValidationContext.ErrorReporter.Error(item.SourceLocation, 
                        "Enum {0} contains a duplicated definition for item {1}. Please, remove duplicates.", item.Name, enumItem.Key);
                }
                else
                {
                    keys.Add(enumItem.Key, enumItem);
                }

                // An order of -1 means no explicit index was given, so items without one never
                // clash with each other.
                if (enumItem.Order != -1)
                {
                    // If items A and B both declare order 1, the error names index 1 with items A
                    // and B, because the dictionary still holds A.
                    if (orders.ContainsKey(enumItem.Order))
                    {
                        context.ErrorReporter.Error(item.SourceLocation,
                            "Enum {0} contains a duplicated index {1} for item {2} and {3}. Indexes must be unique in an enum.",
                            item.Name,
                            enumItem.Order.ToString(CultureInfo.InvariantCulture),
                            orders[enumItem.Order].Key, enumItem.Key);                        
                    }
                    else
                    {
                        orders.Add(enumItem.Order, enumItem);
                    }
                }  
            }
        }       
    }
}
