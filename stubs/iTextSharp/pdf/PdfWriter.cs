// Stand-in for iTextSharp's PdfWriter, PdfContentByte and BaseFont: the writer ties a Document to its
// output stream; its direct content draws text at absolute positions (points from the page's bottom left).
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace iTextSharp.text.pdf
{
    public class PdfWriter
    {
        private readonly Document document;
        private PdfContentByte directContent;

        private PdfWriter(Document document)
        {
            this.document = document;
        }

        public static PdfWriter GetInstance(Document document, Stream os)
        {
            document.Output = os;
            return new PdfWriter(document);
        }

        public PdfContentByte DirectContent => directContent ?? (directContent = new PdfContentByte(document));
    }

    public class PdfContentByte
    {
        private readonly Document document;
        private float x, y, fontSize = 12;
        private BaseFont font;
        private XColor colour = XColors.Black;

        internal PdfContentByte(Document document)
        {
            this.document = document;
        }

        public void BeginText()
        {
            x = 0;
            y = 0;
        }

        public void SetTextMatrix(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public void SetFontAndSize(BaseFont bf, float size)
        {
            font = bf;
            fontSize = size;
        }

        public void SetColorFill(BaseColor color)
        {
            colour = color.Color;
        }

        // Draws on the current page with its base line at y, and moves on by the text's width.
        public void ShowText(string text)
        {
            var xfont = (font ?? BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.WINANSI, false)).GetXFont(fontSize);
            var g = document.Graphics;
            g.DrawString(text, xfont, new XSolidBrush(colour), x, document.PageSize.Height - y, XStringFormats.BaseLineLeft);
            x += (float)g.MeasureString(text, xfont).Width;
            document.MarkContent();
        }

        public void EndText()
        {
        }
    }

    public class BaseFont
    {
        public const string HELVETICA = "Helvetica";
        public const string WINANSI = "Cp1252";

        private readonly string encoding;

        private BaseFont(string encoding)
        {
            this.encoding = encoding;
        }

        // Only Helvetica is named; it is drawn with Arial. PDFsharp always embeds the glyphs it uses.
        public static BaseFont CreateFont(string name, string encoding, bool embedded)
        {
            return new BaseFont(encoding);
        }

        internal XFont GetXFont(float size)
        {
            var options = new XPdfFontOptions(encoding == WINANSI ? PdfFontEncoding.WinAnsi : PdfFontEncoding.Automatic);
            return new XFont("Arial", size, XFontStyleEx.Regular, options);
        }
    }
}
