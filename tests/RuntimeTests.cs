/*
 * Checks that a parsed model can be written out again. Parse reads .ess text with
 * EssentialParser2, fails the test with the first error message if that returns null, and runs
 * ModelInfoBuilder.BuildModel on the result, which both generators then take. The text test
 * writes, parses and writes again, then compares the two outputs; the XML test reads its output
 * with XDocument. The last test links instances of a self-opposite property in a RelationTracker
 * and checks the links seen from both ends as they are added and removed.
 */
using System.Linq;
using System.Xml.Linq;
using Essential.Core;
using Essential.Core.Naming;
using Essential.Model.EssentialLang;
using Essential.Parser;
using Essential.Runtime;
using Essential.Runtime.Model2Text;
using Essential.Runtime.Model2Xml;
using Xunit;

namespace Essential.Tests
{
    public class RuntimeTests
    {
        /// <summary>
        /// The model mixes an enum and a type with instances, and covers string, decimal, int,
        /// bool, char, date and reference values, nested instances and a ? opposite.
        /// </summary>
        const string Model = @"using Shop;
namespace Data {
  enum Size { Small, Large }
  abstract class Item : Base { string Name; List<Item> 0..* Parts opposite ? Owner; }
  Item pen { Name = ""Pen""; Price = 1.5; Count = 12; Ok = true; Letter = 'x'; Made = #2020-1-5T10:30:00Z#; Friend = cap;
    Parts = [Item ink { Name = ""Ink""; }, Item tip { Count = 2; }]; Tags = [cap, ink]; }
  Item cap { }
}
";

        static EssentialFile Parse(string text)
        {
            var reporter = new PegErrorReporter();
            var file = (EssentialFile)new EssentialParser2().Parse("m.ess", text, reporter);
            Assert.True(file != null, reporter.FirstErrorMessage);
            ModelInfoBuilder.BuildModel(file);
            return file;
        }

        static string WithoutFirstLine(string text)
        {
            // Keeps the first newline and drops everything before it, so for text a, newline, b it
            // returns the newline followed by b.
            return text.Substring(text.IndexOf('\n'));
        }

        [Fact]
        public void ModelGoesOutAsTextAndComesBackTheSame()
        {
            var text = new Model2TextGenerator().Generate(Parse(Model));
            var again = Parse(text);

            // The first line is left out of the comparison, and every later line must match after
            // the second write.
            Assert.Equal(WithoutFirstLine(text), WithoutFirstLine(new Model2TextGenerator().Generate(again)));
            var pen = again.NameSpaces.Single().GetInstances.First();
            var values = pen.Properties.Cast<PropertyValue>().ToDictionary(p => p.Name, p => p);
            Assert.Equal("Pen", values["Name"].Expression.FullText);
            Assert.Equal("1.5", values["Price"].Expression.FullText);
            // The date literal prints without its # delimiters.
            Assert.Equal("2020-1-5T10:30:00Z", values["Made"].Expression.ToString());
            Assert.Equal('x', ((CharLiteral)values["Letter"].Expression).CharValue);
            Assert.Equal(new[] { "ink", "tip" }, values["Parts"].Instances.Select(i => i.Name));
            Assert.Equal(new[] { "cap", "ink" }, values["Tags"].Refs.Select(r => ((ValueRef)r).Ref));
            Assert.Contains("enum Size { Small, Large }", text);
            Assert.Contains("abstract class Item : Base", text);
            // The ? opposite cardinality is written back as 0..1.
            Assert.Contains("List<Item> 0..* Parts opposite 0..1 Owner;", text);
        }

        [Fact]
        public void ModelGoesOutAsXml()
        {
            var xml = XDocument.Parse(new Model2XmlGenerator().Generate(Parse(Model)));

            var pen = xml.Descendants("instance").First(i => (string)i.Attribute("name") == "pen");
            var price = pen.Elements("property").First(p => (string)p.Attribute("name") == "Price");
            Assert.Equal("1.5", (string)price.Attribute("value"));
            Assert.Equal(new[] { "ink", "tip" }, pen.Descendants("instance").Select(i => (string)i.Attribute("name")));
            // The Parts property element carries its declared type as its text.
            Assert.Equal("List<Item>", xml.Descendants("property").First(p => (string)p.Attribute("name") == "Parts").Value);
            Assert.Equal(new[] { "Small", "Large" }, xml.Descendants("item").Select(i => (string)i.Attribute("key")));
        }

        [Fact]
        public void RelationTrackerFollowsAndBreaksLinksBothWays()
        {
            var p = new TestProject(
                "m.meta", "namespace Town { class Person { List<Person> 0..* Friends opposite * FriendOf; } }",
                "d.ess", "using Town;\nnamespace People { Person ann { Friends = [bob, cid]; } Person bob { Friends = [cid]; } Person cid { } }");
            Assert.True(p.Manager.ValidateProject(), p.Output);
            var people = p.Manager.ResourceLocator.LocateModelElementByType<Instance>(new[] { "People" }).ToDictionary(i => i.Name);
            var ann = people["ann"];
            var bob = people["bob"];
            var cid = people["cid"];
            var tracker = new RelationTracker();
            // All three people are Town.Person, so registering Friends under ann's type name also
            // covers bob and cid.
            foreach (var prop in p.Manager.ResourceLocator.GetCompositeType("Town.Person", false).TypeDefinitions.OfType<PropertyDef>())
                tracker.RegisterProperty(ann.FullQualifiedTypeName, prop);
            tracker.Link(ann, "Friends", bob);
            tracker.Link(ann, "Friends", cid);
            tracker.Link(bob, "Friends", cid);
            // The three Link calls give three direct links and three opposite ones in People.
            Assert.Equal(new[] { 3, 3 }, new[] { tracker.GetDirectLinksInNamespace("People").Count, tracker.GetOppositeLinksInNamespace("People").Count });

            // cid is targeted from ann and from bob, and the sources come back in that link order.
            Assert.Equal(new[] { ann, bob }, tracker.GetOppositeLinksFor(cid).Select(l => l.Source));
            tracker.Unlink(ann, "Friends", bob);
            Assert.Empty(tracker.GetOppositeLinksFor(bob));
            Assert.Same(cid, tracker.GetDirectLinksFor(ann).Single().Target);
            // Unlinking cid also removes the links from ann and from bob that point at it.
            tracker.UnlinkAllPropertiesOf(cid);
            Assert.Empty(tracker.GetDirectLinksFor(ann).Concat(tracker.GetDirectLinksFor(bob)).Concat(tracker.GetOppositeLinksFor(cid)));
        }
    }
}
