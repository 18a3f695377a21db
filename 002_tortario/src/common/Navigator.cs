namespace tortario.common
{
    /// <summary>
    /// Lets panels ask the main window to open or show something.
    /// </summary>
    public static class Navigator
    {
        public static MainWindow MainView { get; set; }

        public static void Navigate(NavigationCommand command)
        {
            MainView.Navigate(command);
        }
    }
}
