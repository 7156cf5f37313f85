/*
 * Feeds small source texts to each language's parser and checks the model objects that come back
 * by casting them down to the expected node types. .meta and .ess text goes to EssentialParser2,
 * .trx to TrxParser2 and .stg to StringTemplateParser2. Each parse gets a PegErrorReporter, whose
 * ErrorCount stays at zero on success. The last test shows that a failing parse returns null and
 * leaves one error with its line, column and message. Names are compared after Trim, so whitespace
 * captured with a name does not affect the checks.
 */
using System.Linq;
using Essential.Core;
using Essential.Model.EssentialLang;
using Essential.Model.StringTemplate;
using Essential.Parser;
using Xunit;
using Trx = Essential.Model.Trx;

namespace Essential.Tests
{
    public class ParserTests
    {
        [Fact]
        public void EssentialParserReadsTypesFromMeta()
        {
            // One enum and one abstract class with three properties: a plain string, a list with
            // an explicit 1..* cardinality, and a nullable enum.
            const string text = "namespace Shop {\n  enum Color { Red, Green }\n  abstract class Item {\n    string Name;\n    List<int> 1..* Sizes;\n    Color? Tint;\n  }\n}\n";
            var reporter = new PegErrorReporter();
            var file = (EssentialFile)new EssentialParser2().Parse("shop.meta", text, reporter);

            Assert.Equal(0, reporter.ErrorCount);
            var ns = file.NameSpaces.Single();
            Assert.Equal("Shop", ns.Name.Trim());
            Assert.Equal(new[] { "Red", "Green" }, ns.Defs.OfType<EnumDef>().Single().Items.Select(i => i.Key.Trim()));
            var item = ns.Defs.OfType<TypeDef>().Single();
            Assert.True(item.Abstract);
            Assert.Equal("shop.meta", item.FileName);
            Assert.Equal(3, item.Span.Start.Line);
            var props = item.TypeDefinitions.Cast<PropertyDef>().ToList();
            Assert.Equal(new[] { "Name", "Sizes", "Tint" }, props.Select(p => p.Name.Trim()));
            var sizes = (Cardinality)props[1].Cardinality;
            Assert.Equal("1", sizes.MinCard);
            Assert.Equal("*", sizes.MaxCard);
            // The ? suffix on Tint gives an upper bound of 1.
            Assert.Equal("1", ((Cardinality)props[2].Cardinality).MaxCard);
        }

        [Fact]
        public void EssentialParserReadsInstancesFromEss()
        {
            const string text = "using Shop;\nnamespace Data {\n  Item pen {\n    Name = \"Pen\";\n    Parts = [Ink, Cap];\n  }\n}\n";
            var file = (EssentialFile)new EssentialParser2().Parse("data.ess", text, new PegErrorReporter());

            var pen = (Instance)file.NameSpaces.Single().Defs.Single();
            Assert.Equal("pen", pen.Name.Trim());
            var props = pen.Properties.Cast<PropertyValue>().ToList();
            Assert.Equal("Pen", ((StringLiteral)props[0].Expression).Value);
            // Bare names inside a list value come back as ValueRef entries in Refs, not as nested
            // instances.
            Assert.Equal(new[] { "Ink", "Cap" }, props[1].Refs.Cast<ValueRef>().Select(r => r.Ref.Trim()));
        }

