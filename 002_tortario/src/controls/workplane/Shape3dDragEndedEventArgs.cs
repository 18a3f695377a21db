/*
 * Event data for the end of a shape drag, pairing the dragged Shape3dType with the WPF Point where
 * the drag finished; both are set once in the constructor and only read afterwards.
 */
using System;
using System.Windows;

namespace tortario.controls.workplane
{
    public class Shape3dDragEndedEventArgs : EventArgs
    {
        private Shape3dType shapeType;
        private Point dragPosition;

        public Shape3dDragEndedEventArgs(Shape3dType shapeType, Point dragPosition)
        {
            this.shapeType = shapeType;
            this.dragPosition = dragPosition;
        }

        public Shape3dType GetShapeType()
        {
            return shapeType;
        }

        public Point GetDragPosition()
        {
            return dragPosition;
        }

    }
}
