// Stands in for Telerik Documents (fixed documents): the document, its editor, tables and blocks that
// the protocol export fills. The editor records paragraphs (runs with font size, line breaks),
// page breaks and tables in order; the format providers lay out that record.
using System;
using System.Collections.Generic;
using Telerik.Windows.Documents.Fixed.Model.Editing;
using Telerik.Windows.Documents.Fixed.Model.Editing.Tables;

namespace Telerik.Windows.Documents.Fixed.Model
{
    public class DocumentInfo
    {
        public string Author { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
    }

    public class RadFixedDocument
    {
        public DocumentInfo DocumentInfo { get; } = new DocumentInfo();

        // Paragraph, PageBreak or Table, in the order the editor inserted them.
        internal List<object> Content { get; } = new List<object>();
    }
}

namespace Telerik.Windows.Documents.Fixed.Model.Editing.Flow
{
    /// <summary>
    /// Only Left and Center exist in this stub, while Telerik's enum also has Right and Justified.
    /// </summary>
    public enum HorizontalAlignment
    {
        Left,
        Center
    }
}

namespace Telerik.Windows.Documents.Fixed.Model.Editing
{
    using Telerik.Windows.Documents.Fixed.Model.Editing.Flow;

    public class ParagraphProperties
    {
        public double SpacingBefore { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Left;
    }

    public class CharacterProperties
    {
        public double FontSize { get; set; } = Run.DefaultFontSize;
    }

    internal class Run
    {
        internal const double DefaultFontSize = 12;
        public string Text;          // null marks a line break
        public double FontSize;
    }

    internal class Paragraph
    {
        public double SpacingBefore;
        public HorizontalAlignment Alignment;
        public double FontSize;      // size of an empty line
        public List<Run> Runs = new List<Run>();
    }

    internal class PageBreak
    {
    }

    public class Block
    {
        internal List<Run> Runs { get; } = new List<Run>();

        public void InsertText(string text)
        {
            Runs.Add(new Run { Text = text, FontSize = Run.DefaultFontSize });
        }
    }

    public class RadFixedDocumentEditor : IDisposable
    {
        private readonly RadFixedDocument document;
        private Paragraph current;

        public RadFixedDocumentEditor(RadFixedDocument document)
        {
            this.document = document;
        }

        public ParagraphProperties ParagraphProperties { get; } = new ParagraphProperties();
        public CharacterProperties CharacterProperties { get; } = new CharacterProperties();

        public void InsertParagraph()
        {
            current = new Paragraph
            {
                SpacingBefore = ParagraphProperties.SpacingBefore,
                Alignment = ParagraphProperties.HorizontalAlignment,
                FontSize = CharacterProperties.FontSize
            };
            document.Content.Add(current);
        }

        public void InsertRun(string text)
        {
            CurrentParagraph().Runs.Add(new Run { Text = text, FontSize = CharacterProperties.FontSize });
        }

        public void InsertLineBreak()
        {
            CurrentParagraph().Runs.Add(new Run { Text = null, FontSize = CharacterProperties.FontSize });
        }

        public void InsertPageBreak()
        {
            current = null;
            document.Content.Add(new PageBreak());
        }

        public void InsertTable(Table table)
        {
            current = null;
            document.Content.Add(table);
        }

        /// <summary>
        /// Each insert already adds its content to the document, so disposing here only ends the
        /// open paragraph, whereas Telerik's editor must be disposed to flush its content into the
        /// document.
        /// </summary>
        public void Dispose()
        {
            current = null;
        }

        private Paragraph CurrentParagraph()
        {
            if (current == null)
                InsertParagraph();
            return current;
        }
    }
}

namespace Telerik.Windows.Documents.Fixed.Model.Editing.Tables
{
    public class Table
    {
        public TableRowCollection Rows { get; } = new TableRowCollection();
    }

    public class TableRowCollection : List<TableRow>
    {
        public TableRow AddTableRow()
        {
            TableRow row = new TableRow();
            Add(row);
            return row;
        }
    }

    public class TableRow
    {
        public TableCellCollection Cells { get; } = new TableCellCollection();
    }

    public class TableCellCollection : List<TableCell>
    {
        public TableCell AddTableCell()
        {
            TableCell cell = new TableCell();
            Add(cell);
            return cell;
        }
    }

    public class TableCell
    {
        public double PreferredWidth { get; set; }
        public BlockCollection Blocks { get; } = new BlockCollection();
    }

    public class BlockCollection : List<Block>
    {
        public Block AddBlock()
        {
            Block block = new Block();
            Add(block);
            return block;
        }
    }
}
