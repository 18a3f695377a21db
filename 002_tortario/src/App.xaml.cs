using System.Windows;

namespace tortario
{
    /// <summary>
    /// Interaction logic for App.xaml: starts MainWindow and holds the shared styles and brushes.
    /// </summary>
    public partial class App : Application
    {
    }
}
