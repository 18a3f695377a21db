/*
 * Event data for a path node change: the node and two separate points, point and pathPoint. All
 * three are set once in the constructor and read back through matching getters.
 */
using System;
using System.Windows;

namespace tortario.controls
{
    public class SvgPathNodeChangedEventArgs : EventArgs
    {
        Point point;
        Point pathPoint;
        SvgPathNodeItem node;

        public SvgPathNodeChangedEventArgs(SvgPathNodeItem node, Point point, Point pathPoint)
        {
            this.node = node;
            this.point = point;
            this.pathPoint = pathPoint;
        }
        public SvgPathNodeItem GetNode()
        {
            return this.node;
        }
        public Point GetPoint() 
        {
            return this.point;
        }
        public Point GetPathPoint()
        {
            return this.pathPoint;
        }
    }
}
