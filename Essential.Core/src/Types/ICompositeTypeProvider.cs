/*
 * Looks up composite types by full name, optionally with the hierarchy flattened, and returns a
 * type's parents and the opposite properties for a type name.
 */
using System;
using System.Collections.Generic;

namespace Essential.Core.Types
{
    public interface ICompositeTypeProvider
    {
        ICompositeType GetType(String fullQualifiedId);

        ICompositeType GetType(String fullQualifiedId, bool flattenHierarchy);

        IList<ICompositeType> GetParents(ITypeDef type);

        IList<ICompositeType> GetParents(ITypeDef type, bool allLevels);

        IList<IOppositePropertyInfo> GetOppositeProperties(string typeName);
    }
}
