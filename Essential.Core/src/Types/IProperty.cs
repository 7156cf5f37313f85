/*
 * Property of a type, carrying a name, an alias, a type, a composition flag, a cardinality and an
 * opposite end.
 */
using System;

namespace Essential.Core.Types
{
    public interface IProperty : IModelElement
    {
        String Name { get; set; }

        String Alias { get; set; }

        IType Type { get; set; }

        Boolean IsComposition { get; set; }

        ICardinality Cardinality { get; set; }

        IOppositeProperty Opposite { get; set; }
    }
}
