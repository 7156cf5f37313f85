/*
 * Model element that gives the opposite end of a property a name and a cardinality.
 */
using System;

namespace Essential.Core.Types
{
    public interface IOppositeProperty : IModelElement
    {
        String Name { get; set; }

        ICardinality Cardinality { get; set; }
    }
}
