/*
 * Edits an angle that is stored in radians. The text box shows it in degrees by default, or in
 * radians, using FloatDisplayFormat. Reading Value or GetValueJson reparses the text box into the
 * field, so typed edits take effect on read; setting Value converts the stored radians back into
 * display text. SetValueText always treats its input as radians, whatever the display mode.
 * ValidateInput checks the displayed text rather than the converted value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace tortario.controls.editor
{
    /// <summary>
    /// Interaction logic for rotationvaluepanel.xaml
    /// </summary>
    public partial class RotationValuePanel : ValuePanel
    {
        public bool DisplayInDegrees { get; set; }
        public bool IsGreaterThanZero { get; set; }
        public string FloatDisplayFormat { get; set; }

        public float Value
        {
            get { return GetValue(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Holds radians; the text box holds the display form.
        /// </summary>
        private float value;

        public RotationValuePanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        public RotationValuePanel(string valueName) : base(valueName)
        {
            InitializeComponent();
            LoadDefaults();
            ValueNameChanged(valueName);
        }

        public RotationValuePanel(string valueName, float defaultValue) : base(valueName)
        {
            InitializeComponent();

            LoadDefaults();
            // Assigned after LoadDefaults so the first display already uses degrees and the
            // "0.000" format.
            Value = defaultValue;

            ValueNameChanged(valueName);
        }

        private void LoadDefaults()
        {
            DisplayInDegrees = true;
            FloatDisplayFormat = "0.000";
        }

        private float GetValue()
        {
            // Called only to refresh value from the text box; its string result is discarded.
            GetValueJson();
            return value;
        }

        private void SetValue(float value)
        {
            this.value = value;
            ApplyDisplayValue();
        }

        private void ApplyDisplayValue()
        {
            if (DisplayInDegrees)
            {
                // Example: a value of 1.5708 radians gives 90.0002 degrees, which shows as
                // "90.000" with the default format.
                textValue.Text = RadiansToDegrees(value).ToString(FloatDisplayFormat);
            }
            else
            {
                textValue.Text = value.ToString(FloatDisplayFormat);
            }
        }

        private float RadiansToDegrees(float radians)
        {
            return (float)((radians * 180.0) / Math.PI);
        }

        private float DegreesToRadians(float degrees)
        {
            return (float)((degrees * Math.PI) / 180);
        }

        public override string GetValueJson()
        {
            // The text is read in the unit that DisplayInDegrees currently names, so the flag must
            // match what is shown.
            value = ValueFromText(textValue.Text, DisplayInDegrees);
            // Invariant culture keeps the decimal point a dot in the JSON whatever the user's
            // locale.
            return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        private float ValueFromText(string valueText, bool inDegrees)
        {
            float retVal = 0;
            float displayedValue = 0;
            // If parsing fails, displayedValue stays 0, so unparsable text yields 0 radians.
            float.TryParse(valueText, out displayedValue);

            if (inDegrees)
            {
                retVal = DegreesToRadians(displayedValue);
            }
            else
            {
                retVal = displayedValue;
            }

            return retVal;
        }

        protected override void ValueNameChanged(string valueName)
        {
            textLabel.Text = valueName;
        }

        protected override void DisplayNameChanged(string displayName)
        {
            textLabel.Text = displayName;
        }

        public override void SetValueText(string text)
        {
            // The incoming text is always taken as radians. For example, "3.14159" shows as
            // "180.000" in degree mode.
            bool inDegrees = false;
            value = ValueFromText(text, inDegrees);

            ApplyDisplayValue();
        }

        public override bool ValidateInput()
        {
            float floatValue = -1;
            // Parses the displayed text. Degrees and radians share the same sign, so the
            // greater-than-zero rule holds in either unit.
            bool isValid = float.TryParse(textValue.Text, out floatValue);

            if (IsGreaterThanZero && isValid)
            {
                isValid = floatValue > 0;
            }

            if (isValid)
            {
                textValue.Background = backgroundBrush;
            }
            else
            {
                textValue.Background = errorBrush;
            }

            return isValid;
        }

        public override void SetHorizontalContentMargins(double left, double right)
        {
            textLabel.Margin = new Thickness(left, textLabel.Margin.Top, right, textLabel.Margin.Bottom);
            textValue.Margin = new Thickness(left, textValue.Margin.Top, right, textValue.Margin.Bottom);
        }
    }
}
