/*
 * Hosts a 3D workplane editor view inside a WPF user control and passes work between its UI and an
 * EngineWrapper. The constructor builds the toolbars, headers and item tree. LoadSource registers
 * the workplane source with the engine and attaches it to the view, and the first Loaded event
 * builds the popups and the script console. Toolbar buttons, keys, context-menu items, tree clicks
 * and file drops become engine calls keyed by viewId or source.Key. The engine answers through
 * EngineStateUpdated, whose handler runs each event on the UI thread to update the tree,
 * selection, properties editor and status bar; tree rows, their state and the selection live in
 * several dictionaries keyed by item key that must change together.
 */
using FormsControl = System.Windows.Forms.Control;
using NewtonJson = Newtonsoft.Json;
using NewtonJsonLinq = Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using tortario.controls.editor;
using tortario.controls.operations3d;
using tortario.controls.shapes3d;
using tortario.controls.workplane;
using tortario.generators;
using tortario.windows;
using hosted_controls;


// Constants (CAPITALIZED)
// Fields (camelCased)
// Parameters (camelCased)
// Methods
// Properties (CamelCased)


namespace tortario.controls
{
    public partial class WorkplanePanel : UserControl, ISourcePanelEvents
    {
        // Constants (CAPITALIZED)
        private const int WORKPLANE_SETTINGS_HEIGHT = 40;
        /// <summary>
        /// Restored as the status bar height when the view leaves expanded mode; expanding sets
        /// that height to 0.
        /// </summary>
        private const int WORKPLANE_STATUS_HEIGHT = 20;
        /// <summary>
        /// Width given back to the left tools pane when expansion ends. PromptAddShape,
        /// OpenColorPopup and the measure popup place themselves from panelToolsLeft.Width, so this
        /// value also shifts those popups.
        /// </summary>
        private const int WORKPLANE_TOOLS_PANE_WIDTH = 92;
        /// <summary>
        /// Subtracted in OpenAlignPopup and OpenGridSettingsPopup so that those popups sit to the
        /// left of the right pane.
        /// </summary>
        private const int WORKPLANE_RIGHT_PANE_WIDTH = 200;
        /// <summary>
        /// Compared with the milliseconds between two presses on an already selected tree row; see
        /// tvItem_PreviewMouseDown.
        /// </summary>
        private const long DOUBLE_CLICK_THRESHOLD_MS = 500;
        private const double DEFAULT_BUTTON_HEIGHT = 32;
        private const double DEFAULT_BUTTON_WIDTH = 32;
        /// <summary>
        /// Also the width of the left strip of a tree row that toggles expansion, and the gap below
        /// the click point where ShowContextMenu opens the menu.
        /// </summary>
        private const double DEFAULT_IMAGE_SIZE = 24;
        /// <summary>
        /// Key in SourceSettings.Values under which GetSourceSettings writes the workplane file
        /// path and SetSourceSettings reads it back.
        /// </summary>
        private const string SETTINGS_WORKPLANE_PATH = "workplane_path";

        // Fields (camelCased)
        private bool doubleClickDetected;
        /// <summary>
        /// Read by progressTimer_Elapsed to decide when to show the progress panel; SetIsLoading is
        /// its setter.
        /// </summary>
        private bool isLoading;
        /// <summary>
        /// True while a popup is being dragged. popup_SelectionChanged sets it, a mouse release
        /// clears it, and UserControl_PreviewMouseMove moves the popup only while it is set.
        /// </summary>
        private bool isPopupSelected;
        private bool isProgressVisible;
        /// <summary>
        /// Starts true so the first ShowSurfaceEditor builds a window; shape2dToolWindow_Closed
        /// sets it back so the next call builds a fresh one.
        /// </summary>
        private bool isSurfaceEditorClosed;
        /// <summary>
        /// Lets UserControl_Loaded run its one-time setup only on the first Loaded that has an
        /// engine; later Loaded events only restore the popup state.
        /// </summary>
        private bool firstLoad;
        private bool loadWorkplaneOnSetup;
        private bool progressPanelStarted;
        private bool inTreeUpdate;
        /// <summary>
        /// Chooses where extrude and revolve place their result: true (context-menu items) uses
        /// contextMenuGridPoint, false (E/O keys and engine commands) uses the origin.
        /// </summary>
        private bool useMousePosition;
        /// <summary>
        /// Engine view id copied from ogcScriptContext in LoadSource. View-scoped engine calls use
        /// it, and so does the VIEW branch of engine_EngineStateUpdated.
        /// </summary>
        private int viewId;
        /// <summary>
        /// DateTime ticks of the last press on a row that was not yet selected; this starts the
        /// double-click window.
        /// </summary>
        private long firstClickTicks;
        /// <summary>
        /// Window geometry at the last SizeChanged, so parentWindow_SizeChanged can work out how
        /// far each edge moved.
        /// </summary>
        private double previousWindowWidth;
        private double previousWindowHeight;
        private double previousWindowTop;
        private double previousWindowLeft;
        /// <summary>
        /// "BSE-" plus the workplane source key. The 2D surface editor and RefreshEditorPlane use
        /// it as their source key.
        /// </summary>
        private string backendSeriesSourceKey;
        /// <summary>
        /// The default set in LoadDefaults is replaced by the engine's backend_script_text each
        /// time the script window is built, and the edited text is saved back here when the window
        /// closes.
        /// </summary>
        private string scriptConsoleText;
        /// <summary>
        /// Key of the item whose edit popup is open; EditSourceWorkplaneItem uses it when the edit
        /// is applied.
        /// </summary>
        private string editingItemKey;
        private string workplaneName;
        private string workplanePath;
        /// <summary>
        /// Set on a press to the key of a row that was already selected, or to "" otherwise.
        /// tvItem_MouseUp compares against it to choose between deselect, focus and select.
        /// </summary>
        private string itemAlreadySelectedKey;
        /// <summary>
        /// Shape type of the open add/edit popup; its lowercased name is the command sent to the
        /// engine.
        /// </summary>
        private Shape3dType promptShapeType;
        /// <summary>
        /// Pointer position, relative to this control, where a popup drag began.
        /// </summary>
        private Point popupMouseStart;
        /// <summary>
        /// The most recently opened or dragged popup; Escape closes only this one.
        /// </summary>
        private PopupWindow selectedPopup;
        private PopupWindow popupAddShape;
        private PopupWindow popupAlign;
        private PopupWindow popupGridSettings;
        private PopupWindow popupColor;
        private PopupWindow popupMeasure;
        private MessagePopup messagePopup;
        private TextHeader propertiesHeader;
        private HostToolWindow windowScript;
        private ScrollViewer scrollTree;
        private EditorHostPanel panelAddShapeHost;
        private HostToolWindow shape2dToolWindow;
        private DateTime startTime;
        private Button saveWorkplaneButton;
        private Button loadWorkplaneButton;
        private BitmapImage holeImage;
        private BitmapImage visibleImage;
        private BitmapImage loadWorkplaneImage;
        private BitmapImage saveWorkplaneImage;
        private AddShape3dPanel addShapePanel;
        private Align3dPanel alignPanel;
        private Shape3dOperationPanel operationPanel;
        private Tools3dPanel toolsPanel;
        private GridSettings3dEditorPanel gridSettingsPanel;
        private EditorHostPanel gridHostPanel;
        private EditorHostPanel propertiesHostPanel;
        private EditorHostPanel measureHostPanel;
        private ColorPickerPanel colorPanel;
        private Shape3dEditorPanel shapeEditorPanel;
        private Measure3dEditorPanel measurePanel;
        private ScriptConsolePanel scriptPanel;
        /// <summary>
        /// First plane state of the BSE- source, handed to each new 2D editor window.
        /// </summary>
        private PlaneState editorPlane;
        private System.Windows.Controls.Image holeImageControl;
        private System.Windows.Controls.TreeView treeView;
        private System.Timers.Timer progressTimer;
        private SolidColorBrush headerBrush;
        private SolidColorBrush borderBrush;
        private SolidColorBrush treeItemBackgroundBrush;
        private WorkplaneSource source;
        private EngineWrapper engine;
        /// <summary>
        /// Point relative to the view that paste, extrude and revolve turn into a world position;
        /// it is set whenever a context menu opens.
        /// </summary>
        private Point contextMenuGridPoint;
        /// <summary>
        /// Keys of the selected top-level items, mirrored into each row's IsSelected so that a
        /// rebuilt row can get its selection back.
        /// </summary>
        private HashSet<string> selectedItems;
        private List<PopupWindow> popups;
        /// <summary>
        /// Top-level rows by item key. Shape rows are not added here, only to treeViewPanels.
        /// </summary>
        private Dictionary<string, TreeViewItem> treeViewItems;
        /// <summary>
        /// Header panel of each row, top-level and shape rows alike, by key.
        /// </summary>
        private Dictionary<string, WorkplaneTreeItemPanel> treeViewPanels;
        /// <summary>
        /// State of each top-level item by key, including the keys of its shape rows.
        /// </summary>
        private Dictionary<string, TreeItemState> treeState;
        /// <summary>
        /// Maps each shape row key to the key of its parent item.
        /// </summary>
        private Dictionary<string, string> shapeItemLookup;
        /// <summary>
        /// Open flag of each popup by its Tag, filled on Unloaded and applied on the next Loaded.
        /// </summary>
        private Dictionary<string, bool> popupOpenState;

        // Properties (CamelCased)
        public int ViewId
        {
            get { return viewId; }
        }

        /// <summary>
        /// Reading calls the engine for the working path, so it needs an engine and a loaded
        /// source. Setting only records the workplane path, and must come before LoadSource for
        /// that file to be loaded.
        /// </summary>
        public SourceSettings SourceSettings
        {
            get { return GetSourceSettings(); }
            set { SetSourceSettings(value); }
        }
        /// <summary>
        /// The getter reads back from ogcScriptContext; the setter also refreshes the grid and snap
        /// text in the status bar.
        /// </summary>
        public ViewSettings ViewSettings
        {
            get { return ogcScriptContext.ViewSettings; }
            set { SetViewSettings(value); }
        }
        /// <summary>
        /// Setting this subscribes to the engine's state events. LoadSource and every other engine
        /// call need it set first.
        /// </summary>
        public EngineWrapper Engine
        {
            get { return engine; }
            set { SetEngine(value); }
        }

        // Events
        public event SourceChangedHandler SourceChanged;

        // Constructors
        public WorkplanePanel()
        {
            // InitializeComponent must run first, because LoadDefaults uses the named XAML
            // elements it creates.
            InitializeComponent();
            LoadDefaults();
        }

        // UI building and initialization
        private void LoadDefaults()
        {
            // Registers the expand handler and a one-second progress timer. Elapsed events of a
            // System.Timers.Timer run on a thread-pool thread, so progressTimer_Elapsed marshals
            // its UI work to the dispatcher.
            ogcScriptContext.ExpandRequested += OgcScriptContext_ExpandRequested;
            progressTimer = new System.Timers.Timer(1000);
            progressTimer.Elapsed += progressTimer_Elapsed;
            // Icons are read from an images folder beside the executable. They must load before
            // SetupToolbars, which puts the save and load icons on buttons.
            string baseDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
            string imagesPath = System.IO.Path.Combine(baseDirectory, "images");
            string holeImageSource = System.IO.Path.Combine(imagesPath, "ic_panorama_wide_angle_white_24dp.png");
            string visibleImageSource = System.IO.Path.Combine(imagesPath, "ic_remove_red_eye_white_36dp.png");
            string loadWorkplaneImageSource = System.IO.Path.Combine(imagesPath, "ic_open_in_browser_white_24dp.png");
            string saveWorkplaneImageSource = System.IO.Path.Combine(imagesPath, "ic_save_white_24dp.png");
            holeImage = new BitmapImage(new Uri(holeImageSource));
            visibleImage = new BitmapImage(new Uri(visibleImageSource));
            loadWorkplaneImage = new BitmapImage(new Uri(loadWorkplaneImageSource));
            saveWorkplaneImage = new BitmapImage(new Uri(saveWorkplaneImageSource));
            // firstLoad starts true so that the first Loaded with an engine runs the one-time
            // setup.
            firstLoad = true;
            isPopupSelected = false;
            loadWorkplaneOnSetup = false;
            isSurfaceEditorClosed = true;
            useMousePosition = false;
            editingItemKey = "";
            popupOpenState = new Dictionary<string, bool>();
            // The brushes are made before SetupToolbars, whose headers and borders use them.
            headerBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#38324E"));
            borderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#181A1F"));
            treeItemBackgroundBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#21252B"));
            // Placeholder script text until SetupScriptWindow replaces it with the engine's text.
            scriptConsoleText = "cube = Cube(3)\nrender(cube)";
            selectedItems = new HashSet<string>();
            treeViewItems = new Dictionary<string, TreeViewItem>();
            treeState = new Dictionary<string, TreeItemState>();
            treeViewPanels = new Dictionary<string, WorkplaneTreeItemPanel>();
            shapeItemLookup = new Dictionary<string, string>();
            messagePopup = new MessagePopup();
            // The engine is not set yet while the constructor runs. The mode is therefore applied
            // only to the buttons and status text and is not sent to the engine.
            SetEditMode("translate", false);
            SetupButtonTooltips();
            SetupToolbars();
            // Status defaults shown until ViewSettings is assigned.
            UpdateGridModeStatus(true, "X/Y");
            UpdateGridSnapStatus(true);
            panelProgress.Visibility = Visibility.Collapsed;
            // Handles WPF's own ContextMenuOpening on this control.
            ContextMenuOpening += cmShapeOperations_ContextMenuOpening;
        }

        /// <summary>
        /// This covers menus that WPF opens itself. ShowContextMenu, used when the engine asks for
        /// a menu, sets the point from its own coordinates.
        /// </summary>
        private void cmShapeOperations_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Capture the mouse position relative to the gridViewer
            contextMenuGridPoint = Mouse.GetPosition(gridViewer);
        }


