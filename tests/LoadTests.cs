/*
 * Loads multi-file projects and checks name lookup, syntax error positions, and the XML and text
 * generators. Two metamodel files both declare Shop.Item, so a lookup by full name returns both
 * partial definitions, while GetCompositeType merges their members into one type.
 */
using System.IO;
using System.Linq;
using Essential.Core.Types;
using Essential.Model.EssentialLang;
using Essential.Runtime.Model2Text;
using Essential.Runtime.Model2Xml;
using Xunit;

namespace Essential.Tests
{
    public class LoadTests
    {
        [Fact]
        public void LoadedProjectFindsElementsByFullAndShortName()
        {
            var p = new TestProject(
                "model/a.meta", "namespace Shop { class Item { string Name; } class Tag { } }",
                "model/b.meta", "namespace Shop { class Item { int Code; } }\nnamespace Other { class Tag { } }",
                "data/d.ess", "using Shop;\nnamespace Data { Item pen { Name = \"Pen\"; Code = 1; } }");
            var locator = p.Manager.ResourceLocator;

            Assert.True(p.Manager.ValidateProject(), p.Output);
            Assert.Equal(2, locator.LocateModelElement("Shop.Item").Count);
            Assert.Single(locator.LocateModelElement<Instance>("Data.pen"));
            // The search space lists namespace prefixes to try, with the empty entry for
            // unqualified names. The repeated Shop entry still yields two matches, one per file,
            // not four.
            Assert.Equal(2, locator.LocateModelElementByName<TypeDef>("Item", new[] { "", "Shop", "Shop" }).Count);
            // Only Shop is searched here, so Other.Tag is not found.
            Assert.Single(locator.LocateModelElementByName<TypeDef>("Tag", new[] { "", "Shop" }));
            // The * entry searches every namespace and finds both Tag types.
            Assert.Equal(2, locator.LocateModelElementByName<TypeDef>("Tag", new[] { "*" }).Count);
            // Members follow file order: Name from a.meta, then Code from b.meta.
            Assert.Equal(new[] { "Name", "Code" }, locator.GetCompositeType("Shop.Item", false).TypeDefinitions.Select(d => d.Name));
        }

        [Fact]
        public void SyntaxErrorIsReportedWithFileLineAndColumn()
        {
            var p = new TestProject("m.ess", "namespace A {\n  T t {\n    p = ;\n  }\n}\n");

            Assert.False(p.Manager.ValidateProject());
            Assert.Equal(Path.Combine(p.Folder, "m.ess") + "(3,9): <<PropValueExpression>> expected", p.Lines.Single());
        }

        [Fact]
        public void GeneratorsWriteTheModelOfAProjectFile()
        {
            var p = new TestProject("m.meta", "namespace Shop { class Item { string Name; } }");
            var output = Path.Combine(p.Folder, "out");
            Directory.CreateDirectory(output);

            // Each generator writes next to the input name with an added extension, .xml or .ess,
            // inside the folder created above.
            new Model2XmlGenerator("m.meta", output, p, p.Manager.ResourceLocator).Execute();
            new Model2TextGenerator("m.meta", output, p, p.Manager.ResourceLocator).Execute();

            Assert.Contains("<class name=\"Item\"", File.ReadAllText(Path.Combine(output, "m.meta.xml")));
            Assert.Contains("class Item {", File.ReadAllText(Path.Combine(output, "m.meta.ess")));
        }
    }
}
