/*
 * A WPF user control for picking a color in three ways: a saturation/value square with a vertical
 * hue strip, a hex text box, and a grid of palette swatch buttons. Pressing the mouse on either
 * area moves its selector and captures the mouse. Later moves are routed by the drag flags, and
 * mouse up releases the capture and raises ColorSelected. Selector state is held as huePosition
 * plus colorIndexX/colorIndexY, and RefreshColor turns it into the current color through
 * ColorFromHsv and SetColor. Typing in the text box only previews the swatch; the update button
 * and palette clicks parse the text, commit it and raise the event.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace tortario.controls
{
    public partial class ColorPickerPanel : UserControl
    {
        /// <summary>
        /// The half sizes are subtracted from Canvas.Left/Top so that the centre of each selector,
        /// not its corner, sits on the picked point.
        /// </summary>
        private const double COLOR_SELECTOR_SIZE = 8;
        private const double HALF_COLOR_SELECTOR_SIZE = 4;
        private const double HUE_SELECTOR_SIZE = 8;
        private const double HALF_HUE_SELECTOR_SIZE = 4;
        /// <summary>
        /// The mouse handlers subtract these margins to turn grid coordinates into coordinates
        /// inside rectangleColor and rectangleHue.
        /// </summary>
        private const double GRID_COLOR_MARGIN = 8;
        private const double GRID_HUE_MARGIN = 8;

        // === Internal Members === //

        private Color color;
        /// <summary>
        /// Filled by SetEditStartingColor through a hex round trip, so its alpha is always 255.
        /// </summary>
        private Color editColor;

        /// <summary>
        /// At most one of these flags is true; the mouse-down handlers set one and clear the other,
        /// and EndMouseMove clears both.
        /// </summary>
        private bool colorMouseMoveStarted = false;
        private bool hueMouseMoveStarted = false;

        /// <summary>
        /// Fractions from 0 to 1 of the color selector's position across and down rectangleColor;
        /// MoveColor clamps them into that range.
        /// </summary>
        private double colorIndexX = 0;
        private double colorIndexY = 0;

        /// <summary>
        /// Stored in pixels, not as a fraction; RefreshColor scales it to degrees.
        /// </summary>
        private double huePosition = 0;

        /// <summary>
        /// Rebuilt by UpdateGradientBrushes each time the hue changes.
        /// </summary>
        private LinearGradientBrush colorBrush;
        private LinearGradientBrush opacityBrush;

        // === Public Properties === //

        public string SelectedColorHex
        {
            // Alpha is dropped, so the result is always "#RRGGBB".
            get { return GetSelectedColorHex(); }
        }

        public Color SelectedColor
        {
            get { return color; }
            // The setter only moves the selectors; the stored color is then recomputed from those
            // positions rather than copied from value.
            set { SetSelectedColor(value); }
        }


        // === Constructors === //

        public ColorPickerPanel()
        {
            // Must run first, because LoadDefaults uses named elements such as tbColor and
            // rectangleHue and the CurrentColor and HueBrush resources.
            this.InitializeComponent();

            this.LoadDefaults();
        }

        // === Methods === //
        private void LoadDefaults()
        {
            // SetColor fills the text box and swatch. SetSelectedColor then places both selectors,
            // which recomputes color from their positions.
            this.SetColor(Colors.Wheat);
            this.SetSelectedColor(Colors.Wheat);

            // Copies the current color into editColor.
            this.SetEditStartingColor();

            // SetSelectedColor has already rebuilt the brushes once through MoveHue and
            // SetCurrentHueColor; this call rebuilds them again from the same resource.
            this.UpdateGradientBrushes();

            this.SetupPalette();

            // Resets drag state, so the first MouseMove does nothing until a mouse-down handler
            // starts a drag.
            this.colorMouseMoveStarted = false;
            this.hueMouseMoveStarted = false;
        }

        private void UpdateGradientBrushes()
        {
            // The cast throws unless the CurrentColor resource holds a Color. SetCurrentHueColor
            // stores one there before each later call.
            Color currentColor = (Color)Resources["CurrentColor"];

            // Horizontal ramp from white to the pure hue, giving saturation. The second brush is a
            // vertical ramp from white to black, giving value.
            colorBrush = new LinearGradientBrush(Colors.White, currentColor, new Point(0, 0), new Point(1, 0));
            opacityBrush = new LinearGradientBrush(Colors.White, Colors.Black, new Point(0, 0), new Point(0, 1));
        }

        private void SetSelectedColor(Color value)
        {
            // Turns the color into HSV fractions and places both selectors. Through MoveColor and
            // RefreshColor this ends in SetColor, so text and swatch follow.
            this.SetSelectorPositions(value);
        }

        private void SetColor(Color value)
        {
            this.color = value;
            // Replaces the user's text with the normalized uppercase form, for example "#F5DEB3"
            // for Wheat.
            tbColor.Text = GetHexColor(color);
            gridPopupColorSwatch.Background = new SolidColorBrush(color);
        }

        private void SetSelectorPositions(Color color)
        {
            HsvColor hsv = ColorToHsv(color);

            double hueFraction = hsv.H;
            // The hue fraction is scaled to the strip height: hue 0.5 on a 200-unit strip puts the
            // bar at y = 100.
            double hueYPosition = rectangleHue.Height * hueFraction;
            this.MoveHue(hueYPosition);

            // Get color position
            double width = rectangleColor.Width;
            double height = rectangleColor.Height;

            double xPosition = width * hsv.S;
            // Value runs upward: V = 1 gives y = 0 at the top and V = 0 gives the full height at
            // the bottom.
            double yPositionSV = height - height * hsv.V;

            this.MoveColor(xPosition, yPositionSV);
        }

        private HsvColor ColorToHsv(Color inColor)
        {
            // Converted to System.Drawing.Color only to use its GetHue, which returns degrees from
            // 0 to 360.
            System.Drawing.Color color = System.Drawing.Color.FromArgb(inColor.A, inColor.R, inColor.G, inColor.B);

            int max = Math.Max(color.R, Math.Max(color.G, color.B));
            int min = Math.Min(color.R, Math.Min(color.G, color.B));

            double hue = color.GetHue();
            // Saturation is 1 - min/max, and 0 for black to avoid dividing by zero. Wheat
            // (245,222,179): S = 1 - 179/245 ≈ 0.27 and V = 245/255 ≈ 0.96.
            double saturation = (max == 0) ? 0 : 1 - (1d * min / max);
            double value = max / 255d;

            // Hue is returned as a 0–1 fraction so SetSelectorPositions can multiply it by the
            // strip height.
            return new HsvColor(hue / 360, saturation, value);
        }

        private void RaiseColorSelected(Color color)
        {
            // Does nothing when no handler is attached.
            this.ColorSelected?.Invoke(this, new ColorSelectedEventArgs(color));
        }

        private void btnPopupUpdateColor_Click(object sender, RoutedEventArgs e)
        {
            this.UpdateColor();
        }

        /// <summary>
        /// Commits the text box value: on success it sets color and raises ColorSelected, but it
        /// does not move the selectors.
        /// </summary>
        private void UpdateColor()
        {
            // get color from text field
            if (!string.IsNullOrEmpty(tbColor.Text))
            {
                string colorText = tbColor.Text.Trim();

                if (!colorText.StartsWith("#"))
                {
                    // A missing '#' is added, so "ff8800" becomes "#ff8800" (length 7) and passes
                    // the length check.
                    colorText = "#" + colorText;
                }

                if (colorText.Length == 6 || colorText.Length == 7)
                {
                    try
                    {
                        // Any text ColorConverter rejects throws here. The empty catch leaves
                        // color, text and swatch unchanged.
                        Color col = (Color)ColorConverter.ConvertFromString(colorText);

                        this.SetColor(col);
                        this.RaiseColorSelected(this.color);
                    }
                    catch (Exception) { }
                }
            }
        }


        private string GetSelectedColorHex()
        {
            return this.GetHexColor(this.SelectedColor);
        }

        private string GetHexColor(Color c)
        {
            return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }

        private void tbColor_KeyUp(object sender, KeyEventArgs e)
        {
            UpdateColorText();
        }

        /// <summary>
        /// Round-trips through the hex string, so any alpha in color is replaced by 255.
        /// </summary>
        private void SetEditStartingColor()
        {
            string hex = GetHexColor(color);
            editColor = (Color)ColorConverter.ConvertFromString(hex);
        }

        /// <summary>
        /// Runs on every key release and only previews a parsed color in the swatch. Unlike
        /// UpdateColor it neither trims nor adds '#', and it does not change color or raise an
        /// event.
        /// </summary>
        private void UpdateColorText()
        {
            // get color from text field
            if (!string.IsNullOrEmpty(tbColor.Text))
            {
                string colorText = tbColor.Text;

                if (colorText.Length == 6 || colorText.Length == 7)
                {
                    try
                    {
                        Color col = (Color)ColorConverter.ConvertFromString(colorText);

                        this.gridPopupColorSwatch.Background = new SolidColorBrush(col);
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Positions are clamped into rectangleColor before they are stored as fractions. A click
        /// 10 units left of the rectangle therefore picks saturation 0.
        /// </summary>
        private void MoveColor(double xPosition, double yPosition)
        {
            double minX = 0;
            double minY = 0;

            double maxX = rectangleColor.Width;
            double maxY = rectangleColor.Height;

            xPosition = xPosition < minX ? minX : xPosition;
            xPosition = xPosition > maxX ? maxX : xPosition;

            yPosition = yPosition < minY ? minY : yPosition;
            yPosition = yPosition > maxY ? maxY : yPosition;

            colorIndexX = xPosition / maxX;
            colorIndexY = yPosition / maxY;

            // Recomputes the color from the new fractions before the selector is drawn at its
            // clamped position.
            RefreshColor();

            colorSelectionPoint.SetValue(Canvas.LeftProperty, xPosition - HALF_COLOR_SELECTOR_SIZE);
            colorSelectionPoint.SetValue(Canvas.TopProperty, yPosition - HALF_COLOR_SELECTOR_SIZE);
        }

        /// <summary>
        /// Standard HSV-to-RGB conversion with hue in degrees and saturation and value from 0 to 1.
        /// Hue 90, S = V = 1 gives sector 1 and f = 0.5. Then p = 0 and q = t = 127.5, which
        /// Convert.ToInt32 rounds to even as 128, giving (128,255,0).
        /// </summary>
        private static Color ColorFromHsv(double hue, double saturation, double value)
        {
            // The % 6 folds hue 360 back into sector 0, so it gives the same red as hue 0.
            int h = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
            double f = hue / 60 - Math.Floor(hue / 60);

            value = value * 255;
            byte v = (byte)Convert.ToInt32(value);
            byte p = (byte)Convert.ToInt32(value * (1 - saturation));
            byte q = (byte)Convert.ToInt32(value * (1 - f * saturation));
            byte t = (byte)Convert.ToInt32(value * (1 - (1 - f) * saturation));

            if (h == 0)
                return Color.FromArgb(255, v, t, p);
            else if (h == 1)
                return Color.FromArgb(255, q, v, p);
            else if (h == 2)
                return Color.FromArgb(255, p, v, t);
            else if (h == 3)
                return Color.FromArgb(255, p, q, v);
            else if (h == 4)
                return Color.FromArgb(255, t, p, v);
            else
                return Color.FromArgb(255, v, p, q);
        }

        private void RefreshColor()
        {
            // Hue in degrees comes from huePosition divided by rectangleColor's height. Saturation
            // follows the x fraction, and value is inverted so the top row is brightest.
            double hue = (huePosition / rectangleColor.Height) * 360;
            double saturation = colorIndexX;
            double value = 1 - colorIndexY;

            Color color = ColorFromHsv(hue, saturation, value);
            this.SetColor(color);
        }

        private void SetCurrentHueColor(Color color)
        {
            // Replacing the resource is what the rest of the UI sees of the new hue; the gradient
            // brushes are then rebuilt from it.
            Resources["CurrentColor"] = color;

            this.UpdateGradientBrushes();

            this.RefreshColor();
        }

        /// <summary>
        /// Samples a gradient at offset by linear interpolation in scRGB between the nearest stops
        /// below and above it. An exact match returns that stop's color directly.
        /// </summary>
        private Color GetRelativeColor(GradientStopCollection gsc, double offset)
        {
            // SingleOrDefault throws if two stops share this offset, so the brush's offsets must
            // be unique.
            GradientStop gs = gsc.SingleOrDefault(f => f.Offset == offset);

            if (gs != null)
            {
                return gs.Color;
            }

            // Start and end begin at the extreme stops, and the loop narrows them to the closest
            // neighbours around offset.
            GradientStop gsStart = gsc.Where(w => w.Offset == gsc.Min(m => m.Offset)).First();
            GradientStop gsEnd = gsc.Where(w => w.Offset == gsc.Max(m => m.Offset)).First();

            foreach (GradientStop gst in gsc)
            {
                if (gst.Offset < offset)
                {
                    if (gst.Offset > gsStart.Offset)
                        gsStart = gst;
                }
                if (gst.Offset > offset)
                {
                    if (gst.Offset < gsEnd.Offset)
                        gsEnd = gst;
                }
            }

            // With stops at 0 and 0.5 and offset 0.25, each channel lands halfway between the two
            // stop colors.
            return new Color
            {
                ScA = (float)((offset - gsStart.Offset) * (gsEnd.Color.ScA - gsStart.Color.ScA) / (gsEnd.Offset - gsStart.Offset) + gsStart.Color.ScA),
                ScR = (float)((offset - gsStart.Offset) * (gsEnd.Color.ScR - gsStart.Color.ScR) / (gsEnd.Offset - gsStart.Offset) + gsStart.Color.ScR),
                ScG = (float)((offset - gsStart.Offset) * (gsEnd.Color.ScG - gsStart.Color.ScG) / (gsEnd.Offset - gsStart.Offset) + gsStart.Color.ScG),
                ScB = (float)((offset - gsStart.Offset) * (gsEnd.Color.ScB - gsStart.Color.ScB) / (gsEnd.Offset - gsStart.Offset) + gsStart.Color.ScB)
            };
        }

        /// <summary>
        /// Clamps the bar to the strip and samples HueBrush at the matching 0–1 fraction.
        /// SetCurrentHueColor then updates the resource and the brushes and recomputes the selected
        /// color.
        /// </summary>
        private void MoveHue(double yPosition)
        {
            double minY = 0;
            double maxY = rectangleHue.Height;

            yPosition = yPosition < minY ? minY : yPosition;
            yPosition = yPosition > maxY ? maxY : yPosition;

            huePosition = yPosition;
            double yP = (yPosition / maxY);

            LinearGradientBrush brush = (LinearGradientBrush)Resources["HueBrush"];

            Color color = this.GetRelativeColor(brush.GradientStops, yP);
            this.SetCurrentHueColor(color);

            hueSelectionBar.SetValue(Canvas.TopProperty, yPosition - HALF_HUE_SELECTOR_SIZE);
        }

        private void GridHue_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Point mousePos = e.GetPosition(gridHue);

            this.MoveHue(mousePos.Y - GRID_HUE_MARGIN);

            colorMouseMoveStarted = false;
            hueMouseMoveStarted = true;

            // Capturing on the whole control keeps MouseMove and MouseUp arriving while the
            // pointer is dragged outside the grids.
            this.CaptureMouse();
        }

        private void GridColor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Point mousePos = e.GetPosition(gridColor);

            this.MoveColor(mousePos.X - GRID_COLOR_MARGIN, mousePos.Y - GRID_COLOR_MARGIN);

            colorMouseMoveStarted = true;
            hueMouseMoveStarted = false;

            this.CaptureMouse();
        }

        /// <summary>
        /// Runs on every mouse up, so a plain click without a drag also raises ColorSelected.
        /// </summary>
        private void EndMouseMove()
        {
            colorMouseMoveStarted = false;
            hueMouseMoveStarted = false;

            this.ReleaseMouseCapture();
            this.RaiseColorSelected(color);
        }

        private void PopupSelectColor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            EndMouseMove();
        }

        /// <summary>
        /// Both branches go through the same clamping as a click, so dragging past an edge pins the
        /// selector there.
        /// </summary>
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (colorMouseMoveStarted)
            {
                Point mousePos = e.GetPosition(gridColor);

                this.MoveColor(mousePos.X - GRID_COLOR_MARGIN, mousePos.Y - GRID_COLOR_MARGIN);
            }
            else if (hueMouseMoveStarted)
            {
                Point mousePos = e.GetPosition(gridHue);

                this.MoveHue(mousePos.Y - GRID_HUE_MARGIN);
            }
        }

        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            EndMouseMove();
        }

        // === Palette === //
        private void SetupPalette()
        {
            this.AddPaletteItem("Red", "#ffe3e3");
            this.AddPaletteItem("Red", "#ffc9c9");
            this.AddPaletteItem("Red", "#ffa8a8");
            this.AddPaletteItem("Red", "#ff8787");
            this.AddPaletteItem("Red", "#ff6b6b");
            this.AddPaletteItem("Red", "#fa5252");
            this.AddPaletteItem("Red", "#f03e3e");
            this.AddPaletteItem("Red", "#e03131");
            this.AddPaletteItem("Red", "#c92a2a");
            this.AddPaletteItem("Pink", "#ffdeeb");
            this.AddPaletteItem("Pink", "#fcc2d7");
            this.AddPaletteItem("Pink", "#faa2c1");
            this.AddPaletteItem("Pink", "#f783ac");
            this.AddPaletteItem("Pink", "#f06595");
            this.AddPaletteItem("Pink", "#e64980");
            this.AddPaletteItem("Pink", "#d6336c");
            this.AddPaletteItem("Pink", "#c2255c");
            this.AddPaletteItem("Pink", "#a61e4d");
            this.AddPaletteItem("Purple", "#f3d9fa");
            this.AddPaletteItem("Purple", "#eebefa");
            this.AddPaletteItem("Purple", "#e599f7");
            this.AddPaletteItem("Purple", "#da77f2");
            this.AddPaletteItem("Purple", "#cc5de8");
            this.AddPaletteItem("Purple", "#be4bdb");
            this.AddPaletteItem("Purple", "#ae3ec9");
            this.AddPaletteItem("Purple", "#9c36b5");
            this.AddPaletteItem("Purple", "#862e9c");
            this.AddPaletteItem("Blue", "#d0ebff");
            this.AddPaletteItem("Blue", "#a5d8ff");
            this.AddPaletteItem("Blue", "#74c0fc");
            this.AddPaletteItem("Blue", "#4dabf7");
            this.AddPaletteItem("Blue", "#339af0");
            this.AddPaletteItem("Blue", "#228be6");
            this.AddPaletteItem("Blue", "#1c7ed6");
            this.AddPaletteItem("Blue", "#1971c2");
            this.AddPaletteItem("Blue", "#1864ab");
            this.AddPaletteItem("Cyan", "#c5f6fa");
            this.AddPaletteItem("Cyan", "#99e9f2");
            this.AddPaletteItem("Cyan", "#66d9e8");
            this.AddPaletteItem("Cyan", "#3bc9db");
            this.AddPaletteItem("Cyan", "#22b8cf");
            this.AddPaletteItem("Cyan", "#15aabf");
            this.AddPaletteItem("Cyan", "#1098ad");
            this.AddPaletteItem("Cyan", "#0c8599");
            this.AddPaletteItem("Cyan", "#0b7285");
            this.AddPaletteItem("Green", "#d3f9d8");
            this.AddPaletteItem("Green", "#b2f2bb");
            this.AddPaletteItem("Green", "#8ce99a");
            this.AddPaletteItem("Green", "#69db7c");
            this.AddPaletteItem("Green", "#51cf66");
            this.AddPaletteItem("Green", "#40c057");
            this.AddPaletteItem("Green", "#37b24d");
            this.AddPaletteItem("Green", "#2f9e44");
            this.AddPaletteItem("Green", "#2b8a3e");
            this.AddPaletteItem("Yellow", "#fff3bf");
            this.AddPaletteItem("Yellow", "#ffec99");
            this.AddPaletteItem("Yellow", "#ffe066");
            this.AddPaletteItem("Yellow", "#ffd43b");
            this.AddPaletteItem("Yellow", "#fcc419");
            this.AddPaletteItem("Yellow", "#fab005");
            this.AddPaletteItem("Yellow", "#f59f00");
            this.AddPaletteItem("Yellow", "#f08c00");
            this.AddPaletteItem("Yellow", "#e67700");
            this.AddPaletteItem("Orange", "#ffe8cc");
            this.AddPaletteItem("Orange", "#ffd8a8");
            this.AddPaletteItem("Orange", "#ffc078");
            this.AddPaletteItem("Orange", "#ffa94d");
            this.AddPaletteItem("Orange", "#ff922b");
            this.AddPaletteItem("Orange", "#fd7e14");
            this.AddPaletteItem("Orange", "#f76707");
            this.AddPaletteItem("Orange", "#e8590c");
            this.AddPaletteItem("Orange", "#d9480f");
            this.AddPaletteItem("White", "#FFFFFF");
            this.AddPaletteItem("Gray", "#f1f3f5");
            this.AddPaletteItem("Gray", "#dee2e6");
            this.AddPaletteItem("Gray", "#ced4da");
            this.AddPaletteItem("Gray", "#adb5bd");
            this.AddPaletteItem("Gray", "#868e96");
            this.AddPaletteItem("Gray", "#495057");
            this.AddPaletteItem("Gray", "#343a40");
            this.AddPaletteItem("Black", "#000000");
        }

        private void AddPaletteItem(string name, string colorHex)
        {
            Button btn = new Button();
            btn.Width = 16;
            btn.Height = 16;
            btn.Margin = new Thickness(2, 2, 2, 2);
            // The hex string is kept in Tag so the click handler can feed it back through the text
            // box.
            btn.Tag = colorHex;
            btn.ToolTip = name;
            btn.BorderThickness = new Thickness(0.0);
            btn.Style = (Style)Resources["ButtonStyleSquare"];
            btn.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorHex));
            btn.Click += new RoutedEventHandler(PaletteButton_Click);

            this.paletteHost.Children.Add(btn);
        }

        private void PaletteButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                // Goes through the same text path as typed input, so a palette click sets the
                // color and raises ColorSelected, but it leaves the selectors where they were.
                string colorHex = ((Button)sender).Tag.ToString();

                this.tbColor.Text = colorHex;
                this.UpdateColor();
            }
        }

        // Events

        /// <summary>  
        /// Delegate for handling color selected events.  
        /// </summary>  
        public delegate void ColorSelectedHandler(object sender, ColorSelectedEventArgs e);

        /// <summary>
        /// Raised by UpdateColor after a successful parse and by EndMouseMove on mouse up.
        /// </summary>
        public event ColorSelectedHandler ColorSelected;
    }

    /// <summary>
    /// Carries the chosen color to ColorSelected handlers; read it with GetColor.
    /// </summary>
    public class ColorSelectedEventArgs : EventArgs
    {
        private Color color;

        public ColorSelectedEventArgs(Color color)
        {
            this.color = color;
        }

        public Color GetColor()
        {
            return this.color;
        }
    }
}
