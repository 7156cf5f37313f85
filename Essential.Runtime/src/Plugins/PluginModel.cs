/*
 * Plain data classes that PluginGenerator fills from the Manifest namespace and hands to the C#
 * templates: a model holds namespaces, which hold classes with properties and enums with ordered
 * items. Inside this namespace, Enum and Namespace refer to these classes rather than to the
 * framework types.
 */
using System;
using System.Collections.Generic;
using Essential.Core;

namespace Essential.Runtime.Plugins
{
    public class EssentialModel
    {
        public String ModelName { get; set; }
        public String GenerationTimestamp { get; set; }
        public IList<Namespace> Namespaces { get; set; }
    }

    public class Namespace
    {
        public String Name { get; set; }
        public IList<Class> Classes { get; set; }
        public IList<Enum> Enums { get; set; }        
    }

    public class Class
    {
        public String Name { get; set; }
        public IList<Property> Properties { get; set; }
    }
    
    public class Property
    {
        public String Name { get; set; }        
        /// <summary>
        /// PluginGenerator sets this to true for every property it builds.
        /// </summary>
        public bool IsAttribute { get; set; }        
        public bool IsList { get; set; }       
        /// <summary>
        /// Element type name for list or dictionary properties; null for any other type.
        /// </summary>
        public string ValueType { get; set; }        
        public int MinCardinality { get; set; }        
        public int MaxCardinality { get; set; }
    }

    public class Enum
    {
        public String Name { get; set; }
        public IList<EnumItem> Items { get; set; }
    }

    public class EnumItem
    {
        public String Key { get; set; }
        /// <summary>
        /// Zero-based position of the item within its enum's declaration order.
        /// </summary>
        public int Ordinal { get; set; }        
    }
}
