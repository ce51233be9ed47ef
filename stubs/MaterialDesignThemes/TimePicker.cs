// Stand-in for MaterialDesignThemes' TimePicker: a text box where the user types a time (e.g. 09:30,
// 9:30 PM; Up/Down step it by 15 minutes). SelectedTime is today's date at that time, or null while
// the text is empty or not a time; SelectedTimeChanged is raised on each change.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// A plain TextBox with no clock popup, unlike MaterialDesignThemes' TimePicker, which is a
    /// separate control with a button that opens a clock.
    /// </summary>
    public class TimePicker : TextBox
    {
        private static readonly string[] Formats = { "H:mm", "HH:mm", "H.mm", "HHmm", "h:mm tt", "h:mmtt", "h tt", "htt", "H" };
        private bool updatingText;

        public static readonly DependencyProperty SelectedTimeProperty = DependencyProperty.Register(
            "SelectedTime", typeof(DateTime?), typeof(TimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedTimeChanged));

        public static readonly RoutedEvent SelectedTimeChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedTimeChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<DateTime?>), typeof(TimePicker));

        public TimePicker()
        {
            ToolTip = "Type a time, e.g. 09:30 or 9:30 PM";
        }

        public DateTime? SelectedTime
        {
            get { return (DateTime?)GetValue(SelectedTimeProperty); }
            set { SetValue(SelectedTimeProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<DateTime?> SelectedTimeChanged
        {
            add { AddHandler(SelectedTimeChangedEvent, value); }
            remove { RemoveHandler(SelectedTimeChangedEvent, value); }
        }

        private static void OnSelectedTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (TimePicker)d;
            var time = (DateTime?)e.NewValue;
            if (!picker.updatingText)
            {
                picker.updatingText = true;
                // Always written as 24-hour HH:mm, whereas MaterialDesignThemes shows 12-hour text
                // unless Is24Hours is set.
                picker.Text = time.HasValue ? time.Value.ToString("HH:mm", CultureInfo.InvariantCulture) : "";
                picker.updatingText = false;
            }
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<DateTime?>((DateTime?)e.OldValue, time, SelectedTimeChangedEvent));
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (updatingText) return;
            updatingText = true;
            DateTime parsed;
            SelectedTime = DateTime.TryParseExact(Text.Trim(), Formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed)
                ? DateTime.Today + parsed.TimeOfDay
                : (DateTime?)null;
            updatingText = false;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                DateTime time = SelectedTime ?? DateTime.Today.AddHours(DateTime.Now.Hour);
                DateTime next = time.AddMinutes(e.Key == Key.Up ? 15 : -15);
                SelectedTime = DateTime.Today + next.TimeOfDay;
                CaretIndex = Text.Length;
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
