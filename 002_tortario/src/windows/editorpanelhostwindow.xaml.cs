/*
 * Dialog window that hosts one EditorPanel and frames it with a title, an action button and a
 * cancel button. Assigning Panel swaps the panel into the host grid and resizes the window to fit
 * it. One of three modes (add, edit or operation), together with ActionButtonText, decides the
 * title, the button text and the icon. The action button closes the dialog with a true
 * DialogResult only when the panel reports that all values are valid, while cancel just closes.
 */
using tortario.controls.editor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace tortario.windows
{
    public partial class EditorPanelHostWindow : Window
    {
        /// <summary>
        /// The Activate methods each set exactly one of these flags, and LoadDefaults starts in add
        /// mode, so one mode is always active.
        /// </summary>
        bool addMode;
        bool editMode;
        bool operationMode;
        string actionButtonText;
        EditorPanel panel;
        BitmapImage addImage;
        BitmapImage editImage;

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

        public EditorPanelHostWindow()
        {
            InitializeComponent();

            LoadDefaults();
        }

        /// <summary>
        /// The grid is cleared first so that only the new panel is shown. The height refresh then
        /// reads from the new panel, so a non-null value is expected.
        /// </summary>
        private void SetPanel(EditorPanel value)
        {
            panel = value;
            gridPanelHost.Children.Clear();
            gridPanelHost.Children.Add(panel);

            RefreshHeight();
        }

        private void RefreshHeight()
        {
            // This is extra height for the window frame, added on top of the content. For example,
            // buttons 40 high and a panel expecting 300 give a window height of 396.
            double windowChromeMargin = 56;

            double expectedContentHeight = panelButtons.Height;
            expectedContentHeight += windowChromeMargin;
            expectedContentHeight += panel.GetExpectedHeight();

            this.Height = expectedContentHeight;
        }

        public void ActivateAddMode()
        {
            addMode = true;
            editMode = false;
            operationMode = false;

            ApplyMode();
        }

        public void ActivateEditMode()
        {
            addMode = false;
            editMode = true;
            operationMode = false;

            ApplyMode();
        }

        public void ActivateOperationMode()
        {
            addMode = false;
            editMode = false;
            operationMode = true;

            ApplyMode();
        }

        /// <summary>
        /// Re-applies the current mode so that the title and button text pick up the new noun
        /// immediately.
        /// </summary>
        private void SetActionButtonText(string value)
        {
            actionButtonText = value;

            ApplyMode();
        }

        private void ApplyMode()
        {
            string actionTitle = "";
            string actionText = "";

            // With the default "Shape", add mode shows "Add Shape" for both the title and the
            // button. Edit mode uses the title "Edit Shape" with a "Save Shape" button, and
            // operation mode shows the bare text while reusing the pencil icon.
            if(addMode)
            {
                actionTitle = "Add " + actionButtonText;
                actionText = actionTitle;

                imageAction.Source = addImage;
            }
            else if(editMode)
            {
                actionTitle = "Edit " + actionButtonText;
                actionText = "Save " + actionButtonText;

                imageAction.Source = editImage;
            }
            else if(operationMode)
            {
                actionTitle = actionButtonText;
                actionText = actionButtonText;

                imageAction.Source = editImage;
            }

            this.Title = actionTitle;

            textButtonAction.Text = actionText;
        }

        private void LoadDefaults()
        {
            // This is set before ActivateAddMode so that the first title already reads "Add
            // Shape". The icons are loaded from an images folder next to the application's base
            // directory.
            actionButtonText = "Shape";

            var imagesFolder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images");

            var plusFilePath = System.IO.Path.Combine(imagesFolder, "ic_add_box_white_24dp.png");

            var pencilFilePath = System.IO.Path.Combine(imagesFolder, "ic_mode_edit_white_24dp.png");

            addImage = new BitmapImage(new Uri(plusFilePath));
            editImage = new BitmapImage(new Uri(pencilFilePath));

            ActivateAddMode();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CancelWindow();
        }

        private void CancelWindow()
        {
            Close();
        }

        private void btnAction_Click(object sender, RoutedEventArgs e)
        {
            // Invalid values keep the window open with no result set.
            if(panel.AllValuesValid())
            {
                RunAction();
            }
        }

        private void RunAction()
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Only detaches the panel from the grid; the Panel property still returns it.
        /// </summary>
        public void ClearPanel()
        {
            if(panel != null)
            {
                gridPanelHost.Children.Remove(panel);
            }
        }
    }
}
