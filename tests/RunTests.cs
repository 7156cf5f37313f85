/*
 * Runs transformations end to end. Each test writes a metamodel, a model, a template group and a
 * transformation into a TestProject, gets a run context for a transformation id, validates the
 * project and executes it, then checks the files under out. Creating the run context checks that
 * the transformation exists and that its inputs can be bound. Execute returns false when writing a
 * target fails and throws when user escape code does not compile. Messages go to the TestProject,
 * whose Output joins them with newlines.
 */
using System;
using System.IO;
using System.Linq;
using Essential.Runtime.TransformationInterpreter;
using Xunit;

namespace Essential.Tests
{
    public class RunTests
    {
        /// <summary>
        /// Extra path and text pairs are written after the project is loaded, so they are not
        /// listed in the .essprj; the tests use them to place existing files or folders.
        /// </summary>
        static TestProject Project(params string[] more)
        {
            // The transformation writes an upper-case name .txt for each Ok item, appends every
            // item to all.txt with >>, writes the box back as b.ess, and writes note.txt and
            // new.txt with |>.
            var files = new[]
            {
                "m.meta", "namespace Shop { class Item { string Name; bool Ok; } class Box { string Title; composition List<Item> Items; } }",
                "d.ess", "using Shop;\nnamespace Data { Box box { Title = \"B\"; Items = [Item pen { Name = \"Pen\"; Ok = true; }, Item ink { Name = \"Ink\"; Ok = false; }]; } }",
                "t.stg", "group T;\nitem(i) ::= <<$i.Name$;>>\nnote(b) ::= <<note $b.Title$>>\n",
                "g.trx", @"using Shop;
namespace G {
  transformation Main() {
    Box b = Data.box;
    bool all = true;
    int count = 2;
    foreach (Item i in b.Items) {
      if (i.Ok == true) { T.item(i) > ""$i.Name; format=""upper""$.txt""; }
      T.item(i) >> ""all.txt"";
    }
    Sub(b);
  }
  transformation Sub(Box b) { b > ""b.ess""; T.note(b) |> ""note.txt""; T.note(b) |> ""new.txt""; }
}
"
            };
            var p = new TestProject(files);
            for (int i = 0; i < more.Length; i += 2)
                p.Write(more[i], more[i + 1]);
            return p;
        }

