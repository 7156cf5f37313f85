/*
 * Model element that carries a settable name string.
 */
using System;

namespace Essential.Core.Types
{
    public interface IDefinition : IModelElement
    {
        String Name { get; set; }
    }
}
