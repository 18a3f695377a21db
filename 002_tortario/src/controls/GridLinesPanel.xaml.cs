/*
 * Draws a background grid of thin lines on canvasGrid, spaced from two RulerPanel instances, and
 * holds the snap settings and a marker dot that other code reads or drives. Refresh copies cell
 * size, line count and major-line interval from the rulers into fields, then removes the previous
 * lines and draws new ones. Both rulers must be assigned before Refresh or any unit conversion,
 * because those paths dereference them directly. Snap cell sizes are worked out on each read from
 * the cell size cached at the last Refresh and the current snap amount, so they stay zero until
 * the first Refresh.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace tortario.controls {
	public partial class GridLinesPanel : UserControl {
		/// <summary>
		/// Stored for callers to read; the drawing code here does not depend on it.
		/// </summary>
		private bool snapToGrid;
		private GridSnapAmount snapAmount;
		/// <summary>
		/// Every line whose index is a nonzero multiple of this count is drawn with the darker
		/// brush.
		/// </summary>
		private int horizontalSmallTickCount;
		private int verticalSmallTickCount;
		private double markerSize;
		/// <summary>
		/// Pixel spacing between adjacent vertical lines, copied from the ruler's SizePerSmallTick
		/// on each Refresh.
		/// </summary>
		private double horizontalCellSize;
		/// <summary>
		/// Number of vertical lines to draw; Redraw truncates it to an int.
		/// </summary>
		private double horizontalSmallTickAmount;
		private double verticalCellSize;
		private double verticalSmallTickAmount;
		private SolidColorBrush lineBrush;
		private SolidColorBrush largeLineBrush;
		private SolidColorBrush markerBrush;
		private ShapeEdge horizontalSnapMode;
		private ShapeEdge verticalSnapMode;
		private RulerPanel horizontalRuler;
		private RulerPanel verticalRuler;
		private UIElement markerElement;
		/// <summary>
		/// Tracks only the grid lines, so ClearLines can remove them from canvasGrid while the
		/// marker stays in place.
		/// </summary>
		private List<UIElement> gridLineElements;

		public bool SnapToGrid {
			get {
				return snapToGrid;
			}
			set {
				SetSnapToGrid(value);
			}
		}
		public GridSnapAmount SnapAmount {
			get {
				return snapAmount;
			}
			set {
				SetSnapAmount(value);
			}
		}

		public double HorizontalCellSize {
			get {
				return horizontalCellSize;
			}
		}
		/// <summary>
		/// Recomputed on every read from the cached cell size and snapAmount.
		/// </summary>
		public double HorizontalSnapCellSize {
			get {
				return GetHorizontalSnapCellSize();
			}
		}
		public double VerticalCellSize {
			get {
				return verticalCellSize;
			}
		}
		public double VerticalSnapCellSize {
			get {
				return GetVerticalSnapCellSize();
			}
		}

		/// <summary>
		/// Read live from the ruler rather than cached, so it can change without a Refresh.
		/// </summary>
		public double HorizontalUnitSize {
			get {
				return horizontalRuler.SizePerUnit;
			}
		}
		public double VerticalUnitSize {
			get {
				return verticalRuler.SizePerUnit;
			}
		}

		public ShapeEdge HorizontalSnapMode { get { return horizontalSnapMode; } }
		public ShapeEdge VerticalSnapMode { get { return verticalSnapMode; } }

		public RulerPanel HorizontalRuler {
			get {
				return horizontalRuler;
			}
			set {
				SetHorizontalRuler(value);
			}
		}
		public RulerPanel VerticalRuler {
			get {
				return verticalRuler;
			}
			set {
				SetVerticalRuler(value);
			}
		}
		public GridLinesPanel() {
			InitializeComponent();

			// Must run after InitializeComponent because SetupMarker adds to canvasGrid, which
			// exists only once the XAML is loaded.
			LoadDefaults();
		}
		private void LoadDefaults() {
			snapToGrid = false;
			snapAmount = GridSnapAmount.Full;
			gridLineElements = new List<UIElement>();
			lineBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DDDDDD"));
			largeLineBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BBBBBB"));
			horizontalSnapMode = ShapeEdge.Unknown;
			verticalSnapMode = ShapeEdge.Unknown;

			SetupMarker();
		}
		/// <summary>
		/// The marker is created once, kept in the canvas for the panel's lifetime, and only
		/// toggled between Visible and Collapsed.
		/// </summary>
		private void SetupMarker() {
			markerBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DC3545"));
			Ellipse markerEllipse = new Ellipse();
			markerSize = 16;
			markerEllipse.Stroke = markerBrush;
			markerEllipse.Fill = markerBrush;
			markerEllipse.Width = markerSize;
			markerEllipse.Height = markerSize;
			markerElement = markerEllipse;

			canvasGrid.Children.Add(markerElement);
			markerElement.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Only Left or Right are kept; any other edge, including Top or Bottom, becomes Unknown.
		/// </summary>
		public void ApplyHorizontalSnapMode(ShapeEdge mode) {
			if (mode == ShapeEdge.Left) {
				horizontalSnapMode = ShapeEdge.Left;
				return;
			}
			if (mode == ShapeEdge.Right) {
				horizontalSnapMode = ShapeEdge.Right;
				return;
			}
			horizontalSnapMode = ShapeEdge.Unknown;
		}
		/// <summary>
		/// Only Top or Bottom are kept; any other edge becomes Unknown.
		/// </summary>
		public void ApplyVerticalSnapMode(ShapeEdge mode) {
			if (mode == ShapeEdge.Top) {
				verticalSnapMode = ShapeEdge.Top;
				return;
			}
			if (mode == ShapeEdge.Bottom) {
				verticalSnapMode = ShapeEdge.Bottom;
				return;
			}
			verticalSnapMode = ShapeEdge.Unknown;
		}

		public void UpdateZoomScaleX(double value) {
			transformZoom.ScaleX = value;
		}
		public void UpdateZoomScaleY(double value) {
			transformZoom.ScaleY = value;
		}
		/// <summary>
		/// Centres the dot on the given point: with the 16-pixel marker, (100, 50) puts its
		/// top-left corner at (92, 42).
		/// </summary>
		public void ActivateMarker(double positionX, double positionY) {
			double offsetValue = markerSize * 0.5;
			double offsetPositionX = positionX - offsetValue;
			double offsetPositionY = positionY - offsetValue;
			markerElement.SetValue(Canvas.LeftProperty, offsetPositionX);
			markerElement.SetValue(Canvas.TopProperty, offsetPositionY);
			markerElement.Visibility = Visibility.Visible;
		}
		public void DeactivateMarker() {
			markerElement.Visibility = Visibility.Collapsed;
		}

		private void SetSnapToGrid(bool value) {
			snapToGrid = value;
		}
		private void SetSnapAmount(GridSnapAmount value) {
			snapAmount = value;
		}
		private void SetHorizontalRuler(RulerPanel value) {
			horizontalRuler = value;
		}
		private void SetVerticalRuler(RulerPanel value) {
			verticalRuler = value;
		}

		private double CalculateHorizontalSnapCellSize() {
			double snapSize = 0.0;
			switch (snapAmount) {
				case GridSnapAmount.Full: {
					snapSize = horizontalCellSize;
					break;
				}
				case GridSnapAmount.Half: {
					snapSize = horizontalCellSize * 0.5;
					break;
				}
				case GridSnapAmount.Quarter: {
					snapSize = horizontalCellSize * 0.25;
					break;
				}
				case GridSnapAmount.Eighth: {
					snapSize = horizontalCellSize * 0.125;
					break;
				}
				default: {
					snapSize = horizontalCellSize;
					break;
				}
			}
			return snapSize;
		}
		/// <summary>
		/// Divides the horizontal cell by the snap fraction, so a 20-pixel cell with Quarter gives
		/// 5; unrecognised enum values fall back to the full cell.
		/// </summary>
		private double GetHorizontalSnapCellSize() {
			double snapSize = 0.0;
			switch (snapAmount) {
				case GridSnapAmount.Full: {
					snapSize = horizontalCellSize;
					break;
				}
				case GridSnapAmount.Half: {
					snapSize = horizontalCellSize * 0.5;
					break;
				}
				case GridSnapAmount.Quarter: {
					snapSize = horizontalCellSize * 0.25;
					break;
				}
				case GridSnapAmount.Eighth: {
					snapSize = horizontalCellSize * 0.125;
					break;
				}
				default: {
					snapSize = horizontalCellSize;
					break;
				}
			}
			return snapSize;
		}
		/// <summary>
		/// Same fractions as the horizontal version, applied to the vertical cell size.
		/// </summary>
		private double GetVerticalSnapCellSize() {
			double snapSize = 0.0;
			switch (snapAmount) {
				case GridSnapAmount.Full: {
					snapSize = verticalCellSize;
					break;
				}
				case GridSnapAmount.Half: {
					snapSize = verticalCellSize * 0.5;
					break;
				}
				case GridSnapAmount.Quarter: {
					snapSize = verticalCellSize * 0.25;
					break;
				}
				case GridSnapAmount.Eighth: {
					snapSize = verticalCellSize * 0.125;
					break;
				}
				default: {
					snapSize = verticalCellSize;
					break;
				}
			}
			return snapSize;
		}

		/// <summary>
		/// Values must be read from the rulers before Redraw, which uses the counts and spacing.
		/// </summary>
		public void Refresh() {
			CalculateGridLineValues();
			Redraw();
		}

		/// <summary>
		/// Conversions between unit and pixel values are handed to the matching ruler.
		/// </summary>
		public double GetVerticalSizeValue(double unitValue) {
			return verticalRuler.GetSizeValue(unitValue);
		}
		public double GetHorizontalSizeValue(double unitValue) {
			return horizontalRuler.GetSizeValue(unitValue);
		}
		public double GetVerticalUnitValue(double sizeValue) {
			return verticalRuler.GetUnitValue(sizeValue);
		}
		public double GetHorizontalUnitValue(double sizeValue) {
			return horizontalRuler.GetUnitValue(sizeValue);
		}
		private void CalculateGridLineValues() {
			horizontalCellSize = HorizontalRuler.SizePerSmallTick;
			horizontalSmallTickAmount = HorizontalRuler.SmallTickAmount;
			horizontalSmallTickCount = horizontalRuler.SmallTickCount;
			verticalCellSize = VerticalRuler.SizePerSmallTick;
			verticalSmallTickAmount = verticalRuler.SmallTickAmount;
			verticalSmallTickCount = verticalRuler.SmallTickCount;
		}

		/// <summary>
		/// Removes only the tracked lines, leaving the marker and any other canvas children in
		/// place.
		/// </summary>
		private void ClearLines() {
			foreach (UIElement uiElement in gridLineElements) {
				canvasGrid.Children.Remove(uiElement);
			}
			gridLineElements.Clear();
		}
		/// <summary>
		/// Draws a vertical stroke at x = sizePosition spanning the panel's ActualHeight at draw
		/// time, so a resize needs another Refresh for the lines to reach the new edge.
		/// </summary>
		private UIElement DrawHorizontalLine(double sizePosition, SolidColorBrush brush) {
			Line line = new Line();
			line.X1 = sizePosition;
			line.Y1 = 0;
			line.X2 = sizePosition;
			line.Y2 = ActualHeight;
			line.Stroke = brush;
			line.StrokeThickness = 1;
			canvasGrid.Children.Add(line);
			return line;
		}
		/// <summary>
		/// Draws a horizontal stroke at y = sizePosition across the panel's ActualWidth at draw
		/// time.
		/// </summary>
		private UIElement DrawVerticalLine(double sizePosition, SolidColorBrush brush) {
			Line line = new Line();
			line.X1 = 0;
			line.Y1 = sizePosition;
			line.X2 = ActualWidth;
			line.Y2 = sizePosition;
			line.Stroke = brush;
			line.StrokeThickness = 1;
			canvasGrid.Children.Add(line);
			return line;
		}
		/// <summary>
		/// Example: cell 10, amount 25, tick count 5 draws lines at x = 0 to 240; indexes 5, 10, 15
		/// and 20 use the darker brush, while 0 stays light because x &gt; 0 is required. A tick
		/// count of zero would make the integer modulo throw.
		/// </summary>
		private void Redraw() {
			ClearLines();

			// The cast truncates, so an amount of 12.7 draws 12 lines.
			int count = (int)horizontalSmallTickAmount;
			for (int x = 0; x < count; x++) {
				double position = horizontalCellSize * x;
				if (x % horizontalSmallTickCount == 0 && x > 0) {
					UIElement uiElement = DrawHorizontalLine(position, largeLineBrush);
					gridLineElements.Add(uiElement);
				} else {
					UIElement uiElement = DrawHorizontalLine(position, lineBrush);
					gridLineElements.Add(uiElement);
				}
			}

			int countY = (int)verticalSmallTickAmount;
			for (int y = 0; y < countY; y++) {
				double position = verticalCellSize * y;
				if (y % verticalSmallTickCount == 0 && y > 0) {
					UIElement uiElement = DrawVerticalLine(position, largeLineBrush);
					gridLineElements.Add(uiElement);
				} else {
					UIElement uiElement = DrawVerticalLine(position, lineBrush);
					gridLineElements.Add(uiElement);
				}
			}
		}
	}
}
