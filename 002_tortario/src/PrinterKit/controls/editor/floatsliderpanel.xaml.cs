/*
 * Pairs a slider with a text box to edit one float held between MinValue and MaxValue, and keeps
 * both widgets and the cached value in step. Moving the slider rewrites the text and raises
 * ValueChanged. Typed text that parses inside the range moves the slider, and the updatingFromText
 * flag stops the slider handler from rewriting what the user is typing. Reading Value or
 * GetValueJson parses the text again first, so callers see the latest entry. Both bounds start at
 * zero, so only zero is accepted until MinValue and MaxValue are set.
 */
using System.Windows.Controls;

namespace tortario.controls.editor
{
    /// <summary>
    /// Interaction logic for FloatSliderPanel.xaml
    /// </summary>
    public partial class FloatSliderPanel : ValuePanel
    {
        public delegate void FloatValueChangedHandler(object sender, FloatValueEventArgs e);
        /// <summary>
        /// Raised only by slider movement; typing in the text box moves the slider, which
        /// raises it indirectly.
        /// </summary>
        public event FloatValueChangedHandler ValueChanged;

        private float value;
        private float minValue;
        private float maxValue;
        /// <summary>
        /// True only while textValue_TextChanged pushes a parsed number into the slider; during
        /// that time SliderValueUpdated leaves the text box alone.
        /// </summary>
        private bool updatingFromText;

        public bool IsGreaterThanZero { get; set; }
        public string FloatDisplayFormat { get; set; }

        public float MinValue { get => minValue; set => SetMinValue(value); }
        public float MaxValue { get => maxValue; set => SetMaxValue(value); }

        public float Value { get => GetValue(); set => SetValue(value); }

        public FloatSliderPanel()
        {
            InitializeComponent();

            LoadDefaults();
        }
        public FloatSliderPanel(string valueName) : base(valueName)
        {
            InitializeComponent();

            // update the value name
            ValueNameChanged(valueName);

            LoadDefaults();
        }
        public FloatSliderPanel(string valueName, float defaultValue) : base(valueName)
        {
            InitializeComponent();

            // This runs before LoadDefaults, so FloatDisplayFormat is still null and the text uses
            // the general float format.
            Value = defaultValue;

            // update the value name
            ValueNameChanged(valueName);

            LoadDefaults();
        }

        private void LoadDefaults()
        {
            FloatDisplayFormat = "0.00###";
        }

        private void SetValue(float value)
        {
            this.value = value;
            sliderValue.Value = this.value;
            textValue.Text = this.value.ToString(FloatDisplayFormat);
        }

        private float GetValue()
        {
            // Parses the text box again so the result matches what is shown; unparsable or
            // out-of-range text leaves the previous value.
            GetValueJson();
            return value;
        }

        private void SetMinValue(float value)
        {
            this.minValue = value;
            sliderValue.Minimum = this.minValue;

            UpdateTicks();
        }

        private void SetMaxValue(float value)
        {
            this.maxValue = value;
            sliderValue.Maximum = this.maxValue;

            UpdateTicks();
        }

        private void UpdateTicks()
        {
            // Example: MinValue 0 and MaxValue 5 give a frequency of 0.05, so dragging snaps in
            // 100 equal steps. Each bound setter recomputes this, so the spacing is final only
            // once both bounds are set.
            float diff = MaxValue - MinValue;
            int allowedTicks = 100;

            // equidistant
            float frequency = diff / allowedTicks;

            sliderValue.TickFrequency = frequency;
            sliderValue.IsSnapToTickEnabled = true;
        }

        public override string GetValueJson()
        {
            // Parsing uses the current culture and the output uses the invariant culture, so under
            // a decimal-comma culture the entry 1,5 is written as 1.5.
            value = ValueFromText(textValue.Text);
            return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        private float ValueFromText(string valueText)
        {
            float result = 0;
            if (float.TryParse(valueText, out result))
            {
                // Inclusive range check; text outside the range is ignored silently, and
                // ValidateInput marks it.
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
            // Unparsable or out-of-range text keeps the previous value, and the box is rewritten
            // with that value, not with the given text.
            value = ValueFromText(text);
            textValue.Text = value.ToString(FloatDisplayFormat);
        }

        public override bool ValidateInput()
        {
            // Unlike ValueFromText, this stores nothing and only colours the box. For example, 0
            // fails when IsGreaterThanZero is set, even if the range is 0 to 1.
            float currentValue = -1;
            bool success = float.TryParse(textValue.Text, out currentValue);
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
            if (!updatingFromText)
            {
                // A user drag lands here. The slider's double is narrowed to float and written as
                // text, which fires textValue_TextChanged; when that text parses back to the same
                // value, the text handler does not set the slider again.
                value = (float)sliderValue.Value;
                textValue.Text = value.ToString();
            }
            // Raised on every slider change, including changes started from the text box.
            RaiseValueChanged(value);
        }

        private void textValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            float newValue = ValueFromText(textValue.Text);
            // Exact float comparison; an entry that parses to the same value does not
            // update the slider again.
            if (newValue != value)
            {
                // Setting the slider's Value raises sliderValue_ValueChanged before the next line
                // runs. The flag makes that handler skip rewriting the text, so the entry being
                // typed is not replaced.
                updatingFromText = true;
                this.value = newValue;
                sliderValue.Value = newValue;
                updatingFromText = false;
            }
        }

        private void RaiseValueChanged(float value)
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, new FloatValueEventArgs(value));
            }
        }
    }
}
