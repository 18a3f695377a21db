/*
 * A WPF user control that shows the current color on a button and, in a popup, lets the user
 * choose a new one in three ways: dragging in a saturation/value square and a hue bar, typing a
 * hex code, or clicking a fixed palette swatch. Every path ends in SetColor, which stores the
 * color and repaints the swatches and the hex text. Drags go through MoveHue or MoveColor, which
 * clamp the pointer, keep its position in fields and rebuild the color from HSV in RefreshColor.
 * Mouse-down on either area sets one of two drag flags and captures the mouse until EndMouseMove
 * clears them. ColorChanged reports live changes, and ColorSelected reports a committed choice on
 * mouse-up or a valid hex entry.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace tortario.controls
{
    /// <summary>
    /// Interaction logic for ColorPickerButton.xaml
    /// </summary>
    public partial class ColorPickerButton : UserControl
    {
        /// <summary>
        /// Signature shared by both events; the args carry the color involved.
        /// </summary>
        public delegate void ColorSelectedHandler(object sender, ColorSelectedEventArgs e);

        /// <summary>
        /// Raised on a committed choice: at every mouse-up handled by EndMouseMove, and after a hex
        /// value is applied with the update button.
        /// </summary>
        public event ColorSelectedHandler ColorSelected;
        /// <summary>
        /// Raised on each live change: every RefreshColor during a drag or selector move, a palette
        /// click, and cancel.
        /// </summary>
        public event ColorSelectedHandler ColorChanged;

        /// <summary>
        /// Size of the color selection point; MoveColor subtracts half of it so the point's centre,
        /// not its corner, sits on the chosen pixel.
        /// </summary>
        private const double COLOR_SELECTOR_SIZE = 8d;
        private const double HALF_COLOR_SELECTOR_SIZE = COLOR_SELECTOR_SIZE / 2d;

        private const double HUE_SELECTOR_SIZE = 8d;
        private const double HALF_HUE_SELECTOR_SIZE = HUE_SELECTOR_SIZE / 2d;

        /// <summary>
        /// Offset between the grids' origins and the rectangles inside them. Mouse positions taken
        /// relative to gridColor or gridHue have this subtracted to get rectangle coordinates, so a
        /// click at y=58 in gridHue becomes 50.
        /// </summary>
        private const double GRID_COLOR_MARGIN = 8d;
        private const double GRID_HUE_MARGIN = 8d;

        /// <summary>
        /// The current color shown by the control; editColor below holds the color captured when
        /// the popup opened, which cancel restores.
        /// </summary>
        private Color color;
        private Color editColor;

        private bool colorMouseMoveStarted = false;
        private bool hueMouseMoveStarted = false;
        /// <summary>
        /// Saturation (X) and inverted value (Y) as fractions 0..1 of rectangleColor, written by
        /// MoveColor and read by RefreshColor.
        /// </summary>
        private double colorIndexX = 0d;
        private double colorIndexY = 0d;
        /// <summary>
        /// Hue selector position in pixels, not a fraction; RefreshColor divides it to get degrees.
        /// </summary>
        private double huePosition = 0d;

        private LinearGradientBrush colorBrush;
        private LinearGradientBrush opacityBrush;

        public ColorPickerButton()
        {
            InitializeComponent();

            LoadDefaults();
        }

        /// <summary>
        /// Sets Wheat as the starting color without moving the selectors, so they stay where they
        /// are until SelectedColor is set or the user drags.
        /// </summary>
        private void LoadDefaults()
        {
            SetColor(Colors.Wheat);

            UpdateGradientBrushes();

            SetupPalette();

            this.colorMouseMoveStarted = false;
            this.hueMouseMoveStarted = false;
        }

        /// <summary>
        /// Rebuilds a horizontal white-to-hue brush and a vertical white-to-black brush from the
        /// CurrentColor resource, which must already hold a Color because unboxing a missing entry
        /// throws.
        /// </summary>
        private void UpdateGradientBrushes()
        {
            var hueColor = (Color)this.Resources["CurrentColor"];
            this.colorBrush = new LinearGradientBrush(Colors.White, hueColor, new Point(0, 0), new Point(1, 0));
            this.opacityBrush = new LinearGradientBrush(
                Colors.White,
                Colors.Black,
                  new Point(0, 0), new Point(0, 1));
        }

        /// <summary>
        /// Current color as "#RRGGBB"; alpha is dropped.
        /// </summary>
        public string SelectedColorHex
        {
            get { return GetSelectedColorHex(); }
        }

        public Color SelectedColor
        {
            get
            {
                return this.color;
            }
            // Setting moves both selectors, and the stored color is then recomputed from their HSV
            // positions. The value read back can therefore differ by rounding and is always
            // opaque. ColorChanged fires twice, once from the hue move and once from the color
            // move.
            set
            {
                SetSelectedColor(value);
            }
        }

        private void SetSelectedColor(Color value)
        {
            SetSelectorPositions(value);
        }

        /// <summary>
        /// Stores the color and pushes it to the button swatch, the hex text box and the popup
        /// swatch. It raises no event, so each caller decides which event to fire.
        /// </summary>
        private void SetColor(Color value)
        {
            this.color = value;

            gridColorSwatch.Background = new SolidColorBrush(color);

            tbColor.Text = GetHexColor(color);
            gridPopupColorSwatch.Background = new SolidColorBrush(color);
        }

        /// <summary>
        /// Maps HSV onto pixels: hue times rectangleHue's height, saturation across
        /// rectangleColor's width, and value upward from its bottom. For example, in a 200×200
        /// square, S=0.5 and V=0.75 give x=100 and y=200−150=50. MoveHue runs first, so its
        /// RefreshColor still uses the old colorIndexX/Y and produces an intermediate color that
        /// MoveColor then replaces.
        /// </summary>
        private void SetSelectorPositions(Color color)
        {
            // Convert color to HSV
            HsvColor hsvColor = ColorToHsv(color);

            // Get hue position
            double hue = hsvColor.H;
            double huePos = this.rectangleHue.Height * hue;
            MoveHue(huePos);

            // Get color position
            double saturation = hsvColor.S;
            double value = hsvColor.V;

            double maxX = this.rectangleColor.Width;
            double maxY = this.rectangleColor.Height;

            double xPos = maxX * saturation;
            double yPos = maxY - (maxY * value);

            MoveColor(xPos, yPos);
        }

        /// <summary>
        /// Hue comes from System.Drawing's GetHue in degrees and is scaled to 0..1; saturation is 1
        /// − min/max and value is max/255. For R=255, G=128, B=0: max is 255 and min is 0, so S=1,
        /// V=1, and the hue of about 30° becomes 0.084. The max==0 guard gives black S=0 instead of
        /// dividing by zero.
        /// </summary>
        private HsvColor ColorToHsv(Color inColor)
        {
            System.Drawing.Color col = System.Drawing.Color.FromArgb(inColor.A, inColor.R, inColor.G, inColor.B);

            int max = Math.Max(col.R, Math.Max(col.G, col.B));
            int min = Math.Min(col.R, Math.Min(col.G, col.B));

            double hue = col.GetHue();
            double saturation = (max == 0) ? 0 : 1d - (1d * (double)min / (double)max);
            double value = (double)max / 255d;

            return new HsvColor(hue / 360.0, saturation, value);
        }

        /// <summary>
        /// Captures the current color before toggling. If the popup opens, SetEditStartingColor
        /// overwrites it; if the popup closes, SetColor reapplies it, so closing through the button
        /// keeps the edited color.
        /// </summary>
        private void btnSelectColor_Click(object sender, RoutedEventArgs e)
        {
            // Show palette
            this.editColor = this.color;
            ToggleColorSelector();
        }

        private void ToggleColorSelector()
        {
            this.popupSelectColor.IsOpen = !this.popupSelectColor.IsOpen;
            if (this.popupSelectColor.IsOpen)
            {
                SetEditStartingColor();
            }
            else
            {
                SetColor(this.editColor);
            }
        }

        /// <summary>
        /// The null check skips raising when no handler is attached.
        /// </summary>
        private void RaiseColorSelected(Color color)
        {
            if (this.ColorSelected != null)
            {
                this.ColorSelected(this, new ColorSelectedEventArgs(color));
            }
        }

        private void RaiseColorChanged(Color color)
        {
            if (this.ColorChanged != null)
            {
                this.ColorChanged(this, new ColorSelectedEventArgs(color));
            }
        }

        private void btnPopupUpdateColor_Click(object sender, RoutedEventArgs e)
        {
            UpdateColor();
        }

        /// <summary>
        /// Trims the text and adds a missing '#', so "ff8800" becomes "#ff8800" (length 7) and is
        /// parsed; other lengths are ignored. On success it stores the color, raises ColorSelected
        /// and closes the popup, but does not move the selectors. Any parse failure is swallowed
        /// and leaves the color and popup unchanged.
        /// </summary>
        private void UpdateColor()
        {
            if (!string.IsNullOrEmpty(this.tbColor.Text))
            {
                string colorText = this.tbColor.Text.Trim();
                if (!colorText.StartsWith("#"))
                {
                    colorText = $"#" + colorText;
                }

                if (colorText.Length == 6 || colorText.Length == 7)
                {
                    try
                    {
                        SetColor((Color)ColorConverter.ConvertFromString(colorText));

                        RaiseColorSelected(this.color);

                        this.popupSelectColor.IsOpen = false;
                    }
                    catch (Exception) { }
                }
            }
        }

        private string GetSelectedColorHex()
        {
            return GetHexColor(this.SelectedColor);
        }

        /// <summary>
        /// Formats uppercase "#RRGGBB" from R, G and B only; R=255, G=8, B=0 gives "#FF0800".
        /// </summary>
        private string GetHexColor(Color c)
        {
            return $"#{c.R.ToString("X2")}{c.G.ToString("X2")}{c.B.ToString("X2")}";
        }

        /// <summary>
        /// Restores the color captured when the popup opened. SetSelectorPositions then recomputes
        /// this.color through RefreshColor, so the final stored value is the HSV round trip of
        /// editColor. ColorChanged fires from those moves before the explicit raise for editColor.
        /// </summary>
        private void btnPopupCancel_Click(object sender, RoutedEventArgs e)
        {
            this.popupSelectColor.IsOpen = false;
            SetColor(this.editColor);
            SetSelectorPositions(this.editColor);

            RaiseColorChanged(this.editColor);
        }

        private void tbColor_KeyUp(object sender, KeyEventArgs e)
        {
            UpdateColorText();
        }

        /// <summary>
        /// Round-trips through "#RRGGBB", so editColor keeps only RGB and parses as fully opaque.
        /// </summary>
        private void SetEditStartingColor()
        {
            string startColor = GetHexColor(this.color);
            this.editColor = (Color)ColorConverter.ConvertFromString(startColor);
        }

        /// <summary>
        /// Live preview on each key release: only the popup swatch changes, not this.color, and no
        /// event is raised. The text is parsed as typed, without trimming or adding '#'. Failures
        /// are swallowed and leave the previous preview.
        /// </summary>
        private void UpdateColorText()
        {
            if (!string.IsNullOrEmpty(this.tbColor.Text))
            {
                string colorText = this.tbColor.Text;
                if (colorText.Length == 6 || colorText.Length == 7)
                {
                    try
                    {
                        object colVal = ColorConverter.ConvertFromString(colorText);
                        Color c = (Color)colVal;

                        this.gridPopupColorSwatch.Background = new SolidColorBrush(c);
                    }
                    catch(Exception){}
                }
            }
        }

        /// <summary>
        /// Clamps the point into rectangleColor, stores it as fractions and recomputes the color
        /// before placing the selector. With width 200, x=250 clamps to 200, giving colorIndexX=1
        /// (full saturation); y=−10 clamps to 0, giving value 1.
        /// </summary>
        private void MoveColor(double xPosition, double yPosition)
        {
            double minX = 0;
            double minY = 0;
            double maxX = this.rectangleColor.Width;
            double maxY = this.rectangleColor.Height;

            xPosition = xPosition < minX ? minX : xPosition;
            xPosition = xPosition > maxX ? maxX : xPosition;

            yPosition = yPosition < minY ? minY : yPosition;
            yPosition = yPosition > maxY ? maxY : yPosition;

            this.colorIndexX = xPosition / maxX;
            this.colorIndexY = yPosition / maxY;

            RefreshColor();

            // Shifting by half the selector size centres the 8-pixel point on the chosen position.
            this.colorSelectionPoint.SetValue(Canvas.LeftProperty, xPosition - HALF_COLOR_SELECTOR_SIZE);
            this.colorSelectionPoint.SetValue(Canvas.TopProperty, yPosition - HALF_COLOR_SELECTOR_SIZE);
        }

        /// <summary>
        /// Sextant HSV-to-RGB conversion with hue in degrees and saturation and value in 0..1;
        /// alpha is always 255. hi picks the 60° sector and f the position inside it. For hue 30,
        /// S=1, V=1: hi=0, f=0.5, v=255, p=0, and t=128 (Convert.ToInt32 rounds 127.5 to even), so
        /// the result is (255,128,0). Hue 360 gives hi=6%6=0 and f=0, which is red again.
        /// </summary>
        private static Color ColorFromHsv(double hue, double saturation, double value)
        {
            int hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
            double f = hue / 60 - Math.Floor(hue / 60);

            value = value * 255;
            byte v = (byte)Convert.ToInt32(value);
            byte p = (byte)Convert.ToInt32(value * (1 - saturation));
            byte q = (byte)Convert.ToInt32(value * (1 - f * saturation));
            byte t = (byte)Convert.ToInt32(value * (1 - (1 - f) * saturation));

            if (hi == 0)
            {
                return Color.FromArgb(255, v, t, p);
            }
            else if (hi == 1)
            {
                return Color.FromArgb(255, q, v, p);
            }
            else if (hi == 2)
            {
                return Color.FromArgb(255, p, v, t);
            }
            else if (hi == 3)
            {
                return Color.FromArgb(255, p, q, v);
            }
            else if (hi == 4)
            {
                return Color.FromArgb(255, t, p, v);
            }
            else
            {
                return Color.FromArgb(255, v, p, q);
            }
        }

        /// <summary>
        /// Rebuilds the color from the stored selector positions. Hue in degrees is huePosition
        /// over rectangleColor's height (50 on a height of 200 gives 90°), saturation is
        /// colorIndexX, and value is 1 − colorIndexY so the top of the square is brightest. Every
        /// drag step ends here, storing the color and raising ColorChanged.
        /// </summary>
        private void RefreshColor()
        {
            double hue = 360 * (this.huePosition / this.rectangleColor.Height);
            double saturation = this.colorIndexX;
            double value = 1 - this.colorIndexY;

            var newColor = ColorFromHsv(hue, saturation, value);

            SetColor(newColor);

            RaiseColorChanged(newColor);
        }

        /// <summary>
        /// Replaces the CurrentColor resource with the hue's full-strength color, rebuilds the
        /// brushes from it and recomputes the selected color.
        /// </summary>
        private void SetCurrentHueColor(Color color)
        {
            this.Resources["CurrentColor"] = color;

            UpdateGradientBrushes();
            RefreshColor();
        }

        /// <summary>
        /// Returns the color a gradient shows at offset. An exact stop match is returned directly;
        /// SingleOrDefault throws if two stops share that offset. Otherwise left and right start at
        /// the outermost stops, the loop narrows them to the nearest stops below and above offset,
        /// and each scRGB channel is interpolated linearly. For stops at 0 (ScR 1) and 0.2 (ScR 0),
        /// offset 0.05 gives ScR = 0.05×(0−1)/0.2+1 = 0.75.
        /// </summary>
        private Color GetRelativeColor(GradientStopCollection gsc, double offset)
        {
            GradientStop gs = gsc.SingleOrDefault(f => f.Offset == offset);
            if (gs != null)
                return gs.Color;

            GradientStop left = gsc.Where(w => w.Offset == gsc.Min(m => m.Offset)).First();
            GradientStop right = gsc.Where(w => w.Offset == gsc.Max(m => m.Offset)).First();

            foreach (GradientStop cur in gsc)
            {
                if (cur.Offset < offset && cur.Offset > left.Offset)
                    left = cur;

                if (cur.Offset > offset && cur.Offset < right.Offset)
                    right = cur;
            }

            // Recalculate the relative offset and you'll have your relative color
            Color clr = new Color()
            {
                ScA = (float)(((offset - left.Offset) * (right.Color.ScA - left.Color.ScA)) / (right.Offset - left.Offset) + left.Color.ScA),
                ScR = (float)(((offset - left.Offset) * (right.Color.ScR - left.Color.ScR)) / (right.Offset - left.Offset) + left.Color.ScR),
                ScG = (float)(((offset - left.Offset) * (right.Color.ScG - left.Color.ScG)) / (right.Offset - left.Offset) + left.Color.ScG),
                ScB = (float)(((offset - left.Offset) * (right.Color.ScB - left.Color.ScB)) / (right.Offset - left.Offset) + left.Color.ScB)
            };

            return clr;
        }

        /// <summary>
        /// Clamps the pointer into the hue bar and stores the pixel position. It then reads
        /// HueBrush's color at the same fraction to refresh CurrentColor, which also recomputes the
        /// selected color, and finally places the bar.
        /// </summary>
        private void MoveHue(double yPosition)
        {
            double minY = 0;
            double maxY = this.rectangleHue.Height;

            yPosition = yPosition < minY ? minY : yPosition;
            yPosition = yPosition > maxY ? maxY : yPosition;

            this.huePosition = yPosition;

            double offset = yPosition / maxY;
            LinearGradientBrush hueBrush = (LinearGradientBrush)this.Resources["HueBrush"];
            Color hueClr = GetRelativeColor(hueBrush.GradientStops, offset);
            SetCurrentHueColor(hueClr);

            // Half the 8-pixel bar height, which centres the bar on the hue.
            hueSelectionBar.SetValue(Canvas.TopProperty, yPosition - HALF_HUE_SELECTOR_SIZE);
        }

        /// <summary>
        /// Converts from gridHue to bar coordinates by subtracting the margin, then marks a hue
        /// drag. Capturing the mouse on the control keeps MouseMove and MouseUp arriving even when
        /// the pointer leaves the bar.
        /// </summary>
        private void GridHue_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Point mousePosition = e.GetPosition(gridHue);
            MoveHue(mousePosition.Y - GRID_HUE_MARGIN);

            this.colorMouseMoveStarted = false;
            this.hueMouseMoveStarted = true;
            this.CaptureMouse();
        }

        /// <summary>
        /// Same pattern for the square; each handler sets one flag and clears the other, so only
        /// one drag is active at a time.
        /// </summary>
        private void GridColor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Point mousePosition = e.GetPosition(gridColor);
            MoveColor(mousePosition.X - GRID_COLOR_MARGIN, mousePosition.Y - GRID_COLOR_MARGIN);

            this.colorMouseMoveStarted = true;
            this.hueMouseMoveStarted = false;
            this.CaptureMouse();
        }

        /// <summary>
        /// Ends any drag and releases capture. ColorSelected is raised on every mouse-up handled
        /// here, even when no drag was in progress.
        /// </summary>
        private void EndMouseMove()
        {
            this.colorMouseMoveStarted = false;
            this.hueMouseMoveStarted = false;
            this.ReleaseMouseCapture();

            RaiseColorSelected(this.color);
        }

        private void PopupSelectColor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            EndMouseMove();
        }

        /// <summary>
        /// Routes moves to whichever area started the drag. MoveColor and MoveHue clamp the
        /// position, so dragging past an edge pins the selector there.
        /// </summary>
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.colorMouseMoveStarted)
            {
                Point mousePosition = e.GetPosition(gridColor);
                MoveColor(mousePosition.X - GRID_COLOR_MARGIN, mousePosition.Y - GRID_COLOR_MARGIN);
            }
            else if (this.hueMouseMoveStarted)
            {
                Point mousePosition = e.GetPosition(gridHue);
                MoveHue(mousePosition.Y - GRID_HUE_MARGIN);
            }
        }

        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            EndMouseMove();
        }

        /// <summary>
        /// Fills paletteHost with 81 swatches in the listed order: nine shades for each of eight
        /// hue groups, one white, seven grays and one black. Each group name becomes its buttons'
        /// tooltip.
        /// </summary>
        private void SetupPalette()
        {
            AddPaletteItem("Red", "#ffe3e3");
            AddPaletteItem("Red", "#ffc9c9");
            AddPaletteItem("Red", "#ffa8a8");
            AddPaletteItem("Red", "#ff8787");
            AddPaletteItem("Red", "#ff6b6b");
            AddPaletteItem("Red", "#fa5252");
            AddPaletteItem("Red", "#f03e3e");
            AddPaletteItem("Red", "#e03131");
            AddPaletteItem("Red", "#c92a2a");


            AddPaletteItem("Pink", "#ffdeeb");
            AddPaletteItem("Pink", "#fcc2d7");
            AddPaletteItem("Pink", "#faa2c1");
            AddPaletteItem("Pink", "#f783ac");
            AddPaletteItem("Pink", "#f06595");
            AddPaletteItem("Pink", "#e64980");
            AddPaletteItem("Pink", "#d6336c");
            AddPaletteItem("Pink", "#c2255c");
            AddPaletteItem("Pink", "#a61e4d");

            AddPaletteItem("Purple", "#f3d9fa");
            AddPaletteItem("Purple", "#eebefa");
            AddPaletteItem("Purple", "#e599f7");
            AddPaletteItem("Purple", "#da77f2");
            AddPaletteItem("Purple", "#cc5de8");
            AddPaletteItem("Purple", "#be4bdb");
            AddPaletteItem("Purple", "#ae3ec9");
            AddPaletteItem("Purple", "#9c36b5");
            AddPaletteItem("Purple", "#862e9c");

            AddPaletteItem("Blue", "#d0ebff");
            AddPaletteItem("Blue", "#a5d8ff");
            AddPaletteItem("Blue", "#74c0fc");
            AddPaletteItem("Blue", "#4dabf7");
            AddPaletteItem("Blue", "#339af0");
            AddPaletteItem("Blue", "#228be6");
            AddPaletteItem("Blue", "#1c7ed6");
            AddPaletteItem("Blue", "#1971c2");
            AddPaletteItem("Blue", "#1864ab");

            AddPaletteItem("Cyan", "#c5f6fa");
            AddPaletteItem("Cyan", "#99e9f2");
            AddPaletteItem("Cyan", "#66d9e8");
            AddPaletteItem("Cyan", "#3bc9db");
            AddPaletteItem("Cyan", "#22b8cf");
            AddPaletteItem("Cyan", "#15aabf");
            AddPaletteItem("Cyan", "#1098ad");
            AddPaletteItem("Cyan", "#0c8599");
            AddPaletteItem("Cyan", "#0b7285");

            AddPaletteItem("Green", "#d3f9d8");
            AddPaletteItem("Green", "#b2f2bb");
            AddPaletteItem("Green", "#8ce99a");
            AddPaletteItem("Green", "#69db7c");
            AddPaletteItem("Green", "#51cf66");
            AddPaletteItem("Green", "#40c057");
            AddPaletteItem("Green", "#37b24d");
            AddPaletteItem("Green", "#2f9e44");
            AddPaletteItem("Green", "#2b8a3e");

            AddPaletteItem("Yellow", "#fff3bf");
            AddPaletteItem("Yellow", "#ffec99");
            AddPaletteItem("Yellow", "#ffe066");
            AddPaletteItem("Yellow", "#ffd43b");
            AddPaletteItem("Yellow", "#fcc419");
            AddPaletteItem("Yellow", "#fab005");
            AddPaletteItem("Yellow", "#f59f00");
            AddPaletteItem("Yellow", "#f08c00");
            AddPaletteItem("Yellow", "#e67700");

            AddPaletteItem("Orange", "#ffe8cc");
            AddPaletteItem("Orange", "#ffd8a8");
            AddPaletteItem("Orange", "#ffc078");
            AddPaletteItem("Orange", "#ffa94d");
            AddPaletteItem("Orange", "#ff922b");
            AddPaletteItem("Orange", "#fd7e14");
            AddPaletteItem("Orange", "#f76707");
            AddPaletteItem("Orange", "#e8590c");
            AddPaletteItem("Orange", "#d9480f");

            AddPaletteItem("White", "#FFFFFF");

            AddPaletteItem("Gray", "#f1f3f5");
            AddPaletteItem("Gray", "#dee2e6");
            AddPaletteItem("Gray", "#ced4da");
            AddPaletteItem("Gray", "#adb5bd");
            AddPaletteItem("Gray", "#868e96");
            AddPaletteItem("Gray", "#495057");
            AddPaletteItem("Gray", "#343a40");

            AddPaletteItem("Black", "#000000");


        }

        /// <summary>
        /// Builds one 16×16 square button. The hex string is kept in Tag so the click handler can
        /// parse it later, and the ButtonStyleSquare style comes from the control's resources.
        /// </summary>
        private void AddPaletteItem(string name, string colorHex)
        {
            Button btn = new Button();

            btn.Width = 16;
            btn.Height = 16;
            btn.Margin = new Thickness(2, 2, 2, 2);
            btn.Tag = colorHex;
            btn.ToolTip = name;
            btn.BorderThickness = new Thickness(0);
            btn.Style = (Style)this.Resources["ButtonStyleSquare"];
            btn.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorHex));
            btn.Click += PaletteButton_Click;
            paletteHost.Children.Add(btn);
        }        

        /// <summary>
        /// Applies the swatch's Tag color and raises ColorChanged only; the popup stays open, the
        /// selectors do not move, and ColorSelected is not raised here.
        /// </summary>
        private void PaletteButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                object colVal = ColorConverter.ConvertFromString(((Button)sender).Tag.ToString());
                Color c = (Color)colVal;

                SetColor(c);
                RaiseColorChanged(c);
            }
        }
    }
}
