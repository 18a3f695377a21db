/*
 * Backs a WPF user control for editing 2D shapes on a plane, and keeps an engine wrapper in step
 * with what the user does. The constructor runs LoadDefaults, which builds the selection sets and
 * item dictionaries, the shape templates, the zoom list and the side groups, and also wires the
 * child-control events. Polygons drawn in screen coordinates are turned into grid units, centered
 * on their bounding box, written as WKT inside a JSON options string, and added to the engine
 * under SourceKey and the current plane's key, after which PlaneChanged is raised. Names edited in
 * the item list reach the engine through each editor entry's mapped plane key. Both of those
 * engine paths use the engine field directly, so Engine must be assigned before a polygon is
 * defined or a name is edited.
 */
using tortario.common;
using tortario.controls.operations3d;
using tortario.windows;
using hosted_controls;
using Microsoft.Win32;
using Newtonsoft.Json;
using Svg;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using WF = System.Windows.Forms;

namespace tortario.controls
{
    public partial class Shape2dEditorPanel : UserControl
    {
        /// <summary>
        /// Starting values that LoadDefaults copies into backZIndex and frontZIndex.
        /// </summary>
        private const int STARTING_BACK_Z_INDEX = -9999;
        private const int STARTING_FRONT_Z_INDEX = 9999;

        private const double MIN_DRAG_DISTANCE = 10;
        private const double RULER_HEIGHT = 24;
        /// <summary>
        /// Half of RULER_HEIGHT (24 / 2 = 12).
        /// </summary>
        private const double HALF_RULER_HEIGHT = 12;
        private const double SHAPE_BUTTON_WIDTH = 72;
        private const double SHAPE_BUTTON_TEXT_HEIGHT = 24;
        private const double SHAPE_BUTTON_IMAGE_HEIGHT = 48;
        private const double DEFAULT_SHAPE_POPUP_WIDTH = 300;
        private const double DEFAULT_OPERATION_POPUP_WIDTH = 300;
        /// <summary>
        /// LoadDefaults passes GRID_WIDTH and GRID_HEIGHT to SetGridArea as the drawing area.
        /// </summary>
        private const double GRID_WIDTH = 2400;
        private const double GRID_HEIGHT = 2400;

        private bool committingOtherItems = false;
        private bool ctrlKeyActive = false;
        private bool markerActive = false;
        private bool popupActive = false;
        private bool snapToGridActive = false;
        private bool underlayActive = false;

        /// <summary>
        /// Flags for mouse gestures that are in progress; they are declared without initializers,
        /// so those not set in LoadDefaults start as false.
        /// </summary>
        private bool lineMouseDown = false;
        private bool selectionMouseDown = false;
        private bool inPasteOperation = false;
        private bool dragSelectMoved;
        private bool dragLineMoved = false;
        private bool svgButtonMouseDown = false;
        private bool svgButtonDragging = false;
        private bool fileSvgDrag = false;
        private bool shiftCopyDrag = false;
        private bool shiftCopyDragInit = false;
        private bool brushActive;
        private bool brushFlipX;
        private bool brushFlipY;
        private bool brushMovedOffCanvas;
        private bool brushRotateMode;
        private bool brushScaleMode;
        private bool isWorkplaneSurface;

        private int pathCounter;
        private int backZIndex;
        private int frontZIndex;
        private int pasteCount;
        private int selectedZoomIndex = 0;
        private int shiftDragCount = 0;

        private float strokeWidth;

        private double brushRotation = 0;
        private double brushScale = 0;
        private double brushEditRotation = 0;
        private double brushEditScale = 0;
        private double brushScreenOffsetX = 0;
        private double brushScreenOffsetY = 0;
        private double markerX = 0;
        private double markerY = 0;
        private double scaleRate;
        private double viewUnitCenterX;
        private double viewUnitCenterY;
        private double halfDefaultSvgSize;

        private Point svgButtonMouseStart;
        private Point linePoint;
        private Point selectionPoint;
        private Point contextMenuMouseStart;
        private Point shiftCopyDragStart;

