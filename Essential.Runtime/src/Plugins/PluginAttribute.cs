/*
 * Carries a plugin's descriptive metadata: name, label, description, author, version and a
 * PluginType mode. It has no base type, and its values come from the six-argument constructor or
 * are set one by one after the parameterless one.
 */
using System;

namespace Essential.Runtime.Plugins
{
    public class PluginAttribute
    {
        public PluginAttribute() { }

        public PluginAttribute( string name, string label, string description, string author, string version, PluginType mode)
        {
            Name = name;
            Label = label;
            Description = description;
            Author = author;
            Version = version;
            Mode = mode;
        }

        public string Name { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public string Author { get; set; }
        public string Version { get; set; }
        public PluginType Mode { get; set; }
    }
}
