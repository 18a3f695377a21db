/*
 * Shows a popup of preset camera views and turns each button click into an OrientationSelected
 * event carrying two rotation angles in radians. The popup's open state is the only state: the
 * select-view button toggles it and the close button clears it. The preset buttons do not touch
 * it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace tortario.controls
{
    /// <summary>
    /// CameraOrientationButton.xaml の相互作用ロジック
    /// </summary>
    public partial class CameraOrientationButton : UserControl
    {
        public CameraOrientationButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Listeners receive the two angles through OrientationSelectedEventArgs, in the order
        /// rotationX, rotationY.
        /// </summary>
        public delegate void OrientationSelectedHandler(object sender, OrientationSelectedEventArgs e);
        public event OrientationSelectedHandler OrientationSelected;

        private void btnSelectView_Click(object sender, RoutedEventArgs e)
        {
            this.ToggleViewSelector();
        }
        /// <summary>
        /// Flips the current state, so a second click on the select-view button closes a popup the
        /// first click opened.
        /// </summary>
        private void ToggleViewSelector()
        {
            this.popupSelectView.IsOpen = !this.popupSelectView.IsOpen;
        }

        private void RaiseOrientationSelected(float rotationX, float rotationY)
        {
            // The null-conditional call makes a click with no subscribers do nothing instead of
            // throwing.
            OrientationSelected?.Invoke(this, new OrientationSelectedEventArgs(rotationX, rotationY));
        }

        private void btnPopupClose_Click(object sender, RoutedEventArgs e)
        {
            this.popupSelectView.IsOpen = false;
        }

        /// <summary>
        /// Every preset passes radians as floats; this one is π/2 on both axes, about 1.5708 each.
        /// </summary>
        private void btnCenterTop_Click(object sender, RoutedEventArgs e)
        {
            float rotationX = (float)(Math.PI / 2);
            float rotationY = (float)(Math.PI / 2);
            RaiseOrientationSelected(rotationX, rotationY);
        }

        private void btnIsoRight_Click(object sender, RoutedEventArgs e)
        {
            // Degrees are converted as d·π/180, so 135° gives 3π/4 ≈ 2.356 and 45° gives π/4 ≈
            // 0.785.
            float rotationX = (float)(135 * Math.PI / 180);
            float rotationY = (float)(45 * Math.PI / 180);
            RaiseOrientationSelected(rotationX, rotationY);
        }

        private void btnFront_Click(object sender, RoutedEventArgs e)
        {
            float rotationX = (float)(Math.PI / 2);
            float rotationY = 0;
            RaiseOrientationSelected(rotationX, rotationY);
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Differs from the front preset only in the sign of rotationX.
            float rotationX = (float)(-Math.PI / 2);
            float rotationY = 0;
            RaiseOrientationSelected(rotationX, rotationY);
        }

        private void btnCenterBottom_Click(object sender, RoutedEventArgs e)
        {
            float rotationX = (float)(Math.PI / 2);
            // Same rotationX as the top preset, with rotationY negated to −π/2.
            float rotationY = (float)(-Math.PI / 2);
            RaiseOrientationSelected(rotationX, rotationY);
        }

        private void btnIsoLeft_Click(object sender, RoutedEventArgs e)
        {
            float rotationX = (float)(45 * Math.PI / 180);
            float rotationY = (float)(45 * Math.PI / 180);
            RaiseOrientationSelected(rotationX, rotationY);
        }

        private void btnRight_Click(object sender, RoutedEventArgs e)
        {
            // Uses half a turn around X, which equals 180°.
            float rotationX = (float)(Math.PI);
            float rotationY = 0;
            RaiseOrientationSelected(rotationX, rotationY);
        }

        private void btnLeft_Click(object sender, RoutedEventArgs e)
        {
            // Both angles zero, so this preset sends the untransformed (0, 0) pair.
            float rotationX = 0;
            float rotationY = 0;
            RaiseOrientationSelected(rotationX, rotationY);
        }

    }
}
