/*
 * Collects polygon vertices from successive clicks on a host canvas. Each vertex is drawn as a
 * node control, and consecutive vertices are joined by a stroked Bezier path. The host must assign
 * Grid and Canvas before calling AddPoint, which reads the grid's snap settings on every call.
 * Clicking near any earlier vertex except the last one closes the shape: the vertices from that
 * one onward, plus a repeat of it, are sent through PolygonDefined, and all drawing state is then
 * reset. RemoveLastPoint undoes one vertex together with the segment leading to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;


namespace tortario.controls
{
    public partial class PolygonDefineControl : UserControl
    {

        public delegate void PolygonDefinedHandler(object sender, PolygonDefineEventArgs e);

        /// <summary>
        /// Side length of a node marker in pixels; it also sets the closing distance and is twice
        /// the segment stroke width.
        /// </summary>
        private const double NODE_SIZE = 10;
        private const double HALF_NODE_SIZE = NODE_SIZE * 0.5;

        /// <summary>
        /// Copied from the grid at the start of each AddPoint, so GetPositionX and GetPositionY use
        /// the settings current at that click.
        /// </summary>
        private bool snapToGrid;
        private double horizontalSnapCellSize;
        private double verticalSnapCellSize;
        /// <summary>
        /// Passed to MakeCurvePoints; 0.6 gives a control-point factor of 0.21.
        /// </summary>
        private double curveTension;
        private double nearDistance;

        private SolidColorBrush backgroundBrush;
        private SolidColorBrush selectionBrush;

        private Canvas canvas;

        private GridLinesPanel grid;

        /// <summary>
        /// The three lists are kept in step. points[i] is drawn by pointControls[i], and paths
        /// holds one segment per pair of consecutive points, so paths.Count is points.Count - 1
        /// whenever any point exists.
        /// </summary>
        private List<SvgPathNodeItem> points;
        private List<SvgPathNodeControl> pointControls;
        private List<Path> paths;


        public GridLinesPanel Grid
        {
            get { return grid; }
            set { SetGrid(value); }
        }
        public Canvas Canvas
        {
            get { return canvas; }
            set { SetCanvas(value); }
        }

        public event PolygonDefinedHandler PolygonDefined;
        public PolygonDefineControl()
        {
            InitializeComponent();
            LoadDefaults();
        }
        private void LoadDefaults()
        {

            backgroundBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6789FF"));
            backgroundBrush.Opacity = 0.75;
            selectionBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DC3545"));
            selectionBrush.Opacity = 0.75;

            curveTension = 0.6;

            nearDistance = NODE_SIZE;

            points = new List<SvgPathNodeItem>();
            pointControls = new List<SvgPathNodeControl>();
            paths = new List<Path>();
        }
        private void SetGrid(GridLinesPanel value)
        {
            grid = value;
        }
        private void SetCanvas(Canvas value)
        {
            canvas = value;
        }
        /// <summary>
        /// Removes only the elements this control added and leaves the canvas's other children in
        /// place; the lists are cleared even when no canvas is set.
        /// </summary>
        public void Reset()
        {
            if (canvas != null)
            {
                foreach (var item in pointControls)
                {
                    canvas.Children.Remove(item);
                }
                foreach (var path in paths)
                {
                    canvas.Children.Remove(path);
                }
            }

            points.Clear();
            pointControls.Clear();
            paths.Clear();
        }
        public void RaisePolygonDefined(List<Point> points)
        {
            if (PolygonDefined != null)
            {
                PolygonDefined(this, new PolygonDefineEventArgs(points));
            }
        }

        /// <summary>
        /// Removes the newest node and the newest segment, which is the one ending at that node;
        /// with a single point there is no segment, so only the node goes.
        /// </summary>
        public void RemoveLastPoint()
        {
            int lastIndex = points.Count - 1;
            if (lastIndex > -1)
            {
                SvgPathNodeControl pointControl = pointControls[lastIndex];
                canvas.Children.Remove(pointControl);

                int lastPathIndex = paths.Count - 1;
                if (lastPathIndex > -1)
                {
                    Path path = paths[lastPathIndex];
                    canvas.Children.Remove(path);
                    paths.RemoveAt(lastPathIndex);
                }

                points.RemoveAt(lastIndex);
                pointControls.RemoveAt(lastIndex);
            }
        }

        /// <summary>
        /// Offsets the click by half a node before snapping, then places the node control back by
        /// half a node so it is centred on the snapped point. Example with 10-pixel cells: a click
        /// at (13, 27) becomes (18, 32), snaps to (10, 30), and the node's top-left corner goes to
        /// (5, 25).
        /// </summary>
        public void AddPoint(Point position)
        {
            snapToGrid = grid.SnapToGrid;
            horizontalSnapCellSize = grid.HorizontalSnapCellSize;
            verticalSnapCellSize = grid.VerticalSnapCellSize;

            double x = GetPositionX(position.X + HALF_NODE_SIZE);
            double y = GetPositionY(position.Y + HALF_NODE_SIZE);

            // A hit closes the polygon instead of adding a vertex, and the clicked position itself
            // is not added.
            int existsIndex = NearExistingPoint(x, y);
            if (existsIndex >= 0)
            {
                // Vertices before the hit are dropped: with points A, B, C, D and a click near B,
                // the result is B, C, D, B.
                List<Point> newPoints = new List<Point>();
                for (int i = existsIndex; i < points.Count; ++i)
                {
                    Point point = points[i].Position;
                    newPoints.Add(point);
                }
                newPoints.Add(points[existsIndex].Position);

                if (newPoints.Count > 2)
                {
                    RaisePolygonDefined(newPoints);
                }

                // Reset runs whether or not the event was raised, clearing the nodes and segments
                // for the next polygon.
                Reset();
                return;
            }


            SvgPathNodeItem pointItem = new SvgPathNodeItem();
            Point gridPoint = new Point(x, y);
            pointItem.Position = gridPoint;

            SvgPathNodeControl pointControl = new SvgPathNodeControl();
            pointControl.Node = pointItem;

            points.Add(pointItem);
            pointControls.Add(pointControl);

            // Only the segment from the previous vertex to the new one is built, so each path
            // holds exactly one Bezier piece.
            if (points.Count >= 2)
            {

                int indexEnd = points.Count - 1;
                int indexStart = indexEnd - 1;

                Point startPoint = points[indexStart].Position;
                Point endPoint = points[indexEnd].Position;

                List<Point> drawPoints = new List<Point>();
                drawPoints.Add(startPoint);
                drawPoints.Add(endPoint);

                Path curve = MakeCurve(drawPoints, curveTension);
                curve.Stroke = backgroundBrush;
                curve.StrokeThickness = NODE_SIZE * 0.5;

                paths.Add(curve);

                // The segment is added to the canvas before the node, so the node marker draws
                // above the line.
                canvas.Children.Add(curve);
            }

            canvas.Children.Add(pointControl);

            Canvas.SetLeft(pointControl, gridPoint.X - HALF_NODE_SIZE);
            Canvas.SetTop(pointControl, gridPoint.Y - HALF_NODE_SIZE);

        }

        ///最後以外の
        ///近い地点にあるかどうか調べる
        private int NearExistingPoint(double x, double y)
        {
            // Scans from the first vertex and returns the first one whose open square of plus or
            // minus nearDistance (10 pixels) contains the point, or -1 if none does. The last
            // vertex is skipped, so a click beside the newest node adds another vertex instead of
            // closing the shape.
            int result = -1;
            for (int i = 0; i < points.Count - 1; ++i)
            {
                SvgPathNodeItem item = points[i];

                bool withinX = item.Position.X - nearDistance < x && item.Position.X + nearDistance > x;
                bool withinY = item.Position.Y - nearDistance < y && item.Position.Y + nearDistance > y;

                if (withinX && withinY)
                {
                    result = i;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Truncates to a multiple of the cell size, then clamps negatives to zero: with 10-pixel
        /// cells, 23 becomes 20 and 9 becomes 0.
        /// </summary>
        private double GetPositionX(double value)
        {
            double paramX = value;
            if (snapToGrid)
            {
                paramX = (int)(paramX / horizontalSnapCellSize) * horizontalSnapCellSize;
            }
            if (paramX < 0) paramX = 0;

            return paramX;
        }
        /// <summary>
        /// Same rule as GetPositionX, using the vertical cell size.
        /// </summary>
        private double GetPositionY(double value)
        {
            double paramY = value;
            if (snapToGrid)
            {
                paramY = (int)(paramY / verticalSnapCellSize) * verticalSnapCellSize;
            }
            if (paramY < 0) paramY = 0;

            return paramY;
        }

        /// <summary>
        /// Returns null for fewer than two points; AddPoint always passes exactly two.
        /// </summary>
        private Path MakeCurve(List<Point> points, double tension)
        {
            if (points.Count < 2)
            {
                return null;
            }

            List<Point> drawPoints = MakeCurvePoints(points, tension);

            Path path = MakeBezierPath(drawPoints);

            return path;
        }
        /// <summary>
        /// Turns a polyline into cubic Bezier data: the first point, then two control points and an
        /// end point for each segment, which is the layout PolyBezierSegment expects. The neighbour
        /// before the first point and the one after the last point are clamped to the ends.
        /// </summary>
        private List<Point> MakeCurvePoints(List<Point> points, double tension)
        {
            if (points.Count < 2)
            {
                return null;
            }

            // With the tension 0.6 used here, t = 1.2 * 0.175 = 0.21.
            double t = (tension / 0.5) * 0.175;

            List<Point> curvePoints = new List<Point>();
            curvePoints.Add(points[0]);

            for (int i = 0; i < points.Count - 1; ++i)
            {
                //1.最初のノードを代理スタートとして登録
                Point p = points[Math.Max(i - 1, 0)];
                Point s = points[i];
                Point e = points[i + 1];
                Point en = points[Math.Min(i + 2, points.Count - 1)];

                Point p3 = new Point(e.X, e.Y);

                Vector vect = e - p;
                double newX = vect.X;
                double newY = vect.Y;

                //2.開始座標、終了座標、代理座標を用いて通過点の算出
                Point p1 = new Point(s.X + t * newX, s.Y + t * newY);

                vect = en - s;
                newX = vect.X;
                newY = vect.Y;
                // For a two-point list, p equals s and en equals e, so both control points lie on
                // the line: s (0,0) and e (100,0) give (21,0) and (79,0), and the curve is
                // straight.
                Point p2 = new Point(e.X - t * newX, e.Y - t * newY);

                //3.points(point2d-array)に算出した座標を追加
                curvePoints.Add(p1);
                curvePoints.Add(p2);
                curvePoints.Add(p3);
            }

            return curvePoints;
        }
        /// <summary>
        /// Expects the first point followed by groups of three. points[0] starts an open figure and
        /// the rest form one PolyBezierSegment, so an empty list throws at points[0].
        /// </summary>
        private Path MakeBezierPath(List<Point> points)
        {
            Path path = new Path();

            PathGeometry geometry = new PathGeometry();
            path.Data = geometry;

            PathFigure pf = new PathFigure();
            geometry.Figures.Add(pf);
            pf.StartPoint = points[0];

            PathSegmentCollection psc = new PathSegmentCollection();
            pf.Segments = psc;

            PointCollection pc = new PointCollection(points.Count - 1);
            for (int i = 1; i < points.Count; i++) { pc.Add(points[i]); }
            PolyBezierSegment ps = new PolyBezierSegment();
            ps.Points = pc;
            psc.Add(ps);

            return path;
        }
    }

}
