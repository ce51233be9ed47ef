// Stand-in for ToastNotifications' display: each message is a small borderless, topmost window without a
// taskbar button, stacked at the configured corner of the parent window, closed after the configured
// lifetime; past the configured count the oldest is closed first.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ToastNotifications.Position;

namespace ToastNotifications
{
    internal class ToastDisplay
    {
        private readonly NotifierConfiguration config = new NotifierConfiguration();
        private readonly Dispatcher dispatcher;
        private readonly List<Window> toasts = new List<Window>();   // oldest first

        public ToastDisplay(Action<NotifierConfiguration> configure)
        {
            // The configure action reads the application's windows: run it on the application's thread.
            var app = Application.Current;
            if (app != null && !app.Dispatcher.CheckAccess()) app.Dispatcher.Invoke(() => configure(config));
            else configure(config);
            dispatcher = config.Dispatcher ?? Application.Current.Dispatcher;
        }

        public void Show(string message, MessageKind kind)
        {
            dispatcher.BeginInvoke(new Action(() => ShowToast(message, kind)));
        }

        private void ShowToast(string message, MessageKind kind)
        {
            var lifetime = config.LifetimeSupervisor;
            if (lifetime != null)
                while (toasts.Count > 0 && toasts.Count >= lifetime.MaximumNotificationCount.Count) Remove(toasts[0]);

            // Each toast is its own window here, whereas ToastNotifications places all its
            // notifications in one shared transparent window.
            var toast = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                Topmost = true,
                ShowInTaskbar = false,
                ShowActivated = false,
                SizeToContent = SizeToContent.WidthAndHeight,
                MaxWidth = 350,
                Background = new SolidColorBrush(KindColour(kind)),
                Content = new TextBlock
                {
                    Text = message,
                    Foreground = Brushes.White,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(12, 8, 12, 8)
                }
            };
            toast.MouseLeftButtonUp += (s, e) => Remove(toast);
            toasts.Add(toast);
            toast.Show();
            Arrange();

            if (lifetime != null)
            {
                var timer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher) { Interval = lifetime.NotificationLifetime };
                timer.Tick += (s, e) => { timer.Stop(); Remove(toast); };
                timer.Start();
            }
        }

        private void Remove(Window toast)
        {
            if (!toasts.Remove(toast)) return;
            toast.Close();
            Arrange();
        }

        // Stacks the toasts from the configured corner, the newest nearest to it.
        private void Arrange()
        {
            // Positions are worked out only when a toast is shown or removed, so toasts do not
            // follow a parent window that moves or resizes, unlike ToastNotifications, whose
            // window position provider tracks the parent.
            var position = config.PositionProvider;
            Window parent = position?.ParentWindow;
            Rect area = parent != null && parent.IsVisible && parent.WindowState == WindowState.Normal
                ? new Rect(parent.Left, parent.Top, parent.ActualWidth, parent.ActualHeight)
                : SystemParameters.WorkArea;
            Corner corner = position?.Corner ?? Corner.BottomRight;
            double offsetX = position?.OffsetX ?? 0, offsetY = position?.OffsetY ?? 0;
            bool right = corner == Corner.TopRight || corner == Corner.BottomRight;
            bool bottom = corner == Corner.BottomLeft || corner == Corner.BottomRight;

            double stacked = 0;
            for (int i = toasts.Count - 1; i >= 0; i--)
            {
                var toast = toasts[i];
                toast.UpdateLayout();
                toast.Left = right ? area.Right - offsetX - toast.ActualWidth : area.Left + offsetX;
                toast.Top = bottom ? area.Bottom - offsetY - stacked - toast.ActualHeight : area.Top + offsetY + stacked;
                stacked += toast.ActualHeight + 5;
            }
        }

        private static Color KindColour(MessageKind kind)
        {
            switch (kind)
            {
                case MessageKind.Success: return Color.FromRgb(46, 125, 50);
                case MessageKind.Error: return Color.FromRgb(198, 40, 40);
                case MessageKind.Warning: return Color.FromRgb(239, 108, 0);
                default: return Color.FromRgb(21, 101, 192);
            }
        }
    }
}
