/*
 * Checks calls to transformations. The called name is resolved from the call's own context, and
 * the call is reported when nothing matches. Otherwise each argument expression is checked and the
 * argument count is compared with the first match's formal parameters. Only when the counts agree
 * is each argument tested for assignability against the formal parameter at the same position.
 */
using System.Globalization;
using System.Linq;
using Essential.Core;
using Essential.Model.Trx;

namespace Essential.Parser.ModelCheck.TrxRules
{
    /// <summary>
    /// A called transformation (one of the project or the predefined Clone and Expand) must exist and
    /// get as many arguments as it has parameters, each of an assignable type.
    /// </summary>
    public static class SubtransformationsRules
    {
        [ValidationRule]
        public static void TransformationCall_Check(TransformationCallStatement item, ValidationContext context)
        {
            TrxValidationContext ctx = context as TrxValidationContext;

            var found = ctx.LocateSubTransformation(item.TrxName, item);
            if (found.Count == 0)
            {
                context.ErrorReporter.Error(item.SourceLocation, "Transformation {0}() not defined.", item.TrxName);
                // Returning here means the argument expressions of an undefined transformation are
                // never checked.
                return;
            }
            foreach (var parameter in item.Parameters)
            {
                ExpressionRules.Expression_Check(parameter, ctx);
            }
            // The list is indexed by position when the arguments are paired below.
            var formalParams = found[0].FormalParams.ToList();
            if (formalParams.Count != item.Parameters.Count)
            {
                context.ErrorReporter.Error(item.SourceLocation, "Transformation {0}() expects {1} parameters and found {2}.", item.TrxName,
                    formalParams.Count.ToString(CultureInfo.InvariantCulture), item.Parameters.Count.ToString(CultureInfo.InvariantCulture));
                // Stopping on a count mismatch keeps formalParams[i++] within range during the
                // pairing loop.
                return;
            }
            int i = 0;
            foreach (var parameter in item.Parameters)
            {
                var formalParam = formalParams[i++];
                if (!ExpressionRules.IsAssignable(formalParam.Type.FullText, parameter, ctx))
                {
                    // For example, formals (a: Int, b: String) given (1, 2) report only the second
                    // argument, at that argument's own location.
                    context.ErrorReporter.Error(parameter.SourceLocation, "Parameter {0} of {1}() has type {2} and the value given has type {3}.",
                        formalParam.Name, item.TrxName, formalParam.Type.FullText, ExpressionRules.TypeOf(parameter, ctx));
                }
            }
        }
    }
}