        [Fact]
        public void TrxParserReadsMapsTransformationsAndM2MRules()
        {
            const string text = @"using Shop;
namespace Gen {
  ext ::= [""a"":""b"", default: ""c""]
  transformation Main(Item it) {
    Item last;
    bool trueCount = falseHits;
    foreach (Item x in it.Items) {
      Web.page(x) > ""out/$x.Name$.html"";
    }
    page(it) > ""p.txt"";
  }
  m2m_transformation Doc Convert(Item s) {
    Doc d << Item i {
      d.Parts = [Part << i.Items];
      d.Title = f(i.Name, i.Code);
      d.Hidden = !!i.Ok;
      d.Kind = nullable;
    }
  }
}
";
            var reporter = new PegErrorReporter();
            var file = (Trx.TransformationFile)new TrxParser2().Parse("gen.trx", text, reporter);

            Assert.Equal(0, reporter.ErrorCount);
            var defs = file.Namespaces.Single().Transformations.ToList();
            Assert.Equal("c", ((Trx.StringLiteral)((Trx.Map)defs[0]).DefaultValue).Value);
            var main = (Trx.Transformation)defs[1];
            Assert.Equal("Main", main.Name);
            var statements = main.Statements.ToList();
            // A declaration without = has a null InitExpression.
            Assert.Null(((Trx.DeclarationStatement)statements[0]).InitExpression);
            // Names that begin with true or false still read as references, not as boolean
            // literals.
            Assert.Equal("falseHits", ((Trx.DeclarationStatement)statements[1]).InitExpression.FullText.Trim());
            var apply = (Trx.ApplyTemplateStatement)((Trx.ForeachStatement)statements[2]).Statements.Single();
            // The file name splits into three chunks: "out/", the $x.Name$ action and ".html".
            Assert.Equal(3, ((Trx.TemplatedStringExpresion)apply.File).Chunks.Count);
            // A template call without a group prefix keeps only the template name as its reference
            // text.
            Assert.Equal("page", ((Trx.ApplyTemplateStatement)statements[3]).TemplateCall.Ref.FullText);
            var rule = ((Trx.M2MTransformation)defs[2]).Rules.Single();
            var stmts = rule.Statements.Cast<Trx.ValueTransferStatement>().ToList();
            Assert.IsType<Trx.DeriveExpression>(((Trx.ListBuilderExpression)stmts[0].Expression).Expression);
            Assert.Equal(2, ((Trx.CallExpression)stmts[1].Expression).Arguments.Count);
            // !!i.Ok nests two RelationalExpression nodes, each with the ! operator, with the
            // inner one as the Left of the outer.
            Assert.Equal("!", ((Trx.RelationalExpression)((Trx.RelationalExpression)stmts[2].Expression).Left).Operator);
            // nullable is read as an identifier, not as the null literal.
            Assert.IsNotType<Trx.NullLiteral>(stmts[3].Expression);
        }

        [Fact]
        public void StringTemplateParserReadsTemplatesAndMaps()
        {
            const string text = "group Web;\npage(x) ::= <<<h1>$x.Name$</h1>$! note !$$if(true)$yes$endif$>>\ncolors ::= [\"a\":\"b\", default: key]\n";
            var reporter = new PegErrorReporter();
            var group = (STGroup)new StringTemplateParser2().Parse("web.stg", text, reporter);

            Assert.Equal(0, reporter.ErrorCount);
            Assert.Equal("Web", group.Name.Trim());
            var page = group.GetTemplates().Single();
            Assert.Equal("x", page.Parameters.Single().Name.Trim());
            var content = page.Content.ToList();
            Assert.Equal("<h1>", ((TemplateChunk)content[0]).Value);
            Assert.IsType<STActionResolve>(content[1]);
            // The $! note !$ comment leaves no null entry in the content list.
            Assert.DoesNotContain(null, content);
            Assert.True(((BooleanTermExpression)content.OfType<STIfAction>().Single().Condition).Value);
            // A bare key as a map default is stored as the action text $key$.
            Assert.Equal("$key$", group.GetMaps().Single().DefaultValue);
        }

        [Fact]
        public void SyntaxErrorIsReportedWithItsPosition()
        {
            var reporter = new PegErrorReporter();
            var result = new EssentialParser2().Parse("bad.ess", "namespace A {\n  T t {\n    p = ;\n  }\n}\n", reporter);

            Assert.Null(result);
            var error = reporter.Errors.Single();
            Assert.Equal(3, error.LineNumber);
            // The column counts from 1 and points at the semicolon: four spaces, then p, space, =,
            // space, which puts ; in column 9.
            Assert.Equal(9, error.ColumnNumber);
            Assert.Equal("<<PropValueExpression>> expected", error.Message);
        }
    }
}
