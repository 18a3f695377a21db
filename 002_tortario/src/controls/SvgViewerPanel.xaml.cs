/*
 * Renders outline text as a raster preview: each newline-separated line becomes one filled SVG
 * path, each ';'-separated part of a line becomes a closed subpath, and each comma-separated "X Y"
 * pair becomes a vertex. LoadFromPointsText runs the steps in a fixed order. It sets the 1200-unit
 * output size, then CalculatePointsBounds fills the shared bounds, scale and offset fields, and
 * only after that can GetSvgFromText map points through OffsetX and OffsetY. The SVG text is
 * parsed by the Svg library, drawn to a GDI+ bitmap and shown in svgImage as a frozen WPF
 * BitmapImage.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Svg;
using System.Windows.Interop;
using System.Diagnostics.Contracts;
using System.Globalization;
using Point = System.Windows.Point;


namespace tortario.controls
{
    /// <summary>
    /// Interaction logic for SvgViewerPanel.xaml
    /// </summary>
    public partial class SvgViewerPanel : UserControl
    {
        /// <summary>
        /// Side length of the square output, in SVG user units and pixels; set to 1200 before every
        /// non-empty load.
        /// </summary>
        float expectedSize;
        /// <summary>
        /// Multiplier from input units to output units, chosen so the larger side of the bounding
        /// box spans expectedSize.
        /// </summary>
        float scalingFactor;
        float totalHeight;
        float totalWidth;
        /// <summary>
        /// Offsets already multiplied by scalingFactor, added by OffsetX and OffsetY after each
        /// coordinate is scaled.
        /// </summary>
        float scaledOffsetX;
        float scaledOffsetY;
        /// <summary>
        /// Offsets in input units that move the box minimum to zero and center the shorter side.
        /// </summary>
        float boundingOffsetX;
        float boundingOffsetY;
        /// <summary>
        /// Last generated SVG; a load with empty text leaves it unchanged.
        /// </summary>
        string svgText;

        BitmapImage emptyImage;

        SvgDocument document;


        /// <summary>
        /// Bounding box of all parsed points, rebuilt by CalculatePointsBounds on each non-empty
        /// load.
        /// </summary>
        Point boxMin;
        Point boxMax;

        public string SvgText { get { return svgText; } }

        public SvgViewerPanel()
        {
            InitializeComponent();
        }

        private void LoadDefaults()
        {
            // A blank 16x16 bitmap, converted once so empty input can show a placeholder.
            Bitmap bitmap = new Bitmap(16, 16);
            emptyImage = ToBitmapImage(bitmap);
        }

        public void LoadFromPointsText(string pointsText)
        {
            if (string.IsNullOrEmpty(pointsText))
            {
                svgImage.Source = emptyImage;
            }
            else
            {
                expectedSize = 1200;
                // Must run before GetSvgFromText, because OffsetX, OffsetY and the stroke width
                // calculation read the scale and offsets it stores.
                CalculatePointsBounds(pointsText);

                svgText = GetSvgFromText(pointsText);
                if (!string.IsNullOrEmpty(svgText))
                {
                    Stream stream = GenerateStreamFromString(svgText);
                    document = SvgDocument.Open<SvgDocument>(stream);
                    // Draw rasterizes the parsed document into a GDI+ bitmap, which is then
                    // converted for WPF.
                    Bitmap bitmap = document.Draw();
                    BitmapImage bitmapImage = ToBitmapImage(bitmap); 
                    svgImage.Source = bitmapImage;
                }
            }
        }

        
        private string GetSvgFromText(string allShapesText)
        {
            string svgText = "";
            string shapePointsText = "";

            if (!string.IsNullOrEmpty(allShapesText))
            {
                // Each non-empty line becomes one path element; blank lines are dropped by
                // RemoveEmptyEntries.
                string[] textLines = allShapesText.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string shapesText in textLines)
                {
                    string shapeText = GetSvgPathText(shapesText);
                    if (!string.IsNullOrEmpty(shapeText))
                    {
                        shapePointsText = shapePointsText +  shapeText + "\n";
                    }
                }
                float scaledWidth = (float)(boxMax.X - boxMin.X) * scalingFactor;
                float scaledHeight = (float)(boxMax.Y - boxMin.Y) * scalingFactor;
                // Stroke is 0.5% of the larger scaled side. For any box with a positive side this
                // equals expectedSize, so the stroke is 1200 * 0.005 = 6 units.
                float strokeWidth = Math.Max(scaledWidth, scaledHeight) * 0.005f;

                float viewX = 0;
                float viewY = 0;

                string viewParamsText = " x = \"" + viewX.ToString() + "px\" y = \"" + viewY.ToString() + "px\""; 

                // The viewBox matches width and height, so one user unit is one pixel and
                // OffsetX/OffsetY results land directly inside the 1200 square.
                viewParamsText = viewParamsText + " viewBox = \"" + viewX.ToString() + " " + viewY.ToString() +  " ";
                viewParamsText = viewParamsText + expectedSize.ToString() + " " + expectedSize.ToString() + "\"";
                viewParamsText = viewParamsText + " width = \"" + expectedSize.ToString() + "\" height=\"" + expectedSize.ToString() + "\"";

                svgText = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?>";
                // Evenodd fill makes nested subpaths from one line's ';' parts render as holes;
                // the stroke width is written with the invariant culture so it always uses a
                // decimal point.
                svgText = svgText + "<svg xmlns =\"http://www.w3.org/2000/svg\" fill-rule=\"evenodd\"" + viewParamsText + " stroke-width=\"" + strokeWidth.ToString(CultureInfo.InvariantCulture) +  "\" >";
                svgText = svgText + "<g>";
                svgText = svgText + shapePointsText;
                svgText = svgText + "</g>";
                svgText = svgText + "</svg>";

            }
            return svgText;
        }

        private void CalculatePointsBounds(string allShapesText)
        {
            // Inverted extremes let the first point set both corners. If no point parses, the
            // differences below stay negative and the scale falls back to 1.
            boxMin = new Point(Single.MaxValue, Single.MaxValue);
            boxMax = new Point(Single.MinValue, Single.MinValue);

            if (!string.IsNullOrEmpty(allShapesText))
            {
                string[] textLines = allShapesText.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string shapesText in textLines)
                {
                    List<Point> points = GetShapePoints(shapesText);
                    foreach (Point p in points)
                    {
                        if (p.X < boxMin.X) { boxMin.X = p.X; }
                        if (p.Y < boxMin.Y) { boxMin.Y = p.Y; }
                        if (p.X > boxMax.X) { boxMax.X = p.X; }
                        if (p.Y > boxMax.Y) { boxMax.Y = p.Y; }
                    }
                }
            }

            totalWidth = (float)(boxMax.X - boxMin.X);
            totalHeight = (float)(boxMax.Y - boxMin.Y);

            boundingOffsetX = -(float)boxMin.X;
            boundingOffsetY = -(float)boxMin.Y;

            float maxTotalValue = Math.Max(totalWidth, totalHeight);
            // A zero extent, such as a single point, also gets a factor of 1 instead of a division
            // by zero.
            scalingFactor = maxTotalValue > 0 ? expectedSize / maxTotalValue : 1;

            // The shorter side is shifted by half the difference so the shape is centered.
            // Example: X 0..200 and Y 0..100 give a factor of 6 and a Y offset of 50, scaled to
            // 300, so Y spans 300..900 of 1200 after the flip in OffsetY.
            if (totalWidth > totalHeight)
            {
                float offsetYValue = (totalWidth - totalHeight) * 0.5f;
                boundingOffsetY = boundingOffsetY + offsetYValue;
            }
            else
            {
                float offsetXValue = (totalHeight - totalWidth) * 0.5f;
                boundingOffsetX = boundingOffsetX + offsetXValue;
            }

            scaledOffsetX = boundingOffsetX * scalingFactor;
            scaledOffsetY = boundingOffsetY * scalingFactor;

        }

        private string GetSvgPathText(string pointsText)
        {
            string shapeText = "";


            // Each ';'-separated part becomes its own subpath inside the same d attribute: it
            // starts with M and continues with L segments.
            string[] shapeParts = pointsText.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            shapeText = "<path d=\"";

            foreach (string text in shapeParts)
            {
                List<Point> points = GetShapePoints(text);
                string pathText = "";

                foreach (Point p in points)
                {
                    if (string.IsNullOrEmpty(pathText))
                    {
                        pathText = "M" + OffsetX((float)p.X).ToString(CultureInfo.InvariantCulture) + " " + OffsetY((float)p.Y).ToString(CultureInfo.InvariantCulture) + " ";
                    }
                    else
                    {
                        pathText = pathText + "L" + OffsetX((float)p.X).ToString(CultureInfo.InvariantCulture) + " " + OffsetY((float)p.Y).ToString(CultureInfo.InvariantCulture) + " ";
                    }
                }
                // The ring is closed by an explicit line back to its first point; a part with no
                // valid pairs adds nothing.
                if (points.Count > 0)
                {
                    Point firstPoint = points[0];
                    pathText = pathText + "L" + OffsetX((float)firstPoint.X).ToString(CultureInfo.InvariantCulture) + " " + OffsetY((float)firstPoint.Y).ToString(CultureInfo.InvariantCulture) + " ";
                }
                shapeText += pathText;
            }
            shapeText += "\" fill=\"#CCCCCC\" stroke=\"#222222\"/>";

            return shapeText; 

        }


        private float OffsetX(float value)
        {
            return value * scalingFactor + scaledOffsetX;
        }
        /// <summary>
        /// Y is flipped because the SVG Y axis points down, so the smallest input Y ends up lowest
        /// on screen.
        /// </summary>
        private float OffsetY(float value)
        {
            return expectedSize - (value * scalingFactor + scaledOffsetY);
        }

        private List<Point> GetShapePoints (string shapePointsText)
        {
            // 'S:' markers are removed anywhere in the text, not only as a prefix.
            string pointsText = shapePointsText.Trim().Replace("S:", "");
            List<Point> points = new List<Point>();

            string[] pointsParts = pointsText.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            foreach(string text in pointsParts)
            {
                string[] valueParts = text.Trim().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                // Tokens that are not exactly two values are skipped. A value that fails to parse
                // becomes 0, because TryParse outputs 0 on failure, and the pair is still added.
                if(valueParts.Length == 2)
                {
                    float.TryParse(valueParts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float X);
                    float.TryParse(valueParts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float Y);
                    points.Add(new Point(X, Y));
                }
            }

            return points; 
        }

        private Stream GenerateStreamFromString(string s)
        {
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            // Rewinding to 0 lets SvgDocument.Open read from the start. StreamWriter writes UTF-8,
            // which matches the encoding declared in the XML header.
            stream.Position = 0;
            return stream;
        }

        private BitmapImage ToBitmapImage(Bitmap bitmap)
        {
            using (var memory = new MemoryStream()){
                bitmap.Save(memory, ImageFormat.Png);
                memory.Position = 0;

                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                // OnLoad decodes the whole PNG during EndInit, so the image stays valid after the
                // using block disposes the stream; Freeze makes it immutable and usable from other
                // threads.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                bitmapImage.Freeze();

                return bitmapImage;
            }
        }

    }
}
