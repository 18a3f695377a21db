/*
 * Lets the user choose how a plane is underlaid: none, previous, next, or a specific plane by
 * order index. The choice is made in a popup that holds four radio buttons and a combo box of
 * plane numbers. The host sets PlaneCount first, which rebuilds the combo list, and then sets
 * OrderIndex and Mode, which push the stored values into the combo selection and the radio
 * buttons. Clicking the button toggles the popup. Apply reads the controls back and raises
 * PlaneUnderlayModeUpdated, while Cancel only closes the popup. Apply does not write the choice
 * back into the Mode or OrderIndex fields, so the host sees it only through the event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace tortario.controls
{
    public partial class PlaneUnderlaySelectionButton : UserControl
    {

        public delegate void PlaneUnderlayModeUpdatedHandler(object sender, PlaneUnderlayModeEventArgs e);

        /// <summary>
        /// Zero-based order of the chosen plane; LoadDefaults sets it to -1 without touching the
        /// combo, so the combo starts with no selection.
        /// </summary>
        private int orderIndex;
        private int planeCount;
        private int planeOrderIndex;
        private PlaneUnderlayMode mode;




        public int OrderIndex
        {
            get { return orderIndex; }
            set { SetOrderIndex(value); }
        }
        public int PlaneCount
        {
            get { return planeCount; }
            set { SetPlaneCount(value); }
        }

        public int PlaneOrderIndex
        {
            get { return planeOrderIndex; }
            set { SetPlaneOrderIndex(value); }
        }

        public PlaneUnderlayMode Mode
        {
            get { return mode; }
            set { SetMode(value); }
        }

        public event PlaneUnderlayModeUpdatedHandler PlaneUnderlayModeUpdated;

        public PlaneUnderlaySelectionButton()
        {
            InitializeComponent();
            LoadDefaults();
        }
        private void LoadDefaults()
        {
            mode = PlaneUnderlayMode.None;
            orderIndex = -1;
        }
        /// <summary>
        /// The value is applied at once against the current planeCount, so PlaneCount must be set
        /// first or the selection is skipped.
        /// </summary>
        private void SetOrderIndex(int value)
        {
            orderIndex = value;
            ApplyOrderIndex(orderIndex);
        }
        private void SetPlaneOrderIndex(int value)
        {
            planeOrderIndex = value;
        }
        private void SetPlaneCount(int value)
        {
            planeCount = value;
            RefreshPlanes();
        }
        /// <summary>
        /// Items run from highest to lowest: with planeCount 3 the combo shows "3", "2", "1", so
        /// item k names plane planeCount - k. Clearing drops any selection, so OrderIndex has to be
        /// applied again after the count changes.
        /// </summary>
        private void RefreshPlanes()
        {
            cboPlanes.Items.Clear();

            for (int i = planeCount; i > 0; --i)
            {
                cboPlanes.Items.Add(i.ToString());
            }
        }
        private void SetMode(PlaneUnderlayMode value)
        {
            mode = value;
            ApplyMode(mode);
        }
        /// <summary>
        /// Converts an order index to the reversed combo position: with planeCount 3, orderIndex 0
        /// selects index 2, the item "1". An index at or past planeCount leaves the selection as it
        /// was.
        /// </summary>
        private void ApplyOrderIndex(int orderIndex)
        {
            if (orderIndex < planeCount)
            {
                cboPlanes.SelectedIndex = planeCount - orderIndex - 1;
            }
        }
        /// <summary>
        /// A value outside the four listed cases leaves every radio button unchanged.
        /// </summary>
        private void ApplyMode(PlaneUnderlayMode mode)
        {
            switch (mode)
            {
                case PlaneUnderlayMode.None:
                    rbModeNone.IsChecked = true;
                    break;
                case PlaneUnderlayMode.Previous:
                    rbModePrevious.IsChecked = true;
                    break;
                case PlaneUnderlayMode.Next:
                    rbModeNext.IsChecked = true;
                    break;
                case PlaneUnderlayMode.Index:
                    rbModeIndex.IsChecked = true;
                    break;
            }
        }

        private void RaisePlaneUnderlayModeUpdated(PlaneUnderlayMode mode, int orderIndex)
        {
            if (PlaneUnderlayModeUpdated != null)
            {
                PlaneUnderlayModeUpdated(this, new PlaneUnderlayModeEventArgs(mode, orderIndex));
            }
        }

        private void btnSelectPlane_Click(object sender, RoutedEventArgs e)
        {
            TogglePlaneSelector();
        }
        private void btnPopupCancel_Click(object sender, RoutedEventArgs e)
        {
            popupSelectPlane.IsOpen = false;
        }
        /// <summary>
        /// Mode and index are read from the controls before the popup closes, and handlers receive
        /// them only through the event arguments.
        /// </summary>
        private void btnPopupApply_Click(object sender, RoutedEventArgs e)
        {
            PlaneUnderlayMode planeUnderlayMode = GetPlaneUnderlayMode();
            int orderIndex = GetOrderIndex();

            popupSelectPlane.IsOpen = false;

            RaisePlaneUnderlayModeUpdated(planeUnderlayMode, orderIndex);
        }
        /// <summary>
        /// Tests Index, then Next, then Previous and returns the first checked one, falling back to
        /// None when none of those three is checked.
        /// </summary>
        private PlaneUnderlayMode GetPlaneUnderlayMode()
        {
            PlaneUnderlayMode value = PlaneUnderlayMode.None;

            if (rbModeIndex.IsChecked.Value)
            { value = PlaneUnderlayMode.Index; }
            else if (rbModeNext.IsChecked.Value)
            { value = PlaneUnderlayMode.Next; }
            else if (rbModePrevious.IsChecked.Value)
            { value = PlaneUnderlayMode.Previous; }

            return value;
        }
        /// <summary>
        /// Inverse of ApplyOrderIndex: with planeCount 3, combo index 0 (item "3") gives order
        /// index 2.
        /// </summary>
        private int GetOrderIndex()
        {
            int selectedIndex = cboPlanes.SelectedIndex;
            return planeCount - selectedIndex - 1;
        }
        private void TogglePlaneSelector()
        {
            popupSelectPlane.IsOpen = !popupSelectPlane.IsOpen;
        }
    }

    /// <summary>
    /// Holds the mode and zero-based order index chosen in the popup; the constructor sets both and
    /// only getters expose them.
    /// </summary>
    public class PlaneUnderlayModeEventArgs : EventArgs
    {
        private PlaneUnderlayMode mode;
        private int orderIndex;

        public PlaneUnderlayModeEventArgs(PlaneUnderlayMode mode, int orderIndex)
        {
            this.mode = mode;
            this.orderIndex = orderIndex;
        }
        public PlaneUnderlayMode GetMode()
        {
            return mode;
        }
        public int GetOrderIndex()
        {
            return orderIndex;
        }

    }

}
