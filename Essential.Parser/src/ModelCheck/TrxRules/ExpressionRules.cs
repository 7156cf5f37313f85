using System.Linq;
using Essential.Core;
using Essential.Model.Trx;

namespace Essential.Parser.ModelCheck.TrxRules
{
    /// <summary>
    /// Checks the references inside expressions: properties of typed variables, maps indexed in model
    /// to model transformations and the rules or transformations called there.
    /// </summary>
    public static class ExpressionRules
    {
        /// <summary>
        /// Called by the statement rules for the expressions they hold; it checks the whole tree of
        /// the expression.
        /// </summary>
        public static void Expression_Check(Expression e, TrxValidationContext ctx)
        {
            if (e == null)
            {
                return;
            }
            e.Visit(x =>
                {
                    var dotExp = x as DotIdExpression;
                    var indexedExp = x as IndexedExpression;
                    var callExp = x as CallExpression;
                    if (dotExp != null)
                    {
                        CheckProperty(dotExp, ctx);
                    }
                    else if (indexedExp != null && indexedExp.Object is TerminalExpression && !ctx.IsMapInScope(indexedExp.Object.FullText, indexedExp))
                    {
                        ctx.ErrorReporter.Error(indexedExp.Object.SourceLocation, "Map {0} not defined.", indexedExp.Object.FullText);
                    }
                    else if (callExp != null && ctx.LocateSubTransformation(callExp.FunctionName, callExp).Count == 0
                             && !(TrxValidationContext.GetRulesInTransformation(callExp) ?? new M2MRule[0]).Any(r => r.Name == callExp.FunctionName))
                    {
                        ctx.ErrorReporter.Error(callExp.SourceLocation, "Rule or transformation {0}() not defined.", callExp.FunctionName);
                    }
                });
        }

        [ValidationRule]
        public static void WhereClause_Check(M2MRule item, ValidationContext context)
        {
            Expression_Check(item.WhereClause, context as TrxValidationContext);
            TypeOf(item.WhereClause, context as TrxValidationContext);
        }

        [ValidationRule]
        public static void Return_Check(M2MReturnStatement item, ValidationContext context)
        {
            foreach (var e in item.ExpressionList)
            {
                Expression_Check(e, context as TrxValidationContext);
            }
        }

        /// <summary>
        /// The type name of the expression, or null when it can't be told before the run.
        /// </summary>
        internal static string TypeOf(Expression e, TrxValidationContext ctx)
        {
            var relExp = e as RelationalExpression;
            if (relExp != null)
            {
                // The operand types are kept on the operands, where the comparison reads them.
                TypeOf(relExp.Left, ctx);
                if (relExp.Right != null)
                {
                    TypeOf(relExp.Right, ctx);
                }
                return "bool";
            }
            if (e is TemplatedStringExpresion)
            {
                return "string";
            }
            if (e is TerminalExpression || e is DotIdExpression || e is BoolLiteral || e is StringLiteral || e is NumericLiteral)
            {
                // A property path's type is left on the path itself, not only on its right-hand term.
                return e.Type = ctx.ResolveTypeOfExpression(e);
            }
            return null;
        }

        /// <summary>
        /// True when the type of the expression is unknown or fits the expected one; a number fits any
        /// numeric type, since it is a decimal when run.
        /// </summary>
        internal static bool IsAssignable(string expectedType, Expression e, TrxValidationContext ctx)
        {
            var actualType = TypeOf(e, ctx);
            if (actualType == null)
            {
                return true;
            }
            if (e is NumericLiteral && (expectedType == "long" || expectedType == "decimal"))
            {
                return true;
            }
            return TrxValidationContext.AreTypeCompatibleForAssignation(expectedType, actualType) || actualType.EndsWith("." + expectedType);
        }

        /// <summary>
        /// For "v.p" where v is a variable of a model type, p must be a property of that type. Longer
        /// paths and other left sides are left to the run.
        /// </summary>
        private static void CheckProperty(DotIdExpression dotExp, TrxValidationContext ctx)
        {
            if (dotExp.ElementInfo.ParentElement is DotIdExpression || !(dotExp.Left is TerminalExpression) || !(dotExp.Right is TerminalExpression))
            {
                return;
            }
            var leftType = ctx.ResolveTypeOfExpression(dotExp.Left);
            if (leftType == null || ctx.LocateTypeDef(leftType, dotExp).Count != 1)
            {
                return;
            }
            if (ctx.ResolveTypeOfExpression(dotExp) == null)
            {
                ctx.ErrorReporter.Error(dotExp.SourceLocation, "{0} is not a property of type {1}.", dotExp.Right.FullText, leftType);
            }
        }
    }
}
