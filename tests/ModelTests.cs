/*
 * Unit tests for model objects built in code: ModelInfoBuilder naming, culture-independent m2m
 * output of decimals and datetimes, AddProperty with UTC times, elements created without parsed
 * values, and Map lookup. Two tests change process-wide settings, the thread culture and the TZ
 * variable, and restore them in finally blocks so later tests are unaffected.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Essential.Core.Naming;
using EL = Essential.Model.EssentialLang;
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

            // BuildModel fills ElementInfo for the whole tree. The file gets no name, the
            // namespace takes its terminal value, and the transformation is qualified by the
            // namespace.
            ModelInfoBuilder.BuildModel(file);

            Assert.False(file.ElementInfo.ElementHasName);
            Assert.Equal("Ns", ns.ElementInfo.FullQualifiedName);
            Assert.Equal("Ns.Trx", trx.ElementInfo.FullQualifiedName);
            // The search space is the empty root first, then each using, then the enclosing
            // namespace.
            Assert.Equal(new[] { "", "Lib", "Ns" }, trx.ElementInfo.SearchSpace);
        }

        [Fact]
        public void M2MCopiesDecimalsAndDatesAsEssTextUnderACommaCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, so culture-dependent formatting would give 1,5;
            // the .ess text must still read 1.5.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var p = new TestProject(
                    "m.meta", "namespace A { class Item { decimal Price; datetime At; } }\nnamespace B { class Offer { decimal Price; datetime At; } }",
                    "d.ess", "using A;\nnamespace D { Item i { Price = 1.5; At = #2020-01-05T10:30:00#; } }",
                    "t.trx", @"using A;
using B;
namespace Conv {
  m2m_transformation Offer Make(Item i) { Offer o << Item i { o.Price = i.Price; o.At = i.At; } }
  transformation Main() { Item i = D.i; Offer o = Make(i); o > ""o.ess""; }
}
");
                var output = Path.Combine(p.Folder, "out");
                var run = p.Manager.GetTransformationContextForTrx(output, "Conv.Main");

                Assert.True(p.Manager.ValidateProject(), p.Output);
                Assert.True(run.IsValid && run.Execute(), p.Output);
                var text = File.ReadAllText(Path.Combine(output, "o.ess"));
                Assert.Contains("Price = 1.5;", text);
                // Only the start of the datetime text is checked, so any suffix after the seconds
                // is accepted.
                Assert.Contains("At = #2020-01-05T10:30:00", text);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AddPropertyKeepsTheInstantOfAUniversalTime()
        {
            var zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
            // ClearCachedData makes TimeZoneInfo pick up the changed TZ. A zone other than UTC
            // makes a wrong conversion visible.
            TimeZoneInfo.ClearCachedData();
            try
            {
                var utc = new DateTime(2020, 1, 5, 10, 30, 0, DateTimeKind.Utc);
                var instance = new EL.Instance();
                instance.AddProperty("At", utc);

                // Converting the stored value back to UTC must give the same instant that went in.
                Assert.Equal(utc, ((EL.DateTimeLiteral)instance.Properties.Single().Expression).DateTimeValue.Value.ToUniversalTime());
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void ElementsMadeInCodeWithoutValuesAreRead()
        {
            // A literal created in code has no parsed value, so DateTimeValue is null.
            Assert.Null(new EL.DateTimeLiteral().DateTimeValue);
            var project = new Essential.Model.Project.EssentialProject();
            // SaveProperty takes the enum key and ReadProperty takes its name as a string, and
            // both reach the same setting.
            project.SaveProperty(Essential.Model.Project.EWellKnownProperties.OutputDir, "out");
            Assert.Equal("out", project.ReadProperty("OutputDir"));
        }

        [Fact]
        public void MapReturnsItemValueOrDefault()
        {
            var map = new Map { Name = "Colors", DefaultValue = new StringLiteral { Value = "black" } };
            map.MapItems.Add(new MapItem { Key = new StringLiteral { Value = "sky" }, Value = new StringLiteral { Value = "blue" } });

            // sky matches an item and returns its value; grass has no item, so the default black
            // is returned.
            Assert.Equal("blue", map["sky"]);
            Assert.Equal("black", map["grass"]);
        }
    }
}