        /// <summary>
        /// Both calls add to XAML panels in sequence, so the call order is the display order.
        /// </summary>
        private void SetupToolbars()
        {
            SetupLeftToolbar();
            SetupRightToolbar();
        }
        /// <summary>
        /// Fills the left pane from top to bottom: a Project header with save and load buttons,
        /// then the mouse tools, the shape buttons and the operations, each under its own header.
        /// </summary>
        private void SetupLeftToolbar()
        {
            AddLeftHeader("Project");
            WrapPanel WrapSave = new WrapPanel();
            WrapSave.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            WrapSave.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            WrapSave.Margin = new Thickness(8, 4, 2, 4);
            Button saveBtn = new Button();
            Image savebtnIm = new Image();
            savebtnIm.Width = DEFAULT_IMAGE_SIZE;
            savebtnIm.Height = DEFAULT_IMAGE_SIZE;
            savebtnIm.Source = saveWorkplaneImage;
            saveBtn.Width = DEFAULT_BUTTON_WIDTH;
            saveBtn.Height = DEFAULT_BUTTON_HEIGHT;
            saveBtn.Padding = new Thickness(0);
            saveBtn.Margin = new Thickness(2, 2, 2, 2);
            saveBtn.Content = savebtnIm;
            saveBtn.ToolTip = "Save Project";
            saveBtn.Click += btnSaveWorkplane_Click;
            saveWorkplaneButton = saveBtn;

            Button loadBtn = new Button();
            Image loadbtnIm = new Image();
            loadbtnIm.Width = DEFAULT_IMAGE_SIZE;
            loadbtnIm.Height = DEFAULT_IMAGE_SIZE;
            loadbtnIm.Source = loadWorkplaneImage;
            loadBtn.Width = DEFAULT_BUTTON_WIDTH;
            loadBtn.Height = DEFAULT_BUTTON_HEIGHT;
            loadBtn.Padding = new Thickness(0);
            loadBtn.Margin = new Thickness(2, 2, 2, 2);
            loadBtn.Content = loadbtnIm;
            loadBtn.ToolTip = "Load Project";
            loadBtn.Click += btnLoadWorkplane_Click;
            loadWorkplaneButton = loadBtn;

            WrapSave.Children.Add(saveBtn);
            WrapSave.Children.Add(loadBtn);
            panelToolsLeft.Children.Add(WrapSave);

            AddLeftHeader("Mouse");
            toolsPanel = new Tools3dPanel();
            toolsPanel.ToolsModeSelected += toolsPanel_ToolsModeSelected;
            panelToolsLeft.Children.Add(toolsPanel);
            AddLeftHeader("Shapes");
            addShapePanel = new AddShape3dPanel();
            addShapePanel.ShapeAdded += addShapePanel_ShapeAdded;
            addShapePanel.ShapeDragEnded += addShapePanel_ShapeDragEnded;
            // gridViewer is handed to the add-shape panel as its ParentView.
            addShapePanel.ParentView = gridViewer;
            panelToolsLeft.Children.Add(addShapePanel);
            AddLeftHeader("Ops");
            operationPanel = new Shape3dOperationPanel();
            operationPanel.OperationSelected += operationPanel_OperationSelected;
            panelToolsLeft.Children.Add(operationPanel);
        }

        /// <summary>
        /// A shape dragged from the tool pane is added at once with default sizes and no property
        /// popup. A click goes through addShapePanel_ShapeAdded instead.
        /// </summary>
        private void addShapePanel_ShapeDragEnded(object sender, Shape3dDragEndedEventArgs e)
        {
            AddDefaultShape(e.GetShapeType(), e.GetDragPosition());
        }

        /// <summary>
        /// The engine turns the drop point into a world offset, which becomes the X/Y/Z of the new
        /// item. The command is the lowercased enum name; for example, Shape3dType.CuttingSurface
        /// gives "cuttingsurface".
        /// </summary>
        private void AddDefaultShape(Shape3dType shape3dType, Point point)
        {
            Vec3State offset = engine.GetViewScreenspaceTranslation(viewId, (float)point.X,
                (float)point.Y);
            string itemJson = CreateDefaultShapeJson(shape3dType, shape3dType.ToString(), offset);
            if (itemJson != "")
            {
                string commandText = shape3dType.ToString().ToLower();
                // Input focus goes back to the view before the item is added.
                engine.ReactivateInputFocus(viewId);
                engine.AddSourceWorkplaneItem(source.Key, commandText, itemJson);
            }
        }

        /// <summary>
        /// Every default shape starts with X, Y and Z from the offset, then a Name, before its own
        /// fields.
        /// </summary>
        protected List<ValuePanel> GetCommonPanels(string name, Vec3State offset)
        {
            return new List<ValuePanel>()
                {
                    new FloatValuePanel("X", offset.X),
                    new FloatValuePanel("Y", offset.Y),
                    new FloatValuePanel("Z", offset.Z),
                    new StringValuePanel("Name", name)
                };
        }

        /// <summary>
        /// Builds the same fields the shape's editor panel would produce, filled with defaults. For
        /// example, Cone yields X, Y, Z, Name, Radius 1, Height 4 and Circle Points 32. A type not
        /// listed in the switch gets only the four common fields.
        /// </summary>
        private string CreateDefaultShapeJson(Shape3dType shapeType, string name,
            Vec3State position)
        {
            List<ValuePanel> values = GetCommonPanels(name, position);
            // Circle resolution shared by the cone, the cylinder, the torus ellipse and the tube.
            int defaultCirclePoints = 32;

            switch (shapeType)
            {
                case Shape3dType.Box:
                    values.Add(new FloatValuePanel("Size X", 4.0f));
                    values.Add(new FloatValuePanel("Size Y", 2));
                    values.Add(new FloatValuePanel("Size Z", 2));
                    break;
                case Shape3dType.Cone:
                    values.Add(new FloatValuePanel("Radius", 1));
                    values.Add(new FloatValuePanel("Height", 4));
                    values.Add(new IntValuePanel("Circle Points", defaultCirclePoints));
                    break;
                case Shape3dType.Cube:
                    values.Add(new FloatValuePanel("Length", 2));
                    break;
                case Shape3dType.CuttingSurface:
                    values.Add(new FloatValuePanel("Size X", 20.0f));
                    values.Add(new FloatValuePanel("Size Y", 20.0f));
                    break;
                case Shape3dType.Cylinder:
                    values.Add(new FloatValuePanel("Radius", 1.0f));
                    values.Add(new FloatValuePanel("Height", 4));
                    values.Add(new IntValuePanel("Circle Points", defaultCirclePoints));
                    break;
                case Shape3dType.MeshFile:
                    // The default mesh, SVG and trace image paths are built from the application's
                    // data folders; the file is not checked here.
                    string isoSpherePath = System.IO.Path.Combine(tortario.common.Settings.AppPaths.Data, "mesh/isosphere.stl");
                    values.Add(new StringValuePanel("Mesh Path", isoSpherePath));
                    values.Add(new FloatValuePanel("Size X", 4.0f));
                    values.Add(new FloatValuePanel("Size Y", 4.0f));
                    values.Add(new FloatValuePanel("Size Z", 4.0f));
                    values.Add(new BoolValuePanel("Keep Proportional", false));
                    break;
                case Shape3dType.Prism:
                    values.Add(new FloatValuePanel("Width", 4.0f));
                    values.Add(new FloatValuePanel("Depth", 2));
                    values.Add(new FloatValuePanel("Height", 2.0f));
                    values.Add(new FloatValuePanel("Top Offset X", 0.0f));
                    break;
                case Shape3dType.Pyramid:
                    values.Add(new FloatValuePanel("Base Length", 2.0f));
                    values.Add(new FloatValuePanel("Height", 4.0f));
                    break;
                case Shape3dType.Sphere:
                    values.Add(new FloatValuePanel("Radius", 1.0f));
                    values.Add(new IntValuePanel("Subdivisions", 3));
                    break;
                case Shape3dType.Svg:
                    string svgPath = System.IO.Path.Combine(tortario.common.Settings.AppPaths.BaseSvg, "leaf-4.svg");
                    values.Add(new StringValuePanel("SVG Path", svgPath));
                    values.Add(new FloatValuePanel("Size X", 10.0f));
                    values.Add(new FloatValuePanel("Size Y", 10.0f));
                    values.Add(new FloatValuePanel("Size Z", 1.0f));
                    values.Add(new IntValuePanel("Sampling Level", 5));
                    break;
                case Shape3dType.Tetrahedron:
                    values.Add(new FloatValuePanel("Base Length", 2.0f));
                    values.Add(new FloatValuePanel("Height", 2.0f));
                    break;
                case Shape3dType.Text:
                    // Text and Font are flagged as required fields.
                    values.Add(new StringValuePanel("Text") { IsValueRequired=true, Value = "Text" });
                    values.Add(new FontDictionaryValuePanel("Font", tortario.common.Settings.FontFiles,
                        tortario.common.Settings.DefaultFontKey) { IsValueRequired=true});
                    values.Add(new FloatValuePanel("Text Height", 2.0f));
                    values.Add(new FloatValuePanel("Height", 1.0f));
                    break;
                case Shape3dType.Torus:
                    values.Add(new FloatValuePanel("Ellipse Width", 2.0f));
                    values.Add(new FloatValuePanel("Ellipse Height", 2.0f));
                    values.Add(new IntValuePanel("Ellipse Points", defaultCirclePoints));
                    values.Add(new FloatValuePanel("Radius", 3.0f));
                    // A full turn, 2π.
                    values.Add(new RotationValuePanel("Angle", (float)System.Math.PI*2.0f));
                    values.Add(new IntValuePanel("Step Count", 64));
                    break;
                case Shape3dType.Trace:
                    string tracePath = System.IO.Path.Combine(tortario.common.Settings.AppPaths.Data, "trace/trace-test.png");
                    values.Add(new StringValuePanel("Image Path", tracePath));
                    values.Add(new FloatValuePanel("Size X", 10.0f));
                    values.Add(new FloatValuePanel("Size Y", 10.0f));
                    values.Add(new FloatValuePanel("Size Z", 1.0f));
                    values.Add(new BoolValuePanel("Smooth", false));
                    // Slider limits are 0 to 1 for the ratio and 1 to 5 for the count.
                    values.Add(new FloatSliderPanel("Smooth Ratio", 0.5f) { MinValue=0, MaxValue=1 });
                    values.Add(new IntSliderPanel("Smooth Count", 1) { MinValue=1, MaxValue=5 });
                    break;
                case Shape3dType.Tube:
                    values.Add(new FloatValuePanel("Outer Radius", 1.0f));
                    values.Add(new FloatValuePanel("Inner Radius", 0.75f));
                    values.Add(new FloatValuePanel("Height", 4.0f));
                    values.Add(new IntValuePanel("Circle Points", defaultCirclePoints));
                    break;
                    
            }
            return GetJsonFromValues(values);
        }

        /// <summary>
        /// Joins the fragments from each panel's GetJson in list order, separated by a comma and a
        /// newline, inside one pair of braces. Three panels give "{" + a + ",\n" + b + ",\n" + c +
        /// "}", and an empty list gives "{}".
        /// </summary>
        private string GetJsonFromValues(List<ValuePanel> values)
        {
            System.Text.StringBuilder jsonBuilder = new System.Text.StringBuilder();
            jsonBuilder.Append("{");
            int index = 0;
            foreach (ValuePanel panel in values)
            {
                // The index puts separators only between fragments, never before the first one.
                if (index > 0)
                {
                    jsonBuilder.Append(",\n");
                }
                jsonBuilder.Append(panel.GetJson());
                ++index;
            }
            jsonBuilder.Append("}");
            return jsonBuilder.ToString();
        }

        /// <summary>
        /// Each header is wrapped in a bordered box with a right-edge line so that the pane edge
        /// stays drawn; the header is returned so callers can keep it.
        /// </summary>
        private TextHeader AddLeftHeader(string headerText)
        {
            TextHeader textHeader = new TextHeader();
            textHeader.HeaderText = headerText;
            textHeader.Background = headerBrush;
            textHeader.HeaderFontWeight = FontWeights.Bold;
            textHeader.HeaderForeground = Brushes.White;
            panelToolsLeft.Children.Add(WrapBorder(textHeader, DEFAULT_BUTTON_HEIGHT));
            return textHeader;
        }

        /// <summary>
        /// DockPanel docks children in the order they are added. The hole icon is docked right
        /// first and so is rightmost, the visibility icon sits just left of it, and the Items text
        /// fills the rest. tvItem_PreviewMouseDown's right-hand click zones follow the same order.
        /// </summary>
        private void AddItemsHeader()
        {
            DockPanel panelHeader = new DockPanel();
            panelHeader.Background = headerBrush;
            holeImageControl = new System.Windows.Controls.Image();
            holeImageControl.Source = holeImage;
            holeImageControl.Width = DEFAULT_IMAGE_SIZE;
            holeImageControl.Height = DEFAULT_IMAGE_SIZE;
            holeImageControl.ToolTip = "Toggle Item from Solid to Hole (Key = H)";
            holeImageControl.Margin = new Thickness(0, 0, 2, 0);
            DockPanel.SetDock(holeImageControl, Dock.Right);
            System.Windows.Controls.Image imageVisible = new System.Windows.Controls.Image();
            imageVisible.Source = visibleImage;
            imageVisible.Width = DEFAULT_IMAGE_SIZE;
            imageVisible.Height = DEFAULT_IMAGE_SIZE;
            imageVisible.ToolTip = "Toggle Item Visibility (Key = V)";
            imageVisible.Margin = new Thickness(0, 0, 2, 0);
            DockPanel.SetDock(imageVisible, Dock.Right);
                        TextHeader textItems = new TextHeader();
            textItems.HeaderText = "Items";
            textItems.HeaderFontWeight = FontWeights.Bold;
            textItems.HeaderForeground = Brushes.White;
            textItems.Background = headerBrush;
            panelHeader.Children.Add(holeImageControl);
            panelHeader.Children.Add(imageVisible);
            panelHeader.Children.Add(textItems);
            Border border = new Border();
            border.Child = panelHeader;
            border.Height = DEFAULT_BUTTON_HEIGHT;
            border.BorderThickness = new Thickness(0, 0, 1, 0);
            border.BorderBrush = borderBrush;
            panelToolsRight.Children.Add(border);
        }

        private TextHeader AddRightHeader(string headerText)
        {
            TextHeader textHeader = new TextHeader();
            textHeader.HeaderText = headerText;
            textHeader.Background = headerBrush;
            textHeader.HeaderFontWeight = FontWeights.Bold;
            textHeader.HeaderForeground = Brushes.White;
            panelToolsRight.Children.Add(WrapBorder(textHeader, DEFAULT_BUTTON_HEIGHT));
            return textHeader;
        }

        /// <summary>
        /// Fixed height, with a 1-pixel right edge in borderBrush.
        /// </summary>
        private Border WrapBorder(UserControl control, double height)
        {
            return new Border()
            {
                Child = control,
                Height = height,
                BorderThickness = new Thickness(0, 0, 1, 0),
                BorderBrush = borderBrush
            };
        }

