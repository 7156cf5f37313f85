using Essential.Core;
using Essential.Core.Types;
using Essential.Model.Trx;


namespace Essential.Parser.ModelCheck.TrxRules
{
    /// <summary>
    /// Check the target and the expression of value transfer statements in Trx files
    /// </summary>
    public static class ValueTransferStatementRules
    {
        [ValidationRule]
        public static void ValueTransfer_Check(ValueTransferStatement item, ValidationContext context)
        {
            TrxValidationContext ctx = context as TrxValidationContext;

            // The target and the expression are checked separately, with the same context.
            ExpressionRules.Expression_Check(item.Target, ctx);
            ExpressionRules.Expression_Check(item.Expression, ctx);
        }
    }
}
