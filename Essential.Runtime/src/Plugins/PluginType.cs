/*
 * Lists plugin kinds. The only member is numbered 1, so the default value 0 names no member.
 */
namespace Essential.Runtime.Plugins
{
    public enum PluginType
    {
        MetamodelGenerator = 1
    }
}
