/*
 * Plain and model-to-model if statements share one condition check, which first validates the
 * names inside the expression and then compares its resolved type name with "bool".
 */
using Essential.Core;
using Essential.Model.Trx;

namespace Essential.Parser.ModelCheck.TrxRules
{
    /// <summary>
    /// The condition of an if statement must be a boolean expression.
    /// </summary>
    public static class IfStatementRules
    {
        [ValidationRule]
        public static void If_Check(IfStatement item, ValidationContext context)
        {
            CheckCondition(item.Condition, context as TrxValidationContext);
        }

        [ValidationRule]
        public static void M2MIf_Check(M2MIfStatement item, ValidationContext context)
        {
            CheckCondition(item.Condition, context as TrxValidationContext);
        }

        private static void CheckCondition(Expression condition, TrxValidationContext ctx)
        {
            ExpressionRules.Expression_Check(condition, ctx);
            // TypeOf returns "bool" for any relational expression, so comparisons pass; calls and
            // other unlisted kinds yield null and go unchecked.
            var type = ExpressionRules.TypeOf(condition, ctx);
            // An unresolved type is left to the run.
            if (type != null && type != "bool")
            {
                ctx.ErrorReporter.Error(condition.SourceLocation, "Condition {0} has type {1}; a bool is expected.", condition.FullText, type);
            }
        }
    }
}
