using System.Reflection;
using System.Windows;

namespace tortario.windows
{
    /// <summary>
    /// Shows the program name and version.
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            tblkVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
