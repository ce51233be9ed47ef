/*
 * Lays out a report made of header rows, table-header rows and data rows, each holding fixed-width
 * columns or acting as a separator or page-break marker, and sends it to a printer, a PDF, a
 * plain-text file or an .xls workbook. Callers fill DataRows, HeaderRows and TableHeaderRows and
 * call Print, which picks one renderer. The PDF, text and spreadsheet paths write a file with a
 * random suffix into EnVar.AppTempPath and open it through the shell. The printer and text
 * renderers share the pagination fields DataLineNo, PageLineNo, PageNo and yPos, which carry
 * across pages and across calls on the same instance, while the PDF renderer keeps its own local
 * counters. Font size and name are static and so are shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing.Text;
using System.Drawing.Printing;
using System.Drawing;
using System.Windows.Controls;
using System.Windows;
using System.IO;
using ToastNotifications.Messages;

namespace lorvonex.Classes
{
    // This class does pagination for all purposes.
    // For printing: uses System.Drawing graphics
    // For pdf: uses iTextSharp
    // For text file: uses StringBuilder
    // For excel: uses NPOI
    public class PrintHelper
    {
        /// <summary>
        /// One output line: a separator when lineSeparator is set, a page-break marker when
        /// pageBreak is set, or otherwise the listed columns.
        /// </summary>
        public class RowData {
            public List<ColumnData> columns;
            public bool lineSeparator;
            /// <summary>
            /// '-' gives a thin rule and '=' a thicker one in printed and PDF output, and a
            /// whitespace value gives a blank gap; the text output repeats this string across the
            /// character width.
            /// </summary>
            public string lineSeparatorCharacter = "-";
            public bool pageBreak = false;
        }

        /// <summary>
        /// width is a character count in text output, a horizontal advance in drawing units when
        /// printing, and a relative weight for PDF column widths. alignment is 0 for left and 1 for
        /// centre, and any other value means right in the printed and text output.
        /// </summary>
        public class ColumnData
        {
            public string text;
            public int width;
            public short alignment;
            /// <summary>
            /// Only the PDF renderer reads fontstyle; printed and text output use the single shared
            /// font.
            /// </summary>
            public FontStyle fontstyle = FontStyle.Normal;
        }

        public enum Destination
        {
            Printer,
            Text,
            Excel,
            Pdf
        }

        // Font style of string to be printed
        public enum FontStyle
        {
            Title,
            SubTitle,
            Bold,
            Normal
        }

        /// <summary>
        /// Static, so constructing any PrintHelper changes the size for all instances, including
        /// the measurements made by GetGraphicWidth.
        /// </summary>
        static int FontSize = 10;
        static string FontName = "Arial";

        /// <summary>
        /// Rebuilds the shared FontGraphic from FontName and the given size, so PrintHelper(12)
        /// switches every instance to Arial 12.
        /// </summary>
        public PrintHelper(int fontSize = 10)
        {
            FontSize = fontSize;
            FontGraphic = new System.Drawing.Font(FontName, (float)FontSize);
        }
        
        // font used when printing graphically
        private static System.Drawing.Font FontGraphic;

        /// <summary>
        /// Passed to PrinterSettings.PrinterName when printing graphically.
        /// </summary>
        public string PrinterName;
        /// <summary>
        /// Printer, text and PDF output read DataRows without a null check, while GetExcel skips
        /// data when it is null or empty; the two header lists may be null everywhere.
        /// </summary>
        public List<RowData> DataRows;
        public List<RowData> HeaderRows;
        public List<RowData> TableHeaderRows;

        // Page Size - default is A4
        public int pageHeight = 1169;
        /// <summary>
        /// pageWidth and pageHeight are in hundredths of an inch as PaperSize expects, so 827 ×
        /// 1169 is 8.27 × 11.69 inches; the PDF path always uses A4 and ignores both.
        /// </summary>
        public int pageWidth = 827;
        public bool CustomPageHeight = false;

        public string DocumentName = "Report";
        public bool PrintPageNo = true;
        /// <summary>
        /// Printed output breaks on vertical position and text output after LinesPerPageRaw lines;
        /// the PDF path does not read this flag and relies on iTextSharp's own page flow.
        /// </summary>
        public bool AutoPageBreak = true;   // break page after n lines on its own
        public bool ShowNotification = true;
        /// <summary>
        /// Text output width: separators are repeated this many times and the page label is
        /// right-aligned within it.
        /// </summary>
        private short PageWidthInChars = 80;

        // margins
        public float leftRightMargin = 50;
        /// <summary>
        /// Margins use the same hundredths-of-an-inch units and feed both the PrintDocument margins
        /// and the drawing positions; topMargin is where yPos restarts on each printed page.
        /// </summary>
        public float topMargin = 20;
        /// <summary>
        /// PrintPage ends a page once yPos passes pageHeight − bottomMargin − 40, which is 1049
        /// with the defaults.
        /// </summary>
        public float bottomMargin = 80;

        // variables required to process different pages to be printed
        private System.Drawing.StringFormatFlags RightAlignedFlag = System.Drawing.StringFormatFlags.DirectionRightToLeft;
        /// <summary>
        /// Lines used on the current page, header lines included; 0 means the next row starts a new
        /// page, so headers must be emitted first.
        /// </summary>
        private int PageLineNo = 0;
        /// <summary>
        /// Index of the next data row, shared by the printer and text renderers and kept between
        /// PrintPage calls so each call resumes where the previous page stopped.
        /// </summary>
        private int DataLineNo = 0;
        /// <summary>
        /// Number of the page being laid out; it is incremented after the headers are emitted, so
        /// the first page shows 1.
        /// </summary>
        private int PageNo = 1;
        // number of lines per page to break page - with single line spacing
        private int LinesPerPageRaw = 66;
        private bool PrintTableHeaders = true;

        //Printing Helpers
        private float yPos = 20;

        //Excel
        private int ExcelRowNo = 0;

        /// <summary>
        /// Dispatches on destination. For Pdf, Text and Excel the generated file is checked for
        /// existence and then opened with UseShellExecute, which hands it to the application the OS
        /// associates with its extension.
        /// </summary>
        public void Print(Destination destination)
        {
            if (destination == Destination.Printer)
            {
                PrintGraphically();
                // Shown after PrintGraphically returns; exceptions raised while setting up
                // printing are reported in their own message box.
                if (ShowNotification) EnVar.toastNotifier.ShowInformation("The report was successfully sent to the printer");
            }
            else if (destination == Destination.Pdf)
            {
                var filepath = GetPdf();
                if (string.IsNullOrEmpty(filepath) || !System.IO.File.Exists(filepath)) System.Windows.MessageBox.Show("Unable to generate report. Please try again.", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                else
                {
                    System.Diagnostics.Process p = new System.Diagnostics.Process();
                    p.StartInfo = new System.Diagnostics.ProcessStartInfo(filepath);
                    p.StartInfo.UseShellExecute = true;
                    p.Start();
                }
            }
            else if (destination == Destination.Text)
            {
                try
                {
                    // The five-character random suffix makes file names differ between exports of
                    // the same DocumentName.
                    var FilePath = EnVar.AppTempPath + "\\" + DocumentName + "_" + Functions.RandomString(5) + ".txt";
                    StreamWriter sw = System.IO.File.CreateText(FilePath);
                    // Passing true makes page breaks blank lines instead of form-feed characters.
                    sw.Write(GetText(true));
                    sw.Close();
                    sw.Dispose();

                    if (string.IsNullOrEmpty(FilePath) || !System.IO.File.Exists(FilePath))
                        System.Windows.MessageBox.Show("Unable to generate report. Please contact support.", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    else
                    {
                        System.Diagnostics.Process p = new System.Diagnostics.Process();
                        p.StartInfo = new System.Diagnostics.ProcessStartInfo(FilePath);
                        p.StartInfo.UseShellExecute = true;
                        p.Start();
                    }
                }
                catch { }
            }
            else if (destination == Destination.Excel)
            {
                var filepath = GetExcel();
                if (string.IsNullOrEmpty(filepath) || !System.IO.File.Exists(filepath)) System.Windows.MessageBox.Show("Unable to generate report. Please contact support.", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                else
                {
                    System.Diagnostics.Process p = new System.Diagnostics.Process();
                    p.StartInfo = new System.Diagnostics.ProcessStartInfo(filepath);
                    p.StartInfo.UseShellExecute = true;
                    p.Start();
                }
            }
            else
            { }
        }

        #region Print as Graphics

        /// <summary>
        /// Configures a PrintDocument and calls Print, which raises PrintPage once per page until
        /// PrintPage sets HasMorePages to false.
        /// </summary>
        private void PrintGraphically()
        {
            try
            {
                PrintDocument pd = new PrintDocument();
                pd.PrintController = new StandardPrintController();
                pd.PrinterSettings.PrinterName = PrinterName;

                PaperSize ps = new PaperSize("Custom", this.pageWidth, this.pageHeight);
                ps.RawKind = 119; // represents "Custom Size" in OS
                pd.DefaultPageSettings.PaperSize = ps;
                pd.DefaultPageSettings.PaperSize.RawKind = 119;
                pd.PrinterSettings.DefaultPageSettings.PaperSize.RawKind = 119;
                pd.DefaultPageSettings.Landscape = false;
                pd.DocumentName = DocumentName;

                // The PrintDocument margins are truncated to whole hundredths of an inch, while
                // drawing uses the float values.
                pd.DefaultPageSettings.Margins.Left = (int)leftRightMargin;
                pd.DefaultPageSettings.Margins.Top = (int)topMargin;
                pd.DefaultPageSettings.Margins.Right = (int)leftRightMargin;
                pd.DefaultPageSettings.Margins.Bottom = (int)bottomMargin;

                // With OriginAtMargins the Graphics origin sits at the top-left margin corner, so
                // the coordinates used in PrintPage are measured from there rather than from the
                // paper edge.
                pd.OriginAtMargins = true;

                pd.PrintPage += new PrintPageEventHandler(PrintPage);
                pd.Print();
                pd.Dispose();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Unable to print. \n" + ex.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Renders one physical page. It draws headers if the page is new, then draws data rows
        /// until it reaches a pageBreak row, the bottom limit or the end of DataRows. Because the
        /// counters are fields, the next call continues with the row after the last one drawn.
        /// </summary>
        private void PrintPage(object sender, PrintPageEventArgs ev)
        {
            while (DataLineNo < DataRows.Count)
            {
                if (PageLineNo == 0)
                {
                    yPos = topMargin;
                    // yPos is reset before the headers so they start at the top margin, and the
                    // returned count seeds PageLineNo so the page is no longer treated as new.
                    PageLineNo = AddPageHeaders(ev);
                    PageNo++;
                    // if first line is separator, ignore it as it will be at top of page
                    if (DataRows[DataLineNo].lineSeparator)
                    {
                        DataLineNo++;
                        continue;
                    }
                }

                // A page-break row is consumed without drawing anything; zeroing PageLineNo makes
                // the next call start a fresh page with headers.
                if (DataRows[DataLineNo].pageBreak)
                {
                    DataLineNo++;
                    PageLineNo = 0;
                    break;
                }

                AddRowGraphic(ev, DataRows[DataLineNo], false);
                PageLineNo++;
                DataLineNo++;

                if (AutoPageBreak)
                {
                    // The check runs after drawing, so the row that crosses the limit still lands
                    // on this page; with the defaults the page ends once yPos exceeds 1169 − 80 −
                    // 40 = 1049.
                    if (yPos > (pageHeight - bottomMargin - (40.0f)))
                    {
                        PageLineNo = 0;
                        break;
                    }
                }
            }
            // Setting HasMorePages to true makes PrintDocument raise PrintPage again for another
            // page.
            if (DataLineNo < DataRows.Count)
                ev.HasMorePages = true;
            else
                ev.HasMorePages = false;
        }

        /// <summary>
        /// Draws page headers, then the page number, then table headers, advancing yPos, and
        /// returns how many lines it drew; the local counter is separate from the PageLineNo field.
        /// </summary>
        private int AddPageHeaders(PrintPageEventArgs ev)
        {
            int PageLineNo = 0;
            if (HeaderRows != null && HeaderRows.Count > 0)
            {
                foreach (var row in HeaderRows)
                {
                    AddRowGraphic(ev, row, true);
                    PageLineNo++;
                }
            }

            if (PrintPageNo)
            {
                // The x position is pageWidth − 2 × margin, which is 727 with the defaults, and
                // the right-to-left StringFormat right-aligns the label at that x.
                float pagexPos = pageWidth - leftRightMargin - leftRightMargin;
                ev.Graphics.DrawString("PAGE NO. " + PageNo.ToString(), FontGraphic, System.Drawing.Brushes.Black, pagexPos, yPos, new StringFormat(RightAlignedFlag));
                yPos += FontGraphic.GetHeight();
                PageLineNo++;
            }

            if (PrintTableHeaders && TableHeaderRows != null && TableHeaderRows.Count > 0)
            {
                foreach (var row in TableHeaderRows)
                {
                    AddRowGraphic(ev, row, true);
                    PageLineNo++;
                }
            }
            return PageLineNo;
        }

        /// <summary>
        /// Draws one row at the current yPos and moves yPos down: separators take a fraction of the
        /// line height and column rows take one full FontGraphic height.
        /// </summary>
        private void AddRowGraphic(PrintPageEventArgs ev, RowData row, bool isHeader)
        {
            if (row.lineSeparator)
            {
                if (string.IsNullOrEmpty(row.lineSeparatorCharacter.ToString())) row.lineSeparatorCharacter = "-";
                // A separator first adds 0.3 of a line; a blank separator then adds 0.5 more (0.8
                // in total), while a drawn rule adds 0.3 below it (0.6 in total).
                yPos += FontGraphic.GetHeight() * 0.3f;
                if (string.IsNullOrWhiteSpace(row.lineSeparatorCharacter)) //to add spacing as space character is now allowed
                {
                    yPos += FontGraphic.GetHeight() * 0.5f;
                }
                else
                {
                    System.Drawing.Pen p = new System.Drawing.Pen(Brushes.Black, 1);
                    // '=' draws a 2-unit rule and anything else a 1-unit one, spanning from
                    // leftRightMargin to pageWidth − 2 × margin.
                    p.Width = row.lineSeparatorCharacter == "=" ? 2 : 1;
                    if (row.lineSeparatorCharacter == " ") p.Width = 0;
                    ev.Graphics.DrawLine(p, leftRightMargin, yPos, pageWidth - leftRightMargin - leftRightMargin, yPos);
                    yPos += FontGraphic.GetHeight() * 0.3f;
                }
            }
            else
            {
                if (row.columns == null || row.columns.Count == 0) return;

                float xPos = leftRightMargin;
                string str;
                foreach (var col in row.columns)
                {
                    float colWidthData = (float)col.width;
                    // Text longer than width characters is cut to width − 1 characters and written
                    // back into the column, so width 10 with a 12-character text keeps 9
                    // characters. The same width then serves as the horizontal advance in drawing
                    // units.
                    if (!string.IsNullOrEmpty(col.text) && col.text.Length > col.width) col.text = col.text.Substring(0, col.width - 1);
                    if (!string.IsNullOrWhiteSpace((str = col.text)))
                    {
                        if (col.alignment == 0) //LEFT
                        {
                            ev.Graphics.DrawString(str, FontGraphic, System.Drawing.Brushes.Black, xPos, yPos, new StringFormat());
                        }
                        else if (col.alignment == 1) //CENTRE
                        {
                            // Centred text is placed across the whole printable width, not inside
                            // its own column; a string 127 units wide lands at (827 − 100 − 127) /
                            // 2 = 300 with the defaults.
                            float paddedxPos = (pageWidth - leftRightMargin - leftRightMargin - GetGraphicWidth(str)) / 2;
                            ev.Graphics.DrawString(str, FontGraphic, System.Drawing.Brushes.Black, paddedxPos, yPos, new StringFormat());
                        }
                        else
                        {
                            // Right-aligned text is anchored at the column's right edge, xPos +
                            // width, using the right-to-left flag.
                            float paddedxPos = xPos + colWidthData;
                            ev.Graphics.DrawString(str, FontGraphic, System.Drawing.Brushes.Black, paddedxPos, yPos, new StringFormat(RightAlignedFlag));
                        }
                    }
                    // xPos advances even for blank columns so that later columns keep their
                    // positions.
                    xPos += colWidthData;
                }
                yPos += FontGraphic.GetHeight();
            }
        }

        /// <summary>
        /// Measures str with WPF FormattedText in the shared FontName and FontSize, trailing spaces
        /// included, and truncates the width to an int; only centring uses it.
        /// </summary>
        private int GetGraphicWidth(string str)
        {
            var ft = new System.Windows.Media.FormattedText(
                    str,
                    System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                    System.Windows.FlowDirection.LeftToRight,
                    new System.Windows.Media.Typeface(FontName),
                    FontSize,
                    System.Windows.Media.Brushes.Black,
                    new System.Windows.Media.NumberSubstitution(),
                    System.Windows.Media.TextFormattingMode.Ideal);
            return (int)ft.WidthIncludingTrailingWhitespace;
        }

        /// <summary>
        /// Returns the shared font's line height in whole units, building the font first if it does
        /// not exist yet.
        /// </summary>
        public int GetLineHeight()
        {
            if (FontGraphic == null) FontGraphic = new System.Drawing.Font(FontName, (float)FontSize);
            return (int)FontGraphic.GetHeight();
        }
        #endregion
        #region Print as Text
        /// <summary>
        /// Builds the whole report as one string using the same header and pagination steps as
        /// PrintPage, but counts lines instead of measuring height. Page breaks are two CRLFs when
        /// file is true and a form-feed character otherwise.
        /// </summary>
        private string GetText(bool file)
        {
            StringBuilder StrBldr = new StringBuilder();

            while (DataLineNo < DataRows.Count)
            {
                if (PageLineNo == 0)
                {
                    if (HeaderRows != null && HeaderRows.Count > 0)
                    {
                        foreach (var row in HeaderRows)
                        {
                            StrBldr.Append(GetRowString(row));
                            PageLineNo++;
                        }
                    }
                    if (PrintPageNo)
                    {
                        string str = "PAGE NO. " + PageNo.ToString();
                        // Right-aligns the label within PageWidthInChars: "PAGE NO. 12" is 11
                        // characters, so 69 spaces precede it.
                        StrBldr.Append(RepeatText(" ", PageWidthInChars - (str.Length)) + str + "\r\n");
                        PageLineNo++;
                    }
                    if (PrintTableHeaders && TableHeaderRows != null && TableHeaderRows.Count > 0)
                    {
                        foreach (var row in TableHeaderRows)
                        {
                            StrBldr.Append(GetRowString(row));
                            PageLineNo++;
                        }
                    }
                    // Incremented after the label is written, so the first page reads 1.
                    PageNo++;
                    // if first line is separator, ignore it as it will be at top of page
                    if (DataRows[DataLineNo].lineSeparator)
                    {
                        DataLineNo++;
                        continue;
                    }
                }

                if (DataRows[DataLineNo].pageBreak)
                {
                    // An explicit break starts a new page; the pageBreak row itself writes no
                    // line.
                    if (file) StrBldr.Append("\r\n\r\n"); else StrBldr.Append("\u000C");
                    PageLineNo = 0;
                    DataLineNo++;
                }
                else
                {
                    StrBldr.Append(GetRowString(DataRows[DataLineNo]));
                    PageLineNo++;
                    DataLineNo++;

                    if (AutoPageBreak)
                    {
                        // PageLineNo includes header lines, so with LinesPerPageRaw at 66 and 4
                        // header lines a page holds 62 data lines.
                        if (PageLineNo == LinesPerPageRaw)
                        {
                            if (file) StrBldr.Append("\r\n\r\n"); else StrBldr.Append("\u000C");
                            PageLineNo = 0;
                        }
                    }
                }
            }
            return StrBldr.ToString();
        }

        /// <summary>
        /// Formats one row as a fixed-width line ending in CRLF and pads each column to its width;
        /// a separator fills PageWidthInChars with its character.
        /// </summary>
        private string GetRowString(RowData row)
        {
            // str stays empty, with no CRLF, when columns is null, yet callers still count that
            // row as a line.
            string str = "";
            if (row.lineSeparator)
            {
                if (string.IsNullOrEmpty(row.lineSeparatorCharacter)) row.lineSeparatorCharacter = "-";
                // "=" gives 80 '=' characters; a string of several characters is repeated 80
                // times, which makes the line longer.
                str = RepeatText(row.lineSeparatorCharacter, PageWidthInChars) + "\r\n";
                return str;
            }
            else if (row.columns == null) return str;

            foreach (ColumnData col in row.columns)
            {
                // Blank text is replaced by an empty string in the column itself, and longer text
                // is cut to exactly width characters, unlike the width − 1 used when printing.
                if (string.IsNullOrWhiteSpace(col.text)) col.text = "";
                if (col.text.Length > col.width) col.text = col.text.Substring(0, col.width);

                if (col.alignment == 0) //left
                {
                    str = str + col.text + RepeatText(" ", col.width - col.text.Length);
                }
                else if (col.alignment == 1) //center
                {
                    // Centring puts the smaller half of the padding on the left: width 10 with
                    // "abc" gives 3 spaces before and 4 after.
                    var x = RepeatText(" ", (col.width - col.text.Length) / 2);
                    str = str + x + col.text + RepeatText(" ", col.width - col.text.Length - x.Length);
                }
                else //right
                {
                    str = str + RepeatText(" ", col.width - col.text.Length) + col.text;
                }
            }
            str += ("\r\n");
            return str;
        }

        /// <summary>
        /// Concatenates str length times; a zero or negative length, such as when the text already
        /// fills its column, yields an empty string.
        /// </summary>
        private string RepeatText(string str, int length)
        {
            if (length > 0)
            {
                string strRet = "";
                for (int loop = 0; loop < length; loop++)
                {
                    strRet += str;
                }
                return strRet;
            }
            else
            {
                return "";
            }
        }
        #endregion
        #region PDF
        /// <summary>
        /// All four fonts are Helvetica: Title is 10 pt bold, SubTitle 8 pt italic, Bold 8 pt bold
        /// and Normal 8 pt; GetPdfTable picks one for each column from fontstyle.
        /// </summary>
        readonly iTextSharp.text.Font fontTitle = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.HELVETICA, 10, iTextSharp.text.Font.BOLD);
        readonly iTextSharp.text.Font fontSubTitle = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.HELVETICA, 8, iTextSharp.text.Font.ITALIC);
        readonly iTextSharp.text.Font fontBold = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.HELVETICA, 8, iTextSharp.text.Font.BOLD);
        readonly iTextSharp.text.Font fontNormal = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.HELVETICA, 8, iTextSharp.text.Font.NORMAL);
        /// <summary>
        /// Base font for the footers drawn directly onto the page, WinAnsi-encoded and not
        /// embedded.
        /// </summary>
        iTextSharp.text.pdf.BaseFont fontFooter = iTextSharp.text.pdf.BaseFont.CreateFont(iTextSharp.text.pdf.BaseFont.HELVETICA, iTextSharp.text.pdf.BaseFont.WINANSI, false);

        /// <summary>
        /// Writes the rows to an A4 PDF in the temp folder and returns its path, or logs and
        /// returns an empty string if an exception occurs inside the try. Each row becomes its own
        /// full-width table, and iTextSharp moves content to a new page when one fills; the code
        /// starts pages itself only at pageBreak rows.
        /// </summary>
        private string GetPdf()
        {
            var FilePath = System.IO.Path.Combine(EnVar.AppTempPath, DocumentName + "_" + Functions.RandomString(5) + ".pdf");
            // A4 with 18 pt left and right margins and 36 pt top and bottom margins; tables are
            // drawn doc.PageSize.Width − 72 wide, about 523 pt.
            iTextSharp.text.Document doc = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4, 18f, 18f, 36, 36);
            iTextSharp.text.pdf.PdfWriter writer = iTextSharp.text.pdf.PdfWriter.GetInstance(doc, new FileStream(FilePath, System.IO.FileMode.Create));
            doc.Open();
            try
            {
                // These locals hide the fields of the same names, so PDF output starts at the
                // first row and page 1 and leaves the printer and text counters untouched.
                int DataLineNo = 0;
                int PageLineNo = 0;
                int PageNo = 1;
                foreach (RowData row in DataRows)
                {
                    // Header and table-header rows are added at the start and after each pageBreak
                    // row; pages that iTextSharp starts on overflow get none.
                    if (PageLineNo == 0)
                    {
                        if (HeaderRows != null && HeaderRows.Count > 0)
                        {
                            int c = 0;
                            foreach (var hrow in HeaderRows)
                            {
                                if (hrow.lineSeparator)
                                {
                                    doc.Add(GetPdfLineTable(hrow.lineSeparatorCharacter, doc.PageSize.Width - 72));
                                }
                                else
                                {
                                    if (c == 0)
                                        doc.Add(GetPdfTable(hrow, doc.PageSize.Width - 72));
                                                                            else
                                        doc.Add(GetPdfTable(hrow, doc.PageSize.Width - 72));
                                    c++;
                                }
                            }
                        }
                        // TableHeaderRows are written here whether or not PrintTableHeaders is
                        // set.
                        if (TableHeaderRows != null && TableHeaderRows.Count > 0)
                        {
                            foreach (var hrow in TableHeaderRows)
                            {
                                if (hrow.lineSeparator)
                                {
                                    doc.Add(GetPdfLineTable(hrow.lineSeparatorCharacter, doc.PageSize.Width - 72));
                                    continue;
                                }
                                doc.Add(GetPdfTable(hrow, doc.PageSize.Width - 72));
                            }
                        }
                    }

                    if (row.lineSeparator)
                    {
                        doc.Add(GetPdfLineTable(row.lineSeparatorCharacter, doc.PageSize.Width - 72));
                    }
                    else if (row.pageBreak)
                    {
                        // The footer is written before NewPage so it lands on the page being
                        // closed, at x = 2 × LeftMargin (36 pt) and y = BottomMargin (36 pt),
                        // measured from the bottom-left corner.
                        if (PrintPageNo)
                        {
                            AddPdfFooter(writer, "PAGE NO. " + PageNo.ToString(), doc.LeftMargin * 2, doc.BottomMargin, fontFooter, 8, new iTextSharp.text.BaseColor(50, 50, 50));
                            // A second, lighter footer text goes near the right edge, 185 pt in
                            // from the page width.
                            AddPdfFooter(writer, "GENERATED WITH RUNTIME PAYROLL", doc.PageSize.Width - 185, doc.BottomMargin, fontFooter, 8, new iTextSharp.text.BaseColor(150, 150, 150));
                        }
                        PageNo++;
                        PageLineNo = 0;
                        doc.NewPage();
                    }
                    else
                    {
                        doc.Add(GetPdfTable(row, doc.PageSize.Width - 72));
                        PageLineNo++;
                    }

                    // last row
                    if (DataLineNo == DataRows.Count - 1 && PrintPageNo && !row.pageBreak)
                    {
                        // The final page gets its footer here unless the last row was a pageBreak,
                        // which already wrote one before NewPage.
                        AddPdfFooter(writer, "PAGE NO. " + PageNo.ToString(), doc.LeftMargin * 2, doc.BottomMargin, fontFooter, 8, new iTextSharp.text.BaseColor(50, 50, 50));
                        AddPdfFooter(writer, "GENERATED WITH RUNTIME PAYROLL", doc.PageSize.Width - 185, doc.BottomMargin, fontFooter, 8, new iTextSharp.text.BaseColor(150, 150, 150));
                    }
                    DataLineNo++;
                }
                // Close flushes the document to the file; it is reached only when no exception
                // occurred.
                doc.Close();
                return FilePath;
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "ReportPrinter | GetPdf | " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Builds a borderless one-row table with one cell per column. SetWidths with a locked
        /// TotalWidth treats the widths as proportions, so widths 20, 60 and 20 across 523 pt
        /// become about 105, 314 and 105 pt.
        /// </summary>
        private iTextSharp.text.pdf.PdfPTable GetPdfTable(RowData row, float totalWidth)
        {
            float[] columnWidths = new float[row.columns.Count];
            for (int i = 0; i < row.columns.Count; i++)
            {
                columnWidths[i] = (float)row.columns[i].width;
            }
            iTextSharp.text.pdf.PdfPTable tbl = new iTextSharp.text.pdf.PdfPTable(row.columns.Count);
            tbl.SetWidths(columnWidths);
            tbl.TotalWidth = totalWidth;
            tbl.LockedWidth = true;
            tbl.SpacingBefore = 0f;
            for (int i = 0; i < row.columns.Count; i++)
            {
                iTextSharp.text.Font font = row.columns[i].fontstyle == FontStyle.Title ? fontTitle
                    : row.columns[i].fontstyle == FontStyle.SubTitle ? fontSubTitle
                    : row.columns[i].fontstyle == FontStyle.Bold ? fontBold : fontNormal;
                iTextSharp.text.pdf.PdfPCell cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(row.columns[i].text, font));
                // alignment is passed through as iTextSharp's alignment constant, where 0, 1 and 2
                // mean left, centre and right.
                cell.HorizontalAlignment = row.columns[i].alignment;
                cell.VerticalAlignment = iTextSharp.text.Element.ALIGN_BOTTOM;
                // Leading is 1.3 × the font size with no fixed part.
                cell.SetLeading(0f, 1.3f);
                cell.PaddingTop = 2f;
                cell.PaddingBottom = 5f;
                cell.Border = iTextSharp.text.Rectangle.NO_BORDER;
                tbl.AddCell(cell);
            }
            return tbl;
        }

        /// <summary>
        /// Returns a one-cell table 1 pt high whose bottom border is the rule: 0.5 pt for '-', 1 pt
        /// for '=' and none otherwise. A whitespace separator also gets 5 pt of space before it,
        /// which leaves a blank gap.
        /// </summary>
        private iTextSharp.text.pdf.PdfPTable GetPdfLineTable(string sepChar, float totalWidth)
        {
            float[] columnWidths = new float[1] { 1.0f };
            iTextSharp.text.pdf.PdfPTable tbl = new iTextSharp.text.pdf.PdfPTable(1);
            tbl.SetWidths(columnWidths);
            tbl.TotalWidth = totalWidth;
            tbl.LockedWidth = true;
            iTextSharp.text.pdf.PdfPCell cell = new iTextSharp.text.pdf.PdfPCell(new iTextSharp.text.Phrase(""));
            cell.Border = iTextSharp.text.pdf.PdfPCell.NO_BORDER;
            cell.BorderWidthBottom = sepChar == "-" ? 0.5f : sepChar == "=" ? 1.0f : 0f;
            cell.FixedHeight = 1f;
            cell.PaddingBottom = 0f;
            cell.PaddingTop = 0f;
            tbl.SpacingBefore = string.IsNullOrWhiteSpace(sepChar) ? 5f : 0f;
            tbl.AddCell(cell);
            return tbl;
        }

        /// <summary>
        /// Writes text directly onto the current page's content layer at absolute coordinates from
        /// the bottom-left, outside the document flow, so it neither moves the tables nor is moved
        /// by them.
        /// </summary>
        private void AddPdfFooter(iTextSharp.text.pdf.PdfWriter pWriter, string footerText, float xPos, float yPos, iTextSharp.text.pdf.BaseFont font, float fontSize, iTextSharp.text.BaseColor color)
        {
            iTextSharp.text.pdf.PdfContentByte cb = pWriter.DirectContent;

            cb.BeginText();
            cb.SetTextMatrix(xPos, yPos);
            cb.SetFontAndSize(font, fontSize);
            cb.SetColorFill(color);
            cb.ShowText(footerText);
            cb.EndText();
        }
        #endregion
        #region EXCEL
        /// <summary>
        /// Writes header, table-header and data rows one after another into a single sheet with no
        /// pagination, and returns the saved path, or logs the failure and returns an empty string.
        /// Every cell holds the column text as a string.
        /// </summary>
        private string GetExcel()
        {
            string FilePath;
            try
            {
                // HSSF is NPOI's model for the binary .xls format, which matches the file
                // extension used below.
                NPOI.HSSF.UserModel.HSSFWorkbook hssfworkbook = new NPOI.HSSF.UserModel.HSSFWorkbook();
                NPOI.SS.UserModel.ISheet sheet = hssfworkbook.CreateSheet("Report");

                //Styling
                NPOI.SS.UserModel.ICellStyle cellStyle = hssfworkbook.CreateCellStyle();
                cellStyle.DataFormat = hssfworkbook.CreateDataFormat().GetFormat("#,##0.00");

                if (HeaderRows != null && HeaderRows.Count > 0)
                {
                    foreach (var row in HeaderRows)
                    {
                        ExcelRow(sheet, row);
                        ExcelRowNo++;
                    }
                }
                if (PrintTableHeaders && TableHeaderRows != null && TableHeaderRows.Count > 0)
                {
                    foreach (var row in TableHeaderRows)
                    {
                        ExcelRow(sheet, row);
                        ExcelRowNo++;
                    }
                }
                if (DataRows != null && DataRows.Count > 0)
                {
                    foreach (var row in DataRows)
                    {
                        ExcelRow(sheet, row);
                        ExcelRowNo++;
                    }
                    // Auto-sizes columns 1 up to the first data row's column count minus one;
                    // column 0 keeps its default width.
                    for (int i = 1; i < DataRows[0].columns.Count; i++)
                    {
                        sheet.AutoSizeColumn(i);
                    }
                }

                string fileName = DocumentName + "_" + Functions.RandomString(10) + ".xls";

                FilePath = System.IO.Path.Combine(EnVar.AppTempPath, fileName);
                System.IO.FileStream file = new System.IO.FileStream(FilePath, System.IO.FileMode.Create);
                hssfworkbook.Write(file);
                file.Close();
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "ReportPrinter | GetExcel | " + ex.Message);
                FilePath = "";
            }
            return FilePath;
        }

        /// <summary>
        /// Writes one row at ExcelRowNo, with one cell per column starting at column 0. For a
        /// separator it decrements ExcelRowNo so the caller's increment cancels out, which puts
        /// data, separator, data into sheet rows 0 and 1. A row with null or empty columns creates
        /// nothing but still uses up a row number, leaving a blank row.
        /// </summary>
        private void ExcelRow(NPOI.SS.UserModel.ISheet sheet, RowData row)
        {
            if (row.lineSeparator)
            {
                ExcelRowNo -= 1;
                return;
            }

            int i = 0;
            if (row.columns != null && row.columns.Count > 0)
            {
                sheet.CreateRow(ExcelRowNo);
                foreach (var col in row.columns)
                {
                    sheet.GetRow(ExcelRowNo).CreateCell(i).SetCellValue(col.text);
                    i++;
                }
            }
        }
        #endregion
    }

    public class SalarySlips
    {
        public static string GetFilePath(DataGrid grid, string fileName)
        {
            return "";
        }
    }
}
