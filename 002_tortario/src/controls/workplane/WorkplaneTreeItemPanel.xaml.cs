/*
 * Displays one workplane tree entry: its name, hole and visibility checkboxes, and a background
 * that switches between two application brushes when the entry is selected. Assigning Item
 * refreshes the text and checkboxes from that TreeItemState, and assigning IsSelected swaps the
 * brush.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace tortario.controls.workplane
{
    /// <summary>
    /// Interaction logic for WorkplaneTreeItemPanel.xaml
    /// </summary>
    public partial class WorkplaneTreeItemPanel : UserControl
    {
        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set { SetIsSelected(value); }
        }

        private TreeItemState item;
        public TreeItemState Item
        {
            get { return item; }
            set { SetItem(value); }
        }

        public WorkplaneTreeItemPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            isSelected = false;
        }

        private void SetItem(TreeItemState value)
        {
            item          = value;
            textName.Text = item.Name;

            // Only items at level 0 or 1 show the checkboxes; deeper items use Hidden rather than
            // Collapsed, so the boxes still take up layout space.
            if (item.Level <= 1) // root or root child
            {
                chkIsHole.Visibility    = Visibility.Visible;
                chkIsVisible.Visibility = Visibility.Visible;
            }
            else
            {
                chkIsHole.Visibility    = Visibility.Hidden;
                chkIsVisible.Visibility = Visibility.Hidden;
            }
            // Check states are copied from the item even when the boxes are hidden.
            chkIsHole.IsChecked    = item.IsHole;
            chkIsVisible.IsChecked = item.IsVisible;
        }

        private void SetIsSelected(bool value)
        {
            isSelected = value;
            // Both brushes are looked up by key in the application resources on every change of
            // selection.
            gridDetailsView.Background = isSelected ? (SolidColorBrush)Application.Current.Resources["StandardDarkHighlightBrush"] : (SolidColorBrush)Application.Current.Resources["StandardDarkItemBackgroundBrush"];
        }
    }
}
