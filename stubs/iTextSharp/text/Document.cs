// Stand-in for iTextSharp's Document: pages of a PDF written with PDFsharp. Tables flow down from the
// top margin and go on to a new page when a row does not fit; Close saves to the writer's stream.
using System;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace iTextSharp.text
{
    public class Document
    {
        private static bool fontsPrepared;
        private readonly float rightMargin, topMargin;
        private PdfDocument pdf;
        private PdfPage page;
        private bool pageHasContent;
        internal Stream Output;
        internal XGraphics Graphics;
        internal float Y;   // distance of the next content from the top of the page

        public Document(Rectangle pageSize, float marginLeft, float marginRight, float marginTop, float marginBottom)
        {
            PageSize = pageSize;
            LeftMargin = marginLeft;
            rightMargin = marginRight;
            topMargin = marginTop;
            BottomMargin = marginBottom;
        }

        public Rectangle PageSize { get; }
        public float LeftMargin { get; }
        public float BottomMargin { get; }

        internal float ContentLeft => LeftMargin;
        internal float ContentWidth => PageSize.Width - LeftMargin - rightMargin;

        public void Open()
        {
            // PDFsharp's core build finds Windows' own fonts (Arial for Helvetica) once told to.
            if (!fontsPrepared && OperatingSystem.IsWindows() && GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.UseWindowsFontsUnderWindows = true;
            fontsPrepared = true;
            pdf = new PdfDocument();
            StartPage();
        }

        public bool Add(iTextSharp.text.pdf.PdfPTable table)
        {
            table.Render(this);
            pageHasContent = true;
            return true;
        }

        // Starts a new page unless the current one is still empty.
        public bool NewPage()
        {
            if (!pageHasContent) return false;
            StartPage();
            return true;
        }

        // Moves to a new page when a block of this height no longer fits above the bottom margin.
        internal void MakeRoom(float height)
        {
            if (Y + height > PageSize.Height - BottomMargin && Y > topMargin) StartPage();
        }

        internal void MarkContent()
        {
            pageHasContent = true;
        }

        // Like iText, leaves out a last page that nothing was put on (e.g. after a closing page break).
        public void Close()
        {
            Graphics?.Dispose();
            Graphics = null;
            if (!pageHasContent && pdf.PageCount > 1) pdf.Pages.Remove(page);
            pdf.Save(Output, true);
        }

        private void StartPage()
        {
            Graphics?.Dispose();
            page = pdf.AddPage();
            page.Width = XUnit.FromPoint(PageSize.Width);
            page.Height = XUnit.FromPoint(PageSize.Height);
            Graphics = XGraphics.FromPdfPage(page);
            Y = topMargin;
            pageHasContent = false;
        }
    }
}