        /// <summary>
        /// Builds the right pane: the Properties header and editor host, then the Items header,
        /// then the item tree inside a scroll viewer hosted in gridTreeHost.
        /// </summary>
        private void SetupRightToolbar()
        {
            propertiesHeader = AddRightHeader("Properties");
            shapeEditorPanel = new Shape3dEditorPanel();
            shapeEditorPanel.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#181A1F"));
            // This host shows the selected item's properties; its action button sends them to the
            // engine through propertiesHostPanel_ActionClicked.
            propertiesHostPanel = new EditorHostPanel();
            propertiesHostPanel.ActionButtonText = "Properties";
            propertiesHostPanel.Panel = shapeEditorPanel;
            propertiesHostPanel.CancelVisible = false;
            propertiesHostPanel.Height = 392;
            propertiesHostPanel.ActivateEditMode();
            propertiesHostPanel.ActionClicked += propertiesHostPanel_ActionClicked;
            panelToolsRight.Children.Add(propertiesHostPanel);
            AddItemsHeader();
            treeView = new TreeView();
            treeView.Tag = "single";
            treeView.Background = treeItemBackgroundBrush;
            treeView.Foreground = Brushes.White;
            treeView.BorderThickness = new Thickness(0);
            // The as cast gives null if the resource is absent, which leaves the default container
            // style.
            treeView.ItemContainerStyle = Application.Current.Resources["TreeViewItemStyle1"] as Style;
            treeView.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            scrollTree = new ScrollViewer();
            scrollTree.Background = System.Windows.Media.Brushes.Transparent;
            scrollTree.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            scrollTree.PreviewMouseWheel += scrollTree_PreviewMouseWheel;
            scrollTree.ScrollChanged += scrollTree_ScrollChanged;
            scrollTree.Content = treeView;
            // gridTreeHost must be focusable to receive PreviewKeyDown. tvItem_MouseUp focuses it
            // after a click so that shortcut keys act on the tree.
            gridTreeHost.Focusable = true;
            gridTreeHost.Children.Add(scrollTree);
            gridTreeHost.PreviewKeyDown += gridTreeHost_PreviewKeyDown;
        }

