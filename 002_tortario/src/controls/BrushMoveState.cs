/*
 * Turns a mouse drag into a brush offset, optionally snapped to a grid. The constructor records
 * the start point and assumes the brush is centred on it, so its starting left and top edges lie
 * half a brush away. Each UpdatePosition call measures the movement since the start and since the
 * previous call. When SnapToGrid is on, it picks which brush edge to align from the direction of
 * the latest step, or from a snap mode pinned by the Apply methods. It then aligns that edge to
 * the grid and publishes the snapped point and its offset from the real cursor.
 */
using System.Windows;
using System.Windows.Controls;
namespace tortario.controls
{
    public class BrushMoveState
    {
        #region Properties

        public bool SnapToGrid { get; set; }
        public double HorizontalCellSize { get; set; }
        /// <summary>
        /// Grid step used by GetDeltaX; it must be non-zero whenever SnapToGrid is true, because
        /// the snap formula divides by it.
        /// </summary>
        public double HorizontalSnapCellSize { get; set; }
        public double VerticalCellSize { get; set; }
        public double VerticalSnapCellSize { get; set; }
        public double BrushWidth { get { return brushWidth; } }
        public double BrushHeight { get { return brushHeight; } }
        public double ZoomX { get; set; }
        public double ZoomY { get; set; }
        public GridSnapAmount SnapAmount { get; set; }
        public ShapeEdge EdgeX { get { return edgeX; } }
        public ShapeEdge EdgeY { get { return edgeY; } }
        /// <summary>
        /// Edge that GetDeltaX used last, reused on any update where the horizontal step gives no
        /// direction.
        /// </summary>
        public ShapeEdge PreviousEdgeX { get { return previousEdgeX; } }
        public ShapeEdge PreviousEdgeY { get { return previousEdgeY; } }
        public Point MouseLastPosition { get { return mouseLastPosition; } }
        public Point MouseStartPosition { get { return mouseStartPosition; } }
        public Point MousePosition { get { return mousePosition; } }
        /// <summary>
        /// Start position plus the snapped drag offset, so it marks where the brush centre should
        /// go rather than where the cursor is.
        /// </summary>
        public Point SnappedPoint { get { return snappedPoint; } }
        public Point SnapDelta { get { return snapDelta; } }

        #endregion

