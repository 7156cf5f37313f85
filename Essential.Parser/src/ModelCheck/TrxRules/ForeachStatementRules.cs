using Essential.Core;
using Essential.Model.Trx;

namespace Essential.Parser.ModelCheck.TrxRules
{
    /// <summary>
    /// The iterator of a foreach must have the type of the items of a list it goes over.
    /// </summary>
    public static class ForeachStatementRules
    {
        [ValidationRule]
        public static void Foreach_Check(ForeachStatement item, ValidationContext context)
        {
            TrxValidationContext ctx = context as TrxValidationContext;

            ExpressionRules.Expression_Check(item.CollectionExpression, ctx);
            var type = ExpressionRules.TypeOf(item.CollectionExpression, ctx);
            if (type == null || !type.StartsWith("List<") || !type.EndsWith(">"))
            {
                return;
            }
            var itemType = type.Substring(5, type.Length - 6);
            // Item types written with their namespace match by their last part.
            itemType = itemType.Substring(itemType.LastIndexOf('.') + 1);
            if (!TrxValidationContext.AreTypeCompatibleForAssignation(item.Type.FullText, itemType))
            {
                context.ErrorReporter.Error(item.Type.SourceLocation, "Iterator {0} has type {1} and the items of {2} have type {3}.",
                    item.Iterator, item.Type.FullText, item.CollectionExpression.FullText, itemType);
            }
        }
    }
}
