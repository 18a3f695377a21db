/*
 * A WPF user control that shows a header, a message and an elapsed-seconds readout. Each public
 * property keeps its value in a backing field and, through a private setter, copies it into the
 * matching text block declared in the XAML. This keeps the fields and the shown text in step.
 */
using System.Windows;
using System.Windows.Controls;

namespace tortario.controls {
    /// <summary>
    /// ProgressPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class ProgressPanel : UserControl {
        /// <summary>
        /// Written only by SetRuntimeSeconds, so the stored number and the readout never diverge.
        /// </summary>
        private int runtimeSeconds;
        public int RuntimeSeconds {
            get { return runtimeSeconds; }
            set {
                SetRuntimeSeconds( value );
            }
        }

        private string headerText;
        public string HeaderText {
            get { return headerText; }
            set {
                SetHeaderText( value );
            }
        }

        private string messageText;
        public string MessageText {
            get { return messageText; }
            set {
                SetMessageText( value );
            }
        }

        public ProgressPanel() {
            InitializeComponent();
        }

        private void SetHeaderText( string value ) {
            this.headerText = value;
            textHeader.Text = value;
        }

        private void SetMessageText( string value ) {
            this.messageText = value;
            textMessage.Text = value;
        }

        private void SetRuntimeSeconds( int value ) {
            this.runtimeSeconds = value;

            // Zero or negative values blank the readout instead of showing "0s"; for example 42
            // displays "42s".
            if ( value > 0 ) {
                textRunningTime.Text = runtimeSeconds.ToString() + "s";
            }
            else {
                textRunningTime.Text = "";
            }
        }
    }
}
