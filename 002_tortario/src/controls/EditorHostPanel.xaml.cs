using tortario.controls.editor;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace tortario.controls
{
    /// <summary>
    /// In-pane form of EditorPanelHostWindow: hosts one EditorPanel under an action button and a
    /// cancel button, and reports either through ActionClicked (true for the action, false for
    /// cancel) instead of closing a dialog.
    /// </summary>
    public partial class EditorHostPanel : UserControl
    {
        bool addMode;
        bool editMode;
        string actionButtonText;
        EditorPanel panel;
        BitmapImage addImage;
        BitmapImage editImage;

        public delegate void ActionClickedHandler(object sender, ActionEventArgs e);
        public event ActionClickedHandler ActionClicked;

        public EditorPanel Panel
        {
            get { return panel; }
            set { SetPanel(value); }
        }

        public string ActionButtonText
        {
            get { return actionButtonText; }
            set { SetActionButtonText(value); }
        }

        public bool CancelVisible
        {
            get { return btnCancel.Visibility == Visibility.Visible; }
            set { btnCancel.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool AddMode
        {
            get { return addMode; }
        }

        public bool EditMode
        {
            get { return editMode; }
        }

        public EditorHostPanel()
        {
            InitializeComponent();

            LoadDefaults();
        }

        /// <summary>
        /// Replaces any previously hosted panel, then sizes this control to fit the new one.
        /// </summary>
        private void SetPanel(EditorPanel value)
        {
            panel = value;
            gridPanelHost.Children.Clear();
            gridPanelHost.Children.Add(panel);

            RefreshHeight();
        }

        /// <summary>
        /// A PopupWindow sizes itself from this control's Height, so the height is set explicitly:
        /// the button strip plus the panel's expected height plus a bottom margin.
        /// </summary>
        private void RefreshHeight()
        {
            double expectedHostMargin = 8;

            double expectedContentHeight = panelButtons.Height;
            expectedContentHeight += expectedHostMargin;
            expectedContentHeight += panel.GetExpectedHeight();

            this.Height = expectedContentHeight;
        }

        public void ActivateAddMode()
        {
            addMode = true;
            editMode = false;

            ApplyMode();
        }

        public void ActivateEditMode()
        {
            addMode = false;
            editMode = true;

            ApplyMode();
        }

        private void SetActionButtonText(string value)
        {
            actionButtonText = value;

            ApplyMode();
        }

        /// <summary>
        /// Add mode shows "Add X" with the add icon; edit mode shows "Save X" with the pencil icon.
        /// </summary>
        private void ApplyMode()
        {
            string actionText = "";

            if (addMode)
            {
                actionText = "Add " + actionButtonText;

                imageAction.Source = addImage;
            }
            else if (editMode)
            {
                actionText = "Save " + actionButtonText;

                imageAction.Source = editImage;
            }

            textButtonAction.Text = actionText;
        }

        private void LoadDefaults()
        {
            // The images must be loaded before the mode is applied, since ApplyMode assigns them
            // to the button.
            actionButtonText = "Shape";

            // Same icons as EditorPanelHostWindow, read from the images folder beside the
            // executable.
            var imagesFolder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images");

            var plusFilePath = System.IO.Path.Combine(imagesFolder, "ic_add_box_white_24dp.png");

            var pencilFilePath = System.IO.Path.Combine(imagesFolder, "ic_mode_edit_white_24dp.png");

            addImage = new BitmapImage(new Uri(plusFilePath));
            editImage = new BitmapImage(new Uri(pencilFilePath));

            ActivateAddMode();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            RaiseActionClicked(false);
        }

        private void btnAction_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is reported while the panel holds invalid values.
            if (panel.AllValuesValid())
            {
                RaiseActionClicked(true);
            }
        }

        private void RaiseActionClicked(bool isActionRequested)
        {
            ActionClicked?.Invoke(this, new ActionEventArgs(isActionRequested));
        }
    }
}
