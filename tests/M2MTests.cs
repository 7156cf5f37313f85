/*
 * Runs model-to-model transformations end to end: validate, execute a transformation, then parse
 * or scan the files it wrote to the out folder. The first test reads the written .ess back with
 * EssentialParser2 and the XML with XDocument to check generated instance names and references.
 * The second covers extra bool and int parameters, null comparisons, and a transformation that has
 * no rule for its return type. The third checks a numeric where filter.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Essential.Core;
using Essential.Model.EssentialLang;
using Essential.Parser;
using Xunit;

namespace Essential.Tests
{
    public class M2MTests
    {
        [Fact]
        public void M2MBuildsTargetModelAndSerializesItAsEssAndXml()
        {
            var p = new TestProject(
                "m.meta", @"namespace Hr { enum Level { Junior, Senior }
  class Employee { string Name; Level Grade; bool Active; }
  class Department { string Title; composition List<Employee> Staff; Employee Head; } }
namespace Dir { class Person { string FullName; string Rank; } class Unit { string Name; List<Person> Members; Person Lead; } }",
                "d.ess", @"using Hr;
namespace Data { Employee dana { Name = ""Dana""; Grade = Level.Senior; Active = true; }
  Department sales { Title = ""Sales""; Head = dana; Staff = [
    Employee ann { Name = ""Ann""; Grade = Level.Senior; Active = true; },
    Employee cid { Name = ""Cid""; Grade = Level.Junior; Active = false; }]; } }",
                "t.trx", @"using Hr;
using Dir;
namespace Conv {
  Ranks ::= [ ""Junior"" : ""J1"", ""Senior"" : ""S1"" ]
  m2m_transformation Unit ToDir(Department d) {
    Unit u << Department d { u.Name = d.Title; u.Members = [Person << forall d.Staff]; u.Lead = Person << d.Head; }
    Person p << Employee e where e.Active { p.FullName = e.Name; p.Rank = Ranks[e.Grade]; }
  }
  transformation Main() {
    Department d = Data.sales;
    Unit u = ToDir(d);
    u > ""dir/u.ess"";
    u > ""dir/u.xml"";
  }
}
");
            var output = Path.Combine(p.Folder, "out");
            // The Staff list holds one active and one inactive employee, and the where clause
            // e.Active keeps only active ones, so the inactive employee produces no Person.
            var run = p.Manager.GetTransformationContextForTrx(output, "Conv.Main");

            Assert.True(p.Manager.ValidateProject(), p.Output);
            Assert.True(run.IsValid && run.Execute(), p.Output);
            var reporter = new PegErrorReporter();
            // Parsing the written file shows it is valid .ess. A null result means a syntax error,
            // and FirstErrorMessage then explains it.
            var ess = (EssentialFile)new EssentialParser2().Parse("u.ess", File.ReadAllText(Path.Combine(output, "dir", "u.ess")), reporter);
            Assert.True(ess != null, reporter.FirstErrorMessage);
            Assert.Equal("Dir", ess.NamespaceReferences.Single().Namespace);
            var ns = ess.NameSpaces.Single();
            // Generated instances go into a namespace named NS1 and get numbered names.
            Assert.Equal("NS1", ns.Name);
            // Expected trace: the active senior staff member becomes R2 and the head becomes R3,
            // both with Rank S1 from the Ranks map. The Unit comes last as R4, with Members
            // holding only R2. Each instance is flattened to its type, name and properties, using
            // literal text or comma-joined reference names.
            Assert.Equal(new[] { "Person R2 FullName=Ann Rank=S1", "Person R3 FullName=Dana Rank=S1", "Unit R4 Name=Sales Members=R2 Lead=R3" },
                ns.GetInstances.Select(i => i.Type.FullTypeName + " " + i.Name + string.Concat(i.Properties.Select(v =>
                    " " + v.Name + "=" + (v.Expression != null ? v.Expression.FullText : string.Join(",", v.Refs.Select(r => r.Ref)))))));
            var xml = XDocument.Parse(File.ReadAllText(Path.Combine(output, "dir", "u.xml")));
            // The XML holds the same three instances, and its ref elements name R2 for Members and
            // R3 for Lead.
            Assert.Equal(new[] { "R2", "R3", "R4" }, xml.Descendants("instance").Select(i => (string)i.Attribute("name")));
            Assert.Equal(new[] { "R2", "R3" }, xml.Descendants("ref").Select(r => (string)r.Attribute("name")));
        }

        [Fact]
        public void M2MTakesBoolAndIntDerivesPlainNamesComparesWithNullAndFailsWithoutMainRule()
        {
            // Emp.Boss is optional. The employee with a boss gets Rank sub and the one without
            // gets top, through the two null comparisons.
            var p = new TestProject(
                "m.meta", "namespace Hr { class Emp { string Name; Emp ? Boss; } }\nnamespace Dir { class Card { string Text; } class Person { string Rank; Card Badge; } }",
                "d.ess", "using Hr;\nnamespace Data { Emp dana { Name = \"Dana\"; } Emp ann { Name = \"Ann\"; Boss = dana; } }",
                "t.trx", @"using Hr;
using Dir;
namespace Conv {
  m2m_transformation Person ToPerson(Emp e, bool b, int n) {
    Person p << Emp e { p.Badge = Card << e; if (e.Boss == null) { p.Rank = ""top""; } if (e.Boss != null) { p.Rank = ""sub""; } }
    Card c << Emp e { c.Text = e.Name; }
  }
  m2m_transformation Card NoMain(Emp e) { Person p << Emp e { p.Rank = e.Name; } }
  transformation Main() { Emp a = Data.ann; Emp d = Data.dana; Person pa = ToPerson(a, true, 2); Person pd = ToPerson(d, false, 0); pa > ""a.ess""; pd > ""d.ess""; }
  transformation Fail() { Emp a = Data.ann; Card c = NoMain(a); c > ""c.ess""; }
}
");
            var output = Path.Combine(p.Folder, "out");
            var run = p.Manager.GetTransformationContextForTrx(output, "Conv.Main");
            // Fail calls NoMain, whose only rule produces a Person although NoMain returns a Card.
            var fail = p.Manager.GetTransformationContextForTrx(output, "Conv.Fail");

            Assert.True(p.Manager.ValidateProject(), p.Output);
            Assert.True(run.IsValid && run.Execute(), p.Output);
            Assert.Matches("(?s)Text = \"Ann\";.*Rank = \"sub\"", File.ReadAllText(Path.Combine(output, "a.ess")));
            Assert.Matches("(?s)Text = \"Dana\";.*Rank = \"top\"", File.ReadAllText(Path.Combine(output, "d.ess")));
            // Fail passes validation and context creation but fails at execution, so the
            // missing-rule check happens only at run time.
            Assert.True(fail.IsValid);
            Assert.False(fail.Execute());
            Assert.Contains("Transformation NoMain() has no rule producing Card.", p.Output);
        }

        [Fact]
        public void WhereClauseComparesNumbers()
        {
            // The books have 297, 2 and 502 pages. b.Pages > 10 drops only the 2-page book,
            // leaving headings X and Z. A text comparison would also have kept "2", because "2"
            // sorts after "10", so the result shows the comparison is numeric.
            var p = new TestProject(
                "m.meta", "namespace Lib { class Book { string Title; int Pages; } class Shelf { composition List<Book> Books; } }\nnamespace Cat { class Entry { string Heading; } class Catalogue { List<Entry> Entries; } }",
                "d.ess", "using Lib;\nnamespace Stock { Shelf s { Books = [Book x { Title = \"X\"; Pages = 297; }, Book y { Title = \"Y\"; Pages = 2; }, Book z { Title = \"Z\"; Pages = 502; }]; } }",
                "t.trx", @"using Lib;
using Cat;
namespace Conv {
  m2m_transformation Catalogue Build(Shelf s) {
    Catalogue c << Shelf s { c.Entries = [Entry << forall s.Books]; }
    Entry e << Book b where b.Pages > 10 { e.Heading = b.Title; }
  }
  transformation Main() { Shelf s = Stock.s; Catalogue c = Build(s); c > ""c.ess""; }
}
");
            var output = Path.Combine(p.Folder, "out");
            var run = p.Manager.GetTransformationContextForTrx(output, "Conv.Main");

            Assert.True(p.Manager.ValidateProject(), p.Output);
            Assert.True(run.IsValid && run.Execute(), p.Output);
            Assert.Equal(new[] { "X", "Z" }, Regex.Matches(File.ReadAllText(Path.Combine(output, "c.ess")), "Heading = \"(.)\"")
                .Cast<Match>().Select(m => m.Groups[1].Value));
        }
    }
}