        /// <summary>
        /// Calls after this should set the cell sizes and SnapToGrid before calling UpdatePosition;
        /// both snap sizes start at zero.
        /// </summary>
        public BrushMoveState(Point startPosition, double brushWidth, double brushHeight)
        {
            this.mousePosition = startPosition;
            this.mouseLastPosition = startPosition;
            this.mouseStartPosition = startPosition;
            this.edgeX = ShapeEdge.Left;
            this.edgeY = ShapeEdge.Top;
            this.previousEdgeX = ShapeEdge.Left;
            this.previousEdgeY = ShapeEdge.Top;
            this.horizontalSnapMode = ShapeEdge.Unknown;
            this.verticalSnapMode = ShapeEdge.Unknown;
            this.brushWidth = brushWidth;
            this.brushHeight = brushHeight;
            this.brushHalfWidth = this.brushWidth * 0.5;
            this.brushHalfHeight = this.brushHeight * 0.5;
            this.ZoomX = 1.0;
            this.ZoomY = 1;
            this.initialLeftX = mousePosition.X - brushHalfWidth;
            this.initialTopY = mousePosition.Y - brushHalfHeight;
            this.delta = new Point();
            this.incrementDelta = new Point();
            this.SnapAmount = GridSnapAmount.Full;
        }
        /// <summary>
        /// Only Left or Right pins the snapped edge; any other value clears the pin, so the edge
        /// follows the direction of each mouse step again.
        /// </summary>
        public void ApplyHorizontalSnapMode(ShapeEdge mode)
        {
            if (mode == ShapeEdge.Left) { horizontalSnapMode = ShapeEdge.Left; return; }
            if (mode == ShapeEdge.Right) { horizontalSnapMode = ShapeEdge.Right; return; }
            horizontalSnapMode = ShapeEdge.Unknown;
        }
        public void ApplyVerticalSnapMode(ShapeEdge mode)
        {
            if (mode == ShapeEdge.Top) { verticalSnapMode = ShapeEdge.Top; return; }
            if (mode == ShapeEdge.Bottom) { verticalSnapMode = ShapeEdge.Bottom; return; }
            verticalSnapMode = ShapeEdge.Unknown;
        }
        /// <summary>
        /// Edges are recomputed around the original start point, not the current cursor, so
        /// snapping stays relative to where the drag began.
        /// </summary>
        public void UpdateSize(double width, double height)
        {
            this.brushWidth = width;
            this.brushHeight = height;
            this.brushHalfWidth = this.brushWidth * 0.5;
            this.brushHalfHeight = this.brushHeight * 0.5;
            this.initialLeftX = mouseStartPosition.X - brushHalfWidth;
            this.initialTopY = mouseStartPosition.Y - brushHalfHeight;
        }
        public void UpdatePosition(Point position)
        {
            this.mousePosition = position;
            // The step since the previous call decides which edge snaps, while the total drag
            // since the start decides how far it moves.
            this.incrementDelta = new Point(mousePosition.X - mouseLastPosition.X, mousePosition.Y - mouseLastPosition.Y);
            this.delta = new Point(mousePosition.X - mouseStartPosition.X, mousePosition.Y - mouseStartPosition.Y);

            var deltaX = GetDeltaX(delta.X, incrementDelta.X);
            var deltaY = GetDeltaY(delta.Y, incrementDelta.Y);
            var newX = mouseStartPosition.X + deltaX;
            var newY = mouseStartPosition.Y + deltaY;
            this.snappedPoint = new Point(newX, newY);
            // Correction from the real cursor to the snapped point; for example, a snapped X of
            // 105 against a cursor at 113 gives -8.
            this.snapDelta = new Point((newX - position.X), (newY - position.Y));
            // Updated only after incrementDelta is computed; moving this earlier would make every
            // step zero, and the edge would never change.
            this.mouseLastPosition = this.mousePosition;

        }
        #region Internals
        /// <summary>
        /// A zero step returns Unknown, which tells GetDeltaX to keep the previous edge.
        /// </summary>
        private ShapeEdge EdgeFromDeltaX(double x)
        {
            var result = ShapeEdge.Unknown;
            if (horizontalSnapMode == ShapeEdge.Unknown)
            {
                if (x > 0) result = ShapeEdge.Right;
                else if (x < 0) result = ShapeEdge.Left;
            }
            else result = horizontalSnapMode;
            return result;
        }
        private ShapeEdge EdgeFromDeltaY(double y)
        {
            var result = ShapeEdge.Unknown;
            if (verticalSnapMode == ShapeEdge.Unknown)
            {
                if (y > 0) result = ShapeEdge.Bottom;
                else if (y < 0) result = ShapeEdge.Top;
            }
            else result = verticalSnapMode;
            return result;
        }
        private double GetDeltaX(double delta, double incrementDelta)
        {
            var result = delta;
            if (SnapToGrid)
            {
                var edgeX = EdgeFromDeltaX(incrementDelta);
                var selectedPoint = MouseStartPosition.X;
                //keep last edge when the mouse is inside the cell
                if (edgeX == ShapeEdge.Unknown) edgeX = previousEdgeX;
                if (edgeX == ShapeEdge.Left) selectedPoint = initialLeftX;
                else if (edgeX == ShapeEdge.Right) selectedPoint = initialLeftX + brushWidth;
                // Remembered so the next update with no horizontal movement keeps the same edge
                // instead of falling back to the start point.
                this.previousEdgeX = edgeX;
                // Example: start X 100, width 40 gives a left edge at 80. A rightward drag of 13
                // picks Right, so the selected point is 120. With cell 25, 133/25 truncates to 5,
                // giving 125 - 120 = 5 as the snapped offset.
                result = ((int)((selectedPoint + delta) / HorizontalSnapCellSize)) * HorizontalSnapCellSize - selectedPoint;
            }
            return result;
        }
        private double GetDeltaY(double delta, double incrementDelta)
        {
            var result = delta;
            if (SnapToGrid)
            {
                var edgeY = EdgeFromDeltaY(incrementDelta);
                var selectedPoint = MouseStartPosition.Y;
                //keep last edge when the mouse is inside the cell
                if (edgeY == ShapeEdge.Unknown) edgeY = previousEdgeY;
                if (edgeY == ShapeEdge.Top) selectedPoint = initialTopY;
                else if (edgeY == ShapeEdge.Bottom) selectedPoint = initialTopY + brushHeight;
                this.previousEdgeY = edgeY;
                // Same rule as the horizontal case; the int cast truncates toward zero, so
                // negative coordinates round up rather than down to a grid line.
                result = ((int)((selectedPoint + delta) / VerticalSnapCellSize)) * VerticalSnapCellSize - selectedPoint;
            }
            return result;
        }
        #endregion
        #region Fields
        private double brushWidth;
        private double brushHeight;
        private double brushHalfWidth;
        private double brushHalfHeight;
        /// <summary>
        /// Left brush edge at the start of the drag; UpdateSize changes it, but UpdatePosition
        /// never does.
        /// </summary>
        private double initialLeftX;
        private double initialTopY;
        private Point delta;
        private Point incrementDelta;
        private Point snapDelta;
        private Point mouseLastPosition;
        private Point mouseStartPosition;
        private Point mousePosition;
        private Point snappedPoint;
        private ShapeEdge edgeX;
        private ShapeEdge edgeY;
        private ShapeEdge previousEdgeX;
        private ShapeEdge previousEdgeY;
        private ShapeEdge horizontalSnapMode;
        private ShapeEdge verticalSnapMode;
        #endregion
    }
}
