/*
 * Reports a change to an SvgItem's geometry. Position, size, bounding-box size and flip flags are
 * fixed at construction and read through getter methods. The drag state and drag deltas are
 * settable properties filled in afterwards. The item itself travels alongside these values.
 */
using System;

namespace tortario.controls
{
    public class SvgItemChangedEventArgs : EventArgs
    {
        private bool flipX;
        private bool flipY;

        private double x;
        private double y;

        private double width;
        private double height;
        private double widthAabb;
        private double heightAabb;

        private SvgItem item;

        /// <summary>
        /// Values are stored as given without being checked against the item, so the item's own
        /// properties may still differ.
        /// </summary>
        public SvgItemChangedEventArgs(
            SvgItem item,
            double x, double y,
            double width, double height, 
            double widthAabb, double heightAabb,
            bool flipX, bool flipY)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
            this.widthAabb = widthAabb;
            this.heightAabb = heightAabb;
            this.flipX = flipX;
            this.flipY = flipY;

            this.item = item;
        }

        /// <summary>
        /// Defaults to false with zero deltas unless the sender sets them after building the args.
        /// </summary>
        public bool Dragging { get; set; }

        public double DragDeltaX { get; set; }

        public double DragDeltaY { get; set; }
        
        public double GetX()
        {
            return x;
        }

        public double GetY()
        {
            return y;
        }

        public double GetWidth()
        {
            return width;
        }

        public double GetHeight()
        {
            return height;
        }

        public double GetWidthAabb()
        {
            return widthAabb;
        }

        public double GetHeightAabb()
        {
            return heightAabb;
        }

        public bool GetFlipX()
        {
            return flipX;
        }

        public bool GetFlipY()
        {
            return flipY;
        }

        public SvgItem GetItem()
        {
            return this.item;
        }
    }
}
