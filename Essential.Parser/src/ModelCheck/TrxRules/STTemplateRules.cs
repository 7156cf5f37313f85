/*
 * Checks template calls and template-apply statements in Trx files. TemplateCall_Check checks
 * every argument expression first. It then looks the template up by the name as written and
 * reports the call when nothing is found. Otherwise it compares the number of arguments with the
 * parameter count of the first match. ApplyTemplate_Check only checks its file expression.
 */
using System.Globalization;
using Essential.Core;
using Essential.Model.Trx;

namespace Essential.Parser.ModelCheck.TrxRules
{
    /// <summary>
    /// An applied template ("Group.template") must exist and get as many arguments as it has
    /// parameters.
    /// </summary>
    public static class STTemplateRules
    {
        [ValidationRule]
        public static void TemplateCall_Check(TemplateCallRef item, ValidationContext context)
        {
            TrxValidationContext ctx = context as TrxValidationContext;

            // Arguments are checked before the lookup, so errors inside them are reported even
            // when the template does not exist.
            foreach (var parameter in item.Parameters)
            {
                ExpressionRules.Expression_Check(parameter, ctx);
            }
            var templates = ctx.LocateStTemplate(item.Ref.FullText);
            // Only templates[0] is compared, so other templates found under the same name never
            // decide the count.
            if (templates.Count == 0)
            {
                context.ErrorReporter.Error(item.SourceLocation, "Template {0} not defined.", item.Ref.FullText);
            }
            else if (templates[0].Parameters.Count != item.Parameters.Count)
            {
                // For example, a template with 2 parameters called with 3 arguments gives "expects
                // 2 parameters and found 3".
                context.ErrorReporter.Error(item.SourceLocation, "Template {0} expects {1} parameters and found {2}.", item.Ref.FullText,
                    templates[0].Parameters.Count.ToString(CultureInfo.InvariantCulture), item.Parameters.Count.ToString(CultureInfo.InvariantCulture));
            }
        }

        [ValidationRule]
        public static void ApplyTemplate_Check(ApplyTemplateStatement item, ValidationContext context)
        {
            ExpressionRules.Expression_Check(item.File, context as TrxValidationContext);
        }
    }
}
