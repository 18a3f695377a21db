/*
 * Represents one SVG shape in the editor as raw markup, a model-space box with rotation, a
 * separate canvas-space box, and a plane item key it can map to. The two factory methods set only
 * the name and markup. X, Y, Width, Height and Rotation pass through private setters that store
 * the value unchanged.
 */
using System.IO;
using System.Xml;

namespace tortario.controls
{
    public class SvgItem : SvgEditorItem
    {
        /// <summary>
        /// The default box is 4 by 4 with its corner at (-2, -2), so it spans -2 to 2 on both axes,
        /// centred on the origin.
        /// </summary>
        private double x = -2;
        private double y = -2;
        private double width = 4;
        private double height = 4;
        private double rotation;

        public double CanvasX { get; set; }
        public double CanvasY { get; set; }
        public double CanvasWidth { get; set; }
        public double CanvasHeight { get; set; }
        /// <summary>
        /// Axis-aligned bounding box size on the canvas, held as public fields and set apart from
        /// CanvasWidth and CanvasHeight.
        /// </summary>
        public double CanvasWidthAabb;
        public double CanvasHeightAabb;

        public double X
        {
            get { return x; }
            set { SetX(value); }
        }

        public double Y
        {
            get { return y; }
            set { SetY(value); }
        }

        public double Width
        {
            get { return width; }
            set { SetWidth(value); }
        }

        public double Height
        {
            get { return height; }
            set { SetHeight(value); }
        }
        
        public double Rotation
        {
            get { return rotation; }
            set { SetRotation(value); }
        }

        public string MappedPlaneItemKey { get; set; }

        public string Xml { get; set; }

        public SvgItem()
        {
            this.Name = "";
            this.Key = "";
            this.MappedPlaneItemKey = "";
            this.Xml = "";

            this.CanvasX = 0;
            this.CanvasY = 0;
            this.CanvasHeight = 4;
            this.CanvasWidth = 4;

            // Starting at 4 matches the 4 by 4 default box, so canvas size and bounding box agree
            // until they are updated.
            this.CanvasHeightAabb = 4;
            this.CanvasWidthAabb = 4;

            this.itemType = SvgEditorItemType.Shape;
        }

        /// <summary>
        /// The name is the file name without directories, so a path ending in shapes/star.svg gives
        /// star.svg; the whole file is read as text.
        /// </summary>
        public static SvgItem CreateFromPath(string path)
        {
            return new SvgItem { Name = Path.GetFileName(path), Xml = File.ReadAllText(path) };
        }

        public static SvgItem CreateFromText(string name, string svgText)
        {
            return new SvgItem { Name = name, Xml = svgText };
        }
        
        private void SetX(double value)
        {
            this.x = value;
        }

        private void SetY(double value)
        {
            this.y = value;
        }

        private void SetWidth(double value)
        {
            this.width = value;
        }

        private void SetHeight(double value)
        {
            this.height = value;
        }

        private void SetRotation(double value)
        {
            this.rotation = value;
        }
    }
}