        [Fact]
        public void RunWritesFilesFromTemplates()
        {
            // The existing all.txt and note.txt show that >> appends to a file while |> leaves an
            // existing file as it is.
            var p = Project("out/all.txt", "old;", "out/note.txt", "kept");
            var output = Path.Combine(p.Folder, "out");
            var run = p.Manager.GetTransformationContextForTrx(output, "G.Main");

            Assert.True(p.Manager.ValidateProject(), p.Output);
            Assert.True(run.IsValid && run.Execute(), p.Output);
            Assert.Equal("Pen;", File.ReadAllText(Path.Combine(output, "PEN.txt")));
            // ink has Ok = false, so no INK.txt is written.
            Assert.False(File.Exists(Path.Combine(output, "INK.txt")));
            Assert.Equal("old;Pen;Ink;", File.ReadAllText(Path.Combine(output, "all.txt")));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(output, "note.txt")));
            Assert.Equal("note B", File.ReadAllText(Path.Combine(output, "new.txt")));
        }

        [Fact]
        public void ConditionsOnModelPropertiesReadTheirDeclaredTypes()
        {
            // Three books: W (297 pages, price 9.25, Novel, not lent), O (502, 14, Science, lent)
            // and R (333, 7.5, Novel, not lent).
            var p = new TestProject(
                "m.meta", "namespace Lib { enum Genre { Novel, Science }\n class Book { string Title; decimal Price; int Pages; Genre Kind; bool Lent; } class Shelf { composition List<Book> Books; } }",
                "d.ess", @"using Lib;
namespace Stock { Shelf east { Books = [
  Book waves { Title = ""W""; Price = 9.25; Pages = 297; Kind = Genre.Novel; Lent = false; },
  Book origin { Title = ""O""; Price = 14; Pages = 502; Kind = Genre.Science; Lent = true; },
  Book orlando { Title = ""R""; Price = 7.5; Pages = 333; Kind = Genre.Novel; Lent = false; }]; } }",
                "t.stg", "group T;\nf(b) ::= <<$b.Title$>>\n",
                "g.trx", @"using Lib;
namespace G { transformation Main() { Shelf s = Stock.east; foreach (Book b in s.Books) {
  if (b.Pages > 1000) { T.f(b) > ""big$b.Title$""; }
  if (b.Pages > 50) { T.f(b) > ""p50$b.Title$""; }
  if (b.Price > 8) { T.f(b) > ""p8$b.Title$""; }
  if (b.Lent) { T.f(b) > ""lent$b.Title$""; }
  if (!b.Lent && b.Kind == Genre.Novel) { T.f(b) > ""free$b.Title$""; }
  if (b.Kind != Genre.Novel) { T.f(b) > ""other$b.Title$""; } } } }
");
            var output = Path.Combine(p.Folder, "out");
            var run = p.Manager.GetTransformationContextForTrx(output, "G.Main");

            Assert.True(p.Manager.ValidateProject(), p.Output);
            Assert.True(run.IsValid && run.Execute(), p.Output);
            // No book passes 1000 pages and all pass 50; W and O pass 8; O is lent and the only
            // non-Novel, and W and R are free. Ordinal sort puts p50 before p8 because '5' sorts
            // before '8'.
            Assert.Equal(new[] { "freeR", "freeW", "lentO", "otherO", "p50O", "p50R", "p50W", "p8O", "p8W" },
                Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
        }

        [Fact]
        public void TemplatesReadSingleReferencesAsInstancesAndCollectionsAsLists()
        {
            var p = new TestProject(
                "m.meta", "namespace Lib { class Author { string Name; } class Book { string Title; Author Writer; } class Shelf { composition List<Book> Books; } }",
                "d.ess", @"using Lib;
namespace Stock { Author woolf { Name = ""Virginia Woolf""; } Author darwin { Name = ""Charles Darwin""; }
  Shelf east { Books = [ Book waves { Title = ""The Waves""; Writer = woolf; }, Book origin { Title = ""Origin""; Writer = darwin; } ]; } }",
                "r.stg", "group R;\nreport(s) ::= <<$length(s.Books)$:$s.Books:line()$>>\nline(b) ::= <<$b.Title$ by $b.Writer.Name$;>>\n",
                "g.trx", "using Lib;\nnamespace G { transformation Main() { Shelf s = Stock.east; R.report(s) > \"report.txt\"; } }");
            var output = Path.Combine(p.Folder, "out");
            var run = p.Manager.GetTransformationContextForTrx(output, "G.Main");

            Assert.True(p.Manager.ValidateProject(), p.Output);
            Assert.True(run.IsValid && run.Execute(), p.Output);
            // length counts the two books, :line() applies line to each one, and b.Writer.Name
            // follows the single reference to the Author instance.
            Assert.Equal("2:The Waves by Virginia Woolf;Origin by Charles Darwin;", File.ReadAllText(Path.Combine(output, "report.txt")));
        }

        [Fact]
        public void RunsWithoutProjectBasePath()
        {
            var p = Project();
            var output = Path.Combine(p.Folder, "out");
            // The settings carry only the transformation id and the output folder, with no project
            // base path; the TestProject serves as the output service.
            var run = new TrxInterpreter(new TrxInterpreterSettings { TransformationId = "G.Main", BaseOutputDir = output }, p, p.Manager.ResourceLocator);

            Assert.True(run.IsValid && run.Execute(), p.Output);
            Assert.Equal("note B", File.ReadAllText(Path.Combine(output, "new.txt")));
        }

        [Fact]
        public void UnwritableTargetInACalledTransformationFailsTheRun()
        {
            // A file named x inside out/note.txt or out/b.ess turns that target into a folder, so
            // the write in Sub fails even though the run is valid.
            foreach (var folderInTheWay in new[] { "out/note.txt/x", "out/b.ess/x" })
            {
                var p = Project(folderInTheWay, "");
                var run = p.Manager.GetTransformationContextForTrx(Path.Combine(p.Folder, "out"), "G.Main");

                Assert.True(run.IsValid);
                Assert.False(run.Execute(), p.Output);
            }
        }

        [Fact]
        public void UnknownTransformationOrWrongArgumentsDoNotRun()
        {
            var p = Project();

            Assert.False(p.Manager.GetTransformationContextForTrx(p.Folder, "G.Nope").IsValid);
            Assert.False(p.Manager.GetTransformationContextForTrx(p.Folder, "G.Sub").IsValid);
            // G.Sub takes one Box parameter and the run supplies none.
            Assert.Equal("Transformation G.Nope() not found\nTransformation G.Sub() has unresolved input parameters. Recieved 0. Expected 1", p.Output);
        }

        [Fact]
        public void UserEscapeThatDoesNotCompileStopsTheRun()
        {
            var p = Project("userEscapes/Bad.cs", "namespace Bad { public class Bad { int x = ; } }");
            var run = p.Manager.GetTransformationContextForTrx(Path.Combine(p.Folder, "out"), "G.Main");

            Assert.True(run.IsValid);
            // CS1525 is the compiler error for the missing expression after =, and the run throws
            // before the out folder is created.
            Assert.Contains("error CS1525", Assert.ThrowsAny<Exception>(() => run.Execute()).Message);
            Assert.False(Directory.Exists(Path.Combine(p.Folder, "out")));
        }
    }
}
