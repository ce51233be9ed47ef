// Stand-in for ToastNotifications' Notifier. The constructor only keeps the configure action; it runs at
// the first message, as in the original. No field or signature of Notifier names a WPF type, so the class
// loads where WPF is absent (the program builds one in a static field before any window exists).
using System;

namespace ToastNotifications
{
    public class Notifier
    {
        private readonly Action<NotifierConfiguration> configure;
        private readonly object sync = new object();
        private object display;   // a ToastDisplay, made at the first message

        public Notifier(Action<NotifierConfiguration> configureAction)
        {
            configure = configureAction;
        }

        internal void Notify(string message, MessageKind kind)
        {
            ToastDisplay toasts;
            lock (sync)
            {
                if (display == null) display = new ToastDisplay(configure);
                toasts = (ToastDisplay)display;
            }
            toasts.Show(message, kind);
        }
    }

    internal enum MessageKind
    {
        Success,
        Error,
        Warning,
        Information
    }
}