        private string fillColor;
        private string innerFillColor;
        private string strokeColor;
        private string operationNameStarted;
        private string underlayPlaneKey;
        private string firstSelectedItemKey;
        private string fileSvgDragPath;
        private string gridOpMode;
        private string radialOpMode;
        private string svgButtonMouseDownName;
        private string headerText;
        private string dimensionsEditItemKey;

        private List<string> firstPlaneItemKeys;

        /// <summary>
        /// Key sets for the current selection and for the items and paths created by the current
        /// paste; StartPaste replaces the two paste sets with fresh ones each time.
        /// </summary>
        private HashSet<string> selectedBrushKeys;
        private HashSet<string> selectedItemKeys;
        private HashSet<string> selectedPathKeys;
        private HashSet<string> newPastedItemKeys;
        private HashSet<string> newPastedPathKeys;

        /// <summary>
        /// Editor entries keyed by their editor key; each entry carries the mapped key that the
        /// engine uses for the same plane item or path.
        /// </summary>
        private Dictionary<string, SvgItem> items;
        private Dictionary<string, SvgPathItem> paths;
        private Dictionary<string, string> svgItemLookup;
        private Dictionary<string, string> svgPathLookup;
        private SvgItemGroup group;
        private SvgImagePool imagePool;
        private Dictionary<ShapeType, int> shapeTypeCounters;
        private Dictionary<string, SvgItemControl> itemControls;
        private Dictionary<string, SvgPathControl> pathControls;
        private Dictionary<string, BitmapImage> svgShapeTypeImages;
        private List<SvgShapeTypeItem> svgShapeTypeItems;

        private TransformGroup brushTransform;
        private ScaleTransform brushScaleTransform;
        private RotateTransform brushRotateTransform;
        private TranslateTransform brushTranslateTransform;

        private Window brushWindow;
        private Rect brushScreenRect;

        private Canvas canvasItemBrush;

        private MessagePopup messagePopup;
        private MouseMode mouseMode;
        private BrushType brushType;
        private PathType lineModePathType;

        /// <summary>
        /// Plane being edited; its Key and SourceKey together address every engine call shown here.
        /// </summary>
        private PlaneState plane;
        private PlaneState planeToLoad;
        private BrushMoveState brushMoveState;
        private EngineWrapper engine;
        private tortario.controls.operations3d.ExtrudeSurfaces3dEditorPanel extrudePanel;
        private tortario.controls.operations3d.RevolveSurfaces3dEditorPanel revolvePanel;
        private TextDebugWindow textDebugWindow;
        private bool textDebugWindowClosed;

        private BitmapImage snapToGridOnImage;
        private BitmapImage snapToGridOffImage;

        /// <summary>
        /// The setter goes through SetIsWorkplaneSurface rather than writing the field, so
        /// assigning it in LoadDefaults runs that method.
        /// </summary>
        public bool IsWorkplaneSurface
        {
            get
            {
                return isWorkplaneSurface;
            }
            set
            {
                SetIsWorkplaneSurface(value);
            }
        }
        /// <summary>
        /// Passed as the source argument to each engine call shown here.
        /// </summary>
        public string SourceKey { set; get; }
        public string WorkplaneSourceKey { set; get; }

        public string HeaderText
        {
            get
            {
                return headerText;
            }
            set
            {
                SetHeaderText(value);
            }
        }

        /// <summary>
        /// The setter runs SetGroup; LoadDefaults calls SetGroup with the group it has just built.
        /// </summary>
        public SvgItemGroup Group
        {
            get
            {
                return group;
            }
            set
            {
                SetGroup(value);
            }
        }

        public event PlaneChangedHandler PlaneChanged;
        /// <summary>
        /// The setter runs SetEngine, but the handlers below call the engine field directly.
        /// </summary>
        public EngineWrapper Engine
        {
            get
            {
                return engine;
            }
            set
            {
                SetEngine(value);
            }
        }

        public Shape2dEditorPanel()
        {
            // InitializeComponent must come first, because LoadDefaults reads named XAML elements
            // such as gridLinesShapes, cboZoomPercentage and svgItemPanel.
            this.InitializeComponent();

            LoadDefaults();
        }

