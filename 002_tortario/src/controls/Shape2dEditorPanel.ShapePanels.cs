/*
 * Opens modal editor windows for shapes and paths, builds default shape JSON, and forwards adds,
 * edits, undo and redo to the engine, scoped by this control's SourceKey and the current plane's
 * Key. Add and edit prompts share one path: a type-to-panel factory creates the form, an
 * EditorPanelHostWindow hosts it, and only a true dialog result sends the panel's JSON to the
 * engine and then raises the plane-changed notification. The zoom code applies one scale to the
 * shape and underlay transforms, grid lines, rulers and brush. It then scrolls back to the unit
 * point last stored by CenterOnPosition, so that point stays in view across zoom changes.
 * Snap-to-grid, snap amount and operation-button helpers keep button styles, radio buttons and
 * saved settings in step with the grid state. The brush key handler maps single keys to brush
 * modes and Ctrl+Y and Ctrl+Z to redo and undo.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using tortario.common;
using tortario.controls.editor;
using tortario.controls.paths;
using tortario.controls.shapes;
using tortario.windows;
using hosted_controls;
using Svg;
using Svg.Pathing;

namespace tortario.controls
{
  /// <summary>
  /// Interaction logic for Shape2dEditorPanel.xaml
  /// </summary>
  public partial class Shape2dEditorPanel : UserControl
  {
    /// <summary>
    /// Opens the editor for an existing shape item. Shape types with no panel in the factory get no
    /// window at all. A cancelled dialog leaves the plane unchanged, because JSON is only read back
    /// and saved on a true result.
    /// </summary>
    private void PromptEditShapeType(ShapeType shapeType, string planeItemKey, string jsonText)
    {
      ShapePanel shapePanel = CreateShapePanelFromType(shapeType);

      if (shapePanel != null)
      {
        var w = new EditorPanelHostWindow();
        w.Owner = Window.GetWindow(this);
        w.Panel = shapePanel;
        w.ActionButtonText = shapeType.ToString();
        w.ActivateEditMode();
        w.Width = DEFAULT_SHAPE_POPUP_WIDTH;
        // The panel must be attached and edit mode set before the stored JSON is loaded, so the
        // form opens filled with the item's current values.
        w.Panel.SetJson(jsonText);
        if (w.ShowDialog() == true)
        {
          string revisedJson = w.Panel.GetJson();
          UpdateShapeJson(planeItemKey, revisedJson);
          RaisePlaneChanged();
        }
      }
    }

    /// <summary>
    /// Works like the shape editor, but for path items, and uses a fixed window width of 300
    /// instead of the shape popup width.
    /// </summary>
    private void PromptEditPathType(PathType pathType, string planePathKey, string jsonText)
    {
      PathPanel pathPanel = CreatePathPanelFromType(pathType);

      if (pathPanel != null)
      {
        var w = new EditorPanelHostWindow();
        w.Owner = Window.GetWindow(this);
        w.Panel = pathPanel;
        w.ActionButtonText = pathType.ToString();
        w.ActivateEditMode();
        w.Width = 300;
        w.Panel.SetJson(jsonText);
        if (w.ShowDialog() == true)
        {
          string revisedJson = w.Panel.GetJson();
          UpdatePathJson(planePathKey, revisedJson);
          RaisePlaneChanged();
        }
      }
    }

    /// <summary>
    /// Replaces the JSON of the item with this key inside the current source and plane, and leaves
    /// other items untouched.
    /// </summary>
    private void UpdateShapeJson(string planeItemKey, string jsonText)
    {
      engine.UpdateSourcePlaneItem(this.SourceKey, plane.Key, planeItemKey, jsonText);
    }

    /// <summary>
    /// Replaces the stored JSON of one path, matched by its key within the current source and
    /// plane.
    /// </summary>
    private void UpdatePathJson(string planePathKey, string jsonText)
    {
      engine.UpdateSourcePlanePath(this.SourceKey, plane.Key, planePathKey, jsonText);
    }

    /// <summary>
    /// Fields shared by every default shape, in a fixed order: the given position, unit scale, zero
    /// rotation, no flips, and the name. CreateDefaultShapeJson appends the shape-specific fields
    /// after these eight.
    /// </summary>
    protected List<ValuePanel> GetCommonPanels(string name, float x, float y)
    {
      List<ValuePanel> panels = new List<ValuePanel>()
      {
        new FloatValuePanel("X", x),
        new FloatValuePanel("Y", y),
        new FloatValuePanel("Scale X", 1.0f),
        new FloatValuePanel("Scale Y", 1.0f),
        new RotationValuePanel("Rotation", 0),
        new BoolValuePanel("Flip X", false),
        new BoolValuePanel("Flip Y", false),
        new StringValuePanel("Name", name),
      };

      return panels;
    }

    /// <summary>
    /// Joins each panel's JSON fragment with a comma and newline inside one pair of braces.
    /// Fragments A and B give "{A,\nB}", and an empty list gives "{}". Every fragment must already
    /// be a complete member of the object, because nothing is escaped or checked here.
    /// </summary>
    private string GetJsonFromValues(List<ValuePanel> values)
    {
      var json = new StringBuilder();

      json.Append("{");

      int valueIndex = 0;

      foreach (var value in values)
      {
        if (valueIndex > 0)
        {
          json.Append(",\n");
        }

        json.Append(value.GetJson());

        valueIndex++;
      }

      json.Append("}");

      return json.ToString();
    }

    /// <summary>
    /// Maps a shape type to its editor form. Any type without a case, such as Unknown, returns
    /// null, and both prompt methods check for that before opening a window.
    /// </summary>
    private ShapePanel CreateShapePanelFromType(ShapeType shapeType)
    {
      ShapePanel shapePanel = null;

      switch (shapeType)
      {
        case ShapeType.Capsule:
          shapePanel = new CapsuleShapePanel();
          break;
        case ShapeType.Chevron:
          shapePanel = new ChevronShapePanel();
          break;

        case ShapeType.Circle:
          shapePanel = new CircleShapePanel();
          break;
        case ShapeType.Ellipse:
          shapePanel = new EllipseShapePanel();
          break;
        case ShapeType.EllipseRing:
          shapePanel = new EllipseRingShapePanel();
          break;
        case ShapeType.Hexagon:
          shapePanel = new HexagonShapePanel();
          break;
        case ShapeType.Pentagon:
          shapePanel = new PentagonShapePanel();
          break;
        case ShapeType.Polygon:
          shapePanel = new PolygonShapePanel();
          break;
        case ShapeType.Rectangle:
          shapePanel = new RectangleShapePanel();
          break;
        case ShapeType.Rhombus:
          shapePanel = new RhombusShapePanel();
          break;
        case ShapeType.Ring:
          shapePanel = new RingShapePanel();
          break;
        case ShapeType.RingWedge:
          shapePanel = new RingWedgeShapePanel();
          break;
        case ShapeType.Square:
          shapePanel = new SquareShapePanel();
          break;
        case ShapeType.Svg:
          shapePanel = new SvgShapePanel();
          break;
        case ShapeType.Text:
          shapePanel = new TextShapePanel();
          break;
        case ShapeType.Trapezoid:
          shapePanel = new TrapezoidShapePanel();
          break;
        case ShapeType.Triangle:
          shapePanel = new TriangleShapePanel();
          break;
        case ShapeType.Wedge:
          shapePanel = new WedgeShapePanel();
          break;
      }

      return shapePanel;
    }

    /// <summary>
    /// Builds the starting JSON for a new shape placed at (x, y). A type with no case still gets
    /// the eight common fields, but no "Shape Type" entry.
    /// </summary>
    private string CreateDefaultShapeJson(ShapeType shapeType, string name, float x, float y)
    {
      var defaultShapePanels = GetCommonPanels(name, x, y);

      // The same segment count of 32 is used for every curved outline below: circles, ellipses,
      // rings, capsules and wedges.
      int circlePoints = 32;

      switch (shapeType)
      {
        case ShapeType.Capsule:
          defaultShapePanels.Add(new StringValuePanel("Shape Type", "capsule"));
          defaultShapePanels.Add(new FloatValuePanel("Width", 4));
          defaultShapePanels.Add(new FloatValuePanel("Height", 2));
          defaultShapePanels.Add(new IntValuePanel("Arc Points", circlePoints));
          break;

        case ShapeType.Chevron:
          defaultShapePanels.Add(new StringValuePanel("Shape Type", "chevron"));
          defaultShapePanels.Add(new FloatValuePanel("Width", 2));
          defaultShapePanels.Add(new FloatValuePanel("Height", 2));
          break;

        case ShapeType.Circle:
          defaultShapePanels.Add(new StringValuePanel("Shape Type", "circle"));
          defaultShapePanels.Add(new FloatValuePanel("Radius", 1));
          defaultShapePanels.Add(new IntValuePanel("Circle Points", circlePoints));
          break;

        case ShapeType.Ellipse:
          defaultShapePanels.Add(new StringValuePanel("Shape Type", "ellipse"));
          defaultShapePanels.Add(new FloatValuePanel("Width", 4));
          defaultShapePanels.Add(new FloatValuePanel("Height", 2));
          defaultShapePanels.Add(new IntValuePanel("Ellipse Points", circlePoints));
          break;

        case ShapeType.EllipseRing:
          defaultShapePanels.Add(new StringValuePanel("Shape Type", "ellipsering"));
          defaultShapePanels.Add(new FloatValuePanel("Outer Width", 4));
          defaultShapePanels.Add(new FloatValuePanel("Outer Height", 2));
          defaultShapePanels.Add(new FloatValuePanel("Inner Width", 3));
          defaultShapePanels.Add(new FloatValuePanel("Inner Height", 1));
          defaultShapePanels.Add(new IntValuePanel("Ellipse Points", circlePoints));
          break;

        case ShapeType.Hexagon:
          defaultShapePanels.Add(new StringValuePanel("Shape Type", "hexagon"));
          defaultShapePanels.Add(new FloatValuePanel("Radius", 1));
          break;

        case ShapeType.Pentagon:
          defaultShapePanels.Add(new StringValuePanel("Shape Type", "pentagon"));
          defaultShapePanels.Add(new FloatValuePanel("Radius", 1));
          break;

        case ShapeType.Polygon:
          defaultShapePanels.Add(new StringValuePanel("Shape Type", "polygon"));
          // The WKT ring is closed: it starts and ends at (-1 -0.8), which WKT requires for a
          // polygon.
          defaultShapePanels.Add(new StringValuePanel("Polygon WKT", "POLYGON ((-1 -0.8,  1 -1,  0.8 0.8,  0 -0.2,  -0.5 0.6, -1 -0.8))"));
          break;

        case ShapeType.Rectangle:
          defaultShapePanels.Add(new StringValuePanel("Shape Type", "rectangle"));
          defaultShapePanels.Add(new FloatValuePanel("Width", 4));
          defaultShapePanels.Add(new FloatValuePanel("Height", 2));
          break;

        case ShapeType.Rhombus:
          defaultShapePanels.Add(new StringValuePanel("Shape Type", "rhombus"));
          defaultShapePanels.Add(new FloatValuePanel("Width", 2));
          defaultShapePanels.Add(new FloatValuePanel("Height", 2));
          break;

        case ShapeType.Ring:
          defaultShapePanels.Add(new StringValuePanel("Shape Type", "ring"));
          defaultShapePanels.Add(new FloatValuePanel("Outer Radius", 1));
          defaultShapePanels.Add(new FloatValuePanel("Inner Radius", 0.8f));
          defaultShapePanels.Add(new IntValuePanel("Circle Points", circlePoints));
          break;

        case ShapeType.RingWedge:
          defaultShapePanels.Add(new StringValuePanel("Shape Type", "ringwedge"));
          defaultShapePanels.Add(new FloatValuePanel("Outer Radius", 1));
          defaultShapePanels.Add(new FloatValuePanel("Inner Radius", 0.8f));
          // The angle is in radians: 1.5π is about 4.712, three quarters of a full turn.
          defaultShapePanels.Add(new FloatValuePanel("Angle", (float)Math.PI * 1.5f));
          defaultShapePanels.Add(new IntValuePanel("Arc Points", circlePoints));
          break;

        case ShapeType.Square:
          defaultShapePanels.Add(new StringValuePanel("Shape Type", "square"));
          defaultShapePanels.Add(new FloatValuePanel("Length", 2));
          break;

        case ShapeType.Svg:
          // A file dragged onto the editor replaces the bundled default SVG when fileSvgDrag is
          // set.
          string defaultLeafPath = Path.Combine(Settings.AppPaths.BaseSvg, "leaf-4.svg");

          if (this.fileSvgDrag == true)
          {
            defaultLeafPath = this.fileSvgDragPath;
          }

          defaultShapePanels.Add(new StringValuePanel("Shape Type", "svg"));
          defaultShapePanels.Add(new FloatValuePanel("Width", 2));
          defaultShapePanels.Add(new FloatValuePanel("Height", 2));
          defaultShapePanels.Add(new IntValuePanel("Sampling Level", 5));
          defaultShapePanels.Add(new FileValuePanel("Svg Path", defaultLeafPath));
          break;

        case ShapeType.Text:
          // The font list comes from Settings.FontFiles, and the preselected entry is the
          // configured default key.
          string defaultFontKey = Settings.DefaultFontKey;
          defaultShapePanels.Add(new StringValuePanel("Shape Type", "text"));
          defaultShapePanels.Add(new StringValuePanel("Text", "T"));
          defaultShapePanels.Add(new FontDictionaryValuePanel("Font", Settings.FontFiles, defaultFontKey));
          defaultShapePanels.Add(new FloatValuePanel("Height", 2));
          break;

        case ShapeType.Trapezoid:
          defaultShapePanels.Add(new StringValuePanel("Shape Type", "trapezoid"));
          defaultShapePanels.Add(new FloatValuePanel("Top Width", 2));
          defaultShapePanels.Add(new FloatValuePanel("Bottom Width", 4));
          defaultShapePanels.Add(new FloatValuePanel("Height", 2));
          break;

        case ShapeType.Triangle:
          defaultShapePanels.Add(new StringValuePanel("Shape Type", "triangle"));
          defaultShapePanels.Add(new FloatValuePanel("X1", -1));
          defaultShapePanels.Add(new FloatValuePanel("Y1", -1));
          defaultShapePanels.Add(new FloatValuePanel("X2", 1));
          defaultShapePanels.Add(new FloatValuePanel("Y2", -1));
          defaultShapePanels.Add(new FloatValuePanel("X3", 0));
          defaultShapePanels.Add(new FloatValuePanel("Y3", 1));
          break;

        case ShapeType.Wedge:
          defaultShapePanels.Add(new StringValuePanel("Shape Type", "wedge"));
          defaultShapePanels.Add(new FloatValuePanel("Radius", 1));
          // 0.75π radians is about 2.356, which is 135 degrees.
          defaultShapePanels.Add(new FloatValuePanel("Angle", (float)Math.PI * 0.75f));
          defaultShapePanels.Add(new IntValuePanel("Arc Points", circlePoints));
          break;
      }

      return GetJsonFromValues(defaultShapePanels);
    }

    /// <summary>
    /// Maps a path type to its editor form. Types without a case return null, and
    /// PromptEditPathType skips those.
    /// </summary>
    private PathPanel CreatePathPanelFromType(PathType pathType)
    {
      PathPanel pathPanel = null;

      switch (pathType)
      {
        case PathType.Curve3:
          pathPanel = new Curve3PathPanel();
          break;
        case PathType.Curve4:
          pathPanel = new Curve4PathPanel();
          break;
        case PathType.Line:
          pathPanel = new LinePathPanel();
          break;
      }
      return pathPanel;
    }

    /// <summary>
    /// Opens an empty editor to add a shape. The default name is taken from the counter before the
    /// dialog opens, so a cancelled add still uses up a number.
    /// </summary>
    private void PromptAddShapeType(ShapeType shapeType)
    {
      ShapePanel shapePanel = CreateShapePanelFromType(shapeType);

      if (shapePanel != null)
      {
        string defaultName = GetNextDefaultName(shapeType);

        shapePanel.SetDefaultName(defaultName);

        var w = new EditorPanelHostWindow();
        w.Owner = Window.GetWindow(this);
        w.Panel = shapePanel;
        w.ActionButtonText = shapeType.ToString();
        w.ActivateAddMode();
        w.Width = DEFAULT_SHAPE_POPUP_WIDTH;
        if (w.ShowDialog() == true)
        {
          string newJson = w.Panel.GetJson();
          AddNewShape(newJson);
          RaisePlaneChanged();
        }
      }
    }

    /// <summary>
    /// Hides the rotation handle before the engine reverts the plane, so the handle is not left
    /// showing over the changed items.
    /// </summary>
    private void Undo()
    {
      this.HideRotationHandle();
      engine.UndoSourcePlane(this.SourceKey, plane.Key);
    }

    /// <summary>
    /// Hides the rotation handle first for the same reason as Undo.
    /// </summary>
    private void Redo()
    {
      this.HideRotationHandle();
      engine.RedoSourcePlane(this.SourceKey, plane.Key);
    }

    /// <summary>
    /// Increments the per-type counter before reading it, so numbering starts at 1. For example,
    /// with the Circle counter at 2 this returns "Circle 3".
    /// </summary>
    private string GetNextDefaultName(ShapeType shapeType)
    {
      shapeTypeCounters[shapeType]++;
      int nextNumber = shapeTypeCounters[shapeType];
      return $"{shapeType.ToString()} {nextNumber.ToString()}";
    }

    /// <summary>
    /// Works the same way as GetNextDefaultName, but one counter is shared by all paths: a counter
    /// of 0 gives "Path 1".
    /// </summary>
    private string GetNextPathName()
    {
      this.pathCounter++;
      return $"Path {pathCounter.ToString()}";
    }

    private void AddNewShape(string shapeJson)
    {
      engine.AddSourcePlaneItem(this.SourceKey, plane.Key, shapeJson);
    }

    private void AddNewPath(string pathJson)
    {
      engine.AddSourcePlanePath(this.SourceKey, plane.Key, pathJson);
    }

    /// <summary>
    /// Strips spaces and parses without regard to case, so "ring wedge" becomes "ringwedge", which
    /// matches RingWedge.
    /// </summary>
    private ShapeType ShapeTypeFromString(string shapeTypeName)
    {
      ShapeType shapeType = ShapeType.Unknown;
      bool ignoreCase = true;
      System.Enum.TryParse<ShapeType>(shapeTypeName.Replace(" ", ""), ignoreCase, out shapeType);

      return shapeType;
    }

    /// <summary>
    /// Builds a 100 by 100 SVG document with one path element per ';'-separated segment, dropping
    /// empty segments. The first path uses the outer fill colour and every later path uses the
    /// inner fill colour. For example, "A;B" gives an outer path A followed by an inner path B, and
    /// empty input gives an SVG with no paths.
    /// </summary>
    private string GetSvgText(string pathText)
    {
      string svgText = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"100\" height=\"100\">";

      string[] paths = pathText.Split(new string[] { ";" }, System.StringSplitOptions.RemoveEmptyEntries);

      bool firstPath = true;

      foreach (string path in paths)
      {
        if (firstPath == true)
        {
          svgText += GetSvgPathText(path, inner: false);
          firstPath = false;
        }
        else
        {
          svgText += GetSvgPathText(path, inner: true);
        }
      }

      svgText += "</svg>";

      return svgText;
    }

    private string GetSvgPathText(string pathText, bool inner)
    {
      // The path data is inserted into the d attribute as it is. The stroke width is formatted
      // with the invariant culture, so 0.5 is always written "0.5" and never "0,5" under a
      // comma-decimal locale.
      string svgPathText = "<path d=\"" + pathText + "\"";
      svgPathText = svgPathText + " fill=\"" + (inner ? this.innerFillColor : this.fillColor) + "\" stroke=\"" + this.strokeColor + "\" stroke-width=\"" + this.strokeWidth.ToString(CultureInfo.InvariantCulture) + "\" />";
      return svgPathText;
    }

    /// <summary>
    /// The writer is flushed but not disposed, because disposing a StreamWriter also closes the
    /// stream it wraps. Moving the position back to 0 lets the caller read from the start.
    /// </summary>
    private Stream GenerateStreamFromString(string s)
    {
      MemoryStream stream = new MemoryStream();
      StreamWriter writer = new StreamWriter(stream);
      writer.Write(s);
      writer.Flush();
      stream.Position = 0;
      return stream;
    }

    /// <summary>
    /// Converts a System.Drawing bitmap to a WPF image by encoding it to PNG in memory. OnLoad
    /// decodes the whole stream during EndInit, so the using block can dispose the stream
    /// afterwards. Freeze makes the result read-only and usable from other threads.
    /// </summary>
    private BitmapImage ToBitmapImage(Bitmap bitmap)
    {
      using (var memory = new MemoryStream())
      {
        bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
        memory.Position = 0;

        var bitmapImage = new BitmapImage();
        bitmapImage.BeginInit();
        bitmapImage.StreamSource = memory;
        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
        bitmapImage.EndInit();
        bitmapImage.Freeze();

        return bitmapImage;
      }
    }

    /// <summary>
    /// Moves one step down the zoom list and stops at the last entry.
    /// </summary>
    private void ZoomIn()
    {
      if (this.selectedZoomIndex < cboZoomPercentage.Items.Count - 1)
      {
        this.selectedZoomIndex++;
        cboZoomPercentage.SelectedIndex = this.selectedZoomIndex;
      }
    }

    /// <summary>
    /// Moves one step up the zoom list and stops at the first entry.
    /// </summary>
    private void ZoomOut()
    {
      if (this.selectedZoomIndex > 0)
      {
        this.selectedZoomIndex--;
        cboZoomPercentage.SelectedIndex = this.selectedZoomIndex;
      }
    }

    /// <summary>
    /// Pushes one zoom scale to every view that depends on it, then recentres. The label shows only
    /// the X scale, truncated to a whole number: 1.255 is shown as "125%".
    /// </summary>
    private void UpdateZoom(double scaleX, double scaleY)
    {
      int zoomPercentage = (int)(scaleX * 100.0d);
      cboZoomPercentage.Text = zoomPercentage.ToString() + "%";

      transformZoom.ScaleX = scaleX;
      transformZoom.ScaleY = scaleY;

      underlayTransformZoom.ScaleX = scaleX;
      underlayTransformZoom.ScaleY = scaleY;

      gridLinesShapes.UpdateZoomScaleX(scaleX);
      gridLinesShapes.UpdateZoomScaleY(scaleY);

      rulerTop.UpdateZoomScaleX(scaleX);
      rulerLeft.UpdateZoomScaleY(scaleY);

      brushMoveState.ZoomX = scaleX;
      brushMoveState.ZoomY = scaleY;

      // The brush scale combines its own scale, the zoom and a flip sign. For example, with X
      // flipped, brushScale 2 and zoom 1.5, ScaleX becomes -3.
      if (brushActive == true)
      {
        brushScaleTransform.ScaleX = ((brushFlipX == true) ? -1.0d : 1.0d) * brushScale * scaleX;
        brushScaleTransform.ScaleY = ((brushFlipY == true) ? -1.0d : 1.0d) * brushScale * scaleY;
      }

      // The grid area is the unscaled grid size times the zoom, so it matches the zoomed content.
      double gridWidth = GRID_WIDTH * scaleX;
      double gridHeight = GRID_HEIGHT * scaleY;

      SetGridArea(gridWidth, gridHeight);

      // Recentring on the stored unit centre keeps the same point in the middle of the view after
      // the scale changes.
      CenterOnPosition(viewUnitCenterX, viewUnitCenterY);
    }

    private void SetGridArea(double width, double height)
    {
      gridShapes.Width = width;
      gridShapes.Height = height;

      rulerTop.UpdateWidth(width);
      rulerLeft.UpdateHeight(height);

      gridLinesShapes.Width = width;
      gridLinesShapes.Height = height;
    }

    /// <summary>
    /// Stores the unit centre for later zooms, converts it to unscaled grid pixels through the
    /// rulers, applies the current zoom, and subtracts half the viewport. For example, grid X 500
    /// at zoom 2 in an 800-pixel-wide view scrolls to 1000 - 400 = 600. ActualWidth is 0 until
    /// layout has run.
    /// </summary>
    public void CenterOnPosition(double unitX, double unitY)
    {
      this.viewUnitCenterX = unitX;
      this.viewUnitCenterY = unitY;

      double xGridCenter = rulerTop.GetSizeValue(unitX);
      double yGridCenter = rulerLeft.GetSizeValue(unitY);

      double xZoomAndCenter = xGridCenter * transformZoom.ScaleX;
      yGridCenter *= transformZoom.ScaleY;

      double scrollViewWidth = scrollGrid.ActualWidth;
      double scrollViewHeight = scrollGrid.ActualHeight;

      double xOffset = (xZoomAndCenter - scrollViewWidth * 0.5d);
      double yOffset = (yGridCenter - scrollViewHeight * 0.5d);

      scrollGrid.ScrollToHorizontalOffset(xOffset);
      scrollGrid.ScrollToVerticalOffset(yOffset);
    }

    private void btnZoomIn_Click(object sender, RoutedEventArgs e)
    {
      ZoomIn();
    }

    private void btnZoomOut_Click(object sender, RoutedEventArgs e)
    {
      ZoomOut();
    }

    private void SetStatusText(StatusType statusType, string message)
    {
      textShapesStatus.Text = message;
    }

    /// <summary>
    /// The rulers and grid lines are refreshed before their sizes are read, so the measurements
    /// that follow use current values. halfDefaultSvgSize works out to one horizontal grid unit
    /// (unit size × 2 / 2). The view is centred on the origin before the plane loads, and the
    /// markers start at the origin's grid position.
    /// </summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      rulerTop.Refresh();
      rulerLeft.Refresh();
      gridLinesShapes.Refresh();

      double defaultLinesNeeded = 2.0d;
      halfDefaultSvgSize = gridLinesShapes.HorizontalUnitSize * defaultLinesNeeded / 2.0d;

      CenterOnPosition(0, 0);

      LoadFromPlane(planeToLoad);

      btnToggleSnapToGrid.Focus();

      markerX = rulerTop.GetSizeValue(0);
      markerY = rulerLeft.GetSizeValue(0);
    }

    private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
    {
    }

    /// <summary>
    /// Applies the snap setting to the grid and saves it. The button gets the active style while
    /// snapping is on, and the icon switches between the two snap images.
    /// </summary>
    private void SetSnapToGrid(bool snapToGrid)
    {
      gridLinesShapes.SnapToGrid = snapToGrid;
      Shape2dEditorSettings.SnapToGrid = snapToGrid;

      if (gridLinesShapes.SnapToGrid == true)
      {
        btnToggleSnapToGrid.Style = (Style)Application.Current.Resources["ButtonStyleActive"];
        imageSnapToGrid.Source = snapToGridOffImage;
      }
      else
      {
        btnToggleSnapToGrid.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
        imageSnapToGrid.Source = snapToGridOnImage;
      }
    }

    /// <summary>
    /// Saves the snap amount and checks the matching radio button. An unrecognised value checks
    /// Full, but the grid keeps the value it was given.
    /// </summary>
    private void SetSnapAmount(GridSnapAmount snapAmount)
    {
      gridLinesShapes.SnapAmount = snapAmount;
      Shape2dEditorSettings.SnapAmount = snapAmount;

      switch (gridLinesShapes.SnapAmount)
      {
        case GridSnapAmount.Full:
          rbSnapAmountFull.IsChecked = true;
          break;
        case GridSnapAmount.Half:
          rbSnapAmountHalf.IsChecked = true;
          break;
        case GridSnapAmount.Quarter:
          rbSnapAmountQuarter.IsChecked = true;
          break;
        case GridSnapAmount.Eighth:
          rbSnapAmountEighth.IsChecked = true;
          break;

        default:
          rbSnapAmountFull.IsChecked = true;
          break;
      }
    }

    /// <summary>
    /// Flips the editor's own flag and applies it. The brush move state, when it exists, is updated
    /// from the grid so it snaps the same way.
    /// </summary>
    private void ToggleSnapToGrid()
    {
      snapToGridActive = !snapToGridActive;
      SetSnapToGrid(snapToGridActive);

      if (brushMoveState != null)
      {
        brushMoveState.SnapToGrid = gridLinesShapes.SnapToGrid;
      }
    }

    /// <summary>
    /// Compares the started operation name with three exact strings. At most one of these buttons
    /// is shown as active, and any other value, null included, leaves all three in the standard
    /// style.
    /// </summary>
    private void RefreshOperationButtons()
    {
      if (operationNameStarted == "difference")
      {
        btnDifference.Style = (Style)Application.Current.Resources["ButtonStyleActive"];
      }
      else
      {
        btnDifference.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
      }

      if (operationNameStarted == "intersect")
      {
        btnIntersect.Style = (Style)Application.Current.Resources["ButtonStyleActive"];
      }
      else
      {
        btnIntersect.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
      }

      if (operationNameStarted == "sym_difference")
      {
        btnSymDifference.Style = (Style)Application.Current.Resources["ButtonStyleActive"];
      }
      else
      {
        btnSymDifference.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
      }
    }

    /// <summary>
    /// Always closes popups, but switches to Select only when the mouse mode is Brush, so other
    /// modes are kept.
    /// </summary>
    private void ExitBrushMode()
    {
      ClosePopups();

      if (mouseMode == MouseMode.Brush)
      {
        SetMouseMode(MouseMode.Select);
      }
    }

    /// <summary>
    /// Escape leaves brush mode when a brush is active, and always cancels the pending operation.
    /// P, U and D choose the brush type. L toggles snapping, R and S start brush rotate and scale,
    /// and X and Y toggle the brush flips.
    /// </summary>
    private void HandleBrushKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Escape)
      {
        if (brushActive == true)
        {
          ExitBrushMode();
        }

        CancelOperation();
      }

      if (e.Key == Key.P)
      {
        ApplyBrushMode(BrushType.Place);
      }
      else if (e.Key == Key.U)
      {
        ApplyBrushMode(BrushType.Union);
      }
      else if (e.Key == Key.D)
      {
        ApplyBrushMode(BrushType.Difference);
      }
      else if (e.Key == Key.L)
      {
        ToggleSnapToGrid();
      }
      else if (e.Key == Key.R)
      {
        ApplyBrushRotateMode();
      }
      else if (e.Key == Key.S)
      {
        ApplyBrushScaleMode();
      }
      else if (e.Key == Key.X)
      {
        ToggleBrushFlipX();
      }
      else if (e.Key == Key.Y)
      {
        ToggleBrushFlipY();
      }

      // Ctrl+Y redoes and Ctrl+Z undoes. These are checked after the single-key shortcuts above.
      if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
      {
        if (e.Key == Key.Y)
        {
          Redo();
        }
        else if (e.Key == Key.Z)
        {
          Undo();
        }
      }
    }
  }
}
