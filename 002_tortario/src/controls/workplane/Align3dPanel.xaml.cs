/*
 * Builds a fixed grid of alignment buttons, one row each for the X, Y and Z axes, and turns a
 * click into an Align3dModeSelected event that carries a lowercase axis letter and the chosen
 * Align3dMode. LoadDefaults runs once from the constructor. It adds a text label and then four
 * image buttons per row into panelButtonsHost, records each button under one string key in several
 * dictionaries, and finally sizes the control from the button count. The shared click handler
 * reads the key back from the button's Tag and uses those dictionaries to recover the axis and the
 * mode.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;

namespace tortario.controls.workplane
{
    /// <summary>
    /// Interaction logic for Align3dPanel.xaml
    /// </summary>
    public partial class Align3dPanel : UserControl
    {
        /// <summary>
        /// Subscribers receive this panel as sender; the event args pair an axis letter ("x", "y"
        /// or "z") with the selected mode.
        /// </summary>
        public delegate void Align3dModeSelectedHandler(object sender, Align3dModeEventArgs e);
        public event Align3dModeSelectedHandler Align3dModeSelected;

        private const double DEFAULT_BUTTON_HEIGHT = 32d; 
        private const double DEFAULT_BUTTON_WIDTH = 32d; 
        private const double DEFAULT_IMAGE_SIZE = 24d;

        /// <summary>
        /// Number of cells per row used by both size calculations; set to 5 in LoadDefaults, which
        /// fits a label plus four buttons.
        /// </summary>
        private int columnNumber;
        /// <summary>
        /// Counts image buttons only; labels added by AddCellLabel are not included, so the height
        /// formula sees 12 cells rather than 15.
        /// </summary>
        private int buttonCount;
 
        /// <summary>
        /// All four dictionaries use the same key from GetButtonKey, so a key present in one is
        /// expected in the others; buttonImagePaths keeps the bare file name, not the combined
        /// path.
        /// </summary>
        private Dictionary<string, string> buttonImagePaths;
        private Dictionary<string, Button> buttons;
        private Dictionary<string, string> groupLookup;
        private Dictionary<string, Align3dMode> alignLookup;

        public Align3dPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            buttonCount = 0;
            columnNumber = 5;

            buttonImagePaths = new Dictionary<string, string>();
            buttons = new Dictionary<string, Button>();
            alignLookup  = new Dictionary<string, Align3dMode>();
            groupLookup  = new Dictionary<string, string>();

            // Calls are made in visual order: for each axis, a label cell followed by the Min,
            // Center, Max and Connect buttons.
            AddCellLabel("X");
            AddButtonImage(Align3dMode.Min, "Align X", "ic_horizontal_align_left_white_24dp.png");
            AddButtonImage(Align3dMode.Center, "Align X", "ic_horizontal_align_center_white_24dp.png");
            AddButtonImage(Align3dMode.Max, "Align X", "ic_horizontal_align_right_white_24dp.png");
            AddButtonImage(Align3dMode.Connect, "Align X", "2d-connect-white-24x24.png");

            // second row
            AddCellLabel("Y");
            AddButtonImage(Align3dMode.Min, "Align Y", "ic_horizontal_align_left_white_24dp.png");
            AddButtonImage(Align3dMode.Center, "Align Y", "ic_horizontal_align_center_white_24dp.png");
            AddButtonImage(Align3dMode.Max, "Align Y", "ic_horizontal_align_right_white_24dp.png");
            AddButtonImage(Align3dMode.Connect, "Align Y", "2d-connect-white-24x24.png");

            // third row
            AddCellLabel("Z");
            AddButtonImage(Align3dMode.Min, "Align Z", "ic_horizontal_align_left_white_24dp.png");
            AddButtonImage(Align3dMode.Center, "Align Z", "ic_horizontal_align_center_white_24dp.png");
            AddButtonImage(Align3dMode.Max, "Align Z", "ic_horizontal_align_right_white_24dp.png");
            AddButtonImage(Align3dMode.Connect, "Align Z", "2d-connect-white-24x24.png");
            
            // Sizing must come after every button is added, because CalculateHeight reads
            // buttonCount.
            CalculateHeight();
            CalculateWidth();
        }

        /// <summary>
        /// Lowercases both parts, e.g. Min in group "Align X" gives "align x_min"; two buttons with
        /// the same mode and group would share a key and make Dictionary.Add in AddButtonImage
        /// throw.
        /// </summary>
        private string GetButtonKey(Align3dMode mode, string groupName)
        {
            return groupName.ToLower() + "_" + mode.ToString().ToLower();
        }

        /// <summary>
        /// Wraps the label in a grid the size of a button so it fills one cell beside the buttons;
        /// it gets no key and no click handler, and it does not change buttonCount.
        /// </summary>
        private void AddCellLabel(string text)
        {
            Label labelText = new Label();
            labelText.Foreground = Brushes.White;
            labelText.Content    = text;
            labelText.Width      = DEFAULT_BUTTON_WIDTH;
            labelText.Height     = DEFAULT_BUTTON_HEIGHT;
            labelText.HorizontalContentAlignment = HorizontalAlignment.Center;
            labelText.VerticalContentAlignment   = VerticalAlignment.Center;

            Grid container   = new Grid();
            container.Width  = DEFAULT_BUTTON_WIDTH;
            container.Height = DEFAULT_BUTTON_HEIGHT;
            container.Children.Add(labelText);

            panelButtonsHost.Children.Add(container);
        }

        private void AddButtonImage(Align3dMode mode, string groupName, string imageName)
        {
            // Each image is loaded as an absolute file URI from an "images" folder under the
            // application's base directory.
            string path = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images"), imageName);
            string reference = GetButtonKey(mode, groupName);

            buttonImagePaths.Add(reference, imageName);

            Button btn       = new Button();
            Image image      = new Image();
            BitmapImage bmi  = new BitmapImage(new Uri(path));

            image.Width = DEFAULT_IMAGE_SIZE;
            image.Height = DEFAULT_IMAGE_SIZE;
            image.Source = bmi;

            btn.Width      = DEFAULT_BUTTON_WIDTH;
            btn.Height     = DEFAULT_BUTTON_HEIGHT;
            btn.Content    = image;
            btn.Padding    = new Thickness(0);
            btn.Margin     = new Thickness(2, 2, 2, 2);
            // The Tag carries the key so the single click handler can tell buttons apart; the
            // tooltip shows that same lowercased key text.
            btn.Tag        = reference;
            btn.ToolTip    = reference;
            btn.Click     += btnAlignMode_Click;

            buttons.Add(reference, btn);
            panelButtonsHost.Children.Add(btn);
 
            // The mode and the original, unlowered group name are stored under the key; the click
            // handler needs both lookups to succeed before it raises anything.
            alignLookup.Add(reference, mode);
            groupLookup.Add(reference, groupName);

            buttonCount++;
        }

        private void btnAlignMode_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                // The Tag holds the key string set in AddButtonImage, which the dictionaries map
                // back to group and mode.
                string reference = ((Button)sender).Tag.ToString();

                if (alignLookup.ContainsKey(reference) && groupLookup.ContainsKey(reference))
                {
                    string groupName = groupLookup[reference];
                    Align3dMode alignMode = alignLookup[reference];

                    // Group names are compared exactly, with their original casing, and turned
                    // into the lowercase axis letter sent to subscribers; a group matching none of
                    // the three raises nothing.
                    if (groupName == "Align X")
                    {
                        RaiseAlignModeSelected("x", alignMode);
                        return;
                    }

                    if (groupName == "Align Y")
                    {
                        RaiseAlignModeSelected("y", alignMode);
                        return;
                    }

                    if (groupName == "Align Z")
                    {
                        RaiseAlignModeSelected("z", alignMode);
                    }
                }
            }
        }

        private void RaiseAlignModeSelected(string axis, Align3dMode align)
        {
            Align3dModeEventArgs args = new Align3dModeEventArgs(axis, align);
            // With no handler attached, the null-conditional invoke does nothing.
            Align3dModeSelected?.Invoke(this, args);
        }

        private void CalculateHeight()
        {
            // Rows are buttonCount divided by columnNumber, rounded up: 12 buttons over 5 columns
            // gives 3 rows, so the height is 3 × (32 + 4) + 8 = 116.
            int rowCount        = (int)Math.Ceiling((double)buttonCount / (double)columnNumber);
            int panelHeightPad   = 8;
            int rowMargin        = 4;
            this.Height          = (rowCount * (DEFAULT_BUTTON_HEIGHT + rowMargin)) + panelHeightPad;
        }

        private void CalculateWidth()
        {
            int panelWidthPadding      = 6;
            int columnMargin           = 4;
            // Each column takes the 32 button width plus 4, matching the 2-pixel margin on each
            // side; 5 columns give 5 × 36 + 6 = 186.
            this.Width = (columnNumber * (DEFAULT_BUTTON_WIDTH + columnMargin)) + panelWidthPadding;
        }
    }
}
