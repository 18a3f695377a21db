/*
 * Builds a palette of 3D operation buttons under "Booleans", "Batch" and "Modify" headers and
 * reports the user's choice through OperationSelected as an operation plus JSON parameters.
 * LoadDefaults runs once: it adds each header followed by its buttons, sizes the control from
 * per-group button counts, and then creates one editor panel per parameterised operation. On
 * click, operations in parameterlessOps are raised at once with empty JSON. The rest go through
 * PromptOperationParameters, which shows the matching editor panel in a modal
 * EditorPanelHostWindow and raises the event only when the dialog returns true.
 */
using tortario.controls.editor;
using tortario.controls.operations3d;
using tortario.windows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace tortario.controls.workplane
{
    /// <summary>
    /// Interaction logic for Shape3dOperationPanel.xaml
    /// </summary>
    public partial class Shape3dOperationPanel : UserControl
    {
        public delegate void OperationSelectedHandler(object sender, Shape3dOperationEventArgs e);
        public event OperationSelectedHandler OperationSelected;

        private const double DEFAULT_BUTTON_HEIGHT = 32d; 
        private const double DEFAULT_BUTTON_WIDTH = 32d;
        private const double DEFAULT_HEADER_HEIGHT = 32d; 
        private const double DEFAULT_IMAGE_SIZE = 24d;
        /// <summary>
        /// Width given to each parameter dialog in CreateOperationWindow.
        /// </summary>
        private const double DEFAULT_OPERATION_POPUP_WIDTH = 300d;

        /// <summary>
        /// Set to 2 in LoadDefaults; it drives the header width, the rows per group and the panel
        /// width.
        /// </summary>
        private int columnNumber;
        private int buttonCount;
        private int headerCount;
        /// <summary>
        /// Header most recently added by AddHeader; AddButtonImage credits each new button to this
        /// group, so every AddButtonImage call must follow an AddHeader call, because the initial
        /// empty name has no entry in buttonGroupCounts.
        /// </summary>
        private string currentAddGroupName;

        // operation panels

        private ExtrudeSurfaces3dEditorPanel extrudePanel;
        /// <summary>
        /// Each editor panel is created once, and the same instance is shown in every parameter
        /// dialog for its operation.
        /// </summary>
        private GridPlace3dEditorPanel gridPlacePanel;
        private RadialPlace3dEditorPanel radialPlacePanel;
        private Repeat3dEditorPanel repeatPanel;
        private RevolveSurfaces3dEditorPanel revolvePanel;
        private ShapeFromBounds3dEditorPanel shapeFromBoundsPanel;

        private Dictionary<string, string> buttonImagePaths;
        private Dictionary<string, Button> buttons;
        private Dictionary<string, string> groupLookup;
        private Dictionary<string, Shape3dOperation> operationLookup;
        /// <summary>
        /// Button count per header name, filled while building; CalculateHeight rounds each group's
        /// count up to whole rows separately.
        /// </summary>
        private Dictionary<string, int> buttonGroupCounts;
        /// <summary>
        /// Operations that need no parameter dialog; clicking one raises OperationSelected at once
        /// with an empty JSON string.
        /// </summary>
        private HashSet<Shape3dOperation> parameterlessOps;

        public Shape3dOperationPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            buttonCount = 0;
            headerCount = 0;
            columnNumber = 2;
            currentAddGroupName = "";

            buttonImagePaths = new Dictionary<string, string>();
            buttons          = new Dictionary<string, Button>();
            operationLookup  = new Dictionary<string, Shape3dOperation>();
            groupLookup      = new Dictionary<string, string>();

            parameterlessOps = new HashSet<Shape3dOperation>();
            buttonGroupCounts = new Dictionary<string, int>();
            parameterlessOps.Add(Shape3dOperation.Difference);
            parameterlessOps.Add(Shape3dOperation.Intersect);
            parameterlessOps.Add(Shape3dOperation.Union);
            parameterlessOps.Add(Shape3dOperation.Group);
            parameterlessOps.Add(Shape3dOperation.SplitUp);
        
            // Each header starts a new group, and the buttons after it count toward that group
            // until the next header.
            AddHeader("Booleans");
            AddButtonImage(Shape3dOperation.Union,      "Union (Key = U)",      "op-union-white-24x24.png");
            AddButtonImage(Shape3dOperation.Difference, "Difference (Key = D)", "op-subtract-white-24x24.png");
            AddButtonImage(Shape3dOperation.Intersect,  "Intersect (Key = I)",  "op-intersect-white-24x24.png");

            AddHeader("Batch");
            AddButtonImage(Shape3dOperation.Repeat,      "Repeat",      "repeat-white-24x24.png");
            AddButtonImage(Shape3dOperation.GridPlace,   "Grid Place",  "grid-place-white-24x24.png");
            AddButtonImage(Shape3dOperation.RadialPlace, "Radial Place", "radial-place-white-24x24.png");

            AddHeader("Modify");
            AddButtonImage(Shape3dOperation.Group,              "Group (Key = G)",   "merge-24x24.png");
            AddButtonImage(Shape3dOperation.SplitUp,            "Split Up (Key = S)", "split-up-24x24.png");
            AddButtonImage(Shape3dOperation.ShapeFromBounds,    "Shape From Bounds", "format-bounds-white-24x24.png");
            
            // Sizing reads the counts gathered above, so it must run after the last button; the
            // editor panels are created only after that.
            CalculateHeight();
            CalculateWidth();
            CreatePanels();
        }

        private void CreatePanels()
        {
            extrudePanel         = new ExtrudeSurfaces3dEditorPanel();
            gridPlacePanel       = new GridPlace3dEditorPanel();
            radialPlacePanel     = new RadialPlace3dEditorPanel();
            repeatPanel          = new Repeat3dEditorPanel();
            revolvePanel         = new RevolveSurfaces3dEditorPanel();
            shapeFromBoundsPanel = new ShapeFromBounds3dEditorPanel();
        }

        /// <summary>
        /// Lowercases both parts; here the second argument is the display name, e.g. Union with
        /// "Union (Key = U)" gives "union (key = u)_union".
        /// </summary>
        private string GetButtonKey(Shape3dOperation mode, string groupName)
        {
            return groupName.ToLower() + "_" + mode.ToString().ToLower();
        }

        /// <summary>
        /// The header spans all columns (32 × 2 = 64 wide); adding it also registers its name in
        /// buttonGroupCounts, where a repeated header name would make Dictionary.Add throw.
        /// </summary>
        private void AddHeader(string text)
        {
            double labelWidth = DEFAULT_BUTTON_WIDTH * columnNumber;
            Label labelText   = new Label();
            labelText.Foreground = Brushes.White;
            labelText.Content    = text;
            labelText.Width      = labelWidth;
            labelText.Height     = DEFAULT_HEADER_HEIGHT;
            labelText.HorizontalContentAlignment = HorizontalAlignment.Left;
            labelText.VerticalContentAlignment   = VerticalAlignment.Center;

            Grid container = new Grid();
            container.Width = labelWidth;
            container.Height = DEFAULT_HEADER_HEIGHT;
            container.Children.Add(labelText);

            headerCount++;
            currentAddGroupName = text;
            buttonGroupCounts.Add(text, 0);
            panelButtonsHost.Children.Add(container);
        }

        private void AddButtonImage(Shape3dOperation mode, string displayName, string imageName)
        {
            string path = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images"), imageName);
            // The display name takes the place of a group name in the key, and groupLookup stores
            // it too; the click handler only checks that the key exists there.
            string reference = GetButtonKey(mode, displayName);

            buttonImagePaths.Add(reference, imageName);

            Button btn       = new Button();
            Image image      = new Image();
            BitmapImage bmi  = new BitmapImage(new Uri(path));

            image.Width = DEFAULT_IMAGE_SIZE;
            image.Height = DEFAULT_IMAGE_SIZE;
            image.Source = bmi;

            btn.Width      = DEFAULT_BUTTON_WIDTH;
            btn.Height     = DEFAULT_BUTTON_HEIGHT;
            btn.Content    = image;
            btn.Padding    = new Thickness(0);
            btn.Margin     = new Thickness(2, 2, 2, 2);
            btn.Tag        = reference;
            // Unlike the key, the tooltip shows the display name exactly as given, including the
            // keyboard hint.
            btn.ToolTip    = displayName;
            btn.Click     += btnOperation_Click;

            buttons.Add(reference, btn);
            panelButtonsHost.Children.Add(btn);
 
            operationLookup.Add(reference, mode);
            groupLookup.Add(reference, displayName);

            buttonCount++;
            // Credits the button to the header added most recently.
            buttonGroupCounts[currentAddGroupName] += 1;
        }

        private void btnOperation_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                // The Tag holds the key set in AddButtonImage.
                string reference = ((Button)sender).Tag.ToString();

                if (operationLookup.ContainsKey(reference) && groupLookup.ContainsKey(reference))
                {
                    string groupName = groupLookup[reference];
                    Shape3dOperation mode = operationLookup[reference];

                    // Parameterless operations skip the dialog; every other operation is passed to
                    // PromptOperationParameters.
                    if (parameterlessOps.Contains(mode))
                    {
                        RaiseOperationSelected(mode, "");
                        return;
                    }
                    PromptOperationParameters(mode);
                }
            }
        }

        /// <summary>
        /// Public, so callers can use it directly for any operation; ExtrudeSurfaces and
        /// RevolveSurfaces have panels here but no buttons, and a mode without a case, such as
        /// Union, leaves panel null and nothing happens.
        /// </summary>
        public void PromptOperationParameters(Shape3dOperation mode)
        {
            EditorPanel panel = null;
            string operationName = "";

            switch (mode)
            {
                case Shape3dOperation.ExtrudeSurfaces:
                    operationName = "Extrude Surfaces";
                    panel         = extrudePanel;
                    break;
                case Shape3dOperation.GridPlace:
                    operationName = "Grid Place";
                    panel         = gridPlacePanel;
                    break;
                case Shape3dOperation.RadialPlace:
                    operationName = "Radial Place";
                    panel         = radialPlacePanel;
                    break;
                case Shape3dOperation.Repeat:
                    operationName = "Repeat";
                    panel         = repeatPanel;
                    break;
                case Shape3dOperation.RevolveSurfaces:
                    operationName = "Revolve Surfaces";
                    panel         = revolvePanel;
                    break;
                case Shape3dOperation.ShapeFromBounds:
                    operationName = "Shape from Bounds";
                    panel         = shapeFromBoundsPanel;
                    break;
            }

            if (panel != null && operationName != "")
            {
                EditorPanelHostWindow w = CreateOperationWindow(operationName);
                w.Panel = panel;

                // ShowDialog returns a nullable bool, and only an explicit true raises the event,
                // using the panel's current values from GetJson.
                if (w.ShowDialog() == true)
                {
                    RaiseOperationSelected(mode, panel.GetJson());
                }
                // Runs whether the dialog was accepted or cancelled; the same panel instance is
                // given to any later dialog for this operation.
                w.ClearPanel();
            }
        }

        private EditorPanelHostWindow CreateOperationWindow(string operationName)
        {
            EditorPanelHostWindow w = new EditorPanelHostWindow();
            // The owner is the window that contains this panel, so the modal dialog is tied to it.
            w.Owner = Window.GetWindow(this);
            w.ActionButtonText = operationName;
            w.ActivateOperationMode();
            w.Width = DEFAULT_OPERATION_POPUP_WIDTH;
            return w;
        }

        private void RaiseOperationSelected(Shape3dOperation operation, string jsonText)
        {
            Shape3dOperationEventArgs args = new Shape3dOperationEventArgs(operation, jsonText);
            // With no subscriber, the null-conditional invoke does nothing.
            OperationSelected?.Invoke(this, args);
        }


        private void CalculateHeight()
        {
            // Rows are counted per group, not from buttonCount: three groups of 3 buttons each
            // need ceil(3 / 2) = 2 rows, 6 rows in all.
            int rowCount = 0;

            foreach (string headerName in buttonGroupCounts.Keys)
            {
                int groupButtonCount = buttonGroupCounts[headerName];
                rowCount += (int)Math.Ceiling((double)groupButtonCount / (double)columnNumber);
            }

            int extraPadding = 6;
            int rowMargin = 4;
            // With 6 rows, the buttons need 6 × (32 + 4) + 6 = 222; adding 3 headers × 32 = 96
            // gives a height of 318.
            double groupHeight = (rowCount * (DEFAULT_BUTTON_HEIGHT + rowMargin)) + extraPadding;
            double headerHeight = headerCount * DEFAULT_HEADER_HEIGHT;
            this.Height = groupHeight + headerHeight;
        }

        private void CalculateWidth()
        {
            int panelWidthPadding = 6;
            int columnMargin = 4;
            // 2 columns × (32 + 4) + 6 gives a width of 78.
            this.Width = (columnNumber * (DEFAULT_BUTTON_WIDTH + columnMargin)) + panelWidthPadding;
        }

    }
}
