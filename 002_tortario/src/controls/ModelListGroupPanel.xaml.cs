/*
 * Header row for one group in a model list that can be collapsed and expanded. A click on its
 * button, or a double-click anywhere else on the row, flips the collapsed flag, swaps the button
 * icon and raises GroupCollapsed with the new state. Hiding the group's items is left to the
 * subscribers. ShowPanel and HidePanel show or remove the header itself by setting both its height
 * and its visibility.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace tortario.controls
{
    public partial class ModelListGroupPanel : UserControl
    {
        /// <summary>
        /// Header height in device-independent units, restored by ShowPanel.
        /// </summary>
        private const int GROUP_HEIGHT = 20;

        private bool collapsed;
        private string groupName;

        /// <summary>
        /// Both icons are loaded once at construction from an images folder beside the executable;
        /// collapseImage shows while the group is expanded and expandImage while it is collapsed.
        /// </summary>
        private BitmapImage collapseImage;
        private BitmapImage expandImage;

        public delegate void ModelListGroupCollapsedHandler(object sender, ModelListGroupCollapsedEventArgs e);
        public event ModelListGroupCollapsedHandler GroupCollapsed;

        public string GroupName
        {
            get { return groupName; }
            set { SetGroupName(value); }
        }

        public ModelListGroupPanel()
        {
            InitializeComponent();

            LoadDefaults();
        }

        private void LoadDefaults()
        {
            this.collapsed = false;
            this.groupName = "";

            this.Height = GROUP_HEIGHT;

            string imagesFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images");
            string collapseeImageFilepath = Path.Combine(imagesFolder, "ic_indeterminate_check_box_white_18dp.png");
            string expandImageFilepath = Path.Combine(imagesFolder, "ic_add_box_white_18dp.png");

            collapseImage = new BitmapImage(new Uri(collapseeImageFilepath));
            expandImage = new BitmapImage(new Uri(expandImageFilepath));
        }

        private void SetGroupName(string value)
        {
            groupName = value;
            // Keeps the displayed label in step with the stored name.
            textName.Text = value;
        }

        public void ShowPanel()
        {
            Height = GROUP_HEIGHT;
            Visibility = Visibility.Visible;
        }

        public void HidePanel()
        {
            Height = 0;
            Visibility = Visibility.Collapsed;
        }

        private void RaiseGroupCollapsed(bool collapsed)
        {
            // Skips raising the event when nothing has subscribed.
            if (GroupCollapsed != null)
            {
                GroupCollapsed(this, new ModelListGroupCollapsedEventArgs(collapsed));
            }
        }

        private void btnExpandCollapse_Click(object sender, RoutedEventArgs e)
        {
            ToggleCollapsed();
        }

        private void ToggleCollapsed()
        {
            if(collapsed)
            {
                imageExpandCollapse.Source = collapseImage;
                collapsed = false;
                RaiseGroupCollapsed(collapsed);
            }
            else
            {
                imageExpandCollapse.Source = expandImage;
                collapsed = true;
                RaiseGroupCollapsed(collapsed);
            }
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Presses on the button already toggle through its Click handler, so a double-click
            // over the button is ignored here to avoid an extra toggle.
            if(btnExpandCollapse.IsMouseOver == false)
            {
                ToggleCollapsed();
            }
        }
    }

    public class ModelListGroupCollapsedEventArgs : EventArgs
    {
        private bool collapsed;

        public ModelListGroupCollapsedEventArgs(bool collapsed)
        {
            this.collapsed = collapsed;
        }

        /// <summary>
        /// True when the group has just been collapsed, false when it has just been expanded.
        /// </summary>
        public bool GetCollapsed()
        {
            return this.collapsed;
        }
    }
}
