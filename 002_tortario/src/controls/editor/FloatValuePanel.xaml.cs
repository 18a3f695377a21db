/*
 * A labelled text field for a float. It is shown with a fixed five-decimal format and written to
 * JSON as a plain invariant-culture number. The value field is refreshed from the text whenever it
 * is read, and unparsable text reads as 0.
 */
using System.Windows;
using System.Windows.Controls;

namespace tortario.controls.editor {
    public partial class FloatValuePanel : ValuePanel {
        private float value;
        /// <summary>
        /// When true, validation also rejects zero and negative numbers.
        /// </summary>
        public bool IsGreaterThanZero { get; set; }
        public string FloatDisplayFormat { get; set; }

        public float Value {
            get { return GetValue(); }
            set { SetValue(value); }
        }

        public FloatValuePanel() {
            InitializeComponent();
            LoadDefaults();
        }

        public FloatValuePanel(string valueName)
            : base(valueName) {
            InitializeComponent();
            LoadDefaults();
            ValueNameChanged(valueName);
        }

        public FloatValuePanel(string valueName, float defaultValue)
            : base(valueName) {
            InitializeComponent();
            // Defaults load before Value is set so the display format exists when the text is
            // written.
            LoadDefaults();
            Value = defaultValue;
            ValueNameChanged(valueName);
        }

        private void LoadDefaults() {
            FloatDisplayFormat = "0.00000";
        }

        private void SetValue(float value) {
            this.value = value;
            textValue.Text = this.value.ToString(FloatDisplayFormat);
        }

        private float GetValue() {
            // Called only for its side effect of reparsing the text into value.
            GetValueJson();
            return value;
        }
        
        public override string GetValueJson() {
            value = ValueFromText(textValue.Text);
            // Written with the invariant culture and no format, so the JSON can hold an exponent
            // form, such as "1E-06" for 0.000001.
            return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        private float ValueFromText(string valueText) {
            float parsedValue = 0;
            // TryParse uses the current culture and leaves parsedValue at 0 on failure, so "abc"
            // yields 0.
            float.TryParse(valueText, out parsedValue);
            return parsedValue;
        }

        protected override void ValueNameChanged(string valueName) {
            textLabel.Text = valueName;
        }

        protected override void DisplayNameChanged(string displayName) {
            textLabel.Text = displayName;
        }

        public override void SetValueText(string text) {
            this.value = ValueFromText(text);
            // The text is reformatted, so "2.5" shows as 2.50000 in a culture that uses a period
            // as the decimal separator.
            textValue.Text = this.value.ToString(FloatDisplayFormat);
        }

        public override bool ValidateInput() {
            float floatValue = -1;
            bool isValid = float.TryParse(textValue.Text, out floatValue);
            // Example: "-1" parses but fails when IsGreaterThanZero is set; "abc" fails either
            // way.
            if (IsGreaterThanZero && isValid) {
                isValid = floatValue > 0;
            }
            if (isValid) {
                textValue.Background = backgroundBrush;
            } else {
                textValue.Background = errorBrush;
            }
            return isValid;
        }

        public override void SetHorizontalContentMargins(double left, double right) {
            // Only the left and right margins change; top and bottom are kept.
            textLabel.Margin = new Thickness(left, textLabel.Margin.Top, right, textLabel.Margin.Bottom);
            textValue.Margin = new Thickness(left, textValue.Margin.Top, right, textValue.Margin.Bottom);
        }
    }
}
