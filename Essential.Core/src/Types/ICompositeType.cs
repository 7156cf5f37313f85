/*
 * Type definition with a namespace and a full name that gathers partial definitions;
 * GetDirectProperty looks up a property by name.
 */
using System;
using System.Collections.Generic;

namespace Essential.Core.Types
{
    public interface ICompositeType : ITypeDef
    {
        String Namespace { get; set; }

        String FullQualifiedName { get; set; }

        ICollection<ITypeDef> PartialDefinitions { get; }

        IProperty GetDirectProperty(String property);
    }
}
