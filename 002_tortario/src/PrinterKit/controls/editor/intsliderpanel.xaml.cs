/*
 * Edits one integer through a slider and a text box held between MinValue and MaxValue. Moving the
 * slider truncates the slider's double to an int and rewrites the text. Typed text that parses
 * inside the range goes through SetValue, which moves the slider and writes the number back.
 * Reading Value or GetValueJson parses the text again first. Both bounds start at zero, so they
 * should be set before values are assigned.
 */
using System.Windows.Controls;

namespace tortario.controls.editor
{
    /// <summary>
    /// Interaction logic for IntSliderPanel.xaml
    /// </summary>
    public partial class IntSliderPanel : ValuePanel
    {
        private int value;
        private int minValue;
        private int maxValue;

        public bool IsGreaterThanZero { get; set; }

        public int MinValue { get => minValue; set => SetMinValue(value); }
        public int MaxValue { get => maxValue; set => SetMaxValue(value); }

        public int Value { get => GetValue(); set => SetValue(value); }

        public IntSliderPanel()
        {
            InitializeComponent();

            LoadDefaults();
        }
        public IntSliderPanel(string valueName) : base(valueName)
        {
            InitializeComponent();

            // update the value name
            ValueNameChanged(valueName);

            LoadDefaults();
        }
        public IntSliderPanel(string valueName, int defaultValue) : base(valueName)
        {
            InitializeComponent();

            Value = defaultValue;

            // update the value name
            ValueNameChanged(valueName);

            LoadDefaults();
        }

        private void LoadDefaults()
        {
        }

        private void SetValue(int value)
        {
            this.value = value;
            // Setting the slider raises sliderValue_ValueChanged, and its handler overwrites value
            // with the slider's own number. The next line puts the requested value back before the
            // text is written.
            sliderValue.Value = this.value;
            this.value = value;
            // This text change re-enters textValue_TextChanged. ValueFromText there returns the
            // value just stored, whether the text is in range or not, so the handler stops.
            textValue.Text = this.value.ToString();
        }
        private int GetValue()
        {
            GetValueJson();
            return value;
        }

        private void SetMinValue(int value)
        {
            this.minValue = value;
            sliderValue.Minimum = this.minValue;

            UpdateTicks();
        }
        private void SetMaxValue(int value)
        {
            this.maxValue = value;
            sliderValue.Maximum = this.maxValue;

            UpdateTicks();
        }

        private void UpdateTicks()
        {
            // Example: MinValue 0 and MaxValue 50 give a frequency of 0.5. Snapping then allows
            // half steps, which SliderValueUpdated truncates, so 2.5 becomes 2.
            float diff = MaxValue - MinValue;
            int allowedTicks = 100;

            // equidistant
            float frequency = diff / allowedTicks;

            sliderValue.TickFrequency = frequency;
            sliderValue.IsSnapToTickEnabled = true;
        }

        public override string GetValueJson()
        {
            value = ValueFromText(textValue.Text);
            return value.ToString();
        }

        private int ValueFromText(string valueText)
        {
            int result = 0;
            // int.TryParse rejects decimals, so typing 2.5 keeps the previous value.
            if (int.TryParse(valueText, out result))
            {
                if (result >= minValue && result <= maxValue)
                {
                    return result;
                }
            }
            // otherwise return the original value (parse failed or outside of range)
            return value;
        }

        protected override void ValueNameChanged(string valueName)
        {
            textLabel.Text = valueName;
        }

        public override void SetValueText(string text)
        {
            value = ValueFromText(text);
            textValue.Text = value.ToString();
        }

        public override bool ValidateInput()
        {
            // ValidateInput checks parsing, sign and the min..max range that
            // ValueFromText enforces.
            int currentValue = -1;
            bool success = int.TryParse(textValue.Text, out currentValue);
            success = success && currentValue >= minValue && currentValue <= maxValue;

            // a parsed value must also be positive when required
            if (IsGreaterThanZero & success)
            {
                success = currentValue > 0;
            }


            if (success)
            {
                textValue.Background = backgroundBrush;
            }
            else
            {
                textValue.Background = errorBrush;
            }
            return success;
        }

        // ------------- //
        // UI Interation //
        // ------------- //
        private void sliderValue_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            SliderValueUpdated();
        }

        private void SliderValueUpdated()
        {
            // The cast truncates, so a slider value of 3.9 becomes 3.
            value = (int)sliderValue.Value;
            textValue.Text = value.ToString();
        }

        private void textValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            int newValue = ValueFromText(textValue.Text);
            // Only a changed number inside the range is applied. This also ends the loop when
            // SetValue rewrites the text.
            if (newValue != value)
            {
                SetValue(newValue);
            }
        }
    }
}
