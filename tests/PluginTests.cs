using System;
using System.Collections.Generic;
using System.IO;
using Essential.Core.Services;
using Essential.Model.Project;
using Essential.Runtime;
using Essential.Runtime.Plugins;
using Xunit;
using File = System.IO.File;

namespace Essential.Tests
{
    public class PluginTests
    {
        readonly Log log = new Log();
        readonly string temp = Path.Combine(Path.GetTempPath(), "ess" + Guid.NewGuid().ToString("N"));

        static string Example(string relative)
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Essential.sln"))) dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, "examples", relative);
        }

        PluginGenerator Generator(string projectFile)
        {
            var pm = new ProjectManagerRuntimeService();
            pm.LoadProject(projectFile);
            return new PluginGenerator(Path.Combine(temp, "plugins"), EssentialLoader.LoadModel(projectFile), log, pm.ResourceLocator)
                { Settings = new PluginGeneratorSettings(temp) };
        }

        [Fact]
        public void PluginIsDeployedAndRunOnAProject()
        {
            var generator = Generator(Example("plugin/typelist.essprj"));
            Assert.True(generator.AreSettingsValid);
            generator.Execute();
            generator.ReportErrors();
            Assert.Equal(new[] { "Plugin typelist deployed." }, log.Lines);

            Directory.CreateDirectory(Path.Combine(temp, "user"));
            File.WriteAllText(Path.Combine(temp, "user", "types.meta"),
                "namespace Shop { class Product { string Name; decimal Price; } enum Kind { Food, Tools } }\nnamespace Sales { class Order { int Count; } }");
            File.WriteAllText(Path.Combine(temp, "user", "u.essprj"), "<EssentialProject Name=\"u\"><Content><File Path=\"types.meta\"/></Content></EssentialProject>");
            var user = new ProjectManagerRuntimeService();
            user.LoadProject(Path.Combine(temp, "user", "u.essprj"));
            var plugin = new PluginRepository(new DirectoryInfo(Path.Combine(temp, "plugins"))).Plugins["typelist"];
            PluginRepository.ExecutePlugin(plugin, null, Path.Combine(temp, "out"), user.ResourceLocator, log);

            var text = File.ReadAllText(Path.Combine(temp, "out", "types.txt"));
            Assert.Equal("Types listed by TypeList 1.0\nnamespace Shop\n  class Product\n    Name : string 1:1\n    Price : decimal 1:1\n"
                + "  enum Kind { Food, Tools }\nnamespace Sales\n  class Order\n    Count : int 1:1\n", text);
        }

        [Fact]
        public void ProjectWithoutTheMetamodelsIsNotDeployed()
        {
            var generator = Generator(Example("shop/shop.essprj"));
            Assert.False(generator.AreSettingsValid);
            generator.ReportErrors();
            Assert.Equal(new[] { "Metamodel 'Essential.Metamodel' not found!", "Metamodel 'Essential.Plugin' not found!",
                "Namespace 'Manifest' not found!", "Entrypoint transformation 'Plugin.ConvertMetamodel(model, plugin)' not found!" }, log.Lines);
        }

        class Log : IOutputService
        {
            public readonly List<string> Lines = new List<string>();
            public EOutputMessageSource ActiveSource { get; set; }
            public void Focus() { }
            public void Clear() { }
            public void ScrollToEnd() { }
            public void WriteLine(EOutputMessageSource source, string data) { Lines.Add(data); }
            public void WriteLine(EOutputMessageSource source, string format, params object[] args) { Lines.Add(string.Format(format, args)); }
        }
    }
}
