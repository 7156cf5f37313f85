/*
 * Runs transformations that call Clone and Expand and checks the files they write under an out
 * folder in the project. Run validates the project, builds a context for T.Main with that folder
 * as the output root, executes it and returns the folder. Each test writes its source trees with
 * project.Write before calling Run.
 */
using System.IO;
using Xunit;

namespace Essential.Tests
{
    public class CloneTests
    {
        /// <summary>
        /// Validation and execution must both succeed, and the project output is the assertion
        /// message so the logged cause shows on failure.
        /// </summary>
        static string Run(TestProject project)
        {
            Assert.True(project.Manager.ValidateProject(), project.Output);
            var outDir = Path.Combine(project.Folder, "out");
            var context = project.Manager.GetTransformationContextForTrx(outDir, "T.Main");
            Assert.True(context.IsValid && context.Execute(), project.Output);
            return outDir;
        }

        [Fact]
        public void CloneCopiesNestedFoldersAndSkipsGit()
        {
            // Clone is given a relative target, which ends up below the output root that Run
            // returns.
            var project = new TestProject("t.trx", "namespace T { transformation Main() { Clone(\"skel\", \"site\"); } }");
            project.Write("skel/src/pages/index.html", "<p>$Title$</p>");
            project.Write("skel/.git/HEAD", "ref");

            var site = Path.Combine(Run(project), "site");

            // The $Title$ token is still there, so Clone copies text as it is, unlike Expand.
            Assert.Equal("<p>$Title$</p>", File.ReadAllText(Path.Combine(site, "src", "pages", "index.html")));
            Assert.False(Directory.Exists(Path.Combine(site, ".git")));
        }

        [Fact]
        public void ExpandReplacesTokensFromAnInstanceAndRenamesUnderscoreFiles()
        {
            var project = new TestProject(
                "m.meta", "namespace S { class Shop { string Title; string Owner; } }",
                "m.ess", "using S;\nnamespace D { Shop main { Title = \"Corner\"; Owner = \"Ann\"; } }",
                "t.trx", "using D;\nnamespace T { transformation Main() { Expand(\"tpl\", \"cfg\", main); } }");
            // Expand takes Title and Owner from the instance main, so each $Name$ token becomes
            // that property's value.
            project.Write("tpl/sub/app.properties", "title=$Title$ by $Owner$");
            // The file named _.env must come out as .env, with the leading underscore removed from
            // its name and no _.env left behind.
            project.Write("tpl/_.env", "A=1");

            var cfg = Path.Combine(Run(project), "cfg");

            Assert.Equal("title=Corner by Ann", File.ReadAllText(Path.Combine(cfg, "sub", "app.properties")));
            Assert.Equal("A=1", File.ReadAllText(Path.Combine(cfg, ".env")));
            Assert.False(File.Exists(Path.Combine(cfg, "_.env")));
        }
    }
}
