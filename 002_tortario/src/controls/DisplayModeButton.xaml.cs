/*
 * Provides a button with a popup for choosing how something is displayed (solid, wireframe, solid
 * with wireframe, or solid with edges) and for adjusting wireframe scale and shading brightness
 * with two sliders. The selected mode, scale and brightness live in private fields that the public
 * properties, the radio-button clicks and the slider handlers all update. Every event sends a
 * DisplayModeEventArgs holding all three current values, so a listener always gets the full
 * settings. Mode changes made through the DisplayMode property are kept from raising
 * DisplayModeSelected, while a user's radio-button click does raise it.
 */
namespace tortario.controls {
    using tortario.controls.editor;
    using System.Windows;
    using System.Windows.Controls;

    public partial class DisplayModeButton : UserControl {
        /// <summary>
        /// All three delegates share one signature, so any listener receives mode, wireframe scale
        /// and brightness together whichever value changed.
        /// </summary>
        public delegate void DisplayModeSelectedHandler(object sender, DisplayModeEventArgs e);
        public delegate void DisplayModeWireframeScaleHandler(object sender, DisplayModeEventArgs e);
        public delegate void DisplayModeBrightnessHandler(object sender, DisplayModeEventArgs e);

        /// <summary>
        /// This is true only while SetDisplayMode runs, and during that time
        /// RaiseDisplayModeSelected does nothing.
        /// </summary>
        private bool suppressEvents;
        /// <summary>
        /// LoadDefaults never sets this field, so it stays 0 until the slider or the Brightness
        /// setter changes it.
        /// </summary>
        private float brightness;
        private float wireframeScale;
        private DisplayMode mode;
        public float Brightness {
            get {
                return this.brightness;
            }
            set {
                this.SetBrightness(value);
            }
        }
        public float WireframeScale {
            get {
                return this.wireframeScale;
            }
            set {
                this.SetWireframeScale(value);
            }
        }
        /// <summary>
        /// Code that sets this property gets no DisplayModeSelected event back for its own change,
        /// unlike a user clicking a radio button.
        /// </summary>
        public DisplayMode DisplayMode {
            get {
                return this.mode;
            }
            set {
                this.SetDisplayMode(value);
            }
        }
        //
        // Summary:
        //     Invoked when a new DisplayMode has been selected.
        public event DisplayModeSelectedHandler DisplayModeSelected;
        public event DisplayModeBrightnessHandler BrightnessChanged;
        public event DisplayModeWireframeScaleHandler WireframeScaleChanged;
        //
        // Summary:
        //     Initializes a new DisplayModeButton.
        public DisplayModeButton() {
            InitializeComponent();
            LoadDefaults();
        }

        /// <summary>
        /// Only the mode field is set to Solid here, because ApplyMode is not called. Brightness is
        /// bounded to 0–1, and the wireframe slider keeps whatever range it already has.
        /// </summary>
        private void LoadDefaults() {
            this.suppressEvents = false;
            this.mode = DisplayMode.Solid;
            sliderWireframeScale.ValueName = "Wireframe Scale";
            sliderWireframeScale.ValueChanged += sliderWireframeScale_ValueChanged;
            sliderBrightness.ValueName = "Shading Brightness";
            sliderBrightness.MinValue = 0;
            sliderBrightness.MaxValue = 1;
            sliderBrightness.ValueChanged += sliderBrightness_ValueChanged;
            this.SetWireframeScale(1);
        }

        /// <summary>
        /// The field is updated before the event is raised, so the event args and any later read of
        /// Brightness agree.
        /// </summary>
        private void sliderBrightness_ValueChanged(object sender, FloatValueEventArgs e) {
            this.brightness = e.GetValue();
            this.RaiseBrightnessChanged(this.brightness);
        }

        private void sliderWireframeScale_ValueChanged(object sender, FloatValueEventArgs e) {
            this.wireframeScale = e.GetValue();
            this.RaiseWireframeScaleChanged(this.wireframeScale);
        }