        /// <summary>
        /// Rebuilds the list of shape templates, each a name with SVG path data, and creates an
        /// empty image dictionary; since both are recreated, a second call replaces the entries
        /// rather than adding duplicates.
        /// </summary>
        private void SetupSvgPaths()
        {
            svgShapeTypeItems = new List<SvgShapeTypeItem>();
            svgShapeTypeImages = new Dictionary<string, BitmapImage>();

            AddSvgShapeTypeItem("Capsule", "M35 25 L65 25 A 25 25 0 0 1 65 75 L35 75 A 25 25 0 0 1 35 25");
            AddSvgShapeTypeItem("Chevron", "M20 50 L50 10 L80 50 L80 90 L50 50 L20 90 L20 50");
            AddSvgShapeTypeItem("Circle", "M 50, 50 m -45, 0 a 45,45 0 1,0 90,0 a 45,45 0 1,0 -90,0");
            AddSvgShapeTypeItem("Ellipse", "M 50, 25 a 45,25 0 1,0 1,0");
            AddSvgShapeTypeItem("Ellipse Ring", "M50 50m-37.5,0a37.5,25,0 1,0 75,0a 37.5,25 0 1,0 -75,0zM50 50m-20,0a20,15,0 0,1 40,0a 20,15 0 0,1 -40,0z");
            AddSvgShapeTypeItem("Hexagon", "M50.64101615137754 10L85.28203230275508 30L85.28203230275508 70L50.64101615137754 90L16 70L16 30Z");
            AddSvgShapeTypeItem("Pentagon", "M49.2,10.4 88.0328,38.61369 73.2,84.2644 25.2,84.2644 10.4,38.61369Z");
            AddSvgShapeTypeItem("Polygon", "M10 80 L90 90 L85 20 L55 60 L20 20 L10 80");
            AddSvgShapeTypeItem("Rectangle", "M10 30 L90 30 L90 70 L10 70 L10 30");
            AddSvgShapeTypeItem("Rhombus", "M20 50 L50 90 L80 50 L50 10 L20 50");
            AddSvgShapeTypeItem("Ring", "M50 50m-37.5,0a37.5,37.5,0 1,0 75,0a 37.5,37.5 0 1,0 -75,0zM50 50m-20,0a20,20,0 0,1 40,0a 20,20 0 0,1 -40,0z");
            AddSvgShapeTypeItem("Ring Wedge", "M70 67.5 L90 55 A 45 45 0 0 0 10 55 L30 67.5 A 22.5 22.5 0 0 1 70 67.5");
            AddSvgShapeTypeItem("Square", "M10 10 L90 10 L90 90 L10 90 L10 10");
            AddSvgShapeTypeItem("Svg", "M25 20 L60 20 L75 35 L75 90 L25 90 L25 20");
            AddSvgShapeTypeItem("Text", "M10 10 L90 10 L90 30 L60 30 L60 90 L40 90 L40 30 L10 30 L10 10");
            AddSvgShapeTypeItem("Trapezoid", "M10 80 L90 80 L70 20 L30 20 L10 80");
            AddSvgShapeTypeItem("Triangle", "M10 90 L90 90 L50 10 L10 90");
            AddSvgShapeTypeItem("Wedge", "M50 70 L90 45 A 45 45 0 0 0 10 45 L50 70");
        }

        /// <summary>
        /// Appends in call order with no duplicate check, so the list keeps the order of the calls
        /// in SetupSvgPaths.
        /// </summary>
        private void AddSvgShapeTypeItem(string name, string pathText)
        {
            svgShapeTypeItems.Add(new SvgShapeTypeItem() { Name = name, PathText = pathText });
        }

