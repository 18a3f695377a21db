using System;

namespace tortario.controls
{
    /// <summary>
    /// Event data for a change to an SvgPathItem: a move given as deltaX and deltaY, plus flags for
    /// flipping along X or Y. All of these are fixed in the constructor and read back through
    /// getters. Dragging is the only settable member and stays false unless whoever raises the
    /// event sets it.
    /// </summary>
    public class SvgPathChangedEventArgs : EventArgs    {
        bool flipX;
        bool flipY;
        double deltaX;
        double deltaY;
        SvgPathItem path;        
        public bool Dragging { get; set; }
        public SvgPathChangedEventArgs(SvgPathItem path, double deltaX, double deltaY, bool flipX, bool flipY)
        {
            this.deltaX = deltaX;
            this.deltaY = deltaY;
            this.flipX = flipX;
            this.flipY = flipY;
            this.path = path;

        }

        public double GetDeltaX()
        {
            return this.deltaX;
        }
        public double GetDeltaY()
        {
            return this.deltaY;
        }
        public bool GetFlipX()
        {
            return this.flipX;
        }
        public bool GetFlipY()
        {
            return this.flipY;
        }
        public SvgPathItem GetPath() 
        {
            return this.path;
        }
    }
}
