using System.Windows;
using System.Windows.Controls;

namespace tortario.windows
{
    /// <summary>
    /// Plain window showing one tool panel as its content.
    /// </summary>
    public partial class HostToolWindow : Window
    {
        public HostToolWindow()
        {
            InitializeComponent();
        }

        public void LoadUserControl(UserControl control)
        {
            this.Content = control;
        }
    }
}
