/*
 * Packs and unpacks .esspack archives with PackageManager in fresh temp folders. The first test
 * builds a minimal project on disk, packs it, unpacks it elsewhere and loads it through
 * ProjectManagerRuntimeService to show the archive carries the whole project. The second writes a
 * zip by hand with an entry whose relative path leaves the target folder, and checks that only the
 * entry inside the folder is extracted.
 */
using System;
using System.IO;
using Essential.Runtime;
using Essential.Runtime.Packages;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Essential.Tests
{
    public class PackageTests
    {
        static string NewDir()
        {
            // A GUID name gives each call its own folder; the folders are not deleted afterwards.
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void PackedProjectUnpacksElsewhereAndLoads()
        {
            var project = Path.Combine(NewDir(), "box");
            Directory.CreateDirectory(Path.Combine(project, "model"));
            File.WriteAllText(Path.Combine(project, "box.essprj"),
                "<EssentialProject Name=\"box\"><Content><File Path=\"model/box.meta\" /></Content></EssentialProject>");
            File.WriteAllText(Path.Combine(project, "model", "box.meta"), "namespace Box { class Item { string Name; } }");
            var packs = NewDir();

            Assert.True(new PackageManager().Pack(Path.Combine(project, "box.essprj"), packs));
            var target = NewDir();
            new PackageManager().UnPack(Path.Combine(packs, "box.esspack"), target);

            // Unpacking adds a folder named after the package, and the archive keeps the project
            // folder, hence box appears twice.
            var unpacked = Path.Combine(target, "box", "box");
            Assert.True(File.Exists(Path.Combine(unpacked, "model", "box.meta")));
            var service = new ProjectManagerRuntimeService();
            service.LoadProject(Path.Combine(unpacked, "box.essprj"));
            Assert.Single(service.ResourceLocator.LocateModelElement("Box.Item"));
        }

        [Fact]
        public void EntryClimbingOutOfTheFolderIsNotWritten()
        {
            var dir = NewDir();
            var package = Path.Combine(dir, "bad.esspack");
            // Entries are written directly with SharpZipLib so the archive can hold the name ../x.
            using (var zip = new ZipOutputStream(File.Create(package)))
            {
                foreach (var name in new[] { "../x", "ok" })
                {
                    zip.PutNextEntry(new ZipEntry(name));
                    zip.Write(new byte[] { 1 }, 0, 1);
                }
            }

            new PackageManager().UnPack(package, Path.Combine(dir, "out"));

            // ../x would land beside out, so it must be absent, while ok appears under the folder
            // named after the package.
            Assert.False(File.Exists(Path.Combine(dir, "out", "x")));
            Assert.True(File.Exists(Path.Combine(dir, "out", "bad", "ok")));
        }
    }
}
