using System;

namespace Essential.Core.Types
{
    /// <summary>
    /// A reference to a named type, used for inheritance and for property types.
    /// </summary>
    public interface IRefType : IType
    {
        /// <summary>
        /// When this property is set in the generic configurator the 
        /// Essential Alloy will use this name instead of the actual
        /// Full Type Name name. This is useful when the user wants to extend the
        /// actual namespace of a model or enum type.
        /// </summary>
        string CalculatedFullTypeName { get; set; }
    }
}
