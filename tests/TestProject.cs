using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Essential.Core.Services;
using Essential.Runtime;

// ModelInfoBuilder keeps a static cache that is not safe across threads, as the program is run on one.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Essential.Tests
{
    /// <summary>
    /// Writes a project (an .essprj listing the given files) into a fresh temp folder and loads it
    /// as the start does.
    /// </summary>
    public class TestProject : IOutputService
    {
        public readonly List<string> Lines = new List<string>();
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "ess" + Guid.NewGuid().ToString("N"));
        public readonly ProjectManagerRuntimeService Manager = new ProjectManagerRuntimeService();

        public TestProject(params string[] pathsAndTexts)
        {
            var files = new List<string>();
            for (int i = 0; i < pathsAndTexts.Length; i += 2)
            {
                Write(pathsAndTexts[i], pathsAndTexts[i + 1]);
                files.Add(pathsAndTexts[i]);
            }
            Write("p.essprj", "<EssentialProject Name=\"p\"><Content>"
                + string.Concat(files.Select(f => "<File Path=\"" + f + "\"/>")) + "</Content></EssentialProject>");
            Manager.LoadProject(Path.Combine(Folder, "p.essprj"));
            Manager.Output = this;
        }

        public string Output
        {
            get { return string.Join("\n", Lines); }
        }

        public void Write(string path, string text)
        {
            var full = Path.Combine(Folder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(full, text);
        }

        public EOutputMessageSource ActiveSource { get; set; }
        public void Focus() { }
        public void Clear() { }
        public void ScrollToEnd() { }
        public void WriteLine(EOutputMessageSource source, string data) { Lines.Add(data); }
        public void WriteLine(EOutputMessageSource source, string format, params object[] args) { Lines.Add(string.Format(format, args)); }
    }
}
