using Essential.Core;
using Essential.Model.Trx;

namespace Essential.Parser.ModelCheck.TrxRules
{
    /// <summary>
    /// The initial value of a declaration must be assignable to the declared type.
    /// </summary>
    public static class DeclarationStatementRules
    {
        [ValidationRule]
        public static void Declaration_Check(DeclarationStatement item, ValidationContext context)
        {
            TrxValidationContext ctx = context as TrxValidationContext;

            if (item.InitExpression == null)
            {
                return;
            }
            // A call is checked by SubtransformationsRules on its statement.
            if (!(item.InitExpression is TransformationCallExpression))
            {
                ExpressionRules.Expression_Check(item.InitExpression, ctx);
            }
            if (!ExpressionRules.IsAssignable(item.Type.FullText, item.InitExpression, ctx))
            {
                context.ErrorReporter.Error(item.InitExpression.SourceLocation, "Type mismatch: {0} has type {1} and {2} is declared {3}.",
                    item.InitExpression.FullText, ExpressionRules.TypeOf(item.InitExpression, ctx), item.Name, item.Type.FullText);
            }
        }
    }
}
