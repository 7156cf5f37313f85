/*
 * Cardinality of a model element, kept as min and max strings, with integer bounds and flags for
 * validity, optionality, compulsion, single or multiple values, and an undefined state.
 */
using System;

namespace Essential.Core.Types
{
    public interface ICardinality : IModelElement
    {
        String MinCard { get; set; }

        String MaxCard { get; set; }

        int MinimunCardinality { get; }

        int MaximunCardinality { get; }

        bool IsValid { get; }

        bool IsOptional { get; }

        bool IsCompulsory { get; }

        bool IsMultipleValued { get; }

        bool IsUnivalued { get; }

        bool IsUndefined { get; }

        string ToString();
    }
}
