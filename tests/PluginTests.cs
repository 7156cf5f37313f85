/*
 * Runs the plugin generator on example projects, found by walking up from the test binaries to the
 * folder that holds Essential.sln. It then loads the deployed plugin from its repository folder
 * and runs it on a user project built by TestProject. Generator loads the project twice: once into
 * a ProjectManagerRuntimeService for its resource locator, and once through EssentialLoader for
 * the model. All messages go to the given TestProject, so the tests can compare its Lines.
 */
using System;
using System.IO;
using System.Linq;
using Essential.Model.Project;
using Essential.Runtime;
using Essential.Runtime.Plugins;
using Xunit;
using File = System.IO.File;

namespace Essential.Tests
{
    public class PluginTests
    {
        static string Example(string relative)
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Essential.sln"))) dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, "examples", relative);
        }

        static PluginGenerator Generator(string projectFile, TestProject log)
        {
            var pm = new ProjectManagerRuntimeService();
            pm.LoadProject(projectFile);
            return new PluginGenerator(Path.Combine(log.Folder, "plugins"), EssentialLoader.LoadModel(projectFile), log, pm.ResourceLocator)
                { Settings = new PluginGeneratorSettings(log.Folder) };
        }

        [Fact]
        public void PluginIsDeployedAndRunOnAProject()
        {
            // Both .meta files declare namespace Sales, and the expected text lists Sales once per
            // file in file order, so the two are not merged.
            var user = new TestProject("types.meta",
                "namespace Shop { class Product { string Name; decimal Price; } enum Kind { Food, Tools } }\nnamespace Sales { class Order { int Count; } }",
                "more.meta", "namespace Sales { class Product { int Id; } enum Kind { Open } }");
            var generator = Generator(Example("plugin/typelist.essprj"), user);
            Assert.True(generator.AreSettingsValid);
            generator.Execute();
            generator.ReportErrors();
            Assert.Equal(new[] { "Plugin typelist deployed." }, user.Lines);

            var plugin = new PluginRepository(new DirectoryInfo(Path.Combine(user.Folder, "plugins"))).Plugins["typelist"];
            // The plugin writes its types.txt under the out folder given here.
            PluginRepository.ExecutePlugin(plugin, null, Path.Combine(user.Folder, "out"), user.Manager.ResourceLocator, user);

            var text = File.ReadAllText(Path.Combine(user.Folder, "out", "types.txt"));
            // Each property prints as name, type and min:max cardinality, which is 1:1 for plain
            // declarations.
            Assert.Equal("Types listed by TypeList 1.0\nnamespace Shop\n  class Product\n    Name : string 1:1\n    Price : decimal 1:1\n"
                + "  enum Kind { Food, Tools }\nnamespace Sales\n  class Order\n    Count : int 1:1\n"
                + "namespace Sales\n  class Product\n    Id : int 1:1\n  enum Kind { Open }\n", text);
        }

        [Fact]
        public void ProjectWithoutTheMetamodelsIsNotDeployed()
        {
            var log = new TestProject();
            var generator = Generator(Example("shop/shop.essprj"), log);
            Assert.False(generator.AreSettingsValid);
            generator.ReportErrors();
            // The shop example lacks the plugin metamodels, namespace and entry point, so
            // validation yields these four messages.
            Assert.Equal(new[] { "Metamodel 'Essential.Metamodel' not found!", "Metamodel 'Essential.Plugin' not found!",
                "Namespace 'Manifest' not found!", "Entrypoint transformation 'Plugin.ConvertMetamodel(model, plugin)' not found!" }, log.Lines);

            // With a null model, Execute leaves Project not found! as the last reported line.
            var noProject = new PluginGenerator(log.Folder, null, log, null);
            noProject.Execute();
            noProject.ReportErrors();
            Assert.Equal("Project not found!", log.Lines.Last());
        }
    }
}
