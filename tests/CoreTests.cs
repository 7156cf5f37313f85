/*
 * Checks small core pieces without a project: how the PEG error reporter files reports by level,
 * what the logger writes to its file, and how SourceSpan.Compare classifies pairs of spans.
 */
using System;
using System.IO;
using Essential.Core;
using Xunit;

namespace Essential.Tests
{
    public class CoreTests
    {
        [Fact]
        public void PegErrorReporterFilesErrorsWarningsAndMessages()
        {
            var reporter = new PegErrorReporter();
            reporter.Warning("careful");
            reporter.Message("note");
            Assert.False(reporter.HasErrors);
            Assert.Equal(ErrorLevel.Warning, reporter.Warnings[0].Level);
            Assert.Equal(ErrorLevel.Message, reporter.Messages[0].Level);
            reporter.Report(new ErrorInformation { Level = ErrorLevel.Warning, Code = 5, Message = "w" });
            // A report with no Level set counts as an error, as the ErrorCount of 2 shows (this
            // report plus the Error call below). Its line and column appear in FirstErrorMessage
            // as <3,7>ERROR:bad.
            reporter.Report(new ErrorInformation { LineNumber = 3, ColumnNumber = 7, Message = "bad" });

            reporter.Error("worse");

            Assert.Equal(2, reporter.ErrorCount);
            // The two warnings are the one from Warning and the one reported with Level Warning.
            Assert.Equal(2, reporter.WarningCount);
            Assert.Equal(1, reporter.MessageCount);
            Assert.Equal("<3,7>ERROR:bad", reporter.FirstErrorMessage);
        }

        [Fact]
        public void LoggerKeepsTheCallersTextBesideTheException()
        {
            // The log file must hold the caller's text followed by a colon and the exception
            // message.
            Logger.Log("Loading p.essprj failed", new InvalidOperationException("boom"));

            Assert.Contains("Loading p.essprj failed: boom", File.ReadAllText(Logger.ErrorLogFilePath.FullName));
        }

        [Fact]
        public void SourceSpanCompareOrdersSpans()
        {
            // A span runs from a start point to an end point. Span a ends at column 5 where b
            // starts, and the test expects that shared boundary to count as Before rather than
            // Overlap.
            var a = new SourceSpan(new SourcePoint(1, 1), new SourcePoint(1, 5));
            var b = new SourceSpan(new SourcePoint(1, 5), new SourcePoint(1, 9));
            var inner = new SourceSpan(new SourcePoint(1, 2), new SourcePoint(1, 4));
            // across starts inside a and ends past it, so neither span contains the other.
            var across = new SourceSpan(new SourcePoint(1, 3), new SourcePoint(1, 7));

            Assert.Equal(SpanOverlap.Before, SourceSpan.Compare(a, b));
            Assert.Equal(SpanOverlap.After, SourceSpan.Compare(b, a));
            Assert.Equal(SpanOverlap.Equals, SourceSpan.Compare(a, a));
            Assert.Equal(SpanOverlap.Contains, SourceSpan.Compare(a, inner));
            Assert.Equal(SpanOverlap.Contained, SourceSpan.Compare(inner, a));
            Assert.Equal(SpanOverlap.Overlap, SourceSpan.Compare(a, across));
        }
    }
}
