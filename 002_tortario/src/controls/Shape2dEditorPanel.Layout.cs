/*
 * Builds the editor panel's whole visual tree in code and hooks up its event handlers.
 * InitializeComponent subscribes to the control's own input events, then lays out a two-column
 * grid: a fixed 240-unit left column of shape lists, and a star-sized right column with three
 * toolbars above the drawing area. The drawing area overlaps an underlay canvas, grid lines and
 * the shapes canvas in one Grid cell, each zoom layer with its own ScaleTransform. Small static
 * helpers build the uniform buttons and bordered popup panels. The file also holds process-wide
 * snap defaults and a simple event-args type that exposes a source's name and paths.
 */
using tortario;
using tortario.controls;
using Microsoft.Win32;
using NLog;
using System;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace tortario.controls
{
	public partial class Shape2dEditorPanel : UserControl
	{
		/// <summary>
		/// Signature for handlers of plane-change notifications, taking the sender and a
		/// PlaneChangedEventArgs.
		/// </summary>
		public delegate void PlaneChangedHandler(object sender, PlaneChangedEventArgs e);

		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		internal MenuItem miAddShape;
		internal MenuItem miGenerate;
		internal MenuItem miGenerateMaze;
		internal MenuItem miGenerateQrCode;
		internal MenuItem miGenerateDetectContours;
		internal Grid gridMain;
		internal DockPanel gridMainLeft;
		internal ModelListGroupPanel groupShapes;
		internal WrapPanel panelShapesHost;
		internal ModelListGroupPanel groupPlaneItems;
		internal SvgItemListPanel svgItemPanel;
		internal DockPanel gridMainRight;
		internal Button btnSelectMode;
		internal System.Windows.Controls.Image imageSelectMode;
		internal Button btnMarkerMode;
		internal System.Windows.Controls.Image imageMarkerMode;
		internal Button btnPolygonMode;
		internal System.Windows.Controls.Image imagePolgonMode;
		internal Button btnBrushPlaceMode;
		internal System.Windows.Controls.Image imageBrushPlaceMode;
		internal Button btnBrushUnionMode;
		internal System.Windows.Controls.Image imageBrushUnionMode;
		internal Button btnBrushDifferenceMode;
		internal System.Windows.Controls.Image imageBrushDifferenceMode;
		internal Button btnLineMode;
		internal System.Windows.Controls.Image imageLineMode;
		internal Button btnCurve3Mode;
		internal System.Windows.Controls.Image imageCurve3Mode;
		internal Button btnCurve4Mode;
		internal System.Windows.Controls.Image imageCurve4Mode;
		internal Button btnEnclose;
		internal System.Windows.Controls.Image imageEnclose;
		internal Button btnWiden;
		internal System.Windows.Controls.Image imageWiden;
		internal Button btnSplit;
		internal System.Windows.Controls.Image imageSplit;
		internal Button btnUnion;
		internal System.Windows.Controls.Image imageUnion;
		internal Button btnDifference;
		internal System.Windows.Controls.Image imageDifference;
		internal Button btnIntersect;
		internal System.Windows.Controls.Image imageIntersect;
		internal Button btnSymDifference;
		internal System.Windows.Controls.Image imageSymDifference;
		internal Button btnMirrorX;
		internal System.Windows.Controls.Image imageMirrorX;
		internal Button btnMirrorY;
		internal System.Windows.Controls.Image imageMirrorY;
		internal Button btnMirrorXY;
		internal System.Windows.Controls.Image imageMirrorXY;
		internal Button btnBackplate;
		internal Button btnBorder;
		internal Button btnMorph;
		internal Button btnRound;
		internal Button btnSplitUp;
		internal Button btnMerge;
		internal Button btnClearInteriors;
		internal Button btnSmooth;
		internal Button btnConvexHull;
		internal Button btnRadialPlace;
		internal System.Windows.Controls.Image imageRadialPlace;
		internal Button btnRadialPunch;
		internal System.Windows.Controls.Image imageRadialPunch;
		internal Button btnGridPlace;
		internal System.Windows.Controls.Image imageGridPlace;
		internal Button btnGridPunch;
		internal System.Windows.Controls.Image imageGridPunch;
		internal Button btnRepeat;
		internal TextBlock tblkSvgGroupName;
		internal Button btnSavePlane;
		internal Button btnLoadPlane;
		internal Button btnUndo;
		internal Button btnRedo;
		internal AlignmentSelectionButton btnSetAlignment;
		internal PlaneUnderlaySelectionButton btnSelectUnderlay;
		internal Button btnToggleSnapToGrid;
		internal System.Windows.Controls.Image imageSnapToGrid;
		internal ComboBox cboZoomPercentage;
		internal Button btnZoomOut;
		internal System.Windows.Controls.Image imageZoomOut;
		internal Button btnZoomIn;
		internal System.Windows.Controls.Image imageZoomIn;
		internal DockPanel panelShapes;
		internal Grid gridShapesTopSpacer;
		/// <summary>
		/// Its scroll bars are hidden, so it moves only when its offset is set from code. A spacer
		/// column RULER_HEIGHT wide sits left of it, which keeps the top ruler aligned with the
		/// drawing area beside the left ruler.
		/// </summary>
		internal ScrollViewer scrollRulerTop;
		internal RulerPanel rulerTop;
		internal DockPanel panelShapesFooter;
		internal TextBlock textShapesStatus;
		internal ScrollViewer scrollRulerLeft;
		internal RulerPanel rulerLeft;
		internal ScrollViewer scrollGrid;
		/// <summary>
		/// Created with a Transparent background, so empty areas still take hit tests and its mouse
		/// handlers fire even where no shape is drawn.
		/// </summary>
		internal Grid gridShapes;
		/// <summary>
		/// First child of gridShapes, so it draws beneath the grid lines and the shapes canvas. Hit
		/// testing is off so clicks fall through to gridShapes.
		/// </summary>
		internal Canvas canvasLayerUnderlay;
		internal ScaleTransform underlayTransformZoom;
		internal GridLinesPanel gridLinesShapes;
		internal Canvas canvasShapes;
		/// <summary>
		/// Applied as a LayoutTransform, so zooming changes the canvas's measured size and
		/// scrollGrid's scroll extent, not just how it is drawn. The underlay has its own separate
		/// transform.
		/// </summary>
		internal ScaleTransform transformZoom;
		internal ContextMenu cmShapes;
		internal MenuItem miBringToFront;
		internal MenuItem miSendToBack;
		internal MenuItem miCenterItem;
		internal MenuItem miShowDimensions;
		internal MenuItem miCopyItem;
		internal MenuItem miCopySvg;
		internal MenuItem miSaveSvgToFile;
		internal MenuItem miPasteItemAt;
		internal MenuItem miPasteItem;
		internal Separator sepWorkplaneItems;
		internal MenuItem miExtrudeInWorkplane;
		internal MenuItem miRevolveInWorkplane;
		/// <summary>
		/// Starts collapsed and is added before linePathDisplay, rotationHandle and polygonDefine,
		/// so those later children draw over it on the canvas.
		/// </summary>
		internal System.Windows.Shapes.Rectangle selectionBox;
		internal Line linePathDisplay;
		internal RotationEditControl rotationHandle;
		internal PolygonDefineControl polygonDefine;
		internal Popup popupSvgButton;
		internal System.Windows.Controls.Image imagePopupSvgButton;
		internal Popup popupDimensions;
		internal TextBlock textDimensionsHeading;
		internal TextBox tbDimensionsWidth;
		internal TextBox tbDimensionsHeight;
		internal Button btnPopupDimensionsUpdate;
		internal Button btnPopupDimensionsCancel;
		internal Popup popupRadialOp;
		internal TextBlock textRadialOpHeading;
		internal TextBox tbRadialPlaceRadius;
		internal TextBox tbRadialPlaceCount;
		internal TextBox tbRadialPlaceStartAngle;
		internal Button btnPopupRadialOp;
		internal Button btnPopupRadialOpCancel;
		internal Popup popupGridOp;
		internal TextBlock textGridOpHeading;
		internal TextBox tbGridPlaceCountX;
		internal TextBox tbGridPlaceCountY;
		internal TextBox tbGridPlaceStepSizeX;
		internal TextBox tbGridPlaceStepSizeY;
		internal Button btnPopupGridOp;
		internal Button btnPopupGridOpCancel;
		/// <summary>
		/// Given its own NameScope with both text blocks registered, so they can be found by name
		/// within the popup.
		/// </summary>
		internal Popup popupScaleDisplay;
		internal StackPanel gridScaleDisplay;
		internal TextBlock textScaleWidth;
		internal TextBlock textScaleHeight;
		internal Popup popupMarkerPosition;
		internal TextBlock textMarkerPositionHeading;
		internal TextBox tbMarkerPositionX;
		internal TextBox tbMarkerPositionY;
		internal Button btnPopupMarkerPositionUpdate;
		internal Button btnPopupMarkerPositionCancel;
		internal Popup popupSnapMode;
		internal TextBlock textSnapModeHeading;
		internal RadioButton rbSnapAmountFull;
		internal RadioButton rbSnapAmountHalf;
		internal RadioButton rbSnapAmountQuarter;
		internal RadioButton rbSnapAmountEighth;
		internal RadioButton rbHorizontalSnapAuto;
		internal RadioButton rbHorizontalSnapLeft;
		internal RadioButton rbHorizontalSnapRight;
		internal RadioButton rbVerticalSnapAuto;
		internal RadioButton rbVerticalSnapTop;
		internal RadioButton rbVerticalSnapBottom;
		internal Button btnPopupSnapModeUpdate;
		internal Button btnPopupSnapModeCancel;

		/// <summary>
		/// Every field above is null until this runs. In each DockPanel the last child added fills
		/// the remaining space, which is why svgItemPanel, tblkSvgGroupName and scrollGrid are
		/// added last and without a dock. Popups are added as gridMain children but show their
		/// content in a separate window, so where they sit does not affect the grid's layout.
		/// </summary>
		private void InitializeComponent()
		{
			AllowDrop = true;
			Loaded += UserControl_Loaded;
			SizeChanged += UserControl_SizeChanged;
			PreviewKeyDown += UserControl_PreviewKeyDown;
			Unloaded += UserControl_Unloaded;
			KeyUp += UserControl_KeyUp;
			PreviewMouseUp += UserControl_PreviewMouseUp;
			DragOver += UserControl_DragOver;
			Drop += UserControl_Drop;
			MouseRightButtonUp += UserControl_MouseRightButtonUp;
			PreviewMouseDown += UserControl_PreviewMouseDown;
			PreviewMouseWheel += UserControl_PreviewMouseWheel;
			PreviewMouseMove += UserControl_PreviewMouseMove;

			// Shape menu
			miAddShape = new MenuItem { Header = "Add Shape" };
			miGenerate = new MenuItem { Header = "Generate" };
			miGenerateMaze = new MenuItem { Header = "Maze" };
			miGenerateMaze.Click += miGenerateMaze_Click;
			miGenerateQrCode = new MenuItem { Header = "QR Code" };
			miGenerateQrCode.Click += miGenerateQrCode_Click;
			miGenerateDetectContours = new MenuItem { Header = "Detect Contours" };
			miGenerateDetectContours.Click += miGenerateDetectContours_Click;
			miGenerate.Items.Add(miGenerateMaze);
			miGenerate.Items.Add(miGenerateQrCode);
			miGenerate.Items.Add(miGenerateDetectContours);
			var menuShapes = new Menu();
			menuShapes.Items.Add(miAddShape);
			menuShapes.Items.Add(miGenerate);

			// Main grid
			gridMain = new Grid();
			gridMain.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(240) });
			gridMain.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			// Left side
			gridMainLeft = new DockPanel();
			Grid.SetColumn(gridMainLeft, 0);
			DockPanel.SetDock(menuShapes, Dock.Top);
			gridMainLeft.Children.Add(menuShapes);
			groupShapes = new ModelListGroupPanel();
			panelShapesHost = new WrapPanel();
			DockPanel.SetDock(groupShapes, Dock.Top);
			gridMainLeft.Children.Add(groupShapes);
			DockPanel.SetDock(panelShapesHost, Dock.Top);
			gridMainLeft.Children.Add(panelShapesHost);
			groupPlaneItems = new ModelListGroupPanel();
			svgItemPanel = new SvgItemListPanel();
			DockPanel.SetDock(groupPlaneItems, Dock.Top);
			gridMainLeft.Children.Add(groupPlaneItems);
			gridMainLeft.Children.Add(svgItemPanel);
			gridMain.Children.Add(gridMainLeft);

			// Right side
			gridMainRight = new DockPanel();
			Grid.SetColumn(gridMainRight, 1);

			var toolbarModes = new WrapPanel();
			DockPanel.SetDock(toolbarModes, Dock.Top);
			btnSelectMode = CreateImageButton("Select", out imageSelectMode);
			btnSelectMode.Click += btnSelectMode_Click;
			toolbarModes.Children.Add(btnSelectMode);
			btnMarkerMode = CreateImageButton("Marker", out imageMarkerMode);
			btnMarkerMode.PreviewMouseDown += btnMarkerMode_PreviewMouseDown;
			toolbarModes.Children.Add(btnMarkerMode);
			btnPolygonMode = CreateImageButton("Polygon", out imagePolgonMode);
			btnPolygonMode.Click += btnPolygonMode_Click;
			toolbarModes.Children.Add(btnPolygonMode);
			btnBrushPlaceMode = CreateImageButton("Brush Place", out imageBrushPlaceMode);
			btnBrushPlaceMode.Click += btnBrushPlaceMode_Click;
			toolbarModes.Children.Add(btnBrushPlaceMode);
			btnBrushUnionMode = CreateImageButton("Brush Union", out imageBrushUnionMode);
			btnBrushUnionMode.Click += btnBrushUnionMode_Click;
			toolbarModes.Children.Add(btnBrushUnionMode);
			btnBrushDifferenceMode = CreateImageButton("Brush Difference", out imageBrushDifferenceMode);
			btnBrushDifferenceMode.Click += btnBrushDifferenceMode_Click;
			toolbarModes.Children.Add(btnBrushDifferenceMode);
			btnLineMode = CreateImageButton("Line", out imageLineMode);
			btnLineMode.Click += btnLineMode_Click;
			toolbarModes.Children.Add(btnLineMode);
			btnCurve3Mode = CreateImageButton("Quadratic Curve", out imageCurve3Mode);
			btnCurve3Mode.Click += btnCurve3Mode_Click;
			toolbarModes.Children.Add(btnCurve3Mode);
			btnCurve4Mode = CreateImageButton("Cubic Curve", out imageCurve4Mode);
			btnCurve4Mode.Click += btnCurve4Mode_Click;
			toolbarModes.Children.Add(btnCurve4Mode);
			btnEnclose = CreateImageButton("Enclose", out imageEnclose);
			btnEnclose.Click += btnEnclose_Click;
			toolbarModes.Children.Add(btnEnclose);
			btnWiden = CreateImageButton("Widen", out imageWiden);
			btnWiden.Click += btnWiden_Click;
			toolbarModes.Children.Add(btnWiden);
			btnSplit = CreateImageButton("Split", out imageSplit);
			btnSplit.Click += btnSplit_Click;
			toolbarModes.Children.Add(btnSplit);
			btnUnion = CreateImageButton("Union", out imageUnion);
			btnUnion.Click += btnUnion_Click;
			toolbarModes.Children.Add(btnUnion);
			btnDifference = CreateImageButton("Difference", out imageDifference);
			btnDifference.Click += btnDifference_Click;
			toolbarModes.Children.Add(btnDifference);
			btnIntersect = CreateImageButton("Intersect", out imageIntersect);
			btnIntersect.Click += btnIntersect_Click;
			toolbarModes.Children.Add(btnIntersect);
			btnSymDifference = CreateImageButton("Symmetric Difference", out imageSymDifference);
			btnSymDifference.Click += btnSymDifference_Click;
			toolbarModes.Children.Add(btnSymDifference);
			btnMirrorX = CreateImageButton("Mirror X", out imageMirrorX);
			btnMirrorX.Click += btnMirrorX_Click;
			toolbarModes.Children.Add(btnMirrorX);
			btnMirrorY = CreateImageButton("Mirror Y", out imageMirrorY);
			btnMirrorY.Click += btnMirrorY_Click;
			toolbarModes.Children.Add(btnMirrorY);
			btnMirrorXY = CreateImageButton("Mirror XY", out imageMirrorXY);
			btnMirrorXY.Click += btnMirrorXY_Click;
			toolbarModes.Children.Add(btnMirrorXY);
			gridMainRight.Children.Add(toolbarModes);

			var toolbarOperations = new WrapPanel();
			DockPanel.SetDock(toolbarOperations, Dock.Top);
			btnBackplate = CreateTextButton("Backplate");
			btnBackplate.Click += btnBackplate_Click;
			toolbarOperations.Children.Add(btnBackplate);
			btnBorder = CreateTextButton("Border");
			btnBorder.Click += btnBorder_Click;
			toolbarOperations.Children.Add(btnBorder);
			btnMorph = CreateTextButton("Morph");
			btnMorph.Click += btnMorph_Click;
			toolbarOperations.Children.Add(btnMorph);
			btnRound = CreateTextButton("Round");
			btnRound.Click += btnRound_Click;
			toolbarOperations.Children.Add(btnRound);
			btnSplitUp = CreateTextButton("Split Up");
			btnSplitUp.Click += btnSplitUp_Click;
			toolbarOperations.Children.Add(btnSplitUp);
			btnMerge = CreateTextButton("Merge");
			btnMerge.Click += btnMerge_Click;
			toolbarOperations.Children.Add(btnMerge);
			btnClearInteriors = CreateTextButton("Clear Interiors");
			btnClearInteriors.Click += btnClearInteriors_Click;
			toolbarOperations.Children.Add(btnClearInteriors);
			btnSmooth = CreateTextButton("Smooth");
			btnSmooth.Click += btnSmooth_Click;
			toolbarOperations.Children.Add(btnSmooth);
			btnConvexHull = CreateTextButton("Convex Hull");
			btnConvexHull.Click += btnConvexHull_Click;
			toolbarOperations.Children.Add(btnConvexHull);
			btnRadialPlace = CreateImageButton("Radial Place", out imageRadialPlace);
			btnRadialPlace.Click += btnRadialPlace_Click;
			toolbarOperations.Children.Add(btnRadialPlace);
			btnRadialPunch = CreateImageButton("Radial Punch", out imageRadialPunch);
			btnRadialPunch.Click += btnRadialPunch_Click;
			toolbarOperations.Children.Add(btnRadialPunch);
			btnGridPlace = CreateImageButton("Grid Place", out imageGridPlace);
			btnGridPlace.Click += btnGridPlace_Click;
			toolbarOperations.Children.Add(btnGridPlace);
			btnGridPunch = CreateImageButton("Grid Punch", out imageGridPunch);
			btnGridPunch.Click += btnGridPunch_Click;
			toolbarOperations.Children.Add(btnGridPunch);
			btnRepeat = CreateTextButton("Repeat");
			btnRepeat.Click += btnRepeat_Click;
			toolbarOperations.Children.Add(btnRepeat);
			gridMainRight.Children.Add(toolbarOperations);

			var toolbarPlane = new DockPanel();
			DockPanel.SetDock(toolbarPlane, Dock.Top);
			var toolbarPlaneRight = new StackPanel { Orientation = Orientation.Horizontal };
			DockPanel.SetDock(toolbarPlaneRight, Dock.Right);
			btnSavePlane = CreateTextButton("Save");
			btnSavePlane.Click += btnSavePlane_Click;
			toolbarPlaneRight.Children.Add(btnSavePlane);
			btnLoadPlane = CreateTextButton("Load");
			btnLoadPlane.Click += btnLoadPlane_Click;
			toolbarPlaneRight.Children.Add(btnLoadPlane);
			btnUndo = CreateTextButton("Undo");
			btnUndo.Click += btnUndo_Click;
			toolbarPlaneRight.Children.Add(btnUndo);
			btnRedo = CreateTextButton("Redo");
			btnRedo.Click += btnRedo_Click;
			toolbarPlaneRight.Children.Add(btnRedo);
			btnSetAlignment = new AlignmentSelectionButton();
			toolbarPlaneRight.Children.Add(btnSetAlignment);
			btnSelectUnderlay = new PlaneUnderlaySelectionButton();
			toolbarPlaneRight.Children.Add(btnSelectUnderlay);
			btnToggleSnapToGrid = CreateImageButton("Snap to Grid", out imageSnapToGrid);
			btnToggleSnapToGrid.PreviewMouseDown += btnToggleSnapToGrid_PreviewMouseDown;
			toolbarPlaneRight.Children.Add(btnToggleSnapToGrid);
			cboZoomPercentage = new ComboBox { Width = 70, Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center };
			cboZoomPercentage.SelectionChanged += cboZoomPercentage_SelectionChanged;
			toolbarPlaneRight.Children.Add(cboZoomPercentage);
			btnZoomOut = CreateImageButton("Zoom Out", out imageZoomOut);
			btnZoomOut.Click += btnZoomOut_Click;
			toolbarPlaneRight.Children.Add(btnZoomOut);
			btnZoomIn = CreateImageButton("Zoom In", out imageZoomIn);
			btnZoomIn.Click += btnZoomIn_Click;
			toolbarPlaneRight.Children.Add(btnZoomIn);
			toolbarPlane.Children.Add(toolbarPlaneRight);
			tblkSvgGroupName = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 4, 0) };
			toolbarPlane.Children.Add(tblkSvgGroupName);
			gridMainRight.Children.Add(toolbarPlane);

			// Drawing area
			panelShapes = new DockPanel();

			var rulerTopRow = new DockPanel();
			DockPanel.SetDock(rulerTopRow, Dock.Top);
			gridShapesTopSpacer = new Grid { Width = RULER_HEIGHT };
			DockPanel.SetDock(gridShapesTopSpacer, Dock.Left);
			rulerTopRow.Children.Add(gridShapesTopSpacer);
			scrollRulerTop = new ScrollViewer
			{
				HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
				VerticalScrollBarVisibility = ScrollBarVisibility.Disabled
			};
			rulerTop = new RulerPanel { Height = RULER_HEIGHT };
			scrollRulerTop.Content = rulerTop;
			rulerTopRow.Children.Add(scrollRulerTop);
			panelShapes.Children.Add(rulerTopRow);

			panelShapesFooter = new DockPanel();
			DockPanel.SetDock(panelShapesFooter, Dock.Bottom);
			textShapesStatus = new TextBlock { Margin = new Thickness(4, 2, 4, 2) };
			panelShapesFooter.Children.Add(textShapesStatus);
			panelShapes.Children.Add(panelShapesFooter);

			scrollRulerLeft = new ScrollViewer
			{
				HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
				VerticalScrollBarVisibility = ScrollBarVisibility.Hidden
			};
			DockPanel.SetDock(scrollRulerLeft, Dock.Left);
			rulerLeft = new RulerPanel { Orientation = Orientation.Vertical, Width = RULER_HEIGHT };
			scrollRulerLeft.Content = rulerLeft;
			panelShapes.Children.Add(scrollRulerLeft);

			scrollGrid = new ScrollViewer
			{
				HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
				VerticalScrollBarVisibility = ScrollBarVisibility.Auto
			};
			scrollGrid.ScrollChanged += ScrollGrid_ScrollChanged;

			gridShapes = new Grid { Background = System.Windows.Media.Brushes.Transparent };
			gridShapes.MouseWheel += gridShapes_MouseWheel;
			gridShapes.MouseUp += gridShapes_MouseUp;
			gridShapes.MouseMove += gridShapes_MouseMove;
			gridShapes.PreviewMouseDown += gridShapes_PreviewMouseDown;
			gridShapes.MouseDown += gridShapes_MouseDown;

			canvasLayerUnderlay = new Canvas { IsHitTestVisible = false };
			underlayTransformZoom = new ScaleTransform();
			canvasLayerUnderlay.LayoutTransform = underlayTransformZoom;
			gridShapes.Children.Add(canvasLayerUnderlay);

			gridLinesShapes = new GridLinesPanel();
			gridShapes.Children.Add(gridLinesShapes);

			canvasShapes = new Canvas();
			canvasShapes.ContextMenuOpening += CanvasShapes_ContextMenuOpening;
			transformZoom = new ScaleTransform();
			canvasShapes.LayoutTransform = transformZoom;

			cmShapes = new ContextMenu();
			miBringToFront = new MenuItem { Header = "Bring to Front" };
			miBringToFront.Click += miBringToFront_Click;
			cmShapes.Items.Add(miBringToFront);
			miSendToBack = new MenuItem { Header = "Send to Back" };
			miSendToBack.Click += miSendToBack_Click;
			cmShapes.Items.Add(miSendToBack);
			miCenterItem = new MenuItem { Header = "Center" };
			miCenterItem.Click += miCenterItem_Click;
			cmShapes.Items.Add(miCenterItem);
			miShowDimensions = new MenuItem { Header = "Dimensions..." };
			miShowDimensions.Click += miShowDimensions_Click;
			cmShapes.Items.Add(miShowDimensions);
			miCopyItem = new MenuItem { Header = "Copy" };
			miCopyItem.Click += miCopyItem_Click;
			cmShapes.Items.Add(miCopyItem);
			miCopySvg = new MenuItem { Header = "Copy SVG" };
			miCopySvg.Click += miCopySvg_Click;
			cmShapes.Items.Add(miCopySvg);
			miSaveSvgToFile = new MenuItem { Header = "Save SVG to File..." };
			miSaveSvgToFile.Click += miSaveSvgToFile_Click;
			cmShapes.Items.Add(miSaveSvgToFile);
			miPasteItemAt = new MenuItem { Header = "Paste Here" };
			miPasteItemAt.Click += miPasteItemAt_Click;
			cmShapes.Items.Add(miPasteItemAt);
			miPasteItem = new MenuItem { Header = "Paste" };
			miPasteItem.Click += miPasteItem_Click;
			cmShapes.Items.Add(miPasteItem);
			sepWorkplaneItems = new Separator();
			cmShapes.Items.Add(sepWorkplaneItems);
			miExtrudeInWorkplane = new MenuItem { Header = "Extrude in Workplane" };
			miExtrudeInWorkplane.Click += miExtrudeInWorkplane_Click;
			cmShapes.Items.Add(miExtrudeInWorkplane);
			miRevolveInWorkplane = new MenuItem { Header = "Revolve in Workplane" };
			miRevolveInWorkplane.Click += miRevolveInWorkplane_Click;
			cmShapes.Items.Add(miRevolveInWorkplane);
			canvasShapes.ContextMenu = cmShapes;

			selectionBox = new System.Windows.Shapes.Rectangle
			{
				Stroke = System.Windows.Media.Brushes.DodgerBlue,
				StrokeThickness = 1,
				StrokeDashArray = new DoubleCollection { 4, 2 },
				Visibility = Visibility.Collapsed
			};
			canvasShapes.Children.Add(selectionBox);
			linePathDisplay = new Line
			{
				Stroke = System.Windows.Media.Brushes.DodgerBlue,
				StrokeThickness = 1,
				Visibility = Visibility.Collapsed
			};
			canvasShapes.Children.Add(linePathDisplay);
			rotationHandle = new RotationEditControl();
			canvasShapes.Children.Add(rotationHandle);
			polygonDefine = new PolygonDefineControl();
			canvasShapes.Children.Add(polygonDefine);
			gridShapes.Children.Add(canvasShapes);

			scrollGrid.Content = gridShapes;
			panelShapes.Children.Add(scrollGrid);
			gridMainRight.Children.Add(panelShapes);
			gridMain.Children.Add(gridMainRight);

			// Popups
			popupSvgButton = new Popup { AllowsTransparency = true };
			imagePopupSvgButton = new System.Windows.Controls.Image { Width = 24, Height = 24 };
			popupSvgButton.Child = imagePopupSvgButton;
			gridMain.Children.Add(popupSvgButton);

			popupDimensions = new Popup();
			textDimensionsHeading = new TextBlock { FontWeight = FontWeights.Bold };
			var panelDimensions = CreatePopupPanel(popupDimensions, textDimensionsHeading);
			tbDimensionsWidth = new TextBox();
			AddLabeledTextBox(panelDimensions, "Width", tbDimensionsWidth);
			tbDimensionsHeight = new TextBox();
			AddLabeledTextBox(panelDimensions, "Height", tbDimensionsHeight);
			btnPopupDimensionsUpdate = CreateTextButton("Update");
			btnPopupDimensionsUpdate.Click += btnPopupDimensionsUpdate_Click;
			btnPopupDimensionsCancel = CreateTextButton("Cancel");
			btnPopupDimensionsCancel.Click += btnPopupDimensionsCancel_Click;
			AddPopupButtons(panelDimensions, btnPopupDimensionsUpdate, btnPopupDimensionsCancel);
			gridMain.Children.Add(popupDimensions);

			popupRadialOp = new Popup();
			textRadialOpHeading = new TextBlock { FontWeight = FontWeights.Bold };
			var panelRadialOp = CreatePopupPanel(popupRadialOp, textRadialOpHeading);
			tbRadialPlaceRadius = new TextBox();
			AddLabeledTextBox(panelRadialOp, "Radius", tbRadialPlaceRadius);
			tbRadialPlaceCount = new TextBox();
			AddLabeledTextBox(panelRadialOp, "Count", tbRadialPlaceCount);
			tbRadialPlaceStartAngle = new TextBox();
			AddLabeledTextBox(panelRadialOp, "Start Angle", tbRadialPlaceStartAngle);
			btnPopupRadialOp = CreateTextButton("OK");
			btnPopupRadialOp.Click += btnPopupRadialOp_Click;
			btnPopupRadialOpCancel = CreateTextButton("Cancel");
			btnPopupRadialOpCancel.Click += btnPopupRadialOpCancel_Click;
			AddPopupButtons(panelRadialOp, btnPopupRadialOp, btnPopupRadialOpCancel);
			gridMain.Children.Add(popupRadialOp);

			popupGridOp = new Popup();
			textGridOpHeading = new TextBlock { FontWeight = FontWeights.Bold };
			var panelGridOp = CreatePopupPanel(popupGridOp, textGridOpHeading);
			tbGridPlaceCountX = new TextBox();
			AddLabeledTextBox(panelGridOp, "Count X", tbGridPlaceCountX);
			tbGridPlaceCountY = new TextBox();
			AddLabeledTextBox(panelGridOp, "Count Y", tbGridPlaceCountY);
			tbGridPlaceStepSizeX = new TextBox();
			AddLabeledTextBox(panelGridOp, "Step Size X", tbGridPlaceStepSizeX);
			tbGridPlaceStepSizeY = new TextBox();
			AddLabeledTextBox(panelGridOp, "Step Size Y", tbGridPlaceStepSizeY);
			btnPopupGridOp = CreateTextButton("OK");
			btnPopupGridOp.Click += btnPopupGridOp_Click;
			btnPopupGridOpCancel = CreateTextButton("Cancel");
			btnPopupGridOpCancel.Click += btnPopupGridOpCancel_Click;
			AddPopupButtons(panelGridOp, btnPopupGridOp, btnPopupGridOpCancel);
			gridMain.Children.Add(popupGridOp);

			popupScaleDisplay = new Popup { AllowsTransparency = true };
			gridScaleDisplay = new StackPanel { Background = System.Windows.SystemColors.InfoBrush };
			textScaleWidth = new TextBlock { Margin = new Thickness(4, 2, 4, 0) };
			gridScaleDisplay.Children.Add(textScaleWidth);
			textScaleHeight = new TextBlock { Margin = new Thickness(4, 0, 4, 2) };
			gridScaleDisplay.Children.Add(textScaleHeight);
			popupScaleDisplay.Child = gridScaleDisplay;
			NameScope.SetNameScope(popupScaleDisplay, new NameScope());
			popupScaleDisplay.RegisterName("textScaleWidth", textScaleWidth);
			popupScaleDisplay.RegisterName("textScaleHeight", textScaleHeight);
			gridMain.Children.Add(popupScaleDisplay);

			popupMarkerPosition = new Popup();
			textMarkerPositionHeading = new TextBlock { FontWeight = FontWeights.Bold };
			var panelMarkerPosition = CreatePopupPanel(popupMarkerPosition, textMarkerPositionHeading);
			tbMarkerPositionX = new TextBox();
			AddLabeledTextBox(panelMarkerPosition, "X", tbMarkerPositionX);
			tbMarkerPositionY = new TextBox();
			AddLabeledTextBox(panelMarkerPosition, "Y", tbMarkerPositionY);
			btnPopupMarkerPositionUpdate = CreateTextButton("Update");
			btnPopupMarkerPositionUpdate.Click += btnPopupMarkerPositionUpdate_Click;
			btnPopupMarkerPositionCancel = CreateTextButton("Cancel");
			btnPopupMarkerPositionCancel.Click += btnPopupMarkerPositionCancel_Click;
			AddPopupButtons(panelMarkerPosition, btnPopupMarkerPositionUpdate, btnPopupMarkerPositionCancel);
			gridMain.Children.Add(popupMarkerPosition);

			popupSnapMode = new Popup();
			textSnapModeHeading = new TextBlock { FontWeight = FontWeights.Bold };
			var panelSnapMode = CreatePopupPanel(popupSnapMode, textSnapModeHeading);
			panelSnapMode.Children.Add(new TextBlock { Text = "Snap Amount", Margin = new Thickness(0, 4, 0, 0) });
			rbSnapAmountFull = new RadioButton { Content = "Full", GroupName = "SnapAmount" };
			panelSnapMode.Children.Add(rbSnapAmountFull);
			rbSnapAmountHalf = new RadioButton { Content = "Half", GroupName = "SnapAmount" };
			panelSnapMode.Children.Add(rbSnapAmountHalf);
			rbSnapAmountQuarter = new RadioButton { Content = "Quarter", GroupName = "SnapAmount" };
			panelSnapMode.Children.Add(rbSnapAmountQuarter);
			rbSnapAmountEighth = new RadioButton { Content = "Eighth", GroupName = "SnapAmount" };
			panelSnapMode.Children.Add(rbSnapAmountEighth);
			panelSnapMode.Children.Add(new TextBlock { Text = "Horizontal Snap", Margin = new Thickness(0, 4, 0, 0) });
			rbHorizontalSnapAuto = new RadioButton { Content = "Auto", GroupName = "HorizontalSnap" };
			panelSnapMode.Children.Add(rbHorizontalSnapAuto);
			rbHorizontalSnapLeft = new RadioButton { Content = "Left", GroupName = "HorizontalSnap" };
			panelSnapMode.Children.Add(rbHorizontalSnapLeft);
			rbHorizontalSnapRight = new RadioButton { Content = "Right", GroupName = "HorizontalSnap" };
			panelSnapMode.Children.Add(rbHorizontalSnapRight);
			panelSnapMode.Children.Add(new TextBlock { Text = "Vertical Snap", Margin = new Thickness(0, 4, 0, 0) });
			rbVerticalSnapAuto = new RadioButton { Content = "Auto", GroupName = "VerticalSnap" };
			panelSnapMode.Children.Add(rbVerticalSnapAuto);
			rbVerticalSnapTop = new RadioButton { Content = "Top", GroupName = "VerticalSnap" };
			panelSnapMode.Children.Add(rbVerticalSnapTop);
			rbVerticalSnapBottom = new RadioButton { Content = "Bottom", GroupName = "VerticalSnap" };
			panelSnapMode.Children.Add(rbVerticalSnapBottom);
			btnPopupSnapModeUpdate = CreateTextButton("Update");
			btnPopupSnapModeUpdate.Click += btnPopupSnapModeUpdate_Click;
			btnPopupSnapModeCancel = CreateTextButton("Cancel");
			btnPopupSnapModeCancel.Click += btnPopupSnapModeCancel_Click;
			AddPopupButtons(panelSnapMode, btnPopupSnapModeUpdate, btnPopupSnapModeCancel);
			gridMain.Children.Add(popupSnapMode);

			Content = gridMain;
		}

		/// <summary>
		/// The image starts with no Source and is handed back through the out parameter so its
		/// picture can be set later. The tooltip is the button's only text label.
		/// </summary>
		private static Button CreateImageButton(string toolTip, out System.Windows.Controls.Image image)
		{
			image = new System.Windows.Controls.Image { Width = 24, Height = 24 };
			return new Button { Content = image, ToolTip = toolTip, Margin = new Thickness(2) };
		}

		/// <summary>
		/// Padding widens the text buttons so short labels such as "OK" do not look cramped.
		/// </summary>
		private static Button CreateTextButton(string text)
		{
			return new Button { Content = text, Margin = new Thickness(2), Padding = new Thickness(6, 1, 6, 1) };
		}

		/// <summary>
		/// Replaces the popup's Child with a one-pixel border in system window colors around a new
		/// StackPanel. The heading goes in first, and the panel is returned so callers can append
		/// rows beneath it in order.
		/// </summary>
		private static StackPanel CreatePopupPanel(Popup popup, TextBlock heading)
		{
			var panel = new StackPanel { Margin = new Thickness(8), MinWidth = 160 };
			panel.Children.Add(heading);
			popup.Child = new Border
			{
				Background = System.Windows.SystemColors.WindowBrush,
				BorderBrush = System.Windows.SystemColors.ActiveBorderBrush,
				BorderThickness = new Thickness(1),
				Child = panel
			};
			return panel;
		}

		/// <summary>
		/// Adds the label above the box, with a small top margin separating it from the previous
		/// row.
		/// </summary>
		private static void AddLabeledTextBox(Panel panel, string label, TextBox textBox)
		{
			panel.Children.Add(new TextBlock { Text = label, Margin = new Thickness(0, 4, 0, 0) });
			panel.Children.Add(textBox);
		}

		/// <summary>
		/// Places the confirm button left of the cancel button in one right-aligned row, added
		/// after everything already in the panel.
		/// </summary>
		private static void AddPopupButtons(Panel panel, Button confirm, Button cancel)
		{
			var row = new StackPanel
			{
				Orientation = Orientation.Horizontal,
				HorizontalAlignment = HorizontalAlignment.Right,
				Margin = new Thickness(0, 8, 0, 0)
			};
			row.Children.Add(confirm);
			row.Children.Add(cancel);
			panel.Children.Add(row);
		}
	}

	/// <summary>
	/// Static and shared by the whole process. Until Init runs, SnapToGrid is false and SnapAmount
	/// holds the enum's zero value. Calling Init again resets both, to true and Half.
	/// </summary>
	public static class Shape2dEditorSettings
	{
		public static bool SnapToGrid { get; set; }
		public static GridSnapAmount SnapAmount { get; set; }
		public static void Init()
		{
			SnapToGrid = true;
			SnapAmount = GridSnapAmount.Half;
		}
	}

	/// <summary>
	/// Holds the state object it was given and reads its properties on every call, so later changes
	/// to that object show through the getters. If constructed with null, each getter except
	/// GetState throws NullReferenceException.
	/// </summary>
	public class SourceChangedEventArgs : EventArgs
	{
		private SourceEventState state;
		public SourceChangedEventArgs(SourceEventState state)
		{
			this.state = state;
		}
		public string GetName()
		{
			return state.Name;
		}
		public string GetSourceKey()
		{
			return state.SourceKey;
		}
		public string GetThumbnailPath()
		{
			return state.ThumbnailPath;
		}
		public string GetWorkingPath()
		{
			return state.WorkingPath;
		}
		public SourceEventState GetState()
		{
			return state;
		}
	}
	/// <summary>
	/// A plain mutable holder whose four strings stay null until assigned.
	/// </summary>
	public class SourceEventState
	{
		public string Name { get; set; }
		public string SourceKey { get; set; }
		public string ThumbnailPath { get; set; }
		public string WorkingPath { get; set; }
	}
}
