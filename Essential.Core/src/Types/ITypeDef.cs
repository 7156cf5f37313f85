/*
 * Named definition that may be abstract, lists its inherited type references and its properties,
 * and looks up a property by name.
 */
using System;
using System.Collections.Generic;

namespace Essential.Core.Types
{
    public interface ITypeDef : IDefinition
    {
        bool Abstract { get; set; }
        ICollection<IRefType> Inheritance { get; }
        ICollection<IProperty> TypeDefinitions { get; }
        IProperty GetTypeDefition(String name);
    }
}
