/*
 * A WPF window that shows a debug string: setting DebugMessage stores the value in the backing
 * field and copies it into the tblkMessage text block, so the property and the display stay in
 * step.
 */
using System.Windows;
using System.Windows.Controls;

namespace tortario.windows
{
    /// <summary>
    /// TextDebugWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class TextDebugWindow : Window
    {

        private string debugMessage;

        public string DebugMessage
        {
            get { return debugMessage; }
            set { SetDebugMessage(value);  }
        }

        public TextDebugWindow()
        {
            InitializeComponent();
        }

        private void SetDebugMessage(string value)
        {
            debugMessage = value;
            tblkMessage.Text = value;
        }
    }
}
