/*
 * Runs project validation over small in-memory projects and asserts the exact findings it reports.
 * Files builds a four-file project (a metamodel, an instance file, a template group and a
 * transformation text that each test supplies), so the transformation tests share one model. Each
 * test constructs a TestProject, calls ValidateProject on its Manager and compares p.Lines, where
 * each entry is one finding formatted as path(line,column): text. A correct project must return
 * true with no lines, and a faulty one must return false with its findings in a fixed order.
 */
using System.IO;
using Xunit;

namespace Essential.Tests
{
    public class CheckTests
    {
        /// <summary>
        /// Returns alternating path and content pairs for TestProject. The metamodel gives Box a
        /// composition list Items and a plain reference Best, and the instance file points Best at
        /// the pen created inside Items, so a reference into a composed child is exercised.
        /// </summary>
        static string[] Files(string trx)
        {
            return new[]
            {
                "m.meta", @"namespace Shop { enum Kind { Food, Tools }
  class Item { string Name; decimal Price; bool Ok; Kind Sort; }
  class Box { string Title; composition List<Item> Items; Item Best; } }
namespace Dir { class Entry { string Label; string Code; } class Folder { string Name; List<Entry> Entries; Entry Top; } }",
                "d.ess", "using Shop;\nnamespace Data { Box box { Title = \"B\"; Best = pen; Items = [Item pen { Name = \"Pen\"; Price = 2; Ok = true; Sort = Kind.Tools; }]; } }",
                "t.stg", "group T;\nitem(i) ::= <<$i.Name$>>\n",
                "t.trx", trx
            };
        }

        [Fact]
        public void CorrectProjectChecksWithoutFindings()
        {
            // The transformation touches many constructs in one pass: a map with a default, an m2m
            // rule with a where filter, if/else, foreach, the output operators >, >> and |>, a
            // format option inside a file-name template, a nested transformation call, Clone and
            // Expand. Validation must accept all of them and print nothing.
            var p = new TestProject(Files(@"using Shop;
using Dir;
namespace G {
  Codes ::= [ ""Food"" : ""F"", default: ""X"" ]
  m2m_transformation Folder ToDir(Box b) {
    Folder f << Box b { f.Name = b.Title; f.Entries = [Entry << forall b.Items]; f.Top = Entry << b.Best; }
    Entry e << Item i where i.Ok { if (i.Ok) { e.Label = i.Name; e.Code = Codes[i.Sort]; } else { return; } }
  }
  transformation Main(string outDir) {
    Box b = Data.box;
    string title = b.Title;
    decimal limit = 3;
    Kind k = Kind.Food;
    foreach (Item i in b.Items) {
      if (i.Ok == true && i.Price > limit) { T.item(i) > ""$i.Name; format=""upper""$.txt""; } else { T.item(i) >> ""all.txt""; }
    }
    Sub(b, title);
    Folder f = ToDir(b);
    f > ""f.ess"";
    Clone(""skel"", outDir);
    Expand(""tpl"", outDir, b);
  }
  transformation Sub(Box b, string t) { T.item(b.Best) |> ""$t$.txt""; }
}
"));

            // The project output is the failure message, so a rejected run shows why it failed.
            Assert.True(p.Manager.ValidateProject(), p.Output);
            Assert.Empty(p.Lines);
        }

        [Fact]
        public void ModelFindingsAreReportedAtTheirPositions()
        {
            // Items is limited to 1..2 but the data gives three items, and the file also uses an
            // undefined namespace and an undefined type Crate.
            var p = new TestProject(
                "m.meta", "namespace Shop { class Item { string Name; } class Box { List<Item> 1..2 Items; } }",
                "d.ess", "using Shop;\nusing Nowhere;\nnamespace Data {\n  Crate c { }\n  Box box { Items = [Item a { Name = \"A\"; }, Item b { Name = \"B\"; }, Item d { Name = \"D\"; }]; }\n}\n");
            var ess = Path.Combine(p.Folder, "d.ess");

            Assert.False(p.Manager.ValidateProject());
            // Positions are 1-based line and column, so (4,3) is the Crate declaration after two
            // spaces of indent. The unknown type yields two findings at the same position, and the
            // list follows line order.
            Assert.Equal(new[]
            {
                ess + "(2,1): Namespace Nowhere not defined.",
                ess + "(4,3): Type Crate not found.",
                ess + "(4,3): Crate type undefined. Perhaps a using/extends declaration is missing.",
                ess + "(5,13): Cardinality error: Items needs 1:2 instances/references."
            }, p.Lines);
        }

        [Fact]
        public void ListValuesAreCheckedAgainstTheElementType()
        {
            // Food derives from Item, so the composed Food entry is accepted. Only crate, a Box
            // declared in a second file, fails for Picks, which shows references are resolved
            // across files before element types are checked.
            var p = new TestProject(
                "m.meta", "namespace Shop { class Item { string Name; } class Food : Item { } class Box { composition List<Item> Items; List<Item> Picks; } }",
                "d.ess", "using Shop;\nnamespace Data {\n  Item pen { Name = \"P\"; }\n  Box box { Items = [Food f { Name = \"F\"; }]; Picks = [pen, crate]; }\n}\n",
                "e.ess", "using Shop;\nnamespace Data { Box crate { } }\n");

            Assert.False(p.Manager.ValidateProject());
            // Column 61 is where crate starts on the fourth line of d.ess.
            Assert.Equal(new[] { Path.Combine(p.Folder, "d.ess") + "(4,61): Reference: crate of type Box cannot be assigned. Type List<Item> expected." }, p.Lines);
        }

        [Fact]
        public void TransformationFindingsAreReportedAtTheirPositions()
        {
            var p = new TestProject(Files("using Shop;\nnamespace G {\n  transformation Main() {\n    Box b = Data.box;\n    Missing(b);\n    T.nope(b) > \"x.txt\";\n    if (b.Title) { }\n  }\n}\n"));
            var trx = Path.Combine(p.Folder, "t.trx");

            Assert.False(p.Manager.ValidateProject());
            Assert.Equal(new[]
            {
                trx + "(5,5): Transformation Missing() not defined.",
                trx + "(6,5): Template T.nope not defined.",
                trx + "(7,9): Condition b.Title has type string; a bool is expected."
            }, p.Lines);
        }
    }
}
