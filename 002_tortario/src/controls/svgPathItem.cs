/*
 * A Path-type SvgEditorItem that holds a position, a list of node items and the key of the plane
 * path it maps to. GetInitialPoints spaces points evenly from p1 toward p2 for a new segment.
 * CreateFromState builds an empty path linked to a PlanePathState key.
 */
using System.Collections.Generic;
using System.Windows;
using hosted_controls;

namespace tortario.controls
{
    public class SvgPathItem : SvgEditorItem
    {        
        public double X { get; set; }
        public double Y { get; set; }        
        public string MappedPlanePathKey { get; set; }

        List<SvgPathNodeItem> nodes;
        public List<SvgPathNodeItem> Nodes
        {
            get { return this.nodes; }
            set { this.nodes = value; }
        }

        public SvgPathItem() 
        {
            this.MappedPlanePathKey = "";
            this.nodes = new List<SvgPathNodeItem>();
            this.itemType = SvgEditorItemType.Path;
        }

        /// <summary>
        /// A Line gives [p1, p2]. Curve3 gives p1 plus two half-span steps: p1 (0,0) and p2 (10,4)
        /// yield (0,0), (5,2), (10,4). Curve4 takes three one-third steps, giving four points. Any
        /// other type leaves pointCount at 0; the double division then gives infinity or NaN
        /// without throwing, the loop does not run, and only p1 is returned.
        /// </summary>
        public static List<Point> GetInitialPoints(PathType pathType, Point p1, Point p2)
        {
            int pointCount = 0;
            if (pathType == PathType.Line) 
            {
                pointCount = 1;
            }
            else if(pathType == PathType.Curve3)
            {
                pointCount = 2;
            }
            else if(pathType == PathType.Curve4)
            {
                pointCount = 3;
            }

            double deltaX = p2.X - p1.X;
            double deltaY = p2.Y - p1.Y;

            // 3 control points create 2 additional intermediate points on the path
            // so when we calculate the length of the step for each we need one less
            // division
            double stepX = deltaX / pointCount;
            double stepY = deltaY / pointCount;

            List<Point> points = new List<Point>();
            Point point = new Point(p1.X, p1.Y);
            points.Add(point);

            // skip creating intermediate points if this is a straight line
            if(pathType == PathType.Line)
            {
                // For a line, p2 is added as given rather than computed as p1 plus one step.
                points.Add(p2);
            }
            else
            {
                for (int i = 0; i < pointCount; i++)
                {
                    Point newPoint = new Point(point.X + stepX, point.Y + stepY);
                    points.Add(newPoint);
                    // Each point is built from the one before, so rounding adds up and the last
                    // point can sit very slightly off p2.
                    point = newPoint;
                }
            }

            return points;
        }

        public static SvgPathItem CreateFromState(PlanePathState planePath)
        {
            SvgPathItem item = new SvgPathItem();
            // Only the key is copied; the position and nodes keep their defaults.
            item.MappedPlanePathKey = planePath.Key;
            return item;            
        }
    }
}