        private void LoadDefaults()
        {
            // The brush window is set up before any other default, and the marker and mouse mode
            // are set through their setters rather than by writing fields.
            this.SetupBrushWindow();
            this.committingOtherItems = false;
            this.ctrlKeyActive = false;
            this.scaleRate = 1.1;
            this.group = new SvgItemGroup();
            this.group.Key = "svg_test";
            this.group.Name = "Shape Editor Group";
            this.SetMarkerActive(false);
            this.pathCounter = 0;
            this.popupActive = false;
            this.fileSvgDrag = false;
            this.shiftCopyDrag = false;
            this.firstSelectedItemKey = "";
            this.brushType = BrushType.Place;
            this.brushMovedOffCanvas = false;
            // Line drawing starts with the Curve4 path type.
            this.lineModePathType = PathType.Curve4;
            this.SetMouseMode(MouseMode.Select);
            this.backZIndex = STARTING_BACK_Z_INDEX;
            this.frontZIndex = STARTING_FRONT_Z_INDEX;
            // Default colors are hex strings, and innerFillColor starts as "none".
            this.fillColor = "#F7F7F7";
            this.innerFillColor = "none";
            this.strokeColor = "#444444";
            this.strokeWidth = 2;
            this.operationNameStarted = "";
            this.headerText = "";
            this.brushMoveState = new BrushMoveState(new Point(), 0, 0);
            this.firstPlaneItemKeys = new List<string>();
            // This runs SetIsWorkplaneSurface, and the next line but one runs SetGroup, before the
            // selection sets and dictionaries below are created, so at this point those fields are
            // still null.
            this.IsWorkplaneSurface = false;
            this.WorkplaneSourceKey = "";
            this.SetGroup(this.group);
            // Collections are created here; code moved above this point that reads them would see
            // null.
            this.selectedItemKeys = new HashSet<string>();
            this.selectedPathKeys = new HashSet<string>();
            this.selectedBrushKeys = new HashSet<string>();
            this.newPastedItemKeys = new HashSet<string>();
            this.newPastedPathKeys = new HashSet<string>();
            this.items = new Dictionary<string, SvgItem>();
            this.paths = new Dictionary<string, SvgPathItem>();
            this.svgItemLookup = new Dictionary<string, string>();
            this.svgPathLookup = new Dictionary<string, string>();
            this.itemControls = new Dictionary<string, SvgItemControl>();
            this.pathControls = new Dictionary<string, SvgPathControl>();
            this.imagePool = new SvgImagePool();
            this.messagePopup = new MessagePopup();
            this.extrudePanel = new tortario.controls.operations3d.ExtrudeSurfaces3dEditorPanel();
            this.revolvePanel = new tortario.controls.operations3d.RevolveSurfaces3dEditorPanel();

            this.SetStatusText(StatusType.Info, "Shape Editor Opened.");

            // The rulers are attached before Refresh so that the refresh can draw with them.
            this.gridLinesShapes.HorizontalRuler = this.rulerTop;
            this.gridLinesShapes.VerticalRuler = this.rulerLeft;
            this.gridLinesShapes.Refresh();

            // The snap-to-grid toggle images are loaded from an images folder under the
            // application base directory.
            string file_path = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "images");
            string snap_on_image_path = System.IO.Path.Combine(file_path, "ic_grid_on_white_24dp.png");
            string snap_off_image_path = System.IO.Path.Combine(file_path, "ic_grid_off_white_24dp.png");
            this.snapToGridOnImage = new BitmapImage(new Uri(snap_on_image_path));
            this.snapToGridOffImage = new BitmapImage(new Uri(snap_off_image_path));

