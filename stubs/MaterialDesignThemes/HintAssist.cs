// Stand-in for MaterialDesignThemes' HintAssist: the attached Hint, shown as a grey placeholder
// over an empty TextBox or a ComboBox with nothing chosen.
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
            "Hint", typeof(object), typeof(HintAssist), new PropertyMetadata(null, OnHintChanged));

        public static object GetHint(DependencyObject element)
        {
            return element.GetValue(HintProperty);
        }

        public static void SetHint(DependencyObject element, object value)
        {
            element.SetValue(HintProperty, value);
        }

        private static void OnHintChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Control control)) return;
            if (e.OldValue == null)
            {
                control.Loaded += (s, a) => Refresh(control);
                control.Unloaded += (s, a) => RemoveAdorner(control);
                if (control is TextBox textBox) textBox.TextChanged += (s, a) => Refresh(control);
                if (control is ComboBox comboBox) comboBox.SelectionChanged += (s, a) => Refresh(control);
            }
            if (control.IsLoaded) Refresh(control);
        }

        private static void Refresh(Control control)
        {
            var layer = AdornerLayer.GetAdornerLayer(control);
            if (layer == null) return;
            var shown = layer.GetAdorners(control)?.OfType<HintAdorner>().FirstOrDefault();
            // Only a TextBox or ComboBox can count as empty, so other controls never show the
            // hint. MaterialDesignThemes styles also show it on PasswordBox and DatePicker.
            bool empty = control is TextBox textBox ? string.IsNullOrEmpty(textBox.Text)
                : control is ComboBox comboBox && comboBox.SelectedItem == null && string.IsNullOrEmpty(comboBox.Text);
            if (empty && GetHint(control) != null)
            {
                if (shown == null) layer.Add(new HintAdorner(control));
                else shown.InvalidateVisual();
            }
            else if (shown != null) layer.Remove(shown);
        }

        private static void RemoveAdorner(Control control)
        {
            var layer = AdornerLayer.GetAdornerLayer(control);
            var shown = layer?.GetAdorners(control)?.OfType<HintAdorner>().FirstOrDefault();
            if (shown != null) layer.Remove(shown);
        }

        private class HintAdorner : Adorner
        {
            public HintAdorner(Control control) : base(control)
            {
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                var control = (Control)AdornedElement;
                // The hint is drawn as grey ToString text, unlike MaterialDesignThemes, which
                // presents Hint as content that may be any element.
                var text = new FormattedText(GetHint(control).ToString(), CultureInfo.CurrentCulture, control.FlowDirection,
                    new Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch),
                    control.FontSize, Brushes.Gray, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                double x = control.BorderThickness.Left + control.Padding.Left + 3;
                double y = (control.ActualHeight - text.Height) / 2;
                drawingContext.DrawText(text, new Point(x, y));
            }
        }
    }
}
