/*
 * Provides the entry points that run validation. Each one builds a context for one file, hands it
 * to a ValidationEngine together with a fixed list of rule classes, and returns whether no errors
 * were reported. Check validates Essential models, with other model parts supplying external
 * types, while CheckTrx uses a TrxValidationContext and its own rule set.
 */
using System;
using System.Collections.Generic;

using Essential.Core;

using Essential.Model.EssentialLang;

using Essential.Parser.ModelCheck.EssentialRules;
using Essential.Parser.ModelCheck.TrxRules;

namespace Essential.Parser.ModelCheck
{
    public static class ModelChecker
    {
        public static bool Check(Dictionary<string, IModel> modelParts, string filePath, IModel model, IResourceLocator resourceLocator)
		{
            // Supplies PegErrorReporter.Standard as the reporter when the caller gives none.
            return Check(modelParts, filePath, model, PegErrorReporter.Standard, resourceLocator);
        }

        public static bool Check(Dictionary<string, IModel> modelParts, string filePath, IModel model, IErrorReporter errorReporter, IResourceLocator resourceLocator)
		{
            // The context is built before the engine so that its constructor has already indexed
            // local and external types when the first rule runs.
            EssentialValidationContext ctx = new EssentialValidationContext(modelParts, filePath, model, errorReporter, resourceLocator);

            // Rule classes register in this order. The engine keys rules by first-parameter type
            // and method name, so a later class's method with the same name and target type
            // replaces an earlier one.
            ValidationEngine validationEngine = new ValidationEngine(model, errorReporter, ctx,
                                                                    typeof(NamingRules),
																    typeof(TypeDefinitionRules),
																    typeof(EnumDefRules),
																    typeof(NamespacesRules),
                                                                    typeof(ParsingModeRules),
                                                                    typeof(RefTypeRules),
																	typeof(CardinalityRules));
            return validationEngine.Validate();
        }

        [CLSCompliant(false)]
        public static bool CheckTrx(string filePath, IModel model, IErrorReporter errorReporter, IResourceLocator resourceLocator) {
            TrxValidationContext ctx = new TrxValidationContext (filePath, model, errorReporter, resourceLocator);

            ValidationEngine validationEngine = new ValidationEngine (model, errorReporter, ctx,
                typeof (UsingDecRules),
                typeof (SubtransformationsRules),
                typeof (STTemplateRules),
                typeof (TypeRules),
                typeof (DeclarationStatementRules),
                typeof (IfStatementRules),
                typeof (ForeachStatementRules),
                typeof (ExpressionRules),
                typeof (ValueTransferStatementRules)
            );
            return validationEngine.Validate ();
        }
    }
}