            this.btnSelectUnderlay.PlaneUnderlayModeUpdated += new PlaneUnderlaySelectionButton.PlaneUnderlayModeUpdatedHandler(btnSelectUnderlay_PlaneUnderlayModeUpdated);
            this.btnSetAlignment.AlignmentModeUpdated += new AlignmentSelectionButton.AlignmentModeUpdatedHandler(btnSetAlignment_AlignmentModeUpdated);
            this.rotationHandle.RotationCompleted += new RotationEditControl.RotationCompletedHandler(rotationHandle_RotationCompleted);
            this.polygonDefine.PolygonDefined += new PolygonDefineControl.PolygonDefinedHandler(polygonDefine_PolygonDefined);
            // Removing a handler before adding it keeps a single subscription on these three
            // list-panel events if LoadDefaults runs more than once; for a standard event,
            // removing a handler that is not attached has no effect. The four subscriptions above
            // have no such guard.
            this.svgItemPanel.ItemSelected -= new SvgItemListPanel.SvgEditorItemSelectedHandler(svgItemPanel_ItemSelected);
            this.svgItemPanel.ItemSelected += new SvgItemListPanel.SvgEditorItemSelectedHandler(svgItemPanel_ItemSelected);
            this.svgItemPanel.ItemChanged -= new SvgItemListPanel.SvgEditorItemChangedHandler(svgItemPanel_ItemChanged);
            this.svgItemPanel.ItemChanged += new SvgItemListPanel.SvgEditorItemChangedHandler(svgItemPanel_ItemChanged);
            this.svgItemPanel.ItemDoubleClicked -= new SvgItemListPanel.SvgEditorItemDoubleClickedHandler(svgItemPanel_ItemDoubleClicked);
            this.svgItemPanel.ItemDoubleClicked += new SvgItemListPanel.SvgEditorItemDoubleClickedHandler(svgItemPanel_ItemDoubleClicked);
            this.SetupShapeTypeCounters();
            this.SetupSvgPaths();
            this.SetupGroups();
            this.SetupZoom();
            this.AddShapeTypes();
            // Snap settings come from Shape2dEditorSettings; the snap amount is assigned to the
            // grid directly and then again through SetSnapAmount.
            this.snapToGridActive = Shape2dEditorSettings.SnapToGrid;
            this.gridLinesShapes.SnapAmount = Shape2dEditorSettings.SnapAmount;
            this.SetSnapToGrid(this.snapToGridActive);
            this.SetSnapAmount(Shape2dEditorSettings.SnapAmount);
            this.SetGridArea(GRID_WIDTH, GRID_HEIGHT);

            // The debug window is created once here, and its Closed event is observed.
            this.textDebugWindow = new TextDebugWindow();
            this.textDebugWindow.Closed += TextDebugWindow_Closed;

            // On dispatcher shutdown, CloseChildWindows runs, so the windows this control owns are
            // closed with the application.
            this.Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
            // Trial limits are applied last, after every control and setting above is in place.
            this.ApplyTrialLimits();
        }

        /// <summary>
        /// Fills the zoom combo box from 25% to 500% and selects 100%; Items.Add returns the new
        /// index, so 100%, the eighth entry, gives defaultIndex 7.
        /// </summary>
        private void SetupZoom()
        {
            this.cboZoomPercentage.Items.Add("25%");
            this.cboZoomPercentage.Items.Add("33%");
            this.cboZoomPercentage.Items.Add("50%");
            this.cboZoomPercentage.Items.Add("67%");
            this.cboZoomPercentage.Items.Add("75%");
            this.cboZoomPercentage.Items.Add("80%");
            this.cboZoomPercentage.Items.Add("90%");
            int defaultIndex = this.cboZoomPercentage.Items.Add("100%");
            this.cboZoomPercentage.Items.Add("110%");
            this.cboZoomPercentage.Items.Add("125%");
            this.cboZoomPercentage.Items.Add("150%");
            this.cboZoomPercentage.Items.Add("175%");
            this.cboZoomPercentage.Items.Add("200%");
            this.cboZoomPercentage.Items.Add("250%");
            this.cboZoomPercentage.Items.Add("300%");
            this.cboZoomPercentage.Items.Add("400%");
            this.cboZoomPercentage.Items.Add("500%");

            // Setting SelectedIndex can raise the combo box's SelectionChanged event, and that
            // happens before selectedZoomIndex is assigned on the next line.
            this.cboZoomPercentage.SelectedIndex = defaultIndex;
            this.selectedZoomIndex = defaultIndex;
        }

        private void polygonDefine_PolygonDefined(object sender, PolygonDefineEventArgs e)
        {
            this.HandlePolygonDefined(e.GetPoints());
        }

