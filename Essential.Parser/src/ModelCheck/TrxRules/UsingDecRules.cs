using Essential.Core;
using Essential.Model.Trx;

namespace Essential.Parser.ModelCheck.TrxRules
{
    /// <summary>
    /// A using declaration in a Trx file must name a namespace of a model or of a transformation file.
    /// </summary>
    public static class UsingDecRules
    {
        [ValidationRule]
        public static void UsingDecl_Check(UsingDecl item, ValidationContext context)
        {
            TrxValidationContext ctx = context as TrxValidationContext;
            string ns = item.Ref.FullText;

            if (ctx.LocateEssNamespace(ns).Count == 0 && ctx.LocateTrxNamespace(ns).Count == 0)
            {
                context.ErrorReporter.Error(item.SourceLocation, "Namespace {0} not defined.", ns);
            }
        }
    }
}
