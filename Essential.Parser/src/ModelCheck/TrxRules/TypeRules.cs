/*
 * Each simple type reference is accepted when it names one of the listed built-in type keywords;
 * otherwise the context must find a model type definition or an enum of that name, looked up from
 * the reference's own scope.
 */
using Essential.Core;
using Essential.Model.Trx;

namespace Essential.Parser.ModelCheck.TrxRules
{
    /// <summary>
    /// A type named in a Trx file must be primitive, or a type or enum of the model.
    /// </summary>
    public static class TypeRules
    {
        [ValidationRule]
        public static void TypeRef_Check(SimpleTypeRefExpression item, ValidationContext context)
        {
            TrxValidationContext ctx = context as TrxValidationContext;

            switch (item.TypeName)
            {
                case "string":
                case "bool":
                case "int":
                case "long":
                case "char":
                case "datetime":
                case "date":
                case "time":
                case "decimal":
                case "object":
                    return;
            }
            // Several matching type definitions still pass, since only a count of zero is
            // reported.
            if (ctx.LocateTypeDef(item.TypeName, item).Count == 0 && !ctx.IsEnumDef(item.TypeName, item))
            {
                context.ErrorReporter.Error(item.SourceLocation, "Type {0} not defined.", item.TypeName);
            }
        }
    }
}
