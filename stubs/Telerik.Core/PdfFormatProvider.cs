// Stands in for Telerik Documents: the PDF format provider. It lays the recorded paragraphs, page breaks
// and tables out on A4 pages through PdfSharpCore, wrapping lines to the page width and starting a new
// page when a page is full and at each page break.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharpCore;
using PdfSharpCore.Drawing;
using PdfSharpCore.Fonts;
using PdfSharpCore.Pdf;
using Telerik.Windows.Documents.Fixed.Model;
using Telerik.Windows.Documents.Fixed.Model.Editing;
using Telerik.Windows.Documents.Fixed.Model.Editing.Flow;
using Telerik.Windows.Documents.Fixed.Model.Editing.Tables;

namespace Telerik.Windows.Documents.Fixed.FormatProviders.Pdf
{
    public class PdfFormatProvider
    {
        static PdfFormatProvider()
        {
            if (!(GlobalFontSettings.FontResolver is SystemFontResolver))
                GlobalFontSettings.FontResolver = new SystemFontResolver();
        }

        /// <summary>
        /// Telerik's document already holds laid-out pages that this method only writes out, but in
        /// this stub the method lays out the recorded content itself, on A4 pages with fixed
        /// margins.
        /// </summary>
        public byte[] Export(RadFixedDocument document)
        {
            using PdfDocument pdf = new PdfDocument();
            pdf.Info.Author = document.DocumentInfo.Author ?? "";
            pdf.Info.Title = document.DocumentInfo.Title ?? "";
            pdf.Info.Subject = document.DocumentInfo.Description ?? "";
            PdfPageWriter writer = new PdfPageWriter(pdf);
            foreach (object item in document.Content)
            {
                if (item is Paragraph paragraph)
                    writer.WriteParagraph(paragraph);
                else if (item is PageBreak)
                    writer.NewPage();
                else if (item is Table table)
                    writer.WriteTable(table);
            }
            writer.Close();
            using MemoryStream ms = new MemoryStream();
            pdf.Save(ms, false);
            return ms.ToArray();
        }
    }

    internal class PdfPageWriter
    {
        private const double Margin = 50;
        private const double CellPadding = 4;
        private readonly PdfDocument pdf;
        private readonly Dictionary<double, XFont> fonts = new Dictionary<double, XFont>();
        private XGraphics gfx;
        private double pageWidth;
        private double bottom;
        private double y;

        private class Segment
        {
            public string Text;
            public XFont Font;
            public double Width;
        }

        private class Line
        {
            public List<Segment> Segments = new List<Segment>();
            public double Width;
            public double Height;
        }

        public PdfPageWriter(PdfDocument pdf)
        {
            this.pdf = pdf;
            NewPage();
        }

        public void NewPage()
        {
            gfx?.Dispose();
            PdfPage page = pdf.AddPage();
            page.Size = PageSize.A4;
            gfx = XGraphics.FromPdfPage(page);
            pageWidth = page.Width.Point - 2 * Margin;
            bottom = page.Height.Point - Margin;
            y = Margin;
        }

        public void Close()
        {
            gfx?.Dispose();
            gfx = null;
        }

        public void WriteParagraph(Paragraph paragraph)
        {
            y += paragraph.SpacingBefore;
            foreach (Line line in Wrap(paragraph.Runs, pageWidth, paragraph.FontSize))
            {
                if (line.Segments.Count == 0 && y + line.Height > bottom)
                    continue;   // blank space at the foot of a page needs no new page
                MakeRoom(line.Height);
                double x = Margin;
                if (paragraph.Alignment == HorizontalAlignment.Center)
                    x += (pageWidth - line.Width) / 2;
                DrawLine(line, x, y);
                y += line.Height;
            }
        }

        public void WriteTable(Table table)
        {
            foreach (TableRow row in table.Rows)
            {
                double[] widths = ColumnWidths(row);
                List<List<Line>> cells = new List<List<Line>>();
                for (int i = 0; i < row.Cells.Count; i++)
                {
                    List<Line> lines = new List<Line>();
                    foreach (Block block in row.Cells[i].Blocks)
                        lines.AddRange(Wrap(block.Runs, widths[i] - 2 * CellPadding, Run.DefaultFontSize));
                    cells.Add(lines);
                }
                double height = cells.Select(c => c.Sum(l => l.Height)).DefaultIfEmpty(0).Max();
                height = Math.Max(height, LineHeight(Run.DefaultFontSize));
                MakeRoom(height);
                double x = Margin;
                for (int i = 0; i < cells.Count; i++)
                {
                    double cy = y;
                    foreach (Line line in cells[i])
                    {
                        DrawLine(line, x + CellPadding, cy);
                        cy += line.Height;
                    }
                    x += widths[i];
                }
                y += height;
            }
        }

