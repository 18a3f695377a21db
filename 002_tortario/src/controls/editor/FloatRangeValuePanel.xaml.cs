/*
 * Edits a start and end float in two text boxes beside a label, and converts them to and from a
 * JSON object with start_value and end_value fields. The text boxes hold the live state. Reading
 * StartValue, EndValue or GetValueJson first reparses both boxes into the cached fields, so typed
 * edits are picked up. The setters and SetValueText work the other way: they update the fields and
 * reformat the boxes with FloatDisplayFormat. ValidateInput colours each box by whether it parses
 * and, if IsGreaterThanZero is set, whether it is positive.
 */
using System;
using System.Globalization;

using System.Windows;
using System.Windows.Controls;

using Newtonsoft.Json.Linq;

using NLog;

namespace tortario.controls.editor
{
    public partial class FloatRangeValuePanel : ValuePanel
    {
        /// <summary>
        /// When true, validation also rejects zero and negative numbers in either box.
        /// </summary>
        public bool IsGreaterThanZero { get; set; }
        /// <summary>
        /// Used only when writing numbers back into the text boxes; the JSON output ignores it.
        /// </summary>
        public string FloatDisplayFormat { get; set; }

        public float StartValue
        {
            get
            {
                return GetStartValue();
            }
            set
            {
                SetStartValue(value);
            }
        }

        public float EndValue
        {
            get
            {
                return GetEndValue();
            }
            set
            {
                SetEndValue(value);
            }
        }

        private float startValue;
        private float endValue;
        private string value;

        public FloatRangeValuePanel() : base()
        {
            InitializeComponent();
        }
        public FloatRangeValuePanel(string valueName) : base(valueName)
        {
            InitializeComponent();
            ValueNameChanged(valueName);
        }
        public FloatRangeValuePanel(string valueName, float defaultMinValue, float defaultMaxValue) : base(valueName)
        {
            InitializeComponent();
            // Each setter writes into its text box at once, so InitializeComponent must already
            // have created the boxes.
            SetStartValue(defaultMinValue);
            SetEndValue(defaultMaxValue);
            ValueNameChanged(valueName);
        }

        private void LoadDefaults()
        {
            FloatDisplayFormat = "0.00000";
        }

        private void SetStartValue(float value)
        {
            startValue = value;
            textStartValue.Text = startValue.ToString(FloatDisplayFormat);
        }
        private void SetEndValue(float value)
        {
            endValue = value;
            textEndValue.Text = endValue.ToString(FloatDisplayFormat);
        }
        private float GetStartValue()
        {
            // Reparses both boxes, so the getter returns what is typed now rather than the last
            // value set in code.
            GetValueJson();
            return startValue;
        }
        private float GetEndValue()
        {
            GetValueJson();
            return endValue;
        }

        public override string GetValueJson()
        {
            startValue = ValueFromText(textStartValue.Text);
            endValue = ValueFromText(textEndValue.Text);
            // The invariant culture keeps a dot as the decimal separator, e.g. start 1.5 and end 2
            // give { "start_value": 1.5, "end_value" : 2}.
            return "{ \"start_value\": " + startValue.ToString(CultureInfo.InvariantCulture) + ", \"end_value\" : " + endValue.ToString(CultureInfo.InvariantCulture) + "}";
        }
        private float ValueFromText(string valueText)
        {
            float outValue = 0.0f;
            // Parsing uses the current culture. Text that fails to parse, including an empty box,
            // yields 0 because TryParse sets the out value to zero on failure.
            Single.TryParse(valueText, out outValue);
            return outValue;
        }

        protected override void ValueNameChanged(string valueName)
        {
            textLabel.Text = valueName;
        }
        protected override void DisplayNameChanged(string displayName)
        {
            textLabel.Text = displayName;
        }

        private void SetStartValueText(string text)
        {
            this.startValue = ValueFromText(text);
            textStartValue.Text = startValue.ToString(FloatDisplayFormat);
        }
        private void SetEndValueText(string text)
        {
            this.endValue = ValueFromText(text);
            textEndValue.Text = endValue.ToString(FloatDisplayFormat);
        }

        public override bool ValidateInput()
        {
            // Both checks run before combining, so each box gets its background updated even when
            // the other one fails.
            bool startIsValid = ValidateStartInput();
            bool endIsValid = ValidateEndInput();
            return (startIsValid && endIsValid);
        }
        private bool ValidateStartInput()
        {
            float startValueParsed = -1.0f;
            bool valueIsValid = Single.TryParse(textStartValue.Text, out startValueParsed);

            if (IsGreaterThanZero && valueIsValid)
            {
                // Only reached after a successful parse, so with IsGreaterThanZero set, entries
                // such as 0 or -3 are rejected here.
                valueIsValid = startValueParsed > 0;
            }

            if (valueIsValid)
            {
                textStartValue.Background = backgroundBrush;
            }
            else
            {
                textStartValue.Background = errorBrush;
            }
            return valueIsValid;
        }
        private bool ValidateEndInput()
        {
            float endValueParsed = -1.0f;
            bool valueIsValid = Single.TryParse(textEndValue.Text, out endValueParsed);

            if (IsGreaterThanZero && valueIsValid)
            {
                valueIsValid = endValueParsed > 0;
            }

            if (valueIsValid)
            {
                textEndValue.Background = backgroundBrush;
            }
            else
            {
                textEndValue.Background = errorBrush;
            }

            return valueIsValid;
        }

        public override void SetValueText(string jsonText)
        {
            // Property names are matched case-insensitively and unknown properties are ignored. A
            // missing start_value or end_value keeps that field's previous value.
            JObject parsedJson = JObject.Parse(jsonText);
            foreach (JToken token in parsedJson.Children())
            {
                if (token.Type == JTokenType.Property)
                {
                    JProperty currentProperty = (JProperty)token;
                    string name = currentProperty.Name;
                    if (name.ToLower() == "start_value")
                    {
                        startValue = ValueFromText(currentProperty.Value.ToString());
                    }
                    else if (name.ToLower() == "end_value")
                    {
                        endValue = ValueFromText(currentProperty.Value.ToString());
                    }
                }
            }
            // The boxes are refreshed once after the loop, so both show the merged result even
            // when only one property was present.
            textStartValue.Text = startValue.ToString(FloatDisplayFormat);
            textEndValue.Text = endValue.ToString(FloatDisplayFormat);
        }

        public override void SetHorizontalContentMargins(double left, double right)
        {
            
            // The label takes both margins, the start box only the left one and the end box only
            // the right one, so the pair spans the label's width.
            textLabel.Margin = new Thickness(left, textLabel.Margin.Top, right, textLabel.Margin.Bottom);
            textStartValue.Margin = new Thickness(left, textStartValue.Margin.Top, 0, textStartValue.Margin.Bottom);
            textEndValue.Margin = new Thickness(0, textEndValue.Margin.Top, right, textEndValue.Margin.Bottom);
        }
    }
}
