// Stand-in for iTextSharp's Rectangle, PageSize and Element: page sizes in points, and the constants PrintHelper names.
namespace iTextSharp.text
{
    public class Rectangle
    {
        public const int NO_BORDER = 0;

        public Rectangle(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; }
        public float Height { get; }
    }

    public static class PageSize
    {
        public static readonly Rectangle A4 = new Rectangle(595, 842);
    }

    public static class Element
    {
        // Horizontal alignments are 0 left, 1 centre, 2 right.
        public const int ALIGN_BOTTOM = 6;
    }
}
