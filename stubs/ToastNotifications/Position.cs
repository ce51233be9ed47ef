// Stand-in for ToastNotifications.Position: the parent window, corner and offsets where toasts are stacked.
using System.Windows;

namespace ToastNotifications.Position
{
    public enum Corner
    {
        TopRight,
        TopLeft,
        BottomRight,
        BottomLeft
    }

    public class WindowPositionProvider
    {
        public WindowPositionProvider(Window parentWindow, Corner corner, double offsetX, double offsetY)
        {
            ParentWindow = parentWindow;
            Corner = corner;
            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        internal Window ParentWindow { get; }
        internal Corner Corner { get; }
        internal double OffsetX { get; }
        internal double OffsetY { get; }
    }
}
