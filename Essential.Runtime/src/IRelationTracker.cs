/*
 * Declares a contract for two separate registries, each with its own clear method: property
 * definitions recorded per fully qualified type name, with direct and opposite lookups, and links
 * between instances through a named property. The links can be queried per instance or per
 * namespace.
 */
using System.Collections.Generic;
using Essential.Model.EssentialLang;
using Essential.Core.Types;

namespace Essential.Runtime
{
    public interface IRelationTracker
    {        
        /// <summary>
        /// Clears only the property metadata registry. Instance links are cleared separately by
        /// ClearAllModelLinks.
        /// </summary>
        void ClearAllMetaRelations();
        void RegisterProperty(string fullQualifiedTypeName,  PropertyDef prop);
        void UnregisterAllPropertiesForType(string fullQualifiedTypeName);
        IList<PropertyDef> GetDirectProperties(string fullQualifiedTypeName);
        IList<IOppositeProperty> GetOppositeProperties(string fullQualifiedTypeName);
        PropertyDef GetDirectProperty(string fullQualifiedTypeName, string directPropertyName);
        IOppositeProperty GetOppositeProperty(string fullQualifiedTypeName, string directPropertyName);

        /// <summary>
        /// Clears only the instance link registry, leaving registered property definitions in
        /// place.
        /// </summary>
        void ClearAllModelLinks();
        void Link(Instance source, string propertyName, Instance target);
        void Unlink(Instance source, string propertyName, Instance target);
        void UnlinkAllPropertiesOf(Instance instance);
        void UnlinkAllInstancesInNamespace(string nameSpace);
        IList<ObjectLink> GetDirectLinksFor(Instance instance);
        IList<ObjectLink> GetOppositeLinksFor(Instance instance);
        IList<ObjectLink> GetDirectLinksInNamespace(string namesSpace);
        IList<ObjectLink> GetOppositeLinksInNamespace(string namesSpace);
    }
}
