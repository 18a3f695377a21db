using System.Windows;

namespace tortario.windows
{
    /// <summary>
    /// Asks whether to register. RegisterRequested is true only after the Register button.
    /// </summary>
    public partial class RegistrationWindow : Window
    {
        public bool RegisterRequested { get; private set; }

        public RegistrationWindow()
        {
            InitializeComponent();
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            RegisterRequested = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
