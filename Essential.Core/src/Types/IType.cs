/*
 * Model element that exposes a read-only full type name.
 */
using System;

namespace Essential.Core.Types
{
    public interface IType : IModelElement
    {
        String FullTypeName { get; }
    }
}