        /// <summary>
        /// The field is written first and then the slider. This method raises nothing itself, so
        /// any change event can only come from the slider's ValueChanged handler.
        /// </summary>
        private void SetWireframeScale(float value) {
            this.wireframeScale = value;
            this.sliderWireframeScale.Value = this.wireframeScale;
        }

        private void SetBrightness(float value) {
            this.brightness = value;
            this.sliderBrightness.Value = this.brightness;
        }

        private void btnPopupClose_Click(object sender, RoutedEventArgs e) {
            this.popupSelectDisplayMode.IsOpen = false;
        }

        private void btnSelectDisplayMode_Click(object sender, RoutedEventArgs e) {
            this.ToggleDisplaySelector();
        }

        /// <summary>
        /// A value outside these four cases leaves every radio button as it was.
        /// </summary>
        private void ApplyMode(DisplayMode mode) {
            switch (mode) {
                case DisplayMode.Solid:
                    this.rbModeSolid.IsChecked = true;
                    break;
                case DisplayMode.Wireframe:
                    this.rbModeWireframe.IsChecked = true;
                    break;
                case DisplayMode.SolidWireframe:
                    this.rbModeSolidWireframe.IsChecked = true;
                    break;
                case DisplayMode.SolidEdge:
                    this.rbModeSolidEdge.IsChecked = true;
                    break;
            }
        }

        private void ToggleDisplaySelector() {
            this.popupSelectDisplayMode.IsOpen = !this.popupSelectDisplayMode.IsOpen;
        }

        /// <summary>
        /// The flag is set before ApplyMode and cleared after it, so a DisplayModeSelected raise
        /// during the update is skipped.
        /// </summary>
        private void SetDisplayMode(DisplayMode value) {
            this.suppressEvents = true;
            this.mode = value;
            this.ApplyMode(this.mode);
            this.suppressEvents = false;
        }

        /// <summary>
        /// This sets no suppression flag, because every caller is a click handler that raises
        /// DisplayModeSelected right after it.
        /// </summary>
        private void SetMode(DisplayMode value) {
            this.mode = value;
            this.ApplyMode(this.mode);
        }

        private void rbModeSolid_Click(object sender, RoutedEventArgs e) {
            this.SetMode(DisplayMode.Solid);
            this.RaiseDisplayModeSelected(this.mode);
        }

        private void rbModeWireframe_Click(object sender, RoutedEventArgs e) {
            this.SetMode(DisplayMode.Wireframe);
            this.RaiseDisplayModeSelected(this.mode);
        }

        private void rbModeSolidWireframe_Click(object sender, RoutedEventArgs e) {
            this.SetMode(DisplayMode.SolidWireframe);
            this.RaiseDisplayModeSelected(this.mode);
        }

        /// <summary>
        /// For example, while SetDisplayMode(Wireframe) runs, a call here with Wireframe is
        /// dropped. After the flag is cleared, a click on rbModeSolid raises DisplayModeSelected
        /// with Solid and the current scale and brightness.
        /// </summary>
        private void RaiseDisplayModeSelected(DisplayMode mode) {
            if(!this.suppressEvents) {
                this.DisplayModeSelected?.Invoke(this, new DisplayModeEventArgs(mode, this.wireframeScale, this.brightness));
            }
        }

        /// <summary>
        /// Unlike the mode event, the two slider events never check suppressEvents. The changed
        /// value comes from the argument and the others come from the fields.
        /// </summary>
        private void RaiseWireframeScaleChanged(float wireframeScale) {
            this.WireframeScaleChanged?.Invoke(this, new DisplayModeEventArgs(this.mode, wireframeScale, this.brightness));
        }

        private void RaiseBrightnessChanged(float brightness) {
            this.BrightnessChanged?.Invoke(this, new DisplayModeEventArgs(this.mode, this.wireframeScale, brightness));
        }

        private void rbModeSolidEdge_Click(object sender, RoutedEventArgs e) {
            this.SetMode(DisplayMode.SolidEdge);
            this.RaiseDisplayModeSelected(this.mode);
        }
    }
}
