/*
 * Builds a two-channel protocol with the Group and Channel helpers of GraphModelTests and exports
 * it to a temporary file as text or as PDF. Each test reads the file back, deletes it, and then
 * checks which lines or page texts appear. The PDF test gets each page's text by walking its
 * content stream for string operands. Export must also refuse an empty file name or a missing
 * protocol with ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MyoPULSE32.ProtocolExport;
using OBRAZO.DataModels;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Content;
using PdfSharpCore.Pdf.Content.Objects;
using PdfSharpCore.Pdf.IO;
using Xunit;
using static MyoPULSE3.Tests.GraphModelTests;

namespace MyoPULSE3.Tests
{
    public class ExportTests
    {
        // Channel 1: one group of 67.6 s; channel 2: two such groups and 1 s between them.
        private static ExportToTextOrPdf Exporter(ExportToTextOrPdf.ExportTypes format, string file)
        {
            CompleteProtocol p = new CompleteProtocol { Channels = 2 };
            // One group: 10 pulses of 100 ms with 900 ms between them take 9,100 ms. Three trains
            // with 2,000 ms between them take 31,300 ms, and two repeats with 5,000 ms between
            // them take 67,600 ms, shown as 01:07.
            p.Protocols.Add(Channel(0, StimulatorPulseType.TrainPulse, Group(100, 900, trainPause: 2000, groupPause: 5000)));
            // 67.6 s twice, plus the 1,000 ms pause, is 136.2 s, shown as 02:16. The second group
            // keeps Group's default pause of 0 before the next group.
            p.Protocols.Add(Channel(1, StimulatorPulseType.ContinousPulse, Group(100, 900, trainPause: 2000, groupPause: 5000, pauseBeforeNext: 1000),
                Group(100, 900, trainPause: 2000, groupPause: 5000)));
            return new ExportToTextOrPdf { ExportFormat = format, FileName = file, Protocol = p, Channels = 2 };
        }

        [Fact]
        public void ExportToTextWritesChannelsGroupsAndTotals()
        {
            // The expected lines use '.' as the decimal point ("12.5 V", "100.0 ms"), so the
            // culture is fixed before the numbers are formatted.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            string file = Path.GetTempFileName();
            Exporter(ExportToTextOrPdf.ExportTypes.Text, file).Export();
            string[] lines = File.ReadAllLines(file);
            // The file is deleted before the assertions, so a failing check leaves no temporary
            // file behind.
            File.Delete(file);
            // Each entry must equal a whole line. 1.0 Hz is one pulse per 100 + 900 ms, and 10 and
            // 3 are Group's defaults for pulses per train and trains per group.
            foreach (string line in new[] { "Stimulator Protocol", "Channel 1", "Channel 2", "Type:\tTrain Pulse", "Type:\tContinous Pulse",
                "Total time:\t01:07", "Total time:\t02:16", "Group 2", "Pulse voltage:\t12.5 V", "Pulse width:\t100.0 ms",
                "Pulse frequency:\t1.0 Hz", "Pulse count in each train:\t10", "Pulse train(s) in group:\t3", "Calculated time:\t01:07",
                "Pause before start of next group:\t1000 ms", "Start channel manually" })
                Assert.Contains(line, lines);
        }

        [Fact]
        public void ExportToPdfWritesEveryChannelOnItsOwnPages()
        {
            string file = Path.GetTempFileName();
            Exporter(ExportToTextOrPdf.ExportTypes.PDF, file).Export();
            byte[] bytes = File.ReadAllBytes(file);
            File.Delete(file);
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));

            PdfDocument pdf = PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Import);
            // Each page becomes the string operands of its content joined by '|', so a page is
            // searched as a single text.
            List<string> pages = pdf.Pages.Cast<PdfPage>().Select(pg => string.Join("|", Strings(ContentReader.ReadContent(pg)))).ToList();
            Assert.True(pages.Count >= 3);
            Assert.Contains("Stimulator Protocol", pages[0]);
            Assert.Contains("Channel 1", pages[0]);
            Assert.DoesNotContain(pages, pg => pg.Contains("Channel 1") && pg.Contains("Channel 2"));
            Assert.Contains(pages, pg => pg.Contains("Channel 2"));
            // "Group 2" occurs only in channel 2. A page that has it without the Channel 2 heading
            // means channel 2 runs on to another page, which together with channel 1's page is why
            // at least three pages are expected.
            Assert.Contains(pages, pg => pg.Contains("Group 2") && !pg.Contains("Channel 2"));
        }

        /// <summary>
        /// Walks the content tree: a string gives its text, an operator is searched through its
        /// operands, a sequence through each item, and any other object gives nothing.
        /// </summary>
        private static IEnumerable<string> Strings(CObject o) => o switch
        {
            CString s => new[] { s.Value },
            COperator op => Strings(op.Operands),
            CSequence seq => Enumerable.Range(0, seq.Count).SelectMany(i => Strings(seq[i])),
            _ => Enumerable.Empty<string>()
        };

        [Fact]
        public void ExportNeedsFileNameAndProtocol()
        {
            Assert.Throws<ArgumentException>(() => Exporter(ExportToTextOrPdf.ExportTypes.Text, "").Export());
            // Only Protocol is taken away from an exporter that otherwise has a name and a
            // protocol, so the second ArgumentException must come from the missing protocol.
            ExportToTextOrPdf noProtocol = Exporter(ExportToTextOrPdf.ExportTypes.PDF, "x.pdf");
            noProtocol.Protocol = null;
            Assert.Throws<ArgumentException>(() => noProtocol.Export());
        }
    }
}
