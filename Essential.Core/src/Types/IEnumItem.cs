/*
 * Enumeration entry with a string key and a long ordering value.
 */
using System;

namespace Essential.Core.Types
{
    public interface IEnumItem : IModelElement
    {
        String Key { get; set; }

        long Order { get; set; }
    }
}