        /// <summary>
        /// Converts drawn screen points to grid units, finds their bounding box and winding, and
        /// sends the polygon to the engine as WKT whose coordinates are relative to the box center,
        /// with the center itself as x and y. Example: unit points (0,0),(10,0),(10,10) give a
        /// center of (5,5) and the WKT POLYGON ((-5 -5,5 -5,5 5)). With no points the loop never
        /// runs, area stays 0, and the WKT holds no coordinates.
        /// </summary>
        private void HandlePolygonDefined(List<Point> points)
        {
            StringBuilder sbWkt = new StringBuilder();
            sbWkt.Append("POLYGON ((");

            bool first = true;
            float minX = float.MaxValue;
            float minY = float.MaxValue;
            float maxX = float.MinValue;
            float maxY = float.MinValue;
            //Get min and max points for bounding box
            List<Point> unitPoints = new List<Point>();
            int i = 0;
            double area = 0;
            // A single pass collects the unit points, widens the bounding box, and adds one edge
            // term of the signed-area sum.
            foreach (Point p in points)
            {
                double x = this.gridLinesShapes.GetHorizontalUnitValue(p.X);
                double y = this.gridLinesShapes.GetVerticalUnitValue(p.Y);
                unitPoints.Add(new Point(x, y));
                minX = (float)Math.Min(minX, x);
                minY = (float)Math.Min(minY, y);
                maxX = (float)Math.Max(maxX, x);
                maxY = (float)Math.Max(maxY, y);

                //Get area in points
                double nextX = 0;
                double nextY = 0;
                Point nextPoint;
                // The last point pairs with the first, which closes the ring for the area sum.
                if (i == points.Count - 1)
                {
                    nextPoint = points[0];
                }
                else
                {
                    nextPoint = points[i + 1];
                }

                nextX = this.gridLinesShapes.GetHorizontalUnitValue(nextPoint.X);
                nextY = this.gridLinesShapes.GetVerticalUnitValue(nextPoint.Y);

                // The sum of (x2 - x1)(y2 + y1) is minus twice the shoelace signed area; in the
                // example the terms are 0, 0 and (0 - 10)(0 + 10) = -100.
                area += (nextX - x) * (nextY + y);
                i++;
            }

            float centerX = (maxX + minX) * 0.5f;
            float centerY = (maxY + minY) * 0.5f;

            // A sum of zero or more is reversed, so the points are always written in the order
            // that gives a negative sum; -100 in the example leaves the order unchanged.
            if (area >= 0)
            {
                unitPoints.Reverse();
            }

            for (int j = 0; j < unitPoints.Count; j++)
            {
                Point p = unitPoints[j];

                float xValue = (float)p.X;
                float yValue = (float)p.Y;

                // Coordinates become relative to the bounding-box center, so the shape's position
                // travels only in the JSON x and y.
                float fixedX = xValue - centerX;
                float fixedY = yValue - centerY;
                if (first)
                {
                    // InvariantCulture keeps a '.' decimal separator in every locale, so the WKT
                    // and JSON parse the same way everywhere.
                    sbWkt.Append(fixedX.ToString(CultureInfo.InvariantCulture) + " " + fixedY.ToString(CultureInfo.InvariantCulture));
                    first = false;
                }
                else
                {
                    sbWkt.Append("," + fixedX.ToString(CultureInfo.InvariantCulture) + " " + fixedY.ToString(CultureInfo.InvariantCulture));
                }
            }

            sbWkt.Append("))");

            // The options JSON is built by hand: it gives the polygon type and name, the centered
            // WKT, the center as x and y, and no rotation, unit scale and no flips.
            StringBuilder polyOptionsJson = new StringBuilder();

            string shapeTypeToken = "\"shape_type\": \"polygon\"";

            polyOptionsJson.Append("{");
            polyOptionsJson.Append(shapeTypeToken);
            polyOptionsJson.Append(",\n");
            polyOptionsJson.Append("\"name\": \"Polygon\"");
            polyOptionsJson.Append(",\n");
            polyOptionsJson.Append("\"polygon_wkt\": \"" + sbWkt.ToString() + "\"");
            polyOptionsJson.Append(",\n");
            polyOptionsJson.Append("\"x\": " + centerX.ToString(CultureInfo.InvariantCulture));
            polyOptionsJson.Append(",\n");
            polyOptionsJson.Append("\"y\": " + centerY.ToString(CultureInfo.InvariantCulture));
            polyOptionsJson.Append(",\n");
            polyOptionsJson.Append("\"rotation\": 0");
            polyOptionsJson.Append(",\n");
            polyOptionsJson.Append("\"scale_x\": 1.0");
            polyOptionsJson.Append(",\n");
            polyOptionsJson.Append("\"scale_y\": 1.0");
            polyOptionsJson.Append(",\n");
            polyOptionsJson.Append("\"flip_x\": false");
            polyOptionsJson.Append(",\n");
            polyOptionsJson.Append("\"flip_y\": false");
            polyOptionsJson.Append("}");

            // The polygon is added to the engine's current plane for this source, and then
            // PlaneChanged is raised so that listeners can refresh.
            this.engine.AddSourcePlaneItem(this.SourceKey, this.plane.Key, polyOptionsJson.ToString());
            RaisePlaneChanged();
        }

