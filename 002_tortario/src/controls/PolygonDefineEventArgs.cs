/*
 * Carries the polygon's points to PolygonDefined handlers; GetPoints returns the same list object
 * that was given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Windows;


namespace tortario.controls
{
    public class PolygonDefineEventArgs : EventArgs
    {
        private List<Point> points;

        public PolygonDefineEventArgs(List<Point> points)
        {
            this.points = points;
        }

        public List<Point> GetPoints()
        {
            return points;
        }

    }

}
