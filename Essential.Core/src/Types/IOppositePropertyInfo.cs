/*
 * Read-only pairing of a type with a property, the shape returned by GetOppositeProperties.
 */
using System;

namespace Essential.Core.Types
{
    public interface IOppositePropertyInfo
    {
        IType Type { get; }

        IProperty Property { get; }
    }
}