        /// <summary>
        /// Starts a paste: it marks the paste as active, replaces the sets that collect the new
        /// keys, and sets pasteCount to the clipboard's item count plus its path count (3 items and
        /// 2 paths give 5).
        /// </summary>
        private void StartPaste()
        {
            this.inPasteOperation = true;
            this.newPastedItemKeys = new HashSet<string>();
            this.newPastedPathKeys = new HashSet<string>();
            this.pasteCount = Settings.PlaneClipboard.PlaneItemKeys.Count + Settings.PlaneClipboard.PlanePathKeys.Count;
            // A shift copy-drag keeps the current selection; any other paste clears the selection
            // of both items and paths first.
            if (!this.shiftCopyDrag)
            {
                this.DeselectAllItems();
                this.DeselectAllPaths();
            }
        }

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            CloseChildWindows();
        }

        /// <summary>
        /// Sends a name edited in the list panel to the engine. The editor key is looked up among
        /// items first and then among paths, and the entry's mapped key is what the engine
        /// receives; a key found in neither dictionary is ignored.
        /// </summary>
        private void svgItemPanel_ItemChanged(object sender, SvgEditorItemEventArgs e)
        {
            string key = e.GetItem().Key;
            if (this.items.ContainsKey(key))
            {
                string mappedKey = this.items[key].MappedPlaneItemKey;
                engine.UpdateSourcePlaneItemName(this.SourceKey, this.plane.Key, mappedKey, e.GetItem().Name);
            }
            else if (this.paths.ContainsKey(key))
            {
                string mappedKey = this.paths[key].MappedPlanePathKey;
                engine.UpdateSourcePlanePathName(this.SourceKey, this.plane.Key, mappedKey, e.GetItem().Name);
            }
        }

        /// <summary>
        /// Names the two side groups and routes their collapse events to the handlers below.
        /// </summary>
        private void SetupGroups()
        {
            this.groupShapes.GroupName = "Shapes";
            this.groupShapes.Background = Brushes.Aqua;
            this.groupShapes.GroupCollapsed += new ModelListGroupPanel.ModelListGroupCollapsedHandler(groupShapes_GroupCollapsed);
            this.groupPlaneItems.GroupName = "Plane Items";
            this.groupPlaneItems.GroupCollapsed += new ModelListGroupPanel.ModelListGroupCollapsedHandler(groupPlaneItems_GroupCollapsed);
        }

        /// <summary>
        /// Collapsing the group hides the item list with Visibility.Collapsed, which also removes
        /// it from layout; expanding shows it again.
        /// </summary>
        private void groupPlaneItems_GroupCollapsed(object sender, ModelListGroupCollapsedEventArgs e)
        {
            if (e.GetCollapsed())
            {
                this.svgItemPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.svgItemPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Does the same for the shape buttons host when the Shapes group is collapsed or expanded.
        /// </summary>
        private void groupShapes_GroupCollapsed(object sender, ModelListGroupCollapsedEventArgs e)
        {
            if (e.GetCollapsed())
            {
                this.panelShapesHost.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.panelShapesHost.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Selects every item that is not already selected, so keys already in selectedItemKeys are
        /// not passed to SelectItem again; paths are not affected.
        /// </summary>
        private void SelectAllItems()
        {
            foreach (string key in this.items.Keys)
            {
                if (!this.selectedItemKeys.Contains(key))
                {
                    SelectItem(key, false);
                }
            }
        }
    }
}