        private double[] ColumnWidths(TableRow row)
        {
            double fixedWidth = row.Cells.Where(c => c.PreferredWidth > 0).Sum(c => c.PreferredWidth);
            int autoCount = row.Cells.Count(c => c.PreferredWidth <= 0);
            double autoWidth = autoCount > 0 ? Math.Max(0, pageWidth - fixedWidth) / autoCount : 0;
            double[] widths = row.Cells.Select(c => c.PreferredWidth > 0 ? c.PreferredWidth : autoWidth).ToArray();
            double total = widths.Sum();
            if (total > pageWidth)
                widths = widths.Select(w => w * pageWidth / total).ToArray();
            return widths;
        }

        private void MakeRoom(double height)
        {
            if (y + height > bottom && y > Margin)
                NewPage();
        }

        private void DrawLine(Line line, double x, double top)
        {
            foreach (Segment s in line.Segments)
            {
                gfx.DrawString(s.Text, s.Font, XBrushes.Black, new XRect(x, top, s.Width, line.Height), XStringFormats.TopLeft);
                x += s.Width;
            }
        }

        // Splits runs at line breaks, then wraps each line at spaces to the width; words of one font that
        // follow each other on a line become one segment.
        private List<Line> Wrap(List<Run> runs, double width, double emptyFontSize)
        {
            List<Line> result = new List<Line>();
            foreach (List<Run> textLine in Layout.SplitLines(runs))
            {
                Line line = new Line { Height = LineHeight(textLine.Count > 0 ? textLine[0].FontSize : emptyFontSize) };
                foreach (Run run in textLine)
                {
                    XFont font = Font(run.FontSize);
                    foreach (string word in System.Text.RegularExpressions.Regex.Split(run.Text, "(?<= )"))
                    {
                        if (word.Length == 0)
                            continue;
                        double w = gfx.MeasureString(word, font).Width;
                        if (line.Segments.Count > 0 && line.Width + w > width)
                        {
                            result.Add(line);
                            line = new Line();
                        }
                        Segment last = line.Segments.LastOrDefault();
                        if (last != null && last.Font == font)
                        {
                            last.Text += word;
                            last.Width = gfx.MeasureString(last.Text, font).Width;
                        }
                        else
                        {
                            line.Segments.Add(new Segment { Text = word, Font = font, Width = w });
                        }
                        line.Width = line.Segments.Sum(s => s.Width);
                        line.Height = Math.Max(line.Height, LineHeight(run.FontSize));
                    }
                }
                result.Add(line);
            }
            return result;
        }

        private static double LineHeight(double fontSize)
        {
            return fontSize * 1.2;
        }

        private XFont Font(double size)
        {
            if (!fonts.TryGetValue(size, out XFont font))
            {
                font = new XFont(SystemFontResolver.FamilyName, size, XFontStyle.Regular, new XPdfFontOptions(PdfFontEncoding.WinAnsi));
                fonts[size] = font;
            }
            return font;
        }
    }

    // PdfSharpCore takes its fonts from a resolver: this one gives one TrueType file from the system
    // (DejaVu Sans on Linux, Arial on Windows, else the first .ttf found) for every face.
    internal class SystemFontResolver : IFontResolver
    {
        internal const string FamilyName = "Export Sans";
        private static byte[] fontData;

        public string DefaultFontName => FamilyName;

        /// <summary>
        /// Bold and italic requests are ignored and every face resolves to the one regular font
        /// file.
        /// </summary>
        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return new FontResolverInfo(FamilyName);
        }

        public byte[] GetFont(string faceName)
        {
            return fontData ??= File.ReadAllBytes(FindFontFile());
        }

        private static string FindFontFile()
        {
            string[] candidates =
            {
                "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf",
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "arial.ttf"),
            };
            foreach (string file in candidates)
                if (File.Exists(file))
                    return file;
            foreach (string dir in new[] { "/usr/share/fonts", "/usr/local/share/fonts" })
            {
                if (!Directory.Exists(dir))
                    continue;
                string file = Directory.GetFiles(dir, "*.ttf", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
                if (file != null)
                    return file;
            }
            throw new InvalidOperationException("No TrueType font found for the PDF export (on Debian install fonts-dejavu-core).");
        }
    }
}
