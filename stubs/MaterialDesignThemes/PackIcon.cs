// Stand-in for MaterialDesignThemes' PackIcon: draws a plain Unicode symbol for its Kind, sized to the element.
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Only two kinds exist, each drawn as a font glyph, whereas MaterialDesignThemes defines
    /// thousands of kinds drawn as vector paths.
    /// </summary>
    public enum PackIconKind
    {
        ContentSave,
        InformationOutline
    }

    public class PackIcon : FrameworkElement
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            "Kind", typeof(PackIconKind), typeof(PackIcon),
            new FrameworkPropertyMetadata(PackIconKind.ContentSave, FrameworkPropertyMetadataOptions.AffectsRender));

        public PackIconKind Kind
        {
            get { return (PackIconKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }

        private static string Symbol(PackIconKind kind)
        {
            switch (kind)
            {
                case PackIconKind.ContentSave: return "\U0001F4BE";         // floppy disk
                case PackIconKind.InformationOutline: return "\u24D8";      // circled small i
                default: return "?";
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(16, 16);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double size = System.Math.Min(ActualWidth, ActualHeight);
            if (size <= 0) return;
            var brush = TextElement.GetForeground(this) ?? Brushes.Black;
            var text = new FormattedText(Symbol(Kind), CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI Symbol"), size * 0.85, brush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));
            drawingContext.DrawText(text, new Point((ActualWidth - text.Width) / 2, (ActualHeight - text.Height) / 2));
        }
    }
}
