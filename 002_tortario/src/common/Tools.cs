using System.Windows;

namespace tortario.common
{
    public static class Tools
    {
        /// <summary>
        /// The window's position and size on screen.
        /// </summary>
        public static Rect WindowRect(Window window)
        {
            return new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight);
        }
    }
}
