/*
 * Draws an editable smooth curve through a list of node points on canvasPath, and lets the user
 * select it, drag single nodes, drag the whole curve, or nudge it with keys. Each change ends in
 * DrawCurve, which rebuilds the stroked Bezier path and one SvgPathNodeControl per point from the
 * given list, and refills pathItem.Nodes to match. Points are kept in the control's local frame,
 * and startOffsetX/Y hold the canvas offset that grid snapping adds back. A whole-curve drag moves
 * the control through a TranslateTransform and only folds that shift into nodePoints on mouse up,
 * while MoveDelta previews a move in tempNodePoints that CommitMove then adopts. Listeners hear of
 * selection and of live and finished changes through the four events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace tortario.controls
{
    /// <summary>SvgPathControl.xaml の相互作用ロジック</summary>
    [SuppressMessage("ReSharper", "ParameterHidesMember")]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "ConvertIfStatementToSwitchStatement")]
    [SuppressMessage("ReSharper", "UnusedMember.Local")]
    public partial class SvgPathControl : UserControl
    {
        /// <summary>
        /// A node drag counts as a move, and so reports NodeChangeCompleted, only once the pointer
        /// has travelled more than this along either axis.
        /// </summary>
        private const double MIN_DRAG_DISTANCE = 10;
        /// <summary>
        /// Node handles are NODE_SIZE square and are placed HALF_NODE_SIZE up and left of their
        /// point, so the point sits at the handle's centre.
        /// </summary>
        private const double NODE_SIZE = 10;
        private const double HALF_NODE_SIZE = 5;

        /// <summary>
        /// Set once a node drag passes MIN_DRAG_DISTANCE; reset on each press on a node.
        /// </summary>
        private bool dragNodeMoved;
        /// <summary>
        /// True while the whole path is being dragged through the render transform; node moves are
        /// ignored meanwhile.
        /// </summary>
        private bool isDragging;
        private bool isSelected;
        private bool mouseEventsBlocked;
        /// <summary>
        /// True from a press on a node handle until the mouse is released over canvasPath.
        /// </summary>
        private bool nodeMouseDown;
        private bool snapToGrid;
        /// <summary>
        /// Index into nodePoints and nodeControls, or -1 when no node is selected.
        /// </summary>
        private int selectedNodeIndex;

        /// <summary>
        /// Passed to MakeCurvePoints; 0.6 gives control points 0.21 of a neighbour span away from
        /// each node.
        /// </summary>
        private double curveTension;
        /// <summary>
        /// Fraction of a grid cell that one key press moves the path.
        /// </summary>
        private double horizontalKeyMoveFactor;
        private double verticalKeyMoveFactor;
        private double horizontalSnapCellSize;
        private double verticalSnapCellSize;

        private double snapOffsetX;
        private double snapOffsetY;

        /// <summary>
        /// Canvas position of the local origin, set by SetupLine(List) and added back before
        /// snapping to the grid.
        /// </summary>
        private double startOffsetX;
        private double startOffsetY;

        private string key;
        private string pathName;

        private Point selectedNodePosition;
        private Point nodeStartCanvas; // the node's position in the canvas
        /// <summary>
        /// Offset of the click from the centre of the pressed handle.
        /// </summary>
        private Point nodeCenterOffset;
        private Point nodeClickPosition;
        /// <summary>
        /// Pointer position in the parent's coordinates when a path drag starts.
        /// </summary>
        private Point mouseStartPosition;
        private Point localPosition;

        private Path linePath;
        private GridLinesPanel grid;
        private SolidColorBrush backgroundBrush;
        private SolidColorBrush selectionBrush;

        private SvgPathNodeControl selectedNode;
        private SvgPathItem pathItem;
        /// <summary>
        /// Committed local points of the curve, one per node handle.
        /// </summary>
        private List<Point> nodePoints;
        /// <summary>
        /// Preview points built by MoveDelta, which CommitMove copies into nodePoints.
        /// </summary>
        private List<Point> tempNodePoints;
        private List<SvgPathNodeControl> nodeControls;

        /// <summary>
        /// Canvas Left/Top of the first node handle when a path drag starts; the anchor
        /// GetMovePositionX/Y snap against.
        /// </summary>
        private Point pathMoveStartPoint;

        public delegate void SvgPathChangeHandler(object sender, SvgPathChangedEventArgs e);

        public delegate void SvgPathNodeChangeHandler(object sender, SvgPathNodeChangedEventArgs e);

        public delegate void SvgPathItemSelectedHandler(object sender, SvgPathItemEventArgs e);

        public event SvgPathItemSelectedHandler PathSelected;

        public event SvgPathNodeChangeHandler NodeChangeCompleted;
        
        public event SvgPathChangeHandler PathChanged;

        public event SvgPathChangeHandler PathChangeCompleted;

        public SvgPathControl()
        {
            InitializeComponent();
            // Brushes, lists and the empty path item must exist before any curve is drawn or any
            // property is set.
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            backgroundBrush = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#6789FF"));
            backgroundBrush.Opacity = 0.75;
            selectionBrush = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#DC3545"));
            selectionBrush.Opacity = 0.75;
            pathItem = new SvgPathItem();
            isSelected = false;
            key = "";
            curveTension = 0.6;
            selectedNodeIndex = -1;
            snapOffsetX = 0;
            snapOffsetY = 0;
            startOffsetX = 0;
            startOffsetY = 0;
            selectedNode = null;
            nodeMouseDown = false;
            dragNodeMoved = false;
            MouseEventsBlocked = false;
            horizontalKeyMoveFactor = 0.1;
            verticalKeyMoveFactor = 0.1;
            nodeControls = new List<SvgPathNodeControl>();
            nodePoints = new List<Point>();
        }

        /// <summary>
        /// Number of equal segments SetupLine(p1, p2) divides the line into, which gives one more
        /// node than this.
        /// </summary>
        private int DEFAULT_EDIT_POINT_COUNT = 3;

        /// <summary>
        /// Replaces the current item and redraws the curve through the positions of its nodes.
        /// </summary>
        public void LoadSvgPathItem(SvgPathItem item)
        {
            pathItem = item;
            canvasPath.Children.Clear();
            nodeControls.Clear();
            nodePoints.Clear();
            key = item.Key;

            foreach (var node in item.Nodes)
            {
                nodePoints.Add(node.Position);
            }

            // DrawCurve clears item.Nodes and refills it with new node objects at the same
            // positions, so the loaded item's node instances are replaced.
            DrawCurve(nodePoints, curveTension);
        }

        #region "Public Properties"

        public bool MouseEventsBlocked
        {
            get => mouseEventsBlocked;
            // While blocked, presses on the path select it but start no drag.
            set => SetMouseEventsBlocked(value);
        }

        public bool IsSelected
        {
            get => isSelected;
            set => SetIsSelected(value);
        }

        /// <summary>
        /// Each extent is recomputed from nodePoints on every read.
        /// </summary>
        public double PathWidth => GetPathWidth();

        public double PathHeight => GetPathHeight();

        public double PathMinX => GetPathMinX();

        public double PathMinY => GetPathMinY();

        public string Key
        {
            get => key;
            set => SetKey(value);
        }

        public string PathName
        {
            get => pathName;
            set => SetPathName(value);
        }

        public SvgPathItem PathItem
        {
            get => GetPathItem();
            // The setter only swaps the reference; unlike LoadSvgPathItem it neither redraws nor
            // reloads nodePoints.
            set => SetPathItem(value);
        }

        public GridLinesPanel Grid
        {
            get => grid;
            // Must be set before any press, MoveDelta or key move, since those read snap settings
            // and cell sizes from it.
            set => SetGrid(value);
        }

        #endregion

        #region "Property methods"

        private SvgPathItem GetPathItem()
        {
            return pathItem;
        }

        private void SetPathItem(SvgPathItem value)
        {
            pathItem = value;
        }

        private void SetMouseEventsBlocked(bool value)
        {
            mouseEventsBlocked = value;
            // Clearing isDragging makes mouse moves and mouse up ignore a drag already under way.
            if (mouseEventsBlocked)
            {
                isDragging = false;
            }
        }

        private void SetKey(string value)
        {
            key = value;
            // Written through to the current path item so the item and the control agree.
            pathItem.Key = value;
        }

        private void SetPathName(string value)
        {
            pathName = value;
            pathItem.Name = value;
        }

        private void SetGrid(GridLinesPanel value)
        {
            grid = value;
        }

        #endregion

        #region "Other methods"

        /// <summary>
        /// Lays out a straight line from p1 to p2 as evenly spaced nodes in local coordinates: for
        /// p1 = (10, 20) and p2 = (40, 50) the steps are 10 and the nodes are (0,0), (10,10),
        /// (20,20), (30,30).
        /// </summary>
        public void SetupLine(Point p1, Point p2)
        {
            var segmentCount= DEFAULT_EDIT_POINT_COUNT;
            var deltaX = p2.X - p1.X;
            var deltaY = p2.Y - p1.Y;
            var stepX = deltaX / segmentCount;
            var stepY = deltaY / segmentCount;
            var minX = Math.Min(p1.X, p2.X);
            var minY = Math.Min(p1.Y, p2.Y);
            var startX = minX;
            var startY = minY;
            // In both branches startX ends equal to p1.X (minX - deltaX is p2.X - (p2.X - p1.X)),
            // so the first node always lands at local 0; the same holds for Y.
            if (p1.X != minX)
            {
                startX = minX - deltaX;
            }
            if (p1.Y != minY)
            {
                startY = minY - deltaY;
            }
            var list = new List<Point>();
            var point = new Point(p1.X - startX, p1.Y - startY);
            list.Add(point);
            for (var i = 0; i < segmentCount; i++)
            {
                var node = new Point(point.X + stepX, point.Y + stepY);
                list.Add(node);
                point = node;
            }
            nodePoints = list;
            DrawCurve(list, curveTension);
        }


        /// <summary>
        /// Very similar to SetupLine, but without calculating the start offset.
        /// </summary>
        public void UpdateLine(List<Point> linePoints)
        {
            var list = new List<Point>();
            for (var i = 0; i < linePoints.Count; i++)
            {
                var point = new Point(linePoints[i].X - startOffsetX, linePoints[i].Y - startOffsetY);
                list.Add(point);
            }
            nodePoints = list;
            DrawCurve(list, curveTension);
        }

        public void SetupLine(List<Point> linePoints)
        {
            // Sets startOffsetX/Y, which every point is shifted by and which the snap methods add
            // back.
            CalculateStartOffset(linePoints);

            var list = new List<Point>();
            for (var i = 0; i < linePoints.Count; i++)
            {
                var point = new Point(linePoints[i].X - startOffsetX, linePoints[i].Y - startOffsetY);
                list.Add(point);
            }
            nodePoints = list;
            DrawCurve(list, curveTension);
        }

        /// <summary>
        /// Needs at least one point; in both branches the offset ends equal to the first point, so
        /// that point becomes the local origin.
        /// </summary>
        private void CalculateStartOffset( List<Point> linePoints)
        {
            var startPoint = linePoints[0];
            var endPoint = linePoints[linePoints.Count - 1];
            var deltaX = endPoint.X-startPoint.X;
            var deltaY = endPoint.Y - startPoint.Y;
            var minX = Math.Min(startPoint.X, endPoint.X);
            var minY = Math.Min(startPoint.Y, endPoint.Y);
            startOffsetX = minX;
            startOffsetY = minY;
            if (startPoint.X != minX)
            {
                startOffsetX = minX - deltaX;
            }
            if (startPoint.Y != minY)
            {
                startOffsetY = minY - deltaY;
            }
        }

        /// <summary>
        /// PolyBezierSegment reads the points after the first in groups of three (two control
        /// points and an end point), which is the layout MakeCurvePoints produces.
        /// </summary>
        private Path MakeBezierPath(List<Point> points)
        {
            var path = new Path();
            var geometry = new PathGeometry();
            path.Data = geometry;
            var figure = new PathFigure();
            geometry.Figures.Add(figure);
            figure.StartPoint = points[0];
            var pathSegmentCollection = new PathSegmentCollection();
            figure.Segments = pathSegmentCollection;
            var pointCollection = new PointCollection(points.Count - 1);
            for (var index = 1; index < points.Count; index++)
            {
                pointCollection.Add(points[index]);
            }

            var segment = new PolyBezierSegment {Points = pointCollection};
            pathSegmentCollection.Add(segment);
            return path;
        }


        #endregion

        #region "Event handlers"

        /// <summary>
        /// Colours the stroke for the new state; deselecting also clears the highlight on every
        /// node handle. Needs linePath, which exists only after a curve has been drawn.
        /// </summary>
        private void SetIsSelected(bool value)
        {
            isSelected = value;
            linePath.Stroke = isSelected ? selectionBrush : backgroundBrush;
            if (isSelected == false)
            {
                foreach (var node in nodeControls)
                {
                    node.SetIsSelected(false);
                }
            }
        }

        /// <summary>
        /// Returns 0 when there are no points; for points (5,8) and (20,2) the minimum X is 5.
        /// </summary>
        private double GetPathMinX()
        {
            if (nodePoints.Count > 0)
            {
                var minX = double.MaxValue;
                foreach (var point in nodePoints)
                {
                    if (point.X < minX)
                    {
                        minX = point.X;
                    }
                }
                return minX;
            }
            return 0;
        }

        private double GetPathMaxX()
        {
            if (nodePoints.Count > 0)
            {
                var maxX = double.MinValue;
                foreach (var point in nodePoints)
                {
                    if (point.X > maxX)
                    {
                        maxX = point.X;
                    }
                }
                return maxX;
            }
            return 0;
        }

        private double GetPathMaxY()
        {
            if (nodePoints.Count > 0)
            {
                var maxY = double.MinValue;
                foreach (var point in nodePoints)
                {
                    if (point.Y > maxY)
                    {
                        maxY = point.Y;
                    }
                }
                return maxY;
            }
            return 0;
        }

        private double GetPathMinY()
        {
            if (nodePoints.Count > 0)
            {
                var minY = double.MaxValue;
                foreach (var point in nodePoints)
                {
                    if (point.Y < minY)
                    {
                        minY = point.Y;
                    }
                }
                return minY;
            }
            return 0;
        }

        /// <summary>
        /// Difference of the extreme X values, 0 for no points; for points at X 5 and 20 the width
        /// is 15.
        /// </summary>
        private double GetPathWidth()
        {
            double width = 0;

            if (nodePoints.Count > 0)
            {
                var minX = GetPathMinX();
                var maxX = GetPathMaxX();
                width = maxX - minX;
            }

            return width;
        }

        private double GetPathHeight()
        {
            double height = 0;

            if (nodePoints.Count > 0)
            {
                var minY = GetPathMinY();
                var maxY = GetPathMaxY();
                height = maxY - minY;
            }

            return height;
        }

        /// <summary>
        /// Rebuilds everything on canvasPath from points: the stroked curve first, then a fresh
        /// handle and node item per point, so handles are drawn above the line.
        /// </summary>
        private void DrawCurve(List<Point> points, double tension)
        {
            canvasPath.Children.Clear();
            // The path item's node list is rebuilt here, so it always mirrors the points last
            // drawn.
            pathItem.Nodes.Clear();
            linePath = MakeCurve(points, tension);
            linePath.Stroke = isSelected ? selectionBrush : backgroundBrush;
            linePath.StrokeThickness = 5;

            linePath.MouseDown -= linePath_MouseDown;
            linePath.MouseDown += linePath_MouseDown;

            canvasPath.Children.Add(linePath);

            nodeControls = new List<SvgPathNodeControl>();
            var nodeIndex = 0;
            foreach (var point in points)
            {
                var nodeControl = new SvgPathNodeControl();
                var node = new SvgPathNodeItem();
                nodeControl.Width = NODE_SIZE;
                nodeControl.Height = NODE_SIZE;
                node.NodeIndex = nodeIndex;
                node.Position = point;
                // Selection is restored from selectedNodeIndex, so redrawing during a node drag
                // keeps the highlight.
                node.IsSelected = nodeIndex == selectedNodeIndex;
                nodeControl.Node = node;
                pathItem.Nodes.Add(node);
                // Offset by half the handle size so the handle is centred on its point.
                Canvas.SetLeft(nodeControl, point.X - HALF_NODE_SIZE);
                Canvas.SetTop(nodeControl, point.Y - HALF_NODE_SIZE);

                nodeControl.MouseDown -= nodeControl_MouseDown;
                nodeControl.MouseDown += nodeControl_MouseDown;
                nodeControl.MouseDoubleClick -= nodeControl_MouseDoubleClick;
                nodeControl.MouseDoubleClick += nodeControl_MouseDoubleClick;

                nodeControls.Add(nodeControl);
                canvasPath.Children.Add(nodeControl);
                nodeIndex++;
            }
        }

        /// <summary>
        /// Copies snap settings from the grid at the start of each interaction, so later changes to
        /// the grid apply from the next press or move.
        /// </summary>
        private void RefreshGridSettings()
        {
            snapToGrid = grid.SnapToGrid;
            horizontalSnapCellSize = grid.HorizontalSnapCellSize;
            verticalSnapCellSize = grid.VerticalSnapCellSize;
        }

        /// <summary>
        /// Selects the path on any press on the line and, unless mouse events are blocked, starts a
        /// whole-path drag.
        /// </summary>
        private void linePath_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var path = sender as Path;
            if (path != null)
            {
                IsSelected = true;
                RaisePathSelected();

                // Capture the mouse if we are allowed to move this shape.
                if (MouseEventsBlocked == false)
                {
                    RefreshGridSettings();
                    // Measured against the parent because the control itself moves during the
                    // drag; positions taken relative to this control would shift with the
                    // transform.
                    mouseStartPosition = e.GetPosition(Parent as UIElement);
                    localPosition = e.GetPosition(this);
                    // Assumes the curve has at least one node handle.
                    var nodeControl = nodeControls[0];

                    var x = Canvas.GetLeft(nodeControl);
                    var y = Canvas.GetTop(nodeControl);

                    pathMoveStartPoint = new Point(x, y);
                    // Capturing keeps mouse moves and the release arriving here even when the
                    // pointer leaves the line.
                    CaptureMouse();
                    isDragging = true;
                }
                // Marks the press handled so elements further up do not also react to it.
                e.Handled = true;
            }
        }

        /// <summary>
        /// A double click on any handle toggles the whole path's selection; PathSelected is raised
        /// only when it becomes selected.
        /// </summary>
        private void nodeControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var node = sender as SvgPathNodeControl;
            if (node != null)
            {
                IsSelected = !IsSelected;
                if (isSelected)
                {
                    RaisePathSelected();
                }
            }
        }

        private void RaiseNodeChangedCompleted(SvgPathNodeItem node, Point point, Point pathPoint)
        {
            NodeChangeCompleted?.Invoke(this, new SvgPathNodeChangedEventArgs(node, point, pathPoint));
        }

        private void RaisePathSelected()
        {
            PathSelected?.Invoke(this, new SvgPathItemEventArgs(pathItem));
        }

        /// <summary>
        /// Starts a node drag: records where the press happened, refreshes snap settings, remembers
        /// the node's position and selects it.
        /// </summary>
        private void nodeControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var nodeControl = sender as SvgPathNodeControl;
            if (nodeControl != null)
            {
                CaptureNodeStart(sender, e);
                RefreshGridSettings();
                selectedNodePosition = new Point(nodeControl.Node.Position.X, nodeControl.Node.Position.Y);

                SetSelectedNode(nodeControl.Node.NodeIndex);

                var offsetX = GetPositionX(startOffsetX);
                var offsetY = GetPositionY(startOffsetY);
                snapOffsetX = startOffsetX - offsetX;
                snapOffsetY = startOffsetY - offsetY;
            }
            // Handled even when the sender is not a node handle, so the press never bubbles on to
            // start a path drag.
            e.Handled = true;
        }

        /// <summary>
        /// nodeCenterOffset is the click minus the handle centre (5,5): a click at (7,4) inside the
        /// handle gives (2,-1).
        /// </summary>
        private void CaptureNodeStart(object sender, MouseButtonEventArgs e)
        {
            nodeMouseDown = true;
            dragNodeMoved = false;
            var nodeControl = (SvgPathNodeControl) sender;
            nodeClickPosition = e.GetPosition(nodeControl);
            nodeCenterOffset = new Point(nodeClickPosition.X - HALF_NODE_SIZE, nodeClickPosition.Y - HALF_NODE_SIZE);
            nodeClickPosition = new Point(nodeClickPosition.X + nodeCenterOffset.X, nodeClickPosition.Y + nodeCenterOffset.Y);
            var start = e.GetPosition(canvasPath);
            nodeStartCanvas = new Point(start.X, start.Y);
            // Capture on canvasPath routes later moves and the release to canvasPath_MouseMove and
            // canvasPath_MouseUp even off the handle.
            canvasPath.CaptureMouse();
        }

        /// <summary>
        /// Does nothing when the index is already selected; otherwise highlights only that handle.
        /// </summary>
        private void SetSelectedNode(int nodeIndex)
        {
            if (selectedNodeIndex != nodeIndex)
            {
                selectedNodeIndex = nodeIndex;

                for (var i = 0; i < nodeControls.Count; i++)
                {
                    var nodeControl = nodeControls[i];
                    nodeControl.SetIsSelected(i == selectedNodeIndex);
                }

                selectedNode = nodeControls[selectedNodeIndex];
                selectedNode.SetIsSelected(true);

                // Sets the field directly rather than through IsSelected, so the stroke colour is
                // applied at the next DrawCurve.
                if (isSelected == false)
                {
                    isSelected = true;
                    RaisePathSelected();
                }
            }
        }


        /// <summary>
        /// The delta is start minus current, so subtracting it adds the pointer movement: a node at
        /// (30,30) pressed at (32,31) and moved to (47,31) gives deltaX = -15 and a new X of 45
        /// before snapping.
        /// </summary>
        private void HandleNodeMove(MouseEventArgs e)
        {
            if (nodeMouseDown && selectedNodeIndex >= 0)
            {
                var end = e.GetPosition(canvasPath);
                var deltaX = nodeStartCanvas.X - end.X;
                var deltaY = nodeStartCanvas.Y - end.Y;

                var movePoint = new Point(GetPositionX(selectedNodePosition.X - deltaX), GetPositionY(selectedNodePosition.Y - deltaY));
                nodePoints[selectedNodeIndex] = movePoint;
                // Each move redraws the whole curve and rebuilds every handle.
                DrawCurve(nodePoints, curveTension);

                if ( Math.Abs(deltaX) > MIN_DRAG_DISTANCE || Math.Abs(deltaY) > MIN_DRAG_DISTANCE)
                {
                    dragNodeMoved = true;
                }
            }
        }

        private void HandlePathMove(object sender, MouseEventArgs e)
        {
            if (MouseEventsBlocked == false)
            {
                if (isDragging)
                {
                    DragMove(e);
                }
            }
        }

        /// <summary>
        /// Turns n points into 1 + 3(n - 1) Bezier points: the start, then two control points and
        /// the end point for each span, each control point set along the line joining its node's
        /// two neighbours. Fewer than two points give null.
        /// </summary>
        private List<Point> MakeCurvePoints(List<Point> points, double tension)
        {
            if (points.Count < 2)
            {
                return null;
            }
            // Tension is scaled so 0.5 maps to 0.175; the default 0.6 gives 0.21.
            var curvePercentage = tension / 0.5d * 0.175d;

            var result = new List<Point>();
            result.Add(points[0]);
            for (var i = 0; i < points.Count - 1; i++)
            {
                // At the ends the missing neighbour is replaced by the end point itself, clamping
                // the index into the list.
                var p0 = points[Math.Max(i - 1, 0)];
                var p1 = points[i];
                var p2 = points[i + 1];
                var p3 = points[Math.Min(i + 2, points.Count - 1)];
                var dx = p2.X - p0.X;
                var dy = p2.Y - p0.Y;

                // first control point
                var cp1 = new Point(p1.X + curvePercentage * dx, p1.Y + curvePercentage * dy);

                // second control point
                dx = p3.X - p1.X;
                dy = p3.Y - p1.Y;
                var cp2 = new Point(p2.X - curvePercentage * dx, p2.Y - curvePercentage * dy);

                result.Add(cp1);
                result.Add(cp2);
                result.Add(p2);
            }

            return result;
        }

        /// <summary>
        /// Places a marker handle with NodeIndex -1 that is kept in neither nodeControls nor
        /// pathItem.Nodes and has no mouse handlers.
        /// </summary>
        private void AddTestNode(Point position)
        {
            var nodeControl = new SvgPathNodeControl();
            var node = new SvgPathNodeItem();
            nodeControl.Width = NODE_SIZE;
            nodeControl.Height = NODE_SIZE;
            node.NodeIndex = -1;
            node.Position = position;
            node.IsSelected = false;
            nodeControl.Node = node;
            canvasPath.Children.Add(nodeControl);
            Canvas.SetLeft(nodeControl, position.X - HALF_NODE_SIZE);
            Canvas.SetTop(nodeControl, position.Y - HALF_NODE_SIZE);
        }

        /// <summary>
        /// Returns null for fewer than two points rather than a path.
        /// </summary>
        private Path MakeCurve(List<Point> points, double tension)
        {
            if (points.Count < 2)
            {
                return null;
            }

            var curvePoints = MakeCurvePoints(points, tension);

            return MakeBezierPath(curvePoints);
        }


        #endregion

        #region "Drag Point & Path Methods"

        /// <summary>
        /// Node moves are handled only while no whole-path drag is running.
        /// </summary>
        private void canvasPath_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging == false)
            {
                if (nodeMouseDown)
                {
                    HandleNodeMove(e);
                }
            }
        }

        /// <summary>
        /// Ends a node drag; NodeChangeCompleted is raised only if the drag passed
        /// MIN_DRAG_DISTANCE and a node is selected.
        /// </summary>
        private void canvasPath_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (nodeMouseDown)
            {
                nodeMouseDown = false;
                if (dragNodeMoved)
                {
                    if (selectedNodeIndex >= 0)
                    {
                        selectedNodePosition = nodePoints[selectedNodeIndex];
                        var localNode = nodeControls[selectedNodeIndex];
                        var point = nodePoints[selectedNodeIndex];
                        point = new Point(point.X + nodeCenterOffset.X, point.Y + nodeCenterOffset.Y);
                        // Canvas.Left/Top here are this control's own attached values, shifted
                        // back by the click offset.
                        var left = (double)GetValue(Canvas.LeftProperty) - nodeCenterOffset.X;
                        var top = (double)GetValue(Canvas.TopProperty) - nodeCenterOffset.Y;
                        var pathPoint = new Point(left, top);
                        RaiseNodeChangedCompleted(localNode.Node, point, pathPoint);
                    }
                }
                canvasPath.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Shifts every committed point and node item by the delta, clears the node selection and
        /// redraws, so after the move no handle is highlighted.
        /// </summary>
        private void MoveAllPoints(double deltaX, double deltaY)
        {
            for (var i = 0; i < nodePoints.Count; i++)
            {
                var p = new Point(nodePoints[i].X + deltaX, nodePoints[i].Y + deltaY);
                nodePoints[i] = p;
                nodeControls[i].Node.Position = p;
                nodeControls[i].Node.IsSelected = false;
            }
            if (selectedNodeIndex >= 0)
            {
                selectedNode.Node.Position = nodePoints[selectedNodeIndex];
                selectedNodeIndex = -1;
            }

            DrawCurve(nodePoints, curveTension);
        }

        /// <summary>
        /// Like MoveAllPoints but writes the snapped result to tempNodePoints and leaves nodePoints
        /// untouched until CommitMove.
        /// </summary>
        private void TempMoveAllPoints(double deltaX, double deltaY)
        {
            tempNodePoints = new List<Point>();
            for (var i = 0; i < nodePoints.Count; i++)
            {
                // Each point is snapped on its own, so with snapping on the spacing between points
                // can change.
                var x = GetPositionX(nodePoints[i].X + deltaX);
                var y = GetPositionY(nodePoints[i].Y + deltaY);
                var p = new Point(x, y);
                tempNodePoints.Add(p);
                nodeControls[i].Node.Position = p;
                nodeControls[i].Node.IsSelected = false;
            }
            if (selectedNodeIndex >= 0)
            {
                selectedNode.Node.Position = tempNodePoints[selectedNodeIndex];
                selectedNodeIndex = -1;
            }

            DrawCurve(tempNodePoints, curveTension);
        }

        /// <summary>
        /// The delta is applied to the committed points each time, so repeated calls during one
        /// move replace the preview rather than add up.
        /// </summary>
        public void MoveDelta(double deltaX, double deltaY)
        {
            RefreshGridSettings();
            TempMoveAllPoints(deltaX, deltaY);
        }

        /// <summary>
        /// Adopts the preview from the last MoveDelta; relies on tempNodePoints having been built
        /// by a call to MoveDelta.
        /// </summary>
        public void CommitMove()
        {
            if (nodePoints.Count > 0)
            {
                // The reported offset is how far the first point moved after snapping.
                var offsetX = tempNodePoints[0].X - nodePoints[0].X;
                var offsetY = tempNodePoints[0].Y - nodePoints[0].Y;
                for (var i = 0; i < tempNodePoints.Count; i++)
                {
                    nodePoints[i] = tempNodePoints[i];
                }
                RaisePathChangeCompleted(offsetX, offsetY, false, false);
            }
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (MouseEventsBlocked == false)
            {
                if (isDragging)
                {
                    DragMove(e);
                }
            }
        }

        /// <summary>
        /// Moves the control by its render transform only; nodePoints stay unchanged until
        /// UserControl_MouseUp folds the shift in.
        /// </summary>
        private void DragMove(MouseEventArgs e)
        {
            var element = this;
            if (isDragging && element != null)
            {
                var end = e.GetPosition(Parent as UIElement);
                var transform = element.RenderTransform as TranslateTransform;
                if (transform == null)
                {
                    transform = new TranslateTransform();
                    element.RenderTransform = transform;
                }

                var deltaX = end.X - mouseStartPosition.X;
                var deltaY = end.Y - mouseStartPosition.Y;

                var destX = GetMovePositionX(deltaX);
                var destY = GetMovePositionY(deltaY);

                transform.X = destX;
                transform.Y = destY;

                // The event carries the raw pointer delta, while the transform holds the snapped
                // one.
                var args = new SvgPathChangedEventArgs(pathItem, deltaX, deltaY, false, false);
                args.Dragging = true;
                RaisePathChanged(args);
            }
        }

        #endregion

        #region "Snap and Offset methods"

        /// <summary>
        /// Snaps the absolute position (offset plus local value) down to a cell boundary, then
        /// returns it in local terms: offset 12, value 25, cell 10 gives 37 to 30, so 18.
        /// </summary>
        private double GetPositionX(double value)
        {
            var result = value;
            if (snapToGrid)
            {
                // The int cast truncates toward zero, so negative absolute positions round toward
                // zero rather than down.
                result = ((int) ((startOffsetX + result) / horizontalSnapCellSize)) * horizontalSnapCellSize - startOffsetX;
            }
            return result;
        }

        /// <summary>
        /// Returns the drag delta that puts the first handle's centre on a cell boundary: offset 0,
        /// handle left 15 (centre 20), delta 17, cell 10 gives 37 to 30, so a delta of 10.
        /// </summary>
        private double GetMovePositionX(double value)
        {
            var result = value;
            if (snapToGrid)
            {
                result = ((int)((startOffsetX + pathMoveStartPoint.X + HALF_NODE_SIZE + result) / horizontalSnapCellSize)) * horizontalSnapCellSize - startOffsetX - pathMoveStartPoint.X - HALF_NODE_SIZE;
            }
            return result;
        }

        private double GetPositionY(double value)
        {
            var result = value;
            if (snapToGrid)
            {
                result = ((int) ((startOffsetY + result) / verticalSnapCellSize)) * verticalSnapCellSize - startOffsetY;
            }
            return result;
        }

        private double GetMovePositionY(double value)
        {
            var result = value;
            if (snapToGrid)
            {
                result = ((int)((startOffsetY + pathMoveStartPoint.Y + HALF_NODE_SIZE + result) / verticalSnapCellSize)) * verticalSnapCellSize - startOffsetY - pathMoveStartPoint.Y - HALF_NODE_SIZE;
            }
            return result;
        }

        #endregion

        #region "Key methods"

        /// <summary>
        /// Moves by a tenth of a grid cell with no snapping: a vertical cell size of 20 moves the
        /// path 2 units up.
        /// </summary>
        public void MoveUp()
        {
            var deltaY = -(grid.VerticalCellSize * verticalKeyMoveFactor);
            UpdatePosition(0, deltaY);
            RaisePathChangeCompleted(0, deltaY, false, false);
        }

        public void MoveDown()
        {
            var deltaY = grid.VerticalCellSize * verticalKeyMoveFactor;
            UpdatePosition(0, deltaY);
            RaisePathChangeCompleted(0, deltaY, false, false);
        }

        public void MoveLeft()
        {
            var deltaX = -(grid.HorizontalCellSize * horizontalKeyMoveFactor);
            UpdatePosition(deltaX, 0);
            RaisePathChangeCompleted(deltaX, 0, false, false);
        }

        public void MoveRight()
        {
            var deltaX = grid.HorizontalCellSize * horizontalKeyMoveFactor;
            UpdatePosition(deltaX, 0);
            RaisePathChangeCompleted(deltaX, 0, false, false);
        }

        #endregion

        #region "UpdatePosition and RaisePathChanged methods"

        /// <summary>
        /// Shifts every point by the delta and redraws, without snapping and without raising an
        /// event.
        /// </summary>
        public void UpdatePosition(double deltaX, double deltaY)
        {
            MoveAllPoints(deltaX, deltaY);
        }

        private void RaisePathChanged(SvgPathChangedEventArgs e)
        {
            PathChanged?.Invoke(this, e);
        }

        private void RaisePathChangeCompleted(SvgPathChangedEventArgs e)
        {
            PathChangeCompleted?.Invoke(this, e);
        }

        /// <summary>
        /// Wraps the current PathItem and the delta in the event arguments.
        /// </summary>
        private void RaisePathChangeCompleted(double deltaX, double deltaY, bool flipX, bool flipY)
        {
            PathChangeCompleted?.Invoke(this, new SvgPathChangedEventArgs(PathItem, deltaX, deltaY, flipX, flipY));
        }

        #endregion

        /// <summary>
        /// Ends a path drag: folds the transform's snapped shift into the points, reports it with
        /// Dragging set, then resets the transform.
        /// </summary>
        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (isDragging)
            {
                var element = this;
                element.ReleaseMouseCapture();
                var transform = element.RenderTransform as TranslateTransform;
                if (transform != null)
                {
                    MoveAllPoints(transform.X, transform.Y);

                    var deltaX = transform.X;
                    var deltaY = transform.Y;
                    var args = new SvgPathChangedEventArgs(PathItem, deltaX, deltaY, false, false);
                    args.Dragging = true;
                    RaisePathChangeCompleted(args);

                    // Without this reset the shift already folded into nodePoints would be applied
                    // a second time on screen.
                    transform.X = 0;
                    transform.Y = 0;
                }

                isDragging = false;
            }
        }
    }

    /// <summary>
    /// Plain data pair of a name and path text.
    /// </summary>
    public class SvgShapeTypeItem
    {
        public string Name { get; set; }
        public string PathText { get; set; }
    }
}
