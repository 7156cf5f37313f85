/*
 * Checks whether each kind of construct (type definitions, enum definitions, instances and using
 * declarations) is permitted in the current parsing mode. Each rule asks the validation context
 * whether its construct is allowed and, if not, reports an error that shows ParsingMode as a file
 * extension.
 */
using System;
using Essential.Core;
using Essential.Core.Types;
using Essential.Model.EssentialLang;

namespace Essential.Parser.ModelCheck.EssentialRules
{
   public static class ParsingModeRules
    {          
       [ValidationRule]
       public static void TypeDef_AllowedRule(TypeDef item, ValidationContext context)
       {
           EssentialValidationContext essentialValidationContext = context as EssentialValidationContext;

           // The context decides this from its parsing mode, and the error message renders that
           // mode as a dot-prefixed extension.
           if (!essentialValidationContext.TypeDefinitionsAllowed())
           {
               context.ErrorReporter.Error(item.SourceLocation, "Type definitions not allowed in .{0} files.",
                                           essentialValidationContext.ParsingMode);
           }
       }

       [ValidationRule]
       public static void EnumDef_AllowedRule(EnumDef item, ValidationContext context)
       {
           EssentialValidationContext essentialValidationContext = context as EssentialValidationContext;

           // Enum definitions are checked separately from type definitions, so a mode can allow
           // one kind and reject the other.
           if (!essentialValidationContext.EnumDefinitionsAllowed())
           {
               context.ErrorReporter.Error(item.SourceLocation, "Enum definitions not allowed in .{0} files.",
                                           essentialValidationContext.ParsingMode);
           }
       }

       [ValidationRule]
       public static void Instance_AllowedRule(Instance item, ValidationContext context)
       {
           EssentialValidationContext essentialValidationContext = context as EssentialValidationContext;

           // Reported at the instance's own source location, once for each disallowed instance.
           if (!essentialValidationContext.InstacesAllowed())
           {
               context.ErrorReporter.Error(item.SourceLocation, "Instances are not allowed in .{0} files.",
                                           essentialValidationContext.ParsingMode);
           }
       }

       /// <summary>
       /// This overload takes a UsingRef and checks the using keyword, not instances.
       /// </summary>
       [ValidationRule]
       public static void Instance_AllowedRule(UsingRef item, ValidationContext context)
       {           
           EssentialValidationContext essentialValidationContext = context as EssentialValidationContext;

           if (!essentialValidationContext.UsingKeywordAllowed())
           {
               context.ErrorReporter.Error(item.SourceLocation, "Using keyword is not allowed in .{0} files.",
                                           essentialValidationContext.ParsingMode);
           }
       }
    }   
}
