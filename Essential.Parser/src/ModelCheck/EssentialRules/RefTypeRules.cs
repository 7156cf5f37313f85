/*
 * Declares a validation rule for RefType nodes whose body is empty, so it never reports anything.
 */
using Essential.Core;
using Essential.Model.EssentialLang;


namespace Essential.Parser.ModelCheck.EssentialRules
{
    public static class RefTypeRules
    {
        [ValidationRule]
        public static void RefType_Check(RefType item, ValidationContext context)
        {
        }      
    }
}
