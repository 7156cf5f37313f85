/*
 * Registers the namespace being validated on the context and checks that each using declaration
 * names a namespace with loadable metadata and is imported only once.
 */
using Essential.Core;
using Essential.Model.EssentialLang;

namespace Essential.Parser.ModelCheck.EssentialRules
{
    /// <summary>
    /// Checks for valid "using" declarations and namespace definition.
    /// </summary>
    public static class NamespacesRules
    {     
        [ValidationRule]
        public static void Using_Check(UsingRef item, ValidationContext context)
        {
            EssentialValidationContext essentialValidationContext = context as EssentialValidationContext;

            // A namespace whose metadata is missing or empty is reported, and the method returns
            // without registering the using, so no duplicate check follows.
            if (!LocateAndLoadMetadataForNamespace(essentialValidationContext, item.Namespace))
            {
                context.ErrorReporter.Error(item.SourceLocation, "Namespace {0} not defined.", item.Namespace);

                return;
            }

            // A false result from AddNamespaceUsing is reported as a repeated import of the same
            // namespace.
            if (!essentialValidationContext.AddNamespaceUsing(item.Namespace))
            {
                context.ErrorReporter.Error(item.SourceLocation, "Namespace {0} is imported more than once. Please, remove duplicates.", item.Namespace);
            }
        }

        /// <summary>
        /// Stores the namespace node on the context so that later rules can read it as
        /// CurrentNamespace.
        /// </summary>
        [ValidationRule]
        public static void CurrentNamespace(NameSpace item, ValidationContext context)
        {
            (context as EssentialValidationContext).CurrentNamespace = item;
        }        

        /// <summary>
        /// Returns true only when the resource locator returns metadata that is non-null and has at
        /// least one entry.
        /// </summary>
        private static bool LocateAndLoadMetadataForNamespace(EssentialValidationContext ctx, string nameSpace)
        {
            var nsMetadata = ctx.ResourceLocator.LoadMetadataNameSpace(nameSpace);

            return nsMetadata != null && (nsMetadata.Count > 0);
        }        
    }
}