        /// <summary>
        /// Acts only when both the source and the original source are scroll viewers, so scroll
        /// changes from other elements inside the tree are ignored. While the vertical scroll bar
        /// shows, the hole icon's right margin grows from 2 to 19, which moves the header icons
        /// left.
        /// </summary>
        private void scrollTree_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.OriginalSource is ScrollViewer && e.Source is ScrollViewer)
            {
                ScrollViewer scroller = (ScrollViewer)e.OriginalSource;
                if (scroller.ComputedVerticalScrollBarVisibility==Visibility.Visible)
                {
                    holeImageControl.Margin = new Thickness(0, 0, 19, 0);
                }
                else
                {
                    holeImageControl.Margin = new Thickness(0, 0, 2, 0);
                }
            }
        }
        /// <summary>
        /// Scrolls by the raw wheel delta in offset units: at offset 300, a delta of 120 (one notch
        /// forward) gives 180. Marking the event handled stops the paired bubbling MouseWheel, so
        /// nothing scrolls a second time.
        /// </summary>
        private void scrollTree_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer sv = (ScrollViewer)sender;
            double offset = sv.VerticalOffset - e.Delta;
            sv.ScrollToVerticalOffset(offset);
            e.Handled = true;
        }

        /// <summary>
        /// Single-letter shortcuts work only while Ctrl is up. E and O go through
        /// HandleWorkplaneCommandRequest, which checks the clipboard first, and P edits the single
        /// selected item. F, G, H, S and V run view methods on the current selection. Delete
        /// removes the tree's selected row, using the key in its Tag.
        /// </summary>
        private void gridTreeHost_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            bool isCtrlDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            if (!isCtrlDown)
            {
                if (e.Key == Key.E)
                {
                    HandleWorkplaneCommandRequest("e");
                }
                else if (e.Key == Key.F)
                {
                    engine.RunViewMethod(viewId, "focus_selected_workplane_items");
                }
                else if (e.Key == Key.G)
                {
                    engine.RunViewMethod(viewId, "group_selected_workplane_items");
                }
                else if (e.Key == Key.H)
                {
                    engine.RunViewMethod(viewId, "toggle_hole_workplane_items");
                } else if (e.Key == Key.O)
                {
                    HandleWorkplaneCommandRequest("o");
                } else if (e.Key == Key.P)
                {
                    PromptEditShape();
                }
                else if (e.Key == Key.S)
                {
                    engine.RunViewMethod(viewId, "split_up_selected_workplane_items");
                }
                else if (e.Key == Key.V)
                {
                    engine.RunViewMethod(viewId, "toggle_visible_workplane_items");
                }
                else if (e.Key == Key.Delete)
                {
                    if (treeView.SelectedItem != null)
                    {
                        // Tag holds the item key set in CreateTreeViewItem.
                        string itemKey = ((TreeViewItem)treeView.SelectedItem).Tag.ToString();
                        engine.RunSourceMethod(source.Key, "delete_workplane_item", itemKey);
                    }
                }
            }
        }
        /// <summary>
        /// Asks the view for the single selected item's key; an empty or null key does nothing.
        /// </summary>
        private void PromptEditShape()
        {
            string itemKey = engine.GetViewParameter(viewId, "single_selected_item_key");
            if (!string.IsNullOrEmpty(itemKey))
            {
                HandleModifyWorkplaneItemRequest(itemKey);
            }
        }
        /// <summary>
        /// Same Delete path as gridTreeHost_PreviewKeyDown, for the tree itself.
        /// </summary>
        private void treeItems_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                if (treeView.SelectedItem != null)
                {
                    string itemKey = ((TreeViewItem)treeView.SelectedItem).Tag.ToString();
                    engine.RunSourceMethod(source.Key, "delete_workplane_item", itemKey);
                }
            }
        }

        /// <summary>
        /// Expects a top-level "items" property holding an array, e.g. {"items":[{...},{...}]}.
        /// Each object in the array becomes a top-level row in array order. Other properties and
        /// non-object entries are skipped, and rows whose keys are already known are replaced
        /// rather than appended.
        /// </summary>
        private void LoadWorkplaneTree()
        {
            string treeText = engine.GetSourceParameter(source.Key, "workplane_tree_json");
            NewtonJsonLinq.JObject workplaneTreeJson = NewtonJsonLinq.JObject.Parse(treeText);
            foreach (NewtonJsonLinq.JToken objToken in workplaneTreeJson.Children())
            {
                // For a top-level property, Path is the property's name, so this finds "items".
                if (objToken.Path.ToString() == "items")
                {
                    if (objToken.Type == NewtonJsonLinq.JTokenType.Property)
                    {
                        NewtonJsonLinq.JToken itemsToken = (NewtonJsonLinq.JProperty)objToken;
                        // A property's only child is its value, which here is expected to be the
                        // array.
                        foreach (NewtonJsonLinq.JToken valueToken in itemsToken.Children())
                        {
                            if (valueToken.Type == NewtonJsonLinq.JTokenType.Array)
                            {
                                foreach (NewtonJsonLinq.JToken arrayToken in valueToken.Children())
                                {
                                    if (arrayToken.Type==NewtonJsonLinq.JTokenType.Object)
                                    {
                                        NewtonJsonLinq.JObject itemObject = (NewtonJsonLinq.JObject)arrayToken;
                                        LoadWorkplaneTreeItemJson(itemObject);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds or replaces the item's row ("key", "name", "is_visible", "is_hole"), then adds the
        /// objects of its "shapes" array as rows beneath it.
        /// </summary>
        private void LoadWorkplaneTreeItemJson(NewtonJsonLinq.JObject itemObject)
        {
            TreeItemState state = new TreeItemState();
            // A missing key or name property gives null, and ToString then throws.
            state.Key = itemObject["key"].ToString();
            state.Name = itemObject["name"].ToString();
            state.IsVisible = itemObject.Value<bool>("is_visible");
            state.IsHole = itemObject.Value<bool>("is_hole");
            // Level 1 marks a top-level item row; shape rows use level 2.
            state.Level = 1;
            TreeViewItem tvi = CreateTreeViewItem(state);
            // A known key is replaced at the same index, so the row keeps its place in the list;
            // the old row and its shape children leave with it.
            if (treeViewItems.ContainsKey(state.Key))
            {
                treeView.Items[treeView.Items.IndexOf(treeViewItems[state.Key])] = tvi;
            }
            else
            {
                treeView.Items.Add(tvi);
            }
            // Indexer assignment both adds and overwrites, so reloading a key needs no removal
            // first.
            treeViewItems[state.Key] = tvi;
            treeState[state.Key] = state;
            foreach (NewtonJsonLinq.JObject shapeObject in itemObject.SelectTokens("shapes[*]"))
            {
                state.ShapeItemKeys.Add(shapeObject["key"].ToString());
                LoadWorkplaneTreeShapeItemJson(state.Key, shapeObject);
            }
            // A new TreeViewItem starts unselected, so the stored selection is put back.
            SetItemSelection(state.Key, selectedItems.Contains(state.Key));
        }

        /// <summary>
        /// Every row, top-level or shape, is built here and given the same mouse handlers. Its
        /// header panel is recorded in treeViewPanels under the key, replacing any earlier panel.
        /// </summary>
        private TreeViewItem CreateTreeViewItem(TreeItemState state)
        {
            TreeViewItem treeViewItem = new TreeViewItem
            {
                Foreground = System.Windows.Media.Brushes.White,
                Width = this.treeView.Width,
                Tag = state.Key,
                Background = System.Windows.Media.Brushes.Transparent,
            };
            WorkplaneTreeItemPanel item = new WorkplaneTreeItemPanel();
            item.Item = state;
            treeViewItem.Header = item;
            // MouseUp does the selecting; PreviewMouseDown records clicks and handles the toggle
            // zones.
            treeViewItem.MouseUp += tvItem_MouseUp;
            treeViewItem.PreviewMouseDown += tvItem_PreviewMouseDown;
            if (treeViewPanels.ContainsKey(state.Key))
            {
                treeViewPanels[state.Key] = item;
            } else
            {
                treeViewPanels.Add(state.Key, item);
            }
            return treeViewItem;
        }

        /// <summary>
        /// Splits the row by x position. The left 24 pixels toggle expansion. The rightmost 52
        /// pixels form two 26-pixel halves: the left half toggles visibility and the right half
        /// toggles hole. Presses in the middle feed double-click detection. Example with
        /// ActualWidth 300: rightOffset is 248, so a press at x 260 gives delta 12 (visibility) and
        /// a press at x 285 gives delta 37 (hole).
        /// </summary>
        private void tvItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            doubleClickDetected = false;
            TreeViewItem tvi = (TreeViewItem)sender;
            string itemKey = tvi.Tag.ToString();
            Point p = e.GetPosition(tvi);
            double leftOffset = DEFAULT_IMAGE_SIZE;
            double rightButtonBoundary = 52;
            double rightOffset = treeView.ActualWidth - rightButtonBoundary;
            if (p.X < leftOffset)
            {
                // Toggle tree view item expanded                
                tvi.IsExpanded = !tvi.IsExpanded;
            }
            else if (p.X > rightOffset)
            {
                // The value sent is the opposite of the cached state; the cache itself changes
                // only when the row is reloaded.
                if (treeState.ContainsKey(itemKey))
                {
                    var state = treeState[itemKey];
                    double delta = p.X - rightOffset;
                    double halfWidth = rightButtonBoundary * 0.5;
                    if (delta < halfWidth)
                    {
                        bool isVisible = !state.IsVisible;
                        string operationKey = Shape3dOperation.SetIsVisible.ToString().ToLower();
                        // For example, {"is_visible": false} when the item is visible now.
                        string operationJson = "{\"is_visible\": " + (isVisible ? "true" : "false") + "}";
                        engine.OperateWorkplaneItem(viewId, operationKey, itemKey, operationJson);
                    }
                    else
                    {
                        bool isHole = !state.IsHole;
                        string operationKey = Shape3dOperation.SetIsHole.ToString().ToLower();
                        string operationJson = "{\"is_hole\": " + (isHole ? "true" : "false") + "}";
                        engine.OperateWorkplaneItem(viewId, operationKey, itemKey, operationJson);
                    }
                }
            }
            else
            {
                // A double-click is a press on an already selected row within 500 ms of the press
                // that first selected it. Ticks are 100 ns, so dividing by 10000 gives ms:
                // 3,000,000 ticks is 300 ms and counts as a double-click, while 7,000,000 is 700
                // ms and does not, so the release then deselects the row.
                if (tvi.IsSelected)
                {
                    itemAlreadySelectedKey = itemKey;
                    long difference = (DateTime.Now.Ticks - firstClickTicks) / 10000;
                    doubleClickDetected = difference < DOUBLE_CLICK_THRESHOLD_MS;
                }
                else
                {
                    // A press on an unselected row starts the timing.
                    itemAlreadySelectedKey = "";
                    firstClickTicks = DateTime.Now.Ticks;
                }
            }
            // Marking the event handled stops the TreeViewItem's own mouse-down selection, so
            // selection comes only from tvItem_MouseUp.
            e.Handled = true;
        }

        /// <summary>
        /// Keeps the row and its header panel in step; keys not in treeViewItems, such as shape
        /// rows, are ignored.
        /// </summary>
        private void SetItemSelection(string itemKey, bool isSelected)
        {
            if (treeViewItems.ContainsKey(itemKey))
            {
                TreeViewItem tvi = treeViewItems[itemKey];
                tvi.IsSelected = isSelected;
                WorkplaneTreeItemPanel wtip = treeViewPanels[itemKey];
                wtip.IsSelected = isSelected;
            }
        }

        /// <summary>
        /// Acts only on keys starting "ITEM-". A press on an already selected row focuses the view
        /// on the selection if it was a double-click; otherwise the row is deselected here and in
        /// the engine. A press on another row clears all others first when Ctrl is up, or joins the
        /// selection when Ctrl is down. In either case the engine is told, and singleSelect says
        /// which.
        /// </summary>
        private void tvItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem tvi = (TreeViewItem)sender;
            string itemKey = tvi.Tag.ToString();
            if (!string.IsNullOrEmpty(itemKey))
            {
                if (itemKey.StartsWith("ITEM-"))
                {
                    if (itemKey == itemAlreadySelectedKey)
                    {
                        if (doubleClickDetected)
                        {
                            engine.RunViewMethod(viewId, "focus_selected_workplane_items");
                        }
                        else
                        {
                            SetItemSelection(itemKey, false);
                            engine.DeselectWorkplaneItem(viewId, itemKey);
                            selectedItems.Remove(itemKey);
                        }
                    }
                    else
                    {
                        bool singleSelect = !Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl);
                        if (singleSelect)
                        {
                            // Deselect all other selected items
                            HandleWorkplaneClearSelections();
                            selectedItems.Add(itemKey);
                            SetItemSelection(itemKey, true);
                        }
                        else
                        {
                            // Add to selected list
                            selectedItems.Add(itemKey);
                            // While TreeView's private IsSelectionChangeActive is true, setting
                            // IsSelected on further rows does not clear the previous one, so
                            // several rows stay selected. The old value is put back afterwards.
                            object value = IsSelectionChangeActiveProperty.GetValue(treeView, null);
                            IsSelectionChangeActiveProperty.SetValue(treeView, true, null);
                            foreach (string key in selectedItems)
                            {
                                SetItemSelection(key, true);
                            }
                            IsSelectionChangeActiveProperty.SetValue(treeView, value, null);
                        }
                        engine.SelectWorkplaneItem(viewId, itemKey, singleSelect);
                    }
                }
                else
                {
                    return;
                }
                // Focus goes to gridTreeHost so that the next shortcut key reaches its
                // PreviewKeyDown.
                gridTreeHost.Focus();
                RefreshPropertiesHeader();
            }
        }

        /// <summary>
        /// Looked up once by reflection as a non-public instance property of TreeView; both
        /// multi-select paths use it.
        /// </summary>
        private static readonly System.Reflection.PropertyInfo IsSelectionChangeActiveProperty =
            typeof(TreeView).GetProperty(
                "IsSelectionChangeActive", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        /// <summary>
        /// Adds a shape row under its parent row at level 2 and records the shape key against the
        /// parent key. If the parent is not in treeViewItems, nothing is added. Shape rows get no
        /// entry in treeViewItems or treeState.
        /// </summary>
        private void LoadWorkplaneTreeShapeItemJson(string itemKey, NewtonJsonLinq.JObject itemObject)
        {
            if (treeViewItems.ContainsKey(itemKey))
            {
                TreeViewItem parentView = treeViewItems[itemKey];
                string name = itemObject["name"].ToString();
                string key = itemObject["key"].ToString();
                TreeItemState state = new TreeItemState();
                state.Key = key;
                state.Name = name;
                state.Level = 2;
                TreeViewItem tvi = CreateTreeViewItem(state);
                parentView.Items.Add(tvi);
                if (shapeItemLookup.ContainsKey(key))
                {
                    shapeItemLookup[key] = itemKey;
                } else
                {
                    shapeItemLookup.Add(key, itemKey);
                }
            }
        }

        /// <summary>
        /// Each key is fetched from the engine and loaded on its own, in list order.
        /// </summary>
        private void AddWorkplaneTreeItems(List<string> itemKeys)
        {
            foreach (string itemKey in itemKeys)
            {
                AddWorkplaneTreeItem(itemKey);
            }
        }

        /// <summary>
        /// Empty JSON from the engine means no row is added; malformed JSON makes JObject.Parse
        /// throw.
        /// </summary>
        private void AddWorkplaneTreeItem(string itemKey)
        {
            string itemJson = engine.GetSourceWorkplaneItemJson(source.Key, itemKey);
            if (!string.IsNullOrEmpty(itemJson))
            {
                NewtonJsonLinq.JObject itemObject = NewtonJsonLinq.JObject.Parse(itemJson);
                if (itemObject != null)
                {
                    LoadWorkplaneTreeItemJson(itemObject);
                }
            }
        }

        /// <summary>
        /// WPF popups do not move with their window. Nudging each open popup's offset by +1 and
        /// back makes it re-place itself against the moved window. The view is then resized to the
        /// context's current size.
        /// </summary>
        private void parentWindow_LocationChanged(object sender, EventArgs e)
        {
            foreach (PopupWindow window in popups)
            {
                if (window.IsOpen)
                {
                    window.HorizontalOffset += 1;
                    window.HorizontalOffset -= 1;
                }
            }
            ForceResize();
        }

        /// <summary>
        /// Passes the context's current size to the engine so that the view matches the control.
        /// </summary>
        private void ForceResize()
        {
            engine.ResizeView(viewId, ogcScriptContext.ViewWidth,
                ogcScriptContext.ViewHeight);
        }

        /// <summary>
        /// Builds the script console bound to this source and view, with its own "BSS-" source key.
        /// The text is taken from the engine each time, not from scriptConsoleText. The window is
        /// created but not shown; ShowScriptWindow shows it.
        /// </summary>
        private void SetupScriptWindow()
        {
            scriptPanel = new ScriptConsolePanel();
            scriptPanel.Source = source;
            scriptPanel.ViewId = viewId;
            scriptPanel.BackendScriptSourceKey = "BSS-" + source.Key;
            scriptPanel.Engine = this.engine;
            scriptConsoleText = engine.GetSourceParameter(source.Key, "backend_script_text");
            scriptPanel.ScriptText = scriptConsoleText;
            windowScript = new HostToolWindow();
            windowScript.Title = "Script Console - Workplane " + source.Key;
            windowScript.Width = 540;
            windowScript.Height = 480;
            windowScript.LoadUserControl(scriptPanel);
            windowScript.Closing += windowScript_Closing;
        }

        /// <summary>
        /// Keeps the edited text when the console closes.
        /// </summary>
        private void windowScript_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            scriptConsoleText = scriptPanel.ScriptText;
        }

        /// <summary>
        /// Runs from the first Loaded, when ActualWidth and the view settings exist. It builds the
        /// add-shape, align, color, grid-settings and measure popups, all placed relative to this
        /// control, and lists them in popups for moving, resizing and saving state. Each -= before
        /// a += keeps a handler from being attached twice.
        /// </summary>
        private void SetupPopupWindows()
        {
            popupAddShape = new PopupWindow();
            popupAddShape.Tag = "add_shapes";
            // The second assignment is the one that stays, so "Add Shapes" is this popup's key in
            // popupOpenState.
            popupAddShape.Tag = "Add Shapes";
            popupAddShape.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            popupAddShape.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            popupAddShape.SelectionChanged += popup_SelectionChanged;
            popupAddShape.PlacementTarget = this;
            popupAddShape.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            popupAddShape.PreviewMouseDown -= popupAddShape_PreviewMouseDown;
            popupAddShape.PreviewMouseDown += popupAddShape_PreviewMouseDown;
            popupAddShape.IsOpen = false;
            panelAddShapeHost = new EditorHostPanel();
            panelAddShapeHost.ActionClicked -= panelAddShapeHost_ActionClicked;
            panelAddShapeHost.ActionClicked += panelAddShapeHost_ActionClicked;

            alignPanel = new Align3dPanel() { };
            alignPanel.Align3dModeSelected += alignPanel_Align3dModeSelected;
            popupAlign = new PopupWindow();
            popupAlign.Tag = "align";
            popupAlign.Title = "Alignment";
            popupAlign.LoadUserControl(alignPanel);
            popupAlign.SelectionChanged += popup_SelectionChanged;
            popupAlign.PlacementTarget = this;
            popupAlign.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            popupAlign.IsOpen = false;

            colorPanel = new ColorPickerPanel();
            colorPanel.SelectedColor = System.Windows.Media.Colors.White;
            colorPanel.Height = 264;
            colorPanel.Width = 200.0;
            colorPanel.ColorSelected += colorPanel_ColorSelected;
            popupColor = new PopupWindow();
            popupColor.Tag = "color";
            popupColor.Title = "Color";
            popupColor.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            popupColor.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            popupColor.LoadUserControl(colorPanel);
            popupColor.SelectionChanged += popup_SelectionChanged;
            popupColor.PreviewMouseDown -= popupColor_PreviewMouseDown;
            popupColor.PreviewMouseDown += popupColor_PreviewMouseDown;
            popupColor.Closed += popupColor_Closed;
            popupColor.PlacementTarget = this;
            popupColor.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            popupColor.IsOpen = false;
            
            gridSettingsPanel = new GridSettings3dEditorPanel();
            gridSettingsPanel.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#21242B"));
            // Grid settings stored earlier by gridHostPanel_ActionClicked are loaded into the
            // panel.
            if (!string.IsNullOrEmpty(this.ViewSettings.Grid.JsonText))
            {
                gridSettingsPanel.SetJson(this.ViewSettings.Grid.JsonText);
            }
            gridHostPanel = new EditorHostPanel();
            gridHostPanel.ActionButtonText = "Grid";
            gridHostPanel.Panel = gridSettingsPanel;
            gridHostPanel.Width = 232;
            gridHostPanel.Height = 404;
            gridHostPanel.ActivateEditMode();
            gridHostPanel.ActionClicked += gridHostPanel_ActionClicked;
            popupGridSettings = new PopupWindow();
            popupGridSettings.Tag = "grid_settings";
            popupGridSettings.Title = "Grid Settings";
            popupGridSettings.LoadUserControl(gridHostPanel);
            popupGridSettings.PlacementTarget = this;
            popupGridSettings.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            popupGridSettings.SelectionChanged += popup_SelectionChanged;
            // Starting offset based on the tools panel width; OpenGridSettingsPopup recomputes the
            // offsets on each open.
            double toolsWidth = toolsPanel.Width;
            double offsetX = this.ActualWidth - toolsWidth - 8;
            popupGridSettings.HorizontalOffset = offsetX;
            popupGridSettings.VerticalOffset = WORKPLANE_SETTINGS_HEIGHT;
            popupGridSettings.IsOpen = false;

            measurePanel = new Measure3dEditorPanel();
            measureHostPanel = new EditorHostPanel();
            measureHostPanel.ActionButtonText = "Measure";
            measureHostPanel.Panel = measurePanel;
            measureHostPanel.Width = 240;
            measureHostPanel.ActivateEditMode();
            measureHostPanel.ActionClicked -= measureHostPanel_ActionClicked;
            measureHostPanel.ActionClicked += measureHostPanel_ActionClicked;
            // The measure popup sits 8 pixels right of the left pane, below the settings bar.
            double horizontalOffset = 8;
            double verticalOffset = WORKPLANE_SETTINGS_HEIGHT;
            double leftOffset = panelToolsLeft.Width + horizontalOffset;
            popupMeasure = new PopupWindow();
            popupMeasure.Tag = "measure";
            popupMeasure.Title = "Measure";
            popupMeasure.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            popupMeasure.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            popupMeasure.LoadUserControl(measureHostPanel);
            popupMeasure.PlacementTarget = this;
            popupMeasure.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            popupMeasure.HorizontalOffset = leftOffset;
            popupMeasure.VerticalOffset = verticalOffset;
            popupMeasure.SelectionChanged += popup_SelectionChanged;
            popupMeasure.Closed += popupMeasure_Closed;
            
            
            // Every popup that moves with the window or has its open state saved must be in this
            // list.
            popups = new List<PopupWindow>();
            popups.Add(popupAddShape);
            popups.Add(popupAlign);
            popups.Add(popupColor);
            popups.Add(popupGridSettings);
            popups.Add(popupMeasure);
        }

        /// <summary>
        /// Places the color popup at the top left of the view area, 8 pixels past the left pane,
        /// and marks it as the popup Escape closes.
        /// </summary>
        private void OpenColorPopup()
        {            
            double horizontalOffset = panelToolsLeft.Width + 8;
            double verticalOffset = WORKPLANE_SETTINGS_HEIGHT;
            popupColor.HorizontalOffset = horizontalOffset;
            popupColor.VerticalOffset = verticalOffset;
            popupColor.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            popupColor.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            popupColor.IsOpen = true;
            selectedPopup = popupColor;
        }
        /// <summary>
        /// Anchors the popup right and bottom so that parentWindow_SizeChanged moves it with those
        /// edges. The offsets keep it 14 pixels left of the right pane and 100 above the bottom.
        /// </summary>
        private void OpenAlignPopup()
        {
            double horizontalOffset = this.ActualWidth - WORKPLANE_RIGHT_PANE_WIDTH - alignPanel.Width - 14;
            double verticalOffset = this.ActualHeight - alignPanel.Height - 100;
            popupAlign.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            popupAlign.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            popupAlign.HorizontalOffset = horizontalOffset;
            popupAlign.VerticalOffset = verticalOffset;
            popupAlign.IsOpen = true;
            selectedPopup = popupAlign;
        }

        /// <summary>
        /// Example: with ActualWidth 1200, ActualHeight 900 and gridHostPanel at 232 by 404, the
        /// offsets are 1200 − 200 − 232 − 14 = 754 and 900 − 404 − 100 = 396.
        /// </summary>
        private void OpenGridSettingsPopup()
        {
            double horizontalOffset = this.ActualWidth - WORKPLANE_RIGHT_PANE_WIDTH - gridHostPanel.Width - 14;
            double verticalOffset = this.ActualHeight - gridHostPanel.Height - 100;
            popupGridSettings.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            popupGridSettings.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            popupGridSettings.HorizontalOffset = horizontalOffset;
            popupGridSettings.VerticalOffset = verticalOffset;
            popupGridSettings.IsOpen = true;
            selectedPopup = popupGridSettings;
        }

        /// <summary>
        /// Closing the measure popup in any way clears the engine's measurement annotations.
        /// </summary>
        private void popupMeasure_Closed(object sender, EventArgs e)
        {
            engine.RunSourceMethod(source.Key, "clear_annotations");
        }
        /// <summary>
        /// Closing the color popup puts both the tools panel and the engine back in Select mode.
        /// </summary>
        private void popupColor_Closed(object sender, EventArgs e)
        {
            toolsPanel.Mode = ToolsMode.Select;
            engine.SetViewToolsMode(viewId, (int)ToolsMode.Select);
        }

        /// <summary>
        /// Only an action request sends the edited properties; anything else does nothing.
        /// </summary>
        private void propertiesHostPanel_ActionClicked(object sender, ActionEventArgs e)
        {
            if (e.GetIsActionRequested())
            {
                string jsonText = shapeEditorPanel.GetJson();
                engine.UpdateViewEditedProperties(viewId, jsonText);
            }
        }
        /// <summary>
        /// On an action request, refreshes the status bar, stores the JSON in ViewSettings so later
        /// setups reload it, and sends it to the engine. The popup closes whether or not the action
        /// was requested.
        /// </summary>
        private void gridHostPanel_ActionClicked(object sender, ActionEventArgs e)
        {
            if (e.GetIsActionRequested())
            {
                UpdateGridModeStatus(gridSettingsPanel.GridVisible,gridSettingsPanel.GridOrientation);
                UpdateGridSnapStatus(gridSettingsPanel.SnapToGrid);
                string jsonText = gridSettingsPanel.GetJson();
                this.ViewSettings.Grid.JsonText = jsonText;
                engine.UpdateViewSettings(viewId, "grid", jsonText);
            }
            popupGridSettings.IsOpen = false;
        }

        private void UpdateGridModeStatus(bool visible, string orientation)
        {
            if (visible)
            {
                tblkGridMode.Text = "Grid: " + orientation;           
            } else
            {
                tblkGridMode.Text = "Grid: None";
            }
        }
        /// <summary>
        /// Capitalizes the first letter: "translate" shows as "Edit: Translate", and an empty or
        /// null mode shows "Edit: ".
        /// </summary>
        private void UpdateEditModeStatus(string mode)
        {
            string modeText = mode;
            if (!string.IsNullOrEmpty(modeText))
            {
                modeText = modeText[0].ToString().ToUpper() + modeText.Substring(1);
            }
            tblkEditMode.Text = "Edit: " + modeText;
        }
        private void UpdateGridSnapStatus(bool snap)
        {
            if (snap)
            {
                tblkGridSnap.Text = "Snap: On";
            } else {
                tblkGridSnap.Text = "Snap: Off";
            }
        }
        
        /// <summary>
        /// An action request runs a measurement with the panel's JSON. Anything else closes the
        /// popup and clears the annotations, which popupMeasure_Closed also does.
        /// </summary>
        private void measureHostPanel_ActionClicked(object sender, ActionEventArgs e)
        {
            if (e.GetIsActionRequested())
            {
                string jsonText = ((EditorHostPanel)sender).Panel.GetJson();
                engine.RunSourceMethod(source.Key, "measure_items", jsonText);
            } else
            {
                popupMeasure.IsOpen = false;
                engine.RunSourceMethod(source.Key, "clear_annotations");
            }
        }

        private void colorPanel_ColorSelected(object sender, ColorSelectedEventArgs e)
        {
            engine.SetViewPickerColor(viewId, GetHexColor(e.GetColor()));
        }
        /// <summary>
        /// Two uppercase hex digits per channel, with alpha dropped: R 255, G 128, B 0 gives
        /// "#FF8000".
        /// </summary>
        private string GetHexColor(System.Windows.Media.Color c)
        {
            return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }

        /// <summary>
        /// Extrude and revolve build new items from the 2D plane in the shared clipboard. They are
        /// placed at the context-menu point when useMousePosition is true and at the origin
        /// otherwise. Every other operation applies to the selected items and is named by its
        /// lowercased enum name.
        /// </summary>
        private void operationPanel_OperationSelected(object sender, Shape3dOperationEventArgs e)
        {
            
            if (e.GetOperation() == Shape3dOperation.ExtrudeSurfaces)
            {
                Vec3State point = new Vec3State(0);
                if (useMousePosition)
                {
                    Point p = contextMenuGridPoint;
                    point = engine.GetViewScreenspaceTranslation(viewId, (float)p.X,
                        (float)p.Y);
                }
                engine.WorkplaneExtrudeClipboardPlaneItems(
                    common.Settings.PlaneClipboard.SourceKey,
                    common.Settings.PlaneClipboard.PlaneKey,
                    source.Key,
                    point,
                    e.GetJsonText());
            }
            else if (e.GetOperation() == Shape3dOperation.RevolveSurfaces)
            {
                Vec3State offset = new Vec3State(0);
                if (useMousePosition)
                {
                    Point p = contextMenuGridPoint;
                    offset = engine.GetViewScreenspaceTranslation(viewId, (float)p.X, 
                        (float)p.Y);
                }
                engine.WorkplaneRevolveClipboardPlaneItems(
                    common.Settings.PlaneClipboard.SourceKey,
                    common.Settings.PlaneClipboard.PlaneKey,
                    source.Key,
                    offset,
                    e.GetJsonText());
            } else
            {
                engine.OperateSelectedWorkplaneItems(viewId, e.GetOperation().ToString().ToLower(), e.GetJsonText());
            }
        }
        /// <summary>
        /// Focus returns to the view before the selected items are aligned on the chosen axis.
        /// </summary>
        private void alignPanel_Align3dModeSelected(object sender,
            Align3dModeEventArgs e)
        {
            engine.ReactivateInputFocus(viewId);
            engine.AlignSelectedWorkplaneItems(viewId, e.GetAxis(), (int)e.GetAlign());
        }

        /// <summary>
        /// The engine gets the new mode first. Color mode opens the color popup. Select closes it,
        /// and the popup's Closed handler then sets Select again.
        /// </summary>
        private void toolsPanel_ToolsModeSelected(object sender, ToolsModeEventArgs e)
        {
            engine.SetViewToolsMode(viewId, (int)e.GetMode());
            if (e.GetMode() == ToolsMode.Color)
            {
                OpenColorPopup();
            } else if (e.GetMode() == ToolsMode.Select)
            {
                if (popupColor.IsOpen)
                {
                    popupColor.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Follows the host's mode: add mode sends a new item, and edit mode changes the item in
        /// editingItemKey. Both use promptShapeType as the command. The popup closes even on
        /// cancel.
        /// </summary>
        private void panelAddShapeHost_ActionClicked(object sender, ActionEventArgs e)
        {
            if (e.GetIsActionRequested())
            {
                string jsonText = panelAddShapeHost.Panel.GetJson();
                string commandText = promptShapeType.ToString().ToLower();
                engine.ReactivateInputFocus(viewId);
                if (panelAddShapeHost.AddMode)
                {
                    engine.AddSourceWorkplaneItem(source.Key, commandText, jsonText);
                }
                else if (panelAddShapeHost.EditMode)
                {
                    engine.EditSourceWorkplaneItem(source.Key, editingItemKey,
                        commandText, jsonText);
                }
            }
            popupAddShape.IsOpen = false;
        }

        /// <summary>
        /// Selecting a popup starts a drag: it opens the popup if needed, records the start point
        /// and captures the mouse so that this control's PreviewMouseMove keeps firing even outside
        /// its bounds. Deselecting ends the drag.
        /// </summary>
        private void popup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is PopupWindow)
            {
                if (e.GetIsSelected())
                {
                    isPopupSelected = true;
                    selectedPopup = (PopupWindow)sender;
                    if (!selectedPopup.IsOpen)
                    {
                        selectedPopup.IsOpen = true;
                    }
                    popupMouseStart = Mouse.GetPosition(this);
                    this.CaptureMouse();
                }
                else
                {
                    this.ReleaseMouseCapture();
                    isPopupSelected = false;
                }
            }
        }

        /// <summary>
        /// A clicked shape button opens the add popup with that shape's editor panel.
        /// </summary>
        private void addShapePanel_ShapeAdded(object sender, Shape3dAddedEventArgs e)
        {
            Shape3dType shapeType = e.GetShapeType();
            EditorPanel panel = CreateShapePanel(shapeType);
            PromptAddShape(panel, shapeType);
        }

        /// <summary>
        /// Creates one editor panel per listed shape type. Any other value returns null, which
        /// PromptAddShape treats as nothing to show.
        /// </summary>
        private EditorPanel CreateShapePanel(Shape3dType shapeType)
        {
            EditorPanel panel = null;
            switch (shapeType)
            {
                case Shape3dType.Box:
                    panel = new BoxShape3dPanel();
                    break;
                case Shape3dType.Cone:
                    panel = new ConeShape3dPanel();
                    break;
                case Shape3dType.Cube:
                    panel = new CubeShape3dPanel();
                    break;
                case Shape3dType.CuttingSurface:
                    panel = new CuttingSurface3dPanel();
                    break;
                case Shape3dType.Cylinder:
                    panel = new CylinderShape3dPanel();
                    break;
                case Shape3dType.MeshFile:
                    panel = new MeshFileShape3dPanel();
                    break;
                case Shape3dType.Prism:
                    panel = new PrismShape3dPanel();
                    break;
                case Shape3dType.Pyramid:
                    panel = new PyramidShape3dPanel();
                    break;
                case Shape3dType.Sphere:
                    panel = new SphereShape3dPanel();
                    break;
                case Shape3dType.Svg:
                    panel = new SvgShape3dPanel();
                    break;
                case Shape3dType.Tetrahedron:
                    panel = new TetrahedronShape3dPanel();
                    break;
                case Shape3dType.Text:
                    panel = new TextShape3dPanel();
                    break;
                case Shape3dType.Torus:
                    panel = new TorusShape3dPanel();
                    break;
                case Shape3dType.Trace:
                    panel = new TraceShape3dPanel();
                    break;
                case Shape3dType.Tube:
                    panel = new TubeShape3dPanel();
                    break;
            }
            return panel;
        }

        /// <summary>
        /// Matches PromptEditShape except for the mode, the title and editingItemKey. Cutting
        /// surfaces show "Surface" on the action button; other shapes show their enum name. The
        /// vertical offset is copied from popupAddShapes declared in XAML (40), not from
        /// popupAddShape built in code. A null panel opens nothing. Only adding sets the panel's
        /// default name; an edited shape keeps its own.
        /// </summary>
        private void PromptAddShape(EditorPanel panel, Shape3dType shapeType)
        {
            string headerText = "";
            if (shapeType == Shape3dType.CuttingSurface)
            {
                headerText = "Surface";
            }
            if (panel != null)
            {
                promptShapeType = shapeType;
                panel.SetDefaultName(shapeType.ToString());
                panelAddShapeHost.Panel = panel;
                panelAddShapeHost.ActivateAddMode();
                panelAddShapeHost.ActionButtonText = string.IsNullOrEmpty(headerText) ?
                    shapeType.ToString() : headerText;
                double horizontalOffset = 8;
                double verticalOffset = popupAddShapes.VerticalOffset;
                double leftOffset = panelToolsLeft.Width + horizontalOffset;
                popupAddShape.Title = "Add " + shapeType.ToString();
                popupAddShape.LoadUserControl(panelAddShapeHost);
                popupAddShape.VerticalOffset = verticalOffset;
                popupAddShape.HorizontalOffset = leftOffset;
                popupAddShape.IsOpen = true;
            }
        }

        private void popupAddShape_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void ActivateWindow()
        {
            Window w = Window.GetWindow(this);
            if (!w.IsActive)
            {
                w.Activate();
            }
        }
        /// <summary>
        /// Clicking in the color popup activates the host window when it is not already active.
        /// </summary>
        private void popupColor_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Window w = Window.GetWindow(this);
            if (!w.IsActive)
            {
                w.Activate();
            }
        }

        /// <summary>
        /// Each tooltip names the key for its mode.
        /// </summary>
        private void SetupButtonTooltips()
        {
            btnBoundsMode.ToolTip = "Boundary Mode (Key = B)";
            btnRotateMode.ToolTip = "Rotate Mode (Key = R)";
            btnScaleMode.ToolTip = "Scale Mode (Key = Z)";
            btnTranslateMode.ToolTip = "Translate Mode (Key = T)";
            btnFocusSelected.ToolTip = "Focus on Selected (Key = F)";
        }

        /// <summary>
        /// Expanding hides the settings bar, the status bar and both side panes by zeroing their
        /// sizes. Collapsing restores the constants; the default GridLength is Auto, so the right
        /// column sizes to its content again.
        /// </summary>
        private void OgcScriptContext_ExpandRequested(object sender, ExpandRequestedEventArgs e)
        {
            if (e.GetExpanded())
            {
                panelWorkplaneSettings.Height = 0;
                panelWorkplaneStatus.Height = 0;
                panelToolsLeft.Width = 0;
                colDefRight.Width = new GridLength(0);
            }
            else
            {
                panelWorkplaneSettings.Height = WORKPLANE_SETTINGS_HEIGHT;
                panelWorkplaneStatus.Height = WORKPLANE_STATUS_HEIGHT;
                panelToolsLeft.Width = WORKPLANE_TOOLS_PANE_WIDTH;
                colDefRight.Width = new GridLength();
            }
        }


        /// <summary>
        /// Also passes the engine to the script context. The -= before += keeps a single
        /// subscription when the same engine is set twice.
        /// </summary>
        public void SetEngine(EngineWrapper engine)
        {
            this.engine = engine;
            ogcScriptContext.Engine = engine;
            this.engine.EngineStateUpdated -= engine_EngineStateUpdated;
            this.engine.EngineStateUpdated += engine_EngineStateUpdated;
        }

        /// <summary>
        /// Needs Engine set first. The engine may return a new key, which replaces the source's
        /// key, and an empty key stops here. The source is then joined to the view and the BSE- key
        /// is derived. Content is loaded from workplanePath if it names an existing file; otherwise
        /// the tree is built from the engine. File.Exists on an empty path returns false.
        /// </summary>
        public void LoadSource(WorkplaneSource source)
        {
            this.source = source;
            workplaneName = source.Name;
            this.source.Key = engine.CreateSource(MeshSourceType.Workplane, this.source.Key);
            if (!string.IsNullOrEmpty(this.source.Key))
            {
                viewId = ogcScriptContext.ViewId;
                this.source.WorkingPath = engine.GetSourceWorkingPath(this.source.Key);
                engine.AddSourceToView(this.source.Key, viewId);
                string workplaneFilePath = "";
                if (!string.IsNullOrEmpty(workplanePath))
                {
                    workplaneFilePath = workplanePath;
                }
                backendSeriesSourceKey = "BSE-" + this.source.Key;
                if (System.IO.File.Exists(workplaneFilePath))
                {
                    LoadWorkplaneFromFile(workplaneFilePath);
                } else
                {
                    LoadWorkplaneTree();
                }
            }
        }

        /// <summary>
        /// Always points at temp.zip in the source's working path, which is fetched from the engine
        /// on each read.
        /// </summary>
        private SourceSettings GetSourceSettings()
        {
            SourceSettings settings = new SourceSettings();
            source.WorkingPath = engine.GetSourceWorkingPath(source.Key);
            string workplaneFilePath = System.IO.Path.Combine(source.WorkingPath, "temp.zip");
            settings.Values.Add(SETTINGS_WORKPLANE_PATH, workplaneFilePath);
            return settings;
        }

        /// <summary>
        /// Only records the path; LoadSource uses it later.
        /// </summary>
        private void SetSourceSettings(SourceSettings value)
        {
            if (value.Values.ContainsKey(SETTINGS_WORKPLANE_PATH))
            {
                workplanePath = value.Values[SETTINGS_WORKPLANE_PATH];
            }                      
        }

        private void SetIsLoading(bool value)
        {
            if (value != isLoading)
            {
                isLoading = value;
            }
        }

        /// <summary>
        /// Each case copies what it needs from the event and runs its UI work through
        /// Dispatcher.Invoke, which waits for that work to finish. View events match on the view id
        /// as text with type "VIEW"; source events match on source.Key with type "SOURCE". Unknown
        /// event types do nothing.
        /// </summary>
        private void engine_EngineStateUpdated(object sender, EngineEventArgs e)
        {
            string senderKey = e.SenderKey;
            string senderType = e.SenderType;
            
            if (senderKey == viewId.ToString())
            {
                if (senderType == "VIEW")
                {
                    switch(e.EventType)
                    {
                        case "EDIT_MODE_UPDATED":
                            string editMode = e.EventValue;
                            // applyToEngine is false because the change came from the engine; it
                            // is only shown, not sent back.
                            this.Dispatcher.Invoke(new Action(
                                () =>
                                {
                                    bool applyToEngine = false;
                                    SetEditMode(editMode, applyToEngine);
                                    return;
                                }
                            ));
                            break;
                        case "CONTEXT_MENU_REQUESTED":
                            // The values arrive packed; x and y are parsed with double.Parse and
                            // used as offsets relative to this control.
                            Dictionary<string, string> values = EventValues.Unpack(e.EventValue);
                            double mouseX = double.Parse(values["x"]);
                            double mouseY = double.Parse(values["y"]);
                            this.Dispatcher.Invoke(new Action(
                                () =>
                                {
                                    ShowContextMenu(mouseX, mouseY);
                                    return;
                                }));
                            break;
                        case "WORKPLANE_COMMAND_REQUESTED":
                            string commandKey = e.EventValue;
                            this.Dispatcher.Invoke(new Action(
                                () =>
                                {
                                    HandleWorkplaneCommandRequest(commandKey);
                                    return;
                                }));
                            break;
                        case "CONTEXT_MENU_CLOSED":
                            this.Dispatcher.Invoke(new Action(
                                () =>
                                {
                                    HideContextMenu();
                                    return;
                                }));
                            break;
                        case "ESCAPE_PRESSED":
                            this.Dispatcher.Invoke(new Action(
                                () =>
                                {
                                    HideContextMenu();
                                    CloseSelectedPopup();
                                    return;
                                }));
                            break;
                        case "PROPERTIES_UPDATED":
                            string propertiesJson = e.EventValue;
                            this.Dispatcher.Invoke(new Action(
                                () =>
                                {
                                    UpdatePropertiesJson(propertiesJson);
                                    return;
                                }));
                            break;
                        case "GRID_SETTINGS_SNAP_CHANGED":
                            // Only the exact text "true" turns snapping on.
                            bool snapToGrid = e.EventValue == "true";
                            this.Dispatcher.Invoke(new Action(
                                () =>
                                {
                                    UpdateGridSettingsSnapToGrid(snapToGrid);
                                    return;
                                }));
                            break;
                        case "WORKPLANE_ITEM_SELECTED":
                            Dictionary<string, string> selectValues = EventValues.Unpack(e.EventValue);
                            string workplaneItemKey = selectValues["key"];
                            // key must be present and single_select must parse as a bool, or this
                            // throws.
                            bool singleSelect = bool.Parse(selectValues["single_select"]);
                            this.Dispatcher.Invoke(new Action(
                                () =>
                                {
                                    HandleWorkplaneItemSelected(workplaneItemKey, singleSelect);
                                    return;
                                }));
                            break;
                        case "WORKPLANE_ITEMS_SELECTED":
                            string itemKeysText = e.EventValue;
                            this.Dispatcher.Invoke(new Action(
                                () =>
                                {
                                    HandleWorkplaneItemsSelected(KeysFromText(itemKeysText));
                                    return;
                                }));
                            break;
                        case "WORKPLANE_ITEM_DESELECTED":
                            string deselectedItemKey = e.EventValue;
                            this.Dispatcher.Invoke(new Action(
                                () =>
                                {
                                    HandleWorkplaneItemDeselected(deselectedItemKey);
                                    return;
                                }));
                            break;
                        case "WORKPLANE_CLEAR_SELECTIONS":
                            this.Dispatcher.Invoke(new Action(
                                () =>
                                {
                                    HandleWorkplaneClearSelections();
                                    return;
                                }));
                            break;
                        case "WORKPLANE_MEASURE_REQUESTED":
                            string measureRequestJson = e.EventValue;
                            this.Dispatcher.Invoke(new Action(
                                () =>
                                {
                                    HandleWorkplaneMeasureRequested(measureRequestJson);
                                    return;
                                }));
                            break;
                    }
                }
            } else if (senderKey == source.Key)
            {
                if (senderType == "SOURCE")
                {
                    switch (e.EventType)
                    {
                        case "WORKPLANE_ITEM_ADDED":
                            string addedItemKey = e.EventValue;
                            this.Dispatcher.Invoke(new Action(
                                () =>
                                {
                                    AddWorkplaneTreeItem(addedItemKey);
                                    return;
                                }));
                            break;
                        case "WORKPLANE_ITEMS_ADDED":
                            string addedItemKeysText = e.EventValue;
                            this.Dispatcher.Invoke(new Action(
                                () =>
                                {
                                    AddWorkplaneTreeItems(KeysFromText(addedItemKeysText));
                                    return;
                                }));
                            break;
                        // A grouped item's row is removed; the group's own row is refreshed by
                        // WORKPLANE_ITEM_GROUPED_PARENT.
                        case "WORKPLANE_ITEM_GROUPED":
                            string groupedItemKey = e.EventValue;
                            this.Dispatcher.Invoke(new Action(
                                () =>
                                {
                                    RemoveWorkplaneTreeItem(groupedItemKey);
                                    return;
                                }));
                            break;
                        // An ungrouped item gets its own row again.
                        case "WORKPLANE_ITEM_UNGROUPED":
                            string ungroupedItemKey = e.EventValue;
                            this.Dispatcher.Invoke(new Action(
                                () =>
                                {
                                    AddWorkplaneTreeItem(ungroupedItemKey);
                                    return;
                                }));
                            break;
                        case "WORKPLANE_ITEM_GROUPED_PARENT":
                            string groupedParentItemKey = e.EventValue;
                            this.Dispatcher.Invoke(new Action(
                                () =>
                                {
                                    RefreshWorkplaneTreeItem(groupedParentItemKey);
                                    return;
                                }));
                            break;
                        case "WORKPLANE_ITEM_UNGROUPED_PARENT":
                            string ungroupedParentItemKey = e.EventValue;
                            this.Dispatcher.Invoke(new Action(
                                () =>
                                {
                                    RefreshWorkplaneTreeItem(ungroupedParentItemKey);
                                    return;
                                }));
                            break;
                        case "WORKPLANE_ITEM_REMOVED":
                            string removedItemKey = e.EventValue;
                            this.Dispatcher.Invoke(new Action(
                                () =>
                                {
                                    RemoveWorkplaneTreeItem(removedItemKey);
                                    return;
                                }));
                            break;
                        case "WORKPLANE_ITEM_UPDATED":
                            string updatedItemKey = e.EventValue;
                            this.Dispatcher.Invoke(new Action(
                                () =>
                                {
                                    RefreshWorkplaneTreeItem(updatedItemKey);
                                    return;
                                }));
                            break;
                        // A loaded workplane replaces the whole tree.
                        case "WORKPLANE_LOADED":
                            this.Dispatcher.Invoke(new Action(
                                () =>
                                {
                                    HandleWorkplaneLoaded();
                                    return;
                                }));
                            break;
                        case "MODIFY_WORKPLANE_ITEM_REQUESTED":
                            string modifyItemKey = e.EventValue;
                            this.Dispatcher.Invoke(new Action(
                                () =>
                                {
                                    HandleModifyWorkplaneItemRequest(modifyItemKey);
                                    return;
                                }));
                            break;
                        case "SOURCE_POPUP_MESSAGE":
                            Dictionary<string, string> popupValues = EventValues.Unpack(e.EventValue);
                            string popupType = popupValues["type"];
                            string popupTitle = popupValues["title"];
                            string popupMessage = popupValues["message_text"];
                            this.Dispatcher.Invoke(new Action(
                                () =>
                                {
                                    HandleSourcePopupMessage(popupType, popupTitle, popupMessage);
                                    return;
                                }));
                            break;

                    }
                }
            }
        }

        /// <summary>
        /// Only "e" (extrude) and "o" (revolve) are handled. With a 2D surface in the clipboard,
        /// the operation's parameters are prompted and placement uses the origin. Without one, a
        /// message explains how to copy a surface.
        /// </summary>
        private void HandleWorkplaneCommandRequest(string commandKey)
        {
            if (commandKey == "e")
            {
                if (HasClipboardSurface())
                {
                    useMousePosition = false;
                    operationPanel.PromptOperationParameters(Shape3dOperation.ExtrudeSurfaces);
                } else
                {
                    messagePopup.ShowMessage(this.gridViewer, "Missing Extrude Surface", 
                            "Must have 2D surface in clipboard to extrude. Select 2D shapes in editor window and use Ctrl+C to copy into clipboard.");
                }
            }
            else if (commandKey == "o")
            {
                if (HasClipboardSurface())
                {
                    useMousePosition = false;
                    operationPanel.PromptOperationParameters(Shape3dOperation.RevolveSurfaces);
                }
                else
                {
                    messagePopup.ShowMessage(this.gridViewer, "Missing Revolve Surface", 
                            "Must have 2D surface in clipboard to revolve. Select 2D shapes in editor window and use Ctrl+C to copy into clipboard.");
                }
            }
        }

        /// <summary>
        /// The popup type is not used; only the title and the text are shown.
        /// </summary>
        private void HandleSourcePopupMessage(string popupType, string popupTitle, string popupMessage)
        {
            messagePopup.ShowMessage(this.gridViewer, popupTitle, popupMessage);
        }

        /// <summary>
        /// The item's initial_type must parse as a Shape3dType, ignoring case; for example, "cube"
        /// parses as Cube. The editor panel is then filled from initial_json and opened for
        /// editing. A type that does not parse shows a message instead.
        /// </summary>
        private void HandleModifyWorkplaneItemRequest(string itemKey)
        {
            string itemJson = engine.GetSourceWorkplaneItemParameter(source.Key, itemKey, "initial_json");
            string shapeTypeText = engine.GetSourceWorkplaneItemParameter(source.Key, itemKey, "initial_type");
            Shape3dType shapeType;
            bool ignoreCase = true;
            if (Enum.TryParse(shapeTypeText, ignoreCase, out shapeType))
            {
                EditorPanel panel = CreateShapePanel(shapeType);
                panel.SetJson(itemJson);
                PromptEditShape(panel, itemKey, shapeType);
            }
            else
            {
                messagePopup.ShowMessage(gridViewer, "Can't Modify",
                    "Can only modify properties of primitive shapes");
            }
        }

        /// <summary>
        /// Sets editingItemKey first so that panelAddShapeHost_ActionClicked edits the right item.
        /// </summary>
        private void PromptEditShape(EditorPanel panel, string itemKey, Shape3dType shapeType)
        {
            editingItemKey = itemKey;
            string headerText = "";
            if (shapeType == Shape3dType.CuttingSurface)
            {
                headerText = "Surface";
            }
            if (panel != null)
            {
                promptShapeType = shapeType;
                panelAddShapeHost.Panel = panel;
                panelAddShapeHost.ActivateEditMode();
                panelAddShapeHost.ActionButtonText = string.IsNullOrEmpty(headerText) ?
                    shapeType.ToString() : headerText;
                double horizontalOffset = 8;
                double verticalOffset = popupAddShapes.VerticalOffset;
                double leftOffset = panelToolsLeft.Width + horizontalOffset;
                popupAddShape.Title = "Edit " + shapeType.ToString();
                popupAddShape.LoadUserControl(panelAddShapeHost);
                popupAddShape.VerticalOffset = verticalOffset;
                popupAddShape.HorizontalOffset = leftOffset;
                popupAddShape.IsOpen = true;
            }
        }

        /// <summary>
        /// True only when both the source key and the plane key of the shared clipboard are
        /// non-empty.
        /// </summary>
        private bool HasClipboardSurface()
        {
            return !string.IsNullOrEmpty(common.Settings.PlaneClipboard.SourceKey) &&
                !string.IsNullOrEmpty(common.Settings.PlaneClipboard.PlaneKey);
        }

        /// <summary>
        /// Keys without a top-level row are ignored.
        /// </summary>
        private void HandleWorkplaneItemDeselected(string itemKey)
        {
            if (treeViewItems.ContainsKey(itemKey))
            {
                inTreeUpdate = true;
                SetItemSelection(itemKey, false);
                selectedItems.Remove(itemKey);
                RefreshPropertiesHeader();
                inTreeUpdate = false;
            }
        }

        /// <summary>
        /// Clears every row's highlight and the selection set; the engine is not told.
        /// </summary>
        private void HandleWorkplaneClearSelections()
        {
            foreach (string itemKey in treeViewItems.Keys)
            {
                SetItemSelection(itemKey, false);
            }
            selectedItems.Clear();
        }

        /// <summary>
        /// Removes the row, its panel and its state, plus the panel and lookup entries of its shape
        /// rows. The row is deselected first so its panel shows unselected. Missing keys are
        /// skipped.
        /// </summary>
        private void RemoveWorkplaneTreeItem(string itemKey)
        {
            if (treeViewItems.ContainsKey(itemKey))
            {
                TreeViewItem item = treeViewItems[itemKey];
                SetItemSelection(itemKey, false);
                treeView.Items.Remove(item);
                treeViewItems.Remove(itemKey);
                treeViewPanels.Remove(itemKey);
            }
            if (treeState.ContainsKey(itemKey))
            {
                foreach (string shapeKey in treeState[itemKey].ShapeItemKeys)
                {
                    if (treeViewItems.ContainsKey(shapeKey))
                    {
                        treeView.Items.Remove(treeViewItems[shapeKey]);
                        treeViewItems.Remove(shapeKey);
                    }
                    if (treeViewPanels.ContainsKey(shapeKey))
                    {
                        treeViewPanels.Remove(shapeKey);
                    }
                    if (shapeItemLookup.ContainsKey(shapeKey))
                    {
                        shapeItemLookup.Remove(shapeKey);
                    }
                }
                treeState.Remove(itemKey);
            }
        }

        /// <summary>
        /// Reloads the item from the engine; LoadWorkplaneTreeItemJson replaces the existing row in
        /// place.
        /// </summary>
        private void RefreshWorkplaneTreeItem(string itemKey)
        {
            string itemJson = engine.GetSourceWorkplaneItemJson(source.Key, itemKey);
            if (itemJson != "")
            {
                NewtonJsonLinq.JObject itemObject = NewtonJsonLinq.JObject.Parse(itemJson);
                if (itemObject != null)
                {
                    LoadWorkplaneTreeItemJson(itemObject);
                }
            }
        }

        /// <summary>
        /// Loads the measure request into the panel and opens the popup.
        /// </summary>
        private void HandleWorkplaneMeasureRequested(string jsonText)
        {
            measurePanel.SetJson(jsonText);
            popupMeasure.IsOpen = true;
        }
        /// <summary>
        /// Splits on commas and drops empty parts, so "ITEM-1,,ITEM-2," gives two keys; null or
        /// empty text gives an empty list. Spaces are not trimmed.
        /// </summary>
        private List<string> KeysFromText(string keysText)
        {
            if (string.IsNullOrEmpty(keysText))
            {
                return new List<string>();
            }
            return new List<string>(keysText.Split(new char[] { ',' },
                StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Each key is added to the existing selection; none of them replaces it.
        /// </summary>
        private void HandleWorkplaneItemsSelected(List<string> itemKeys)
        {
            bool singleSelect = false;
            foreach(string itemKey in itemKeys)
            {
                HandleWorkplaneItemSelected(itemKey, singleSelect);
            }
        }

        /// <summary>
        /// Applies a selection reported by the engine to the tree, using the same steps as
        /// tvItem_MouseUp, but does not call the engine. Keys without a top-level row are ignored.
        /// </summary>
        private void HandleWorkplaneItemSelected(string itemKey, bool singleSelect)
        {
            if (treeViewItems.ContainsKey(itemKey))
            {
                inTreeUpdate = true;
                if (singleSelect)
                {
                    // Deselect all other selected items
                    HandleWorkplaneClearSelections();
                    selectedItems.Add(itemKey);
                    SetItemSelection(itemKey, true);
                }
                else
                {
                    // Add to selected list
                    selectedItems.Add(itemKey);
                    // Uses the same IsSelectionChangeActive switch as tvItem_MouseUp so that
                    // several rows stay selected.
                    object value = IsSelectionChangeActiveProperty.GetValue(treeView, null);
                    IsSelectionChangeActiveProperty.SetValue(treeView, true, null);
                    foreach (string key in selectedItems)
                    {
                        SetItemSelection(key, true);
                    }
                    IsSelectionChangeActiveProperty.SetValue(treeView, value, null);
                }
                RefreshPropertiesHeader();
                inTreeUpdate = false;
            }
        }

        private void RefreshPropertiesHeader()
        {
        }

        /// <summary>
        /// Example for x 100 and y 50: the stored grid point is (108, 90), and the menu opens at
        /// (108, 74) relative to this control.
        /// </summary>
        private void ShowContextMenu(double x, double y)
        {
            double menuHorizontalPadding = 8.0;
            double horizontalOffsetPadding = 8;
            double cornerOffset = 40.0;
            // Store the offset in contextMenuGridPoint
            contextMenuGridPoint.X =  x + horizontalOffsetPadding;
            contextMenuGridPoint.Y =  y + cornerOffset;
            // Display the context menu
            cmShapeOperations.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            cmShapeOperations.PlacementTarget = this;
            cmShapeOperations.HorizontalOffset = x + menuHorizontalPadding;
            cmShapeOperations.VerticalOffset = y + DEFAULT_IMAGE_SIZE;
            cmShapeOperations.IsOpen = true;
        }

        private void HideContextMenu()
        {
            cmShapeOperations.IsOpen = false;
        }

        /// <summary>
        /// All six collections are cleared along with the rows. A key left in treeViewItems after
        /// Items.Clear would make IndexOf return -1 in LoadWorkplaneTreeItemJson, and the indexed
        /// set would throw. The rebuilt tree is then announced through SourceChanged.
        /// </summary>
        private void HandleWorkplaneLoaded()
        {
            treeView.Items.Clear();
            treeState.Clear();
            treeViewItems.Clear();
            treeViewPanels.Clear();
            shapeItemLookup.Clear();
            selectedItems.Clear();
            LoadWorkplaneTree();
            NotifySourceChange();
        }

        /// <summary>
        /// Empty JSON is ignored; otherwise the properties editor and the matching tree label are
        /// both updated.
        /// </summary>
        private void UpdatePropertiesJson(string jsonText)
        {
            if (!string.IsNullOrEmpty(jsonText))
            {
                shapeEditorPanel.SetJson(jsonText);
                UpdateItemLabel(jsonText);
            }
        }

        private void UpdateGridSettingsSnapToGrid(bool snapToGrid)
        {
            UpdateGridSnapStatus(snapToGrid);
            gridSettingsPanel.SnapToGrid = snapToGrid;
        }

        /// <summary>
        /// Needs key and name properties. Only top-level items found in treeState are renamed. The
        /// state is written back and reassigned to the row panel so that the label shows the new
        /// name.
        /// </summary>
        private void UpdateItemLabel(string jsonText)
        {
            NewtonJsonLinq.JObject itemObject = NewtonJsonLinq.JObject.Parse(jsonText);
            string itemKey = itemObject["key"].ToString();
            string itemName = itemObject["name"].ToString();
            if (treeState.ContainsKey(itemKey))
            {
                TreeItemState state = treeState[itemKey];
                state.Name = itemName;
                treeState[itemKey] = state;
                if (treeViewPanels.ContainsKey(itemKey))
                {
                    WorkplaneTreeItemPanel treePanel = treeViewPanels[itemKey];
                    treePanel.Item = state;
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread. The first tick while loading shows the progress panel. Later
        /// ticks, as long as the dispatcher is not shutting down, post the elapsed whole seconds
        /// and the engine's latest non-empty progress message.
        /// </summary>
        private void progressTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (isLoading && !progressPanelStarted)
            {
                progressPanelStarted = true;
                this.Dispatcher.Invoke(new Action(() => ShowProgress(true)));
            }
            else if (progressPanelStarted && !this.Dispatcher.HasShutdownStarted)
            {
                TimeSpan elapsed = DateTime.Now - startTime;
                int runtimeSeconds = (int)elapsed.TotalSeconds;
                string progressMessage = engine.GetSourceParameter(source.Key, 
                    "load_progress_message");
                this.Dispatcher.Invoke(new Action(
                    () =>
                    {
                        panelProgress.RuntimeSeconds = runtimeSeconds;
                        if (!string.IsNullOrEmpty(progressMessage))
                        {
                            panelProgress.MessageText = progressMessage;
                        }
                        return;
                    }
                ));
            }
        }

        /// <summary>
        /// Both status texts follow the new settings.
        /// </summary>
        private void SetViewSettings(ViewSettings value)
        {
            ogcScriptContext.ViewSettings = value;
            UpdateGridModeStatus(value.Grid.IsVisible, value.Grid.Orientation);
            UpdateGridSnapStatus(value.Grid.SnapToGrid);
        }

        /// <summary>
        /// Acts only when the visibility changes; showing also shows the script context's host
        /// panel, and hiding hides it.
        /// </summary>
        private void ShowProgress(bool visible)
        {
            if (visible != isProgressVisible)
            {
                isProgressVisible = visible;
                if (isProgressVisible)
                {
                    panelProgress.Visibility = Visibility.Visible;
                    ogcScriptContext.ShowHostPanel(true);
                }
                else
                {
                    ogcScriptContext.ShowHostPanel(false);
                    panelProgress.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Open to registered users only; trial mode shows a message. After the engine is asked to
        /// save to the chosen file, that file name becomes the workplane name and SourceChanged is
        /// raised.
        /// </summary>
        private void PromptSaveWorkplane()
        {
            if (common.Settings.IsRegistered)
            {
                var dialog = new Microsoft.Win32.SaveFileDialog();
                dialog.DefaultExt = ".zip";
                dialog.Filter = "Editor Workplane Files (*.zip)|*.zip";
                bool? result = dialog.ShowDialog();
                if (result == true)
                {
                    string dialogFilename = dialog.FileName;
                    if (!string.IsNullOrEmpty(dialogFilename))
                    {
                        engine.RunSourceMethod(source.Key, "save_workplane", dialogFilename);
                        workplaneName = System.IO.Path.GetFileName(dialogFilename);
                        NotifySourceChange();
                    }
                }
            } else
            {
                messagePopup.ShowMessage(this.gridViewer, "Save/Load Limited", "Cannot save workplane in trial mode.");
            }
        }

        /// <summary>
        /// Open to registered users only. The name is taken from the file name; the tree is rebuilt
        /// in HandleWorkplaneLoaded when the engine reports WORKPLANE_LOADED.
        /// </summary>
        private void PromptOpenWorkplane()
        {
            if (common.Settings.IsRegistered)
            {
                var dialog = new Microsoft.Win32.OpenFileDialog();
                dialog.DefaultExt = ".zip";
                dialog.Filter = "Editor Workplane Files (*.zip)|*.zip";
                bool? result = dialog.ShowDialog();
                if (result == true)
                {
                    workplaneName = System.IO.Path.GetFileName(dialog.FileName);
                    LoadWorkplaneFromFile(dialog.FileName);
                }
            }
            else
            {
                messagePopup.ShowMessage(this.gridViewer, "Save/Load Limited", "Cannot load workplane in trial mode.");
            }
        }

        /// <summary>
        /// Asks the engine to save the workplane through its save_workplane_temp method.
        /// </summary>
        public void SaveToWorkingPath()
        {
            engine.RunSourceMethod(source.Key, "save_workplane_temp");
        }

        /// <summary>
        /// A path with no file-name part, such as one ending in a separator, is ignored.
        /// </summary>
        private void LoadWorkplaneFromFile(string workplanePath)
        {
            string filename = System.IO.Path.GetFileName(workplanePath);
            if (!string.IsNullOrEmpty(filename))
            {
                engine.RunSourceMethod(source.Key, "load_workplane", workplanePath);
            }
        }

        private void NotifySourceChange()
        {
            SourceEventState state = new SourceEventState();
            state.Name = workplaneName;
            state.SourceKey = source.Key;
            state.ThumbnailPath = source.ThumbnailPath;
            state.WorkingPath = source.WorkingPath;
            RaiseSourceChange(state);
        } 
                                       
        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        public void RaiseSourceChange(SourceEventState state)
        {
            // raise the event
            SourceChanged?.Invoke(this, new SourceChangedEventArgs(state));
        }

        private void gridViewer_Drop(object sender, System.Windows.DragEventArgs e)
        {
            HandleWorkplaneDrop(e);
        }
        /// <summary>
        /// Only the first dropped file is used, and only if it exists. Its lowercased extension
        /// picks the action: .zip loads a workplane, and .svg, .obj/.ply/.stl and .bmp/.jpg/.png
        /// open the add popup for an SVG, mesh or trace shape with the path filled in. "Part.STL"
        /// counts as .stl. Other types are ignored.
        /// </summary>
        private void HandleWorkplaneDrop(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] droppedFileList = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (droppedFileList.Length > 0)
                {
                    string droppedFile = droppedFileList[0];
                    if (!string.IsNullOrEmpty(droppedFile))
                    {
                        string fileExtension = System.IO.Path.GetExtension(droppedFile.ToLower());
                        if (System.IO.File.Exists(droppedFile))
                        {
                            if (fileExtension == ".zip")
                            {
                                LoadWorkplaneFromFile(droppedFile);
                            } else if (fileExtension == ".svg")
                            {
                                Shape3dType shapeType = Shape3dType.Svg;
                                EditorPanel panel = CreateShapePanel(shapeType);
                                ((SvgShape3dPanel)panel).SetSvgPath(droppedFile);
                                PromptAddShape(panel, shapeType);
                            }
                            else if ((fileExtension == ".obj" || fileExtension == ".ply" || fileExtension==".stl"))
                            {
                                Shape3dType shapeType = Shape3dType.MeshFile;
                                EditorPanel panel = CreateShapePanel(shapeType);
                                ((MeshFileShape3dPanel)panel).SetMeshPath(droppedFile);
                                PromptAddShape(panel, shapeType);
                            }
                            else if (fileExtension ==".bmp" || fileExtension==".jpg" || fileExtension==".png")
                            {
                                Shape3dType shapeType = Shape3dType.Trace;
                                EditorPanel panel = CreateShapePanel(shapeType);
                                ((TraceShape3dPanel)panel).SetImagePath(droppedFile);
                                PromptAddShape(panel, shapeType);
                            }
                        }
                    }
                }
            }
        }

        private void UserControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            
        }

        private void btnShowDimensions_Click(object sender, RoutedEventArgs e)
        {
            ToggleShowDimensions();
        }

        private void ToggleShowDimensions()
        {
            engine.RunViewMethod(viewId, "toggle_show_dimensions");
        }

        private void btnShowGridSettings_Click(object sender, RoutedEventArgs e)
        {
            ToggleGridSettingsPopup();
        }

        /// <summary>
        /// Closes the grid popup if it is open; otherwise opens it at its computed place.
        /// </summary>
        private void ToggleGridSettingsPopup()
        {
            if (popupGridSettings.IsOpen)
            {
                popupGridSettings.IsOpen = false;
            } else
            {
                OpenGridSettingsPopup();
            }
        }

        private void btnRotateMode_Click(object sender, RoutedEventArgs e)
        {
            SetEditMode("rotate", true);
        }

        private void btnScaleMode_Click(object sender, RoutedEventArgs e)
        {
            SetEditMode("scale", true);
        }

        private void btnTranslateMode_Click(object sender, RoutedEventArgs e)
        {
            SetEditMode("translate", true);
        }

        private void btnBoundsMode_Click(object sender, RoutedEventArgs e)
        {
            SetEditMode("bounds", true);
        }

        /// <summary>
        /// Resets all four mode buttons, then marks the matching one. An unknown mode marks none
        /// but still appears in the status text. The engine is told only when applyToEngine is
        /// true.
        /// </summary>
        private void SetEditMode(string editMode, bool applyToEngine)
        {
            btnBoundsMode.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
            btnRotateMode.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
            btnScaleMode.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
            btnTranslateMode.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
            if (editMode=="bounds")
            {
                btnBoundsMode.Style = (Style)Application.Current.Resources["ButtonStyleSelected"];
            } else if (editMode=="rotate")
            {
                btnRotateMode.Style = (Style)Application.Current.Resources["ButtonStyleSelected"];
            } else if (editMode=="scale")
            {
                btnScaleMode.Style = (Style)Application.Current.Resources["ButtonStyleSelected"];
            } else if (editMode=="translate")
            {
                btnTranslateMode.Style = (Style)Application.Current.Resources["ButtonStyleSelected"];
            }
            UpdateEditModeStatus(editMode);
            if (applyToEngine)
            {
                engine.RunViewMethod(viewId, "set_edit_mode", editMode);
            }
        }

        private void btnFocusSelected_Click(object sender, RoutedEventArgs e)
        {
            engine.RunViewMethod(viewId, "focus_selected_workplane_items");
        }

        /// <summary>
        /// Loaded can fire each time the control rejoins the visual tree. With no engine nothing
        /// happens, and firstLoad stays true. The first run registers the view size, hooks the
        /// window's move, size and key events (removing them first to avoid duplicates), records
        /// the window geometry, and builds the popups and script window. Later runs restore the
        /// popup state saved on Unloaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (engine != null)
            {
                if (firstLoad)
                {
                    engine.SetViewAvailable(viewId, ogcScriptContext.ViewWidth,
                        ogcScriptContext.ViewHeight);
                    firstLoad = false;
                    Window w = Window.GetWindow(this);
                    w.LocationChanged -= parentWindow_LocationChanged;
                    w.LocationChanged += parentWindow_LocationChanged;
                    w.SizeChanged -= parentWindow_SizeChanged;
                    w.SizeChanged += parentWindow_SizeChanged;
                    w.PreviewKeyDown -= parentWindow_PreviewKeyDown;
                    w.PreviewKeyDown += parentWindow_PreviewKeyDown;
                    previousWindowWidth = w.ActualWidth;
                    previousWindowHeight = w.ActualHeight;
                    previousWindowTop = w.Top;
                    previousWindowLeft = w.Left;
                    SetupPopupWindows();
                    SetupScriptWindow();
                } else
                {
                    RestorePopupOpenState();
                }
            }
        }

        private void parentWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Moves open popups that are anchored right or bottom along with the window edge they are
        /// tied to. Example: widening by 100 with Left unchanged adds 100 to a right-anchored
        /// popup's offset. Dragging the left edge 50 pixels left (Left −50, width +50) adds 50, and
        /// dragging it 50 right subtracts 50. Height and Top work the same way. The new geometry is
        /// stored for the next event.
        /// </summary>
        private void parentWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is Window)
            {
                Window w = (Window)sender;
                double windowWidth = w.ActualWidth;
                double windowHeight = w.ActualHeight;
                double windowTop = w.Top;
                double windowLeft = w.Left;
                double deltaWidth = windowWidth - previousWindowWidth;
                double deltaHeight = windowHeight - previousWindowHeight;
                double deltaTop = windowTop - previousWindowTop;
                double deltaLeft = windowLeft - previousWindowLeft;                
                foreach (PopupWindow popup in popups)
                {
                    if (popup.IsOpen)
                    {
                        if (popup.HorizontalAlignment == System.Windows.HorizontalAlignment.Right)
                        {
                            if (deltaLeft==0)
                            {
                                popup.HorizontalOffset += deltaWidth;
                            } else if (deltaLeft < 0)
                            {
                                popup.HorizontalOffset += Math.Abs(deltaWidth);
                            } else if (deltaLeft > 0)
                            {
                                popup.HorizontalOffset -= Math.Abs(deltaWidth);
                            }
                        }
                        if (popup.VerticalAlignment == System.Windows.VerticalAlignment.Bottom)
                        {
                            if (deltaTop==0)
                            {
                                popup.VerticalOffset += deltaHeight;
                            } else if (deltaTop < 0)
                            {
                                popup.VerticalOffset += Math.Abs(deltaHeight);
                            } else if (deltaTop>0)
                            {
                                popup.VerticalOffset -= Math.Abs(deltaHeight);
                            }
                        }
                    }
                }
                previousWindowWidth = windowWidth;
                previousWindowHeight = windowHeight;
                previousWindowTop = windowTop;
                previousWindowLeft = windowLeft;
            }

        }

        private void btnTestPopup_Click(object sender, RoutedEventArgs e)
        {
            PromptSaveWorkplane();
        }

        /// <summary>
        /// A window that has not been shown yet, or has been closed, has IsLoaded false. In that
        /// case a new console is built and shown, owned by the host window; an open console is
        /// activated instead.
        /// </summary>
        private void ShowScriptWindow()
        {
            if (windowScript == null)
            {
                SetupScriptWindow();
                windowScript.Owner = Window.GetWindow(this);
                windowScript.Show();
            } else if (!windowScript.IsLoaded)
            {
                SetupScriptWindow();
                windowScript.Owner = Window.GetWindow(this);
                windowScript.Show();
            } else
            {
                windowScript.Activate();
            }
        }

        /// <summary>
        /// While dragging, moves the popup by the offset from the drag start. It then anchors the
        /// popup to whichever half of the control the pointer is in, and to the top, which decides
        /// how parentWindow_SizeChanged moves it later.
        /// </summary>
        private void UserControl_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (isPopupSelected)
            {
                Point offsetStart = e.GetPosition(this);
                double horizontalOffset = offsetStart.X - popupMouseStart.X;
                double verticalOffset = offsetStart.Y - popupMouseStart.Y;
                selectedPopup.MoveWindow(horizontalOffset, verticalOffset);
                double centerX = this.ActualWidth * 0.50;
                if (offsetStart.X > centerX)
                {
                    selectedPopup.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                } else
                {
                    selectedPopup.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                }
                selectedPopup.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            }
        }

        /// <summary>
        /// Any mouse release ends a drag.
        /// </summary>
        private void UserControl_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            isPopupSelected = false;
            this.ReleaseMouseCapture();
        }

        private void btnShowAlign_Click(object sender, RoutedEventArgs e)
        {
            ToggleAlignPopup();
        }

        private void ToggleAlignPopup()
        {
            if (popupAlign.IsOpen)
            {
                popupAlign.IsOpen = false;
            } else
            {
                OpenAlignPopup();
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            SavePopupOpenState();
        }

        /// <summary>
        /// Records each popup's open flag by its Tag; a repeated tag keeps the first value.
        /// </summary>
        private void SavePopupOpenState()
        {
            popupOpenState.Clear();
            foreach (PopupWindow popupWindow in popups)
            {
                string tag = popupWindow.Tag.ToString();
                if (!popupOpenState.ContainsKey(tag)){
                    popupOpenState.Add(tag, popupWindow.IsOpen);
                }
            }
        }

        /// <summary>
        /// Popups whose tag was not saved stay as they are.
        /// </summary>
        private void RestorePopupOpenState()
        {
            foreach (PopupWindow popupWindow in popups)
            {
                string tag = popupWindow.Tag.ToString();
                if (popupOpenState.ContainsKey(tag))
                {
                    popupWindow.IsOpen = popupOpenState[tag];
                }
            }
        }

        private void cmiRepeat_Click(object sender, RoutedEventArgs e)
        {
            operationPanel.PromptOperationParameters(Shape3dOperation.Repeat);
        }

        private void cmiGridPlace_Click(object sender, RoutedEventArgs e)
        {
            operationPanel.PromptOperationParameters(Shape3dOperation.GridPlace);
        }

        private void cmiRadialPlace_Click(object sender, RoutedEventArgs e)
        {
            operationPanel.PromptOperationParameters(Shape3dOperation.RadialPlace);
        }

        private void btnScriptConsole_Click(object sender, RoutedEventArgs e)
        {
            ShowScriptWindow();
        }

        private void btnSaveWorkplane_Click(object sender, RoutedEventArgs e)
        {
            PromptSaveWorkplane();
        }

        private void btnLoadWorkplane_Click(object sender, RoutedEventArgs e)
        {
            PromptOpenWorkplane();
        }





        private void cmiRotateMinus90X_Click(object sender, RoutedEventArgs e)
        {
            RotateSelectedItems("x", -90f);
        }

        private void cmiRotatePlus90X_Click(object sender, RoutedEventArgs e)
        {
            RotateSelectedItems("x", 90f);
        }

        private void cmiRotateMinus90Y_Click(object sender, RoutedEventArgs e)
        {
            RotateSelectedItems("y", -90f);
        }

        private void cmiRotatePlus90Y_Click(object sender, RoutedEventArgs e)
        {
            RotateSelectedItems("y", 90f);
        }

        private void cmiRotateMinus90Z_Click(object sender, RoutedEventArgs e)
        {
            RotateSelectedItems("z", -90f);
        }

        private void cmiRotatePlus90Z_Click(object sender, RoutedEventArgs e)
        {
            RotateSelectedItems("z", 90f);
        }

        /// <summary>
        /// degrees is formatted with the current culture: ("x", -90) gives {"axis": "x",
        /// "degrees":-90}.
        /// </summary>
        private void RotateSelectedItems(string axis, float degrees)
        {
            string operationJson = "{\"axis\": \"" + axis + "\", \"degrees\":" + degrees.ToString()  + "}";
            engine.OperateSelectedWorkplaneItems(viewId, "rotate", operationJson);
        }

        /// <summary>
        /// Escape closes the context menu and the most recent popup; the engine's ESCAPE_PRESSED
        /// event does the same.
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                HideContextMenu();
                CloseSelectedPopup();
            }
        }

        /// <summary>
        /// Only selectedPopup is closed; any other open popups stay open.
        /// </summary>
        private void CloseSelectedPopup()
        {
            if (selectedPopup != null)
            {
                if (selectedPopup.IsOpen)
                {
                    selectedPopup.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Without a clipboard surface, the "e" command path shows the explanation. With one,
        /// placement uses the context-menu point.
        /// </summary>
        private void cmiExtrudeClipboardSurfaces_Click(object sender, RoutedEventArgs e)
        {
            if (!HasClipboardSurface())
            {
                HandleWorkplaneCommandRequest("e");
                return;
            }
            useMousePosition = true;
            operationPanel.PromptOperationParameters(Shape3dOperation.ExtrudeSurfaces);
        }

        private void cmiRevolveClipboardSurfaces_Click(object sender, RoutedEventArgs e)
        {
            if (!HasClipboardSurface())
            {
                HandleWorkplaneCommandRequest("o");
                return;
            }
            useMousePosition = true;
            operationPanel.PromptOperationParameters(Shape3dOperation.RevolveSurfaces);
        }

        private void btnSurfaceEditor_Click(object sender, RoutedEventArgs e)
        {
            ShowSurfaceEditor();
        }

        /// <summary>
        /// The editor plane is refreshed first. A window is built only when none exists or the last
        /// one was closed, sized to 65% by 75% of the host window; otherwise the open one is
        /// activated.
        /// </summary>
        private void ShowSurfaceEditor()
        {
            RefreshEditorPlane();
            Rect workplaneRect = common.Tools.WindowRect(Window.GetWindow(this));
            if (shape2dToolWindow==null || isSurfaceEditorClosed)
            {
                shape2dToolWindow = new HostToolWindow();
                shape2dToolWindow.Title = "2D Shape Editor - " + source.Name;
                shape2dToolWindow.Width = workplaneRect.Width * 0.65;
                shape2dToolWindow.Closed -= shape2dToolWindow_Closed;
                shape2dToolWindow.Closed += shape2dToolWindow_Closed;
                shape2dToolWindow.Height = workplaneRect.Height * 0.75;
                Shape2dEditorPanel editorPanel = new Shape2dEditorPanel();
                editorPanel.HeaderText = source.Name;
                editorPanel.Engine = engine;
                editorPanel.SourceKey = backendSeriesSourceKey;
                editorPanel.WorkplaneSourceKey = source.Key;
                editorPanel.IsWorkplaneSurface = true;
                editorPanel.SetPlaneToLoad(editorPlane);
                shape2dToolWindow.LoadUserControl(editorPanel);
                shape2dToolWindow.Show();
                isSurfaceEditorClosed = false;
            } else
            {
                shape2dToolWindow.Activate();
            }
        }

        private void shape2dToolWindow_Closed(object sender, EventArgs e)
        {
            isSurfaceEditorClosed = true;
        }

        /// <summary>
        /// Uses the first plane state; if there is none, the previous editorPlane stays.
        /// </summary>
        private void RefreshEditorPlane()
        {
            List<PlaneState> planeStates = engine.GetSourcePlaneState(backendSeriesSourceKey);
            if (planeStates.Count>0)
            {
                editorPlane = planeStates[0];
            }
        }

        /// <summary>
        /// Sends an empty string as the operation payload.
        /// </summary>
        private void cmiReverseWinding_Click(object sender, RoutedEventArgs e)
        {
            string operationJson = "";
            engine.OperateSelectedWorkplaneItems(viewId, "reversewinding", operationJson);
        }

        private void cmiCopySelected_Click(object sender, RoutedEventArgs e)
        {
            engine.RunViewMethod(viewId, "copy_selected_items");
        }

        private void cmiPasteSelected_Click(object sender, RoutedEventArgs e)
        {
            PasteSelectedItems();
        }

        /// <summary>
        /// Pastes at the world point under the last context-menu position. Invariant culture keeps
        /// a dot as the decimal mark, so 1.5 stays 1.5 and does not become "1,5" in locales that
        /// use a decimal comma.
        /// </summary>
        private void PasteSelectedItems()
        {
            Point p = contextMenuGridPoint;
            Vec3State offset = engine.GetViewScreenspaceTranslation(viewId, (float)p.X,
                (float)p.Y);
            string pasteJson = "{\"x\": " + offset.X.ToString(System.Globalization.CultureInfo.InvariantCulture) 
                + ",\"y\": " + offset.Y.ToString(System.Globalization.CultureInfo.InvariantCulture)
                + ",\"z\": " + offset.Z.ToString(System.Globalization.CultureInfo.InvariantCulture) + "}";
            engine.RunViewMethod(viewId, "paste_items_at", pasteJson);
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            ShowWorkplaneDocumentation();
        }

        /// <summary>
        /// Opens the workplane cheatsheet through the application's navigator.
        /// </summary>
        private void ShowWorkplaneDocumentation()
        {
            common.Navigator.Navigate(new common.NavigationCommand(common.NavigationCommandType.ViewDocumentation,
                "workplane/cheatsheet.md"));
        }

        private void cmiUndo_Click(object sender, RoutedEventArgs e)
        {
            engine.RunViewMethod(viewId, "undo");
        }

        private void cmiRedo_Click(object sender, RoutedEventArgs e)
        {
            engine.RunViewMethod(viewId, "redo");
        }

        private void cmiEdit_Click(object sender, RoutedEventArgs e)
        {
            engine.RunViewMethod(viewId, "edit");
        }
    }
}
