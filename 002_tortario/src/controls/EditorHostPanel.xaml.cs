/*
 * Wraps one EditorPanel with an action button and a cancel button. The action button reads "Add "
 * or "Save " followed by ActionButtonText, chosen by ActivateAddMode or ActivateEditMode. The
 * constructor starts in add mode. Setting Panel replaces any earlier panel and recomputes Height,
 * so Panel must be set before the host is sized.
 */
using tortario.controls.editor;
using System.Windows;
using System.Windows.Controls;

namespace tortario.controls
{
    /// <summary>
    /// In-pane form of EditorPanelHostWindow: hosts one EditorPanel and reports its action button
    /// (true, only when all values are valid) or its cancel button (false) through ActionClicked.
    /// </summary>
    public partial class EditorHostPanel : UserControl
    {
        EditorPanel panel;
        /// <summary>
        /// The default gives a new host the button text "Add Shape".
        /// </summary>
        string actionButtonText = "Shape";

        public delegate void ActionClickedHandler(object sender, ActionEventArgs e);
        public event ActionClickedHandler ActionClicked;

        public bool AddMode { get; private set; }
        public bool EditMode { get; private set; }

        public EditorPanel Panel
        {
            get { return panel; }
            set
            {
                // With a 30-pixel button row and a panel expecting 200, Height becomes 30 + 8 +
                // 200 = 238.
                panel = value;
                // Clearing first keeps exactly one panel in the grid.
                gridPanelHost.Children.Clear();
                gridPanelHost.Children.Add(panel);

                // A PopupWindow sizes itself from this control's Height.
                Height = panelButtons.Height + 8 + panel.GetExpectedHeight();
            }
        }

        public string ActionButtonText
        {
            get { return actionButtonText; }
            // Reapplying the mode updates the visible button text at once.
            set { actionButtonText = value; ApplyMode(); }
        }

        public bool CancelVisible
        {
            get { return btnCancel.Visibility == Visibility.Visible; }
            // Collapsed also frees the button's space in the layout, not just hides it.
            set { btnCancel.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public EditorHostPanel()
        {
            InitializeComponent();

            ActivateAddMode();
        }

        public void ActivateAddMode()
        {
            AddMode = true;
            EditMode = false;
            ApplyMode();
        }

        public void ActivateEditMode()
        {
            AddMode = false;
            EditMode = true;
            ApplyMode();
        }

        private void ApplyMode()
        {
            textButtonAction.Text = (AddMode ? "Add " : "Save ") + actionButtonText;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ActionClicked?.Invoke(this, new ActionEventArgs(false));
        }

        private void btnAction_Click(object sender, RoutedEventArgs e)
        {
            // When a value is invalid the click raises nothing, so listeners never see an action
            // with bad values.
            if (panel.AllValuesValid())
            {
                ActionClicked?.Invoke(this, new ActionEventArgs(true));
            }
        }
    }
}
