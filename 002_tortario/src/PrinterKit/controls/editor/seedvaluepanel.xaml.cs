/*
 * Edits an unsigned integer seed in a text box, with a button that replaces it with a random one.
 * Every constructor first puts a generated seed in place, and the three-argument constructor then
 * overwrites it with the given default. Reading Value or GetValueJson parses the text box again
 * into the cached value. ValidateInput accepts only a parseable number that is not zero.
 */
using System.Windows;

namespace tortario.controls.editor
{
    /// <summary>
    /// Interaction logic for SeedValuePanel.xaml
    /// </summary>
    public partial class SeedValuePanel : ValuePanel
    {
        private uint value;
        public uint Value { get => GetValue(); set => SetValue(value); }

        public SeedValuePanel()
        {
            InitializeComponent();

            // always generate a seed for new seed value panels
            GenerateSeed();
        }
        public SeedValuePanel(string valueName) : base(valueName)
        {
            InitializeComponent();

            // update the value name
            ValueNameChanged(valueName);
            // generate an initial seed
            GenerateSeed();
        }
        public SeedValuePanel(string valueName, uint defaultValue) : base(valueName)
        {
            InitializeComponent();

            // update the value name
            ValueNameChanged(valueName);
            // generate an initial seed, then keep the given default in its place
            GenerateSeed();
            Value = defaultValue;
        }

        // ------- //
        // Getters //
        // ------- //
        private uint GetValue()
        {
            GetValueJson();
            return value;
        }

        // ------- //
        // Setters //
        // ------- //
        private void SetValue(uint value)
        {
            this.value = value;
            textValue.Text = this.value.ToString();
        }

        // ------------------ //
        // ValuePanel methods //
        // ------------------ //
        public override string GetValueJson()
        {
            ApplyValue();
            return value.ToString();
        }

        private void ApplyValue()
        {
            // Text that fails to parse, such as a negative number, sets value to zero, which
            // ValidateInput rejects.
            uint.TryParse(textValue.Text, out value);
        }

        protected override void ValueNameChanged(string valueName)
        {
            textLabel.Text = valueName;
        }

        public override void SetValueText(string text)
        {
            textValue.Text = text;
            ApplyValue();
        }

        public override bool ValidateInput()
        {
            uint currentValue = 0;
            if (uint.TryParse(textValue.Text, out currentValue))
            {
                // seed value validations
                bool hasValidSeed = currentValue != 0;

                if (hasValidSeed)
                {
                    textValue.Background = backgroundBrush;
                    return true;
                }
            }
            textValue.Background = errorBrush;
            return false;
        }

        // ------------ //
        // Events       //
        // ------------ //
        private void btnRandomSeed_Click(object sender, RoutedEventArgs e)
        {
            GenerateSeed();
        }

        // ---------------- //
        // Helper functions //
        // ---------------- //
        private void GenerateSeed()
        {
            // The cast to uint keeps all 32 bits of the signed hash, so a hash of -1 becomes
            // 4294967295.
            value = (uint)System.Guid.NewGuid().GetHashCode();
            textValue.Text = value.ToString();
        }
    }
}
