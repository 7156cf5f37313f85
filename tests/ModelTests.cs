using Essential.Core.Naming;
using Essential.Model.Trx;
using Xunit;

namespace Essential.Tests
{
    public class ModelTests
    {
        [Fact]
        public void BuildModelNamesNamespaceAndTransformationButNotFile()
        {
            var trx = new Transformation { Name = "Trx" };
            var ns = new Namespace { NameExpression = new TerminalExpression { Value = "Ns" } };
            ns.Transformations.Add(trx);
            var file = new TransformationFile();
            file.UsingDeclarations.Add(new UsingDecl { Ref = new TerminalExpression { Value = "Lib" } });
            file.Namespaces.Add(ns);

            ModelInfoBuilder.BuildModel(file);

            Assert.False(file.ElementInfo.ElementHasName);
            Assert.Equal("Ns", ns.ElementInfo.FullQualifiedName);
            Assert.Equal("Ns.Trx", trx.ElementInfo.FullQualifiedName);
            Assert.Equal(new[] { "", "Lib", "Ns" }, trx.ElementInfo.SearchSpace);
        }

        [Fact]
        public void MapReturnsItemValueOrDefault()
        {
            var map = new Map { Name = "Colors", DefaultValue = new StringLiteral { Value = "black" } };
            map.MapItems.Add(new MapItem { Key = new StringLiteral { Value = "sky" }, Value = new StringLiteral { Value = "blue" } });

            Assert.Equal("blue", map["sky"]);
            Assert.Equal("black", map["grass"]);
        }
    }
}
