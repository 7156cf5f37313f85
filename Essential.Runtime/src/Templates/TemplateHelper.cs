/*
 * Every group read goes into one dictionary keyed by its declared name. The file groups read at
 * construction and the resource groups loaded later share it, and each group's super group is
 * found through it. All files are parsed before any super group is linked, so a file may name a
 * super group declared in a later file. A name not found there falls back to the assembly's
 * resources.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Antlr3.ST;

namespace Essential.Runtime
{
    /// <summary>
    /// Loads template groups, from the project's template files keyed by the group name declared
    /// in each file, or else from the resources "resourceNamespace.Group.stg" of an assembly, and
    /// hands out a fresh template for each request.
    /// </summary>
    public class TemplateHelper
    {
        private readonly Dictionary<string, StringTemplateGroup> _groups = new Dictionary<string, StringTemplateGroup>();
        private readonly Assembly _resourceAssembly;
        private readonly string _resourceNamespace;

        public TemplateHelper(IEnumerable<string> templateFiles, Assembly resourceAssembly, string resourceNamespace)
        {
            _resourceAssembly = resourceAssembly;
            _resourceNamespace = resourceNamespace;
            if (templateFiles == null)
                return;

            foreach (var file in templateFiles)
            {
                using (var reader = new StreamReader(file))
                {
                    var group = new StringTemplateGroup(reader);
                    // The key is the name declared inside the file, not the file name, so a later
                    // file declaring the same group replaces the earlier one.
                    _groups[group.Name] = group;
                }
            }
            // Linking waits until every file is read, so the order of templateFiles does not
            // matter for super groups.
            foreach (var group in _groups.Values)
            {
                if (group.SuperGroupName != null)
                    group.SuperGroup = GetGroup(group.SuperGroupName);
            }
        }

        public static TemplateHelper GetTemplateHelper(IEnumerable<string> files)
        {
            // Without a resource assembly, an unknown group name gives null rather than a resource
            // lookup.
            return new TemplateHelper(files, null, null);
        }

        /// <summary>
        /// Null when the group or the template is unknown.
        /// </summary>
        public StringTemplate GetInstaceOf(string groupName, string templateName)
        {
            var group = GetGroup(groupName);
            return group == null ? null : group.GetInstanceOf(templateName);
        }

        public static void ToFile(StringTemplate st, string path)
        {
            CreateDirectoryFor(path);
            File.WriteAllText(path, st.ToString());
        }

        public static void AppendToFile(StringTemplate st, string path)
        {
            CreateDirectoryFor(path);
            File.AppendAllText(path, st.ToString());
        }

        private static void CreateDirectoryFor(string path)
        {
            // GetFullPath matters for a bare file name such as "out.txt": its directory part would
            // be empty, and Directory.CreateDirectory rejects an empty path.
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
        }

        private StringTemplateGroup GetGroup(string name)
        {
            StringTemplateGroup group;
            // With no resource assembly, TryGetValue has already set group to null, so an unknown
            // name returns null.
            if (_groups.TryGetValue(name, out group) || _resourceAssembly == null)
                return group;

            var stream = _resourceAssembly.GetManifestResourceStream(_resourceNamespace + "." + name + ".stg");
            if (stream == null)
                return null;
            using (var reader = new StreamReader(stream))
                group = new StringTemplateGroup(reader);
            // The group is cached before its super group is resolved, so a super chain that leads
            // back to this name gets the cached instance instead of loading the resource again.
            _groups[name] = group;
            if (group.SuperGroupName != null)
                group.SuperGroup = GetGroup(group.SuperGroupName);
            return group;
        }
    }
}
