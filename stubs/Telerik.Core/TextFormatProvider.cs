// Stands in for Telerik Documents: the text format provider, writing a fixed document as lines of text
// (each paragraph line on a line, the cells of a table row on one line separated by tabs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telerik.Windows.Documents.Fixed.Model;
using Telerik.Windows.Documents.Fixed.Model.Editing;
using Telerik.Windows.Documents.Fixed.Model.Editing.Tables;

namespace Telerik.Windows.Documents.Fixed.FormatProviders.Text
{
    public class TextFormatProvider
    {
        public string Export(RadFixedDocument document)
        {
            StringBuilder sb = new StringBuilder();
            foreach (object item in document.Content)
            {
                if (item is Paragraph paragraph)
                {
                    foreach (List<Run> line in Layout.SplitLines(paragraph.Runs))
                        sb.AppendLine(string.Concat(line.Select(r => r.Text)));
                }
                else if (item is Table table)
                {
                    foreach (TableRow row in table.Rows)
                        sb.AppendLine(string.Join("\t", row.Cells.Select(c => string.Join(" ", c.Blocks.Select(BlockText)))));
                }
            }
            return sb.ToString();
        }

        private static string BlockText(Block block)
        {
            return string.Concat(block.Runs.Select(r => r.Text));
        }
    }
}
