/*
 * Named definition that holds a collection of enumeration items.
 */
using System.Collections.Generic;

namespace Essential.Core.Types
{
    public interface IEnumDef : IDefinition
    {
        ICollection<IEnumItem> Items { get; }
    }
}
