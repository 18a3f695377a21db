/*
 * Holds a scaling expression that is either one fixed float or a start,end range, edited as text
 * in a box or through a popup panel. ApplyValuesFromText turns text into fields, and
 * RefreshExpressionText or ApplyTextFromValues turn fields into text; a comma in the text selects
 * the range form. GetValueJson and the ExpressionText getter read the box again before answering,
 * while the Value and range getters return the fields as last applied. LoadDefaults builds the
 * popup once. PromptEditExpression copies the fields into it, and panel_Updated copies the edited
 * fields back and closes it.
 */
using tortario.controls.editor;
using System.Globalization;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace tortario.controls.editor
{
    /// <summary>
    /// Interaction logic for ScalingExpressionValuePanel.xaml
    /// </summary>
    public partial class ScalingExpressionValuePanel : ValuePanel
    { 
        private float value;
        public float Value { get => GetValue(); set => SetValue(value); }

        private float rangeStartValue;
        public float RangeStartValue { get => GetRangeStartValue(); set => SetRangeStartValue(value); }

        private float rangeEndValue;
        public float RangeEndValue { get => GetRangeEndValue(); set => SetRangeEndValue(value); }

        public string FloatDisplayFormat { get; set; }

        private string expressionType; // either "fixed" or "range"

        // The text displayed in the textbox widget
        private string expressionText;
        public string ExpressionText { get => GetExpressionText(); set => SetExpressionText(value); }

        private PopupWindow popup;
        private ScalingExpressionTypePanel panel;

        public bool InDegrees { get; set; }

        public ScalingExpressionValuePanel()
        {
            InitializeComponent();

            LoadDefaults();
        }
        public ScalingExpressionValuePanel(string valueName) : base(valueName)
        {
            InitializeComponent();

            LoadDefaults();

            // update the value name
            ValueNameChanged(valueName);
        }

        private void LoadDefaults()
        {
            FloatDisplayFormat = "0.00000";
            expressionType = "fixed";
            InDegrees = false;
            // This runs after FloatDisplayFormat and expressionType are set, so a new panel shows
            // zero in the fixed form.
            RefreshExpressionText();
            SetupPopup();
        }

        // ------- //
        // Getters //
        // ------- //
        private float GetValue()
        {
            return value;
        }

        private float GetRangeStartValue()
        {
            return rangeStartValue;
        }

        private float GetRangeEndValue()
        {
            return rangeEndValue;
        }

        // ------- //
        // Setters //
        // ------- //
        private void SetValue(float value)
        {
            this.value = value;
            RefreshExpressionText();
        }

        private void SetRangeStartValue(float value)
        {
            this.rangeStartValue = value;
            RefreshExpressionText();
        }

        private void SetRangeEndValue(float value)
        {
            this.rangeEndValue = value;
            RefreshExpressionText();
        }

        private void RefreshExpressionText()
        {
            string new_text = "";
            if (expressionType == "fixed")
            {
                new_text = value.ToString(FloatDisplayFormat);
            } 
            else if (expressionType == "range")
            {
                // Example: under a culture with a decimal point, start 1 and end 2.5 give
                // 1.00000,2.50000.
                new_text = rangeStartValue.ToString(FloatDisplayFormat) + "," + rangeEndValue.ToString(FloatDisplayFormat);
            }
            expressionText = new_text;
            textValue.Text = expressionText;
        }

        // ------------------ //
        // ValuePanel methods //
        // ------------------ //
        public override string GetValueJson()
        {
            // Reading the box first means typed text that has not yet been applied is what gets
            // serialised.
            expressionText = textValue.Text;
            ApplyValuesFromText(expressionText);
            // Hand-built JSON. Example: fixed 1.5 in radians gives expression_type "fixed",
            // in_degrees false, value 1.5, and the range fields hold whatever was set last.
            // Numbers use the invariant culture, so the JSON stays valid under a decimal-comma
            // culture.
            return "{ \"expression_type\": " + EscapeString(expressionType) + ", \"in_degrees\" : " + (InDegrees ? "true" : "false") + ", \"value\" : " + value.ToString(CultureInfo.InvariantCulture) + ", \"range_start_value\" : " + rangeStartValue.ToString(CultureInfo.InvariantCulture) + ", \"range_end_value\" : " + rangeEndValue.ToString(CultureInfo.InvariantCulture) + "}";
        }

        private string GetExpressionText()
        {
            expressionText = textValue.Text;
            ApplyValuesFromText(expressionText);
            return expressionText;
        }

        private void SetExpressionText(string value)
        {
            expressionText = value;
            ApplyValuesFromText(expressionText);
        }

        protected override void ValueNameChanged(string valueName)
        {
            textLabel.Text = valueName;
        }

        public override void SetValueText(string text)
        {
            // The box is set before the fields are parsed, and ApplyValuesFromText then sets it
            // again to the same text.
            textValue.Text = text;
            ApplyValuesFromText(text);
        }

        private void ApplyValuesFromText(string text)
        {
            // Empty or null text changes no field.
            if (!string.IsNullOrEmpty(text))
            {
                // Any comma selects the range form. For example, "1.5, 3" sets start 1.5 and end 3
                // after trimming.
                if (text.Contains(","))
                {
                    expressionType = "range";
                    string[] rangeSplit = text.Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);
                    // With other than two non-empty parts, such as "1.5,", the type still switches
                    // to range but the old range values stay.
                    if (rangeSplit.Length == 2)
                    {
                        string startInput = rangeSplit[0].Trim();
                        string endInput = rangeSplit[1].Trim();
                        // TryParse clears its out argument on failure, so an unparsable part
                        // stores zero.
                        float.TryParse(startInput, out rangeStartValue);
                        float.TryParse(endInput, out rangeEndValue);
                    }
                }
                else
                {
                    expressionType = "fixed";
                    // Likewise, unparsable fixed text sets value to zero.
                    float.TryParse(text, out value);
                }
            }

            textValue.Text = text;
        }

        public override bool ValidateInput()
        {
            float fixedValue = 0;
            string givenText = textValue.Text;
            bool hasValidExpression = false;

            if (!string.IsNullOrEmpty(givenText))
            {
                // A plain number under the current culture is tried first; the comma form is
                // checked only if that fails.
                hasValidExpression = float.TryParse(givenText, out fixedValue);
                if (!hasValidExpression && givenText.Contains(","))
                {
                    // valid if it's a comma separated range
                    string[] rangeSplit = givenText.Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);
                    if (rangeSplit.Length == 2)
                    {
                        string startInput = rangeSplit[0].Trim();
                        string endInput = rangeSplit[1].Trim();
                        // These parses write straight into the stored range fields, so validating
                        // a range also updates them.
                        bool validStart = float.TryParse(startInput, out rangeStartValue);
                        bool validEnd = float.TryParse(endInput, out rangeEndValue);
                        hasValidExpression = validStart && validEnd;
                    }
                }
            }

            if (hasValidExpression)
            {
                textValue.Background = backgroundBrush;
            }
            else
            {
                textValue.Background = errorBrush;
            }
            return hasValidExpression;
        }

        // ------------ //
        // Events       //
        // ------------ //
        private void btnEditExpression_Click(object sender, RoutedEventArgs e)
        {
            PromptEditExpression();
        }

        private void PromptEditExpression()
        {
            // Uses the stored fields, which match the box only after the text was last applied.
            panel.FixedValue = value;
            panel.RangeStartValue = rangeStartValue;
            panel.RangeEndValue = rangeEndValue;
            panel.ExpressionType = expressionType;
            popup.IsOpen = true;
        }

        // ---------------- //
        // Helper functions //
        // ---------------- //
        private void SetupPopup()
        {
            popup = new PopupWindow();
            popup.Title = this.Name + " Value";
            popup.PlacementTarget = btnEditExpression;
            popup.Placement = PlacementMode.Bottom;
            panel = new ScalingExpressionTypePanel();
            // panel_Updated carries the popup's edits back into this panel.
            panel.Updated += panel_Updated;
            popup.LoadUserControl(panel);
        }

        private void ApplyTextFromValues()
        {
            // Unlike RefreshExpressionText, anything other than range is written in the fixed
            // form.
            if (expressionType == "range")
            {
                textValue.Text = rangeStartValue.ToString(FloatDisplayFormat) + "," + rangeEndValue.ToString(FloatDisplayFormat);
            }
            else
            {
                textValue.Text = value.ToString(FloatDisplayFormat);
            }
        }

        // ------------ //
        // UI Interface //
        // ------------ //
        private void panel_Updated(object sender, System.EventArgs e)
        {
            // The panel's getters parse its text boxes again, so an unparsable entry there arrives
            // here as zero.
            value = panel.FixedValue;
            rangeStartValue = panel.RangeStartValue;
            rangeEndValue = panel.RangeEndValue;
            expressionType = panel.ExpressionType;

            ApplyTextFromValues();

            // The popup closes only after the text box has been rewritten.
            popup.IsOpen = false;
        }
    }
}
