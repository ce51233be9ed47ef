// Stand-in for ToastNotifications.Messages: the ShowSuccess/ShowError/ShowWarning/ShowInformation extensions.
namespace ToastNotifications.Messages
{
    public static class SuccessExtensions
    {
        public static void ShowSuccess(this Notifier notifier, string message)
        {
            notifier.Notify(message, MessageKind.Success);
        }
    }

    public static class ErrorExtensions
    {
        public static void ShowError(this Notifier notifier, string message)
        {
            notifier.Notify(message, MessageKind.Error);
        }
    }

    public static class WarningExtensions
    {
        public static void ShowWarning(this Notifier notifier, string message)
        {
            notifier.Notify(message, MessageKind.Warning);
        }
    }

    public static class InformationExtensions
    {
        public static void ShowInformation(this Notifier notifier, string message)
        {
            notifier.Notify(message, MessageKind.Information);
        }
    }
}
