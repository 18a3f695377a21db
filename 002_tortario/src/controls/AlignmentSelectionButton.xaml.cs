/*
 * A WPF user control that shows a popup of alignment choices and reports the picked one. The main
 * button toggles the popup and a close button hides it. Each choice handler first stores its
 * AlignmentMode in the mode field and then raises AlignmentModeUpdated, which hands that mode to
 * subscribers in an AlignmentModeEventArgs. The choice handlers do not close the popup themselves.
 */
using System.Windows;
using System.Windows.Controls;

namespace tortario.controls
{
    /// <summary>
    /// AlignmentSelectionButton.xaml の相互作用ロジック
    /// </summary>
    public partial class AlignmentSelectionButton : UserControl
    {
        public event AlignmentModeUpdatedHandler AlignmentModeUpdated;
        public delegate void AlignmentModeUpdatedHandler(object sender, AlignmentModeEventArgs e);

        /// <summary>
        /// Most recent choice; every handler that raises the event sets it first, so the event
        /// carries the button just pressed.
        /// </summary>
        private AlignmentMode mode;

        public AlignmentSelectionButton()
        {
            InitializeComponent();
        }

        private void btnSelectAlignment_Click(object sender, RoutedEventArgs e)
        {
            // Inverting IsOpen lets a second click on the same button close an open popup.
            popupSelectAlignment.IsOpen = !(popupSelectAlignment.IsOpen);
        }

        private void btnPopupClose_Click(object sender, RoutedEventArgs e)
        {
            popupSelectAlignment.IsOpen = false;
        }

        private void btnLeft_Click(object sender, RoutedEventArgs e)
        {
            mode = AlignmentMode.Left;
            RaiseAlignmentModeUpdated();
        }

        private void btnRight_Click(object sender, RoutedEventArgs e)
        {
            mode = AlignmentMode.Right;
            RaiseAlignmentModeUpdated();
        }

        private void btnCenterX_Click(object sender, RoutedEventArgs e)
        {
            mode = AlignmentMode.CenterX;
            RaiseAlignmentModeUpdated();
        }

        private void btnCenterTop_Click(object sender, RoutedEventArgs e)
        {
            mode = AlignmentMode.Top;
            RaiseAlignmentModeUpdated();
        }

        private void btnCenterBottom_Click(object sender, RoutedEventArgs e)
        {
            mode = AlignmentMode.Bottom;
            RaiseAlignmentModeUpdated();
        }

        private void btnCenterY_Click(object sender, RoutedEventArgs e)
        {
            mode = AlignmentMode.CenterY;
            RaiseAlignmentModeUpdated();
        }

        private void RaiseAlignmentModeUpdated()
        {
            // Skips raising when nothing is subscribed, since invoking a null delegate would
            // throw.
            if(AlignmentModeUpdated != null)
            {
                AlignmentModeUpdated(this, new AlignmentModeEventArgs(mode));
            }
        }

    }
}
