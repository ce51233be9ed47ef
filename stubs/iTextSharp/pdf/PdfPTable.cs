// Stand-in for iTextSharp's PdfPTable and PdfPCell: a table of cells in rows of NumColumns, column widths
// relative to each other, centred between the margins; cell text wraps at word breaks inside the padding.
using System;
using System.Collections.Generic;
using PdfSharp.Drawing;

namespace iTextSharp.text.pdf
{
    public class PdfPTable
    {
        private readonly int numColumns;
        private float[] relativeWidths;
        private readonly List<PdfPCell> cells = new List<PdfPCell>();

        public PdfPTable(int numColumns)
        {
            this.numColumns = numColumns;
        }

        public float TotalWidth { get; set; }
        public bool LockedWidth { get; set; }
        public float SpacingBefore { get; set; }

        public void SetWidths(float[] relativeWidths)
        {
            if (relativeWidths.Length != numColumns) throw new ArgumentException("Wrong number of columns.");
            this.relativeWidths = relativeWidths;
        }

        public void AddCell(PdfPCell cell)
        {
            cells.Add(cell);
        }

        internal void Render(Document doc)
        {
            float width = LockedWidth ? TotalWidth : doc.ContentWidth * 0.8f;
            float[] widths = new float[numColumns];
            float sum = 0;
            for (int i = 0; i < numColumns; i++) sum += relativeWidths == null ? 1 : relativeWidths[i];
            for (int i = 0; i < numColumns; i++) widths[i] = width * (relativeWidths == null ? 1 : relativeWidths[i]) / sum;
            float left = doc.ContentLeft + (doc.ContentWidth - width) / 2;

            doc.Y += SpacingBefore;
            var g = doc.Graphics;
            for (int start = 0; start < cells.Count; start += numColumns)
            {
                // A short last row is drawn with only the cells it has, while iText leaves out an
                // unfinished row unless CompleteRow is called.
                int count = Math.Min(numColumns, cells.Count - start);
                var lines = new List<string>[count];
                float height = 0;
                for (int c = 0; c < count; c++)
                {
                    var cell = cells[start + c];
                    lines[c] = cell.Wrap(g, widths[c]);
                    height = Math.Max(height, cell.Height(lines[c].Count));
                }
                doc.MakeRoom(height);
                g = doc.Graphics;
                float x = left;
                for (int c = 0; c < count; c++)
                {
                    cells[start + c].Draw(g, lines[c], x, doc.Y, widths[c], height);
                    x += widths[c];
                }
                doc.Y += height;
            }
        }
    }

    public class PdfPCell
    {
        public const int NO_BORDER = Rectangle.NO_BORDER;
        private const int BOTTOM = 2, BOX = 15;   // top 1, bottom 2, left 4, right 8
        private const float PaddingSide = 2f;

        private readonly Phrase phrase;
        private float fixedLeading = 0f, multipliedLeading = 1.5f;
        private float borderWidthBottom = 0.5f;

        public PdfPCell(Phrase phrase)
        {
            this.phrase = phrase;
        }

        public int HorizontalAlignment { get; set; }
        public int VerticalAlignment { get; set; }
        public float PaddingTop { get; set; } = 2f;
        public float PaddingBottom { get; set; } = 2f;
        public int Border { get; set; } = BOX;
        public float FixedHeight { get; set; }

        public float BorderWidthBottom
        {
            get { return borderWidthBottom; }
            set
            {
                borderWidthBottom = value;
                if (value > 0) Border |= BOTTOM;
            }
        }

        public void SetLeading(float fixedLeading, float multipliedLeading)
        {
            this.fixedLeading = fixedLeading;
            this.multipliedLeading = multipliedLeading;
        }

        private float Leading => fixedLeading + multipliedLeading * phrase.Font.Size;

        internal float Height(int lineCount)
        {
            return FixedHeight > 0 ? FixedHeight : PaddingTop + lineCount * Leading + PaddingBottom;
        }

        // Splits the text into lines that fit the cell's width, breaking between words.
        internal List<string> Wrap(XGraphics g, float width)
        {
            var lines = new List<string>();
            if (phrase.Text.Length == 0) return lines;
            float room = width - 2 * PaddingSide;
            foreach (string paragraph in phrase.Text.Replace("\r", "").Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string longer = line.Length == 0 ? word : line + " " + word;
                    // A word wider than the room stays whole on its own line and runs past the
                    // padding, whereas iText breaks such a word.
                    if (line.Length > 0 && g.MeasureString(longer, phrase.Font.XFont).Width > room)
                    {
                        lines.Add(line);
                        line = word;
                    }
                    else line = longer;
                }
                lines.Add(line);
            }
            return lines;
        }

        internal void Draw(XGraphics g, List<string> lines, float x, float top, float width, float height)
        {
            // Only bottom alignment moves the text. Any other value, middle included, starts it
            // below the top padding, whereas iText centres text for ALIGN_MIDDLE.
            float textTop = VerticalAlignment == Element.ALIGN_BOTTOM
                ? top + height - PaddingBottom - lines.Count * Leading
                : top + PaddingTop;
            var format = new XStringFormat
            {
                Alignment = HorizontalAlignment == 1 ? XStringAlignment.Center : HorizontalAlignment == 2 ? XStringAlignment.Far : XStringAlignment.Near,
                LineAlignment = XLineAlignment.Center
            };
            for (int i = 0; i < lines.Count; i++)
            {
                var box = new XRect(x + PaddingSide, textTop + i * Leading, width - 2 * PaddingSide, Leading);
                g.DrawString(lines[i], phrase.Font.XFont, XBrushes.Black, box, format);
            }

            var pen = new XPen(XColors.Black, 0.5);
            if ((Border & 1) != 0) g.DrawLine(pen, x, top, x + width, top);
            if ((Border & BOTTOM) != 0 && borderWidthBottom > 0) g.DrawLine(new XPen(XColors.Black, borderWidthBottom), x, top + height, x + width, top + height);
            if ((Border & 4) != 0) g.DrawLine(pen, x, top, x, top + height);
            if ((Border & 8) != 0) g.DrawLine(pen, x + width, top, x + width, top + height);
        }
    }
}
