// Stand-in for iTextSharp's Font, BaseColor and Phrase: a font family, size and style, a colour,
// and a piece of text in a font; drawn through PDFsharp (Helvetica as Arial).
using PdfSharp.Drawing;

namespace iTextSharp.text
{
    public class Font
    {
        public const int NORMAL = 0;
        public const int BOLD = 1;
        public const int ITALIC = 2;

        public enum FontFamily
        {
            HELVETICA
        }

        private readonly int style;
        private XFont xfont;

        public Font(FontFamily family, float size, int style)
        {
            Size = size;
            this.style = style;
        }

        internal float Size { get; }

        // Made at the first drawing, not here: PrintHelper makes its fonts in field initialisers.
        internal XFont XFont
        {
            get
            {
                if (xfont == null)
                {
                    var xstyle = (style & BOLD) != 0
                        ? ((style & ITALIC) != 0 ? XFontStyleEx.BoldItalic : XFontStyleEx.Bold)
                        : ((style & ITALIC) != 0 ? XFontStyleEx.Italic : XFontStyleEx.Regular);
                    xfont = new XFont("Arial", Size, xstyle);
                }
                return xfont;
            }
        }
    }

    public class BaseColor
    {
        public BaseColor(int red, int green, int blue)
        {
            Color = XColor.FromArgb(red, green, blue);
        }

        internal XColor Color { get; }
    }

    public class Phrase
    {
        private static readonly Font DefaultFont = new Font(Font.FontFamily.HELVETICA, 12, Font.NORMAL);

        public Phrase(string text) : this(text, DefaultFont)
        {
        }

        public Phrase(string text, Font font)
        {
            Text = text ?? "";
            Font = font ?? DefaultFont;
        }

        internal string Text { get; }
        internal Font Font { get; }
    }
}
