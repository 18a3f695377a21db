/*
 * Text value panel. Value and GetValueJson both copy the current text box contents into the value
 * field before returning, so the field is only a snapshot from the last read or write. Multi-line
 * entry is on by default and decides whether Enter inserts line breaks. The JSON form is passed
 * through EscapeString.
 */
using System.Windows;
using System.Windows.Controls;

namespace tortario.controls.editor
{
    /// <summary>
    /// Interaction logic for stringvaluepanel.xaml
    /// </summary>
    public partial class StringValuePanel : ValuePanel
    {
        public string Value
        {
            get { return GetValue(); }
            set { SetValue(value); }
        }

        public bool IsMultiLine
        {
            get { return isMultiLine; }
            set { SetMultiLine(value); }
        }

        private bool isMultiLine;
        private string value;

        public StringValuePanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        public StringValuePanel(string valueName) : base(valueName)
        {
            InitializeComponent();
            LoadDefaults();
            ValueNameChanged(valueName);
        }

        public StringValuePanel(string valueName, string defaultValue) : base(valueName)
        {
            InitializeComponent();
            LoadDefaults();
            Value = defaultValue;

            ValueNameChanged(valueName);
        }

        private void LoadDefaults()
        {
            // Defaults to multi-line; TemplateEditorPanel switches it off after constructing the
            // panel.
            IsMultiLine = true;
        }

        private void SetMultiLine(bool value)
        {
            isMultiLine = value;
            // With AcceptsReturn false, pressing Enter does not add a newline to the box.
            textValue.AcceptsReturn = isMultiLine;
        }

        private string GetValue()
        {
            GetValueJson();
            return value;
        }

        private void SetValue(string value)
        {
            this.value = value;
            // Writes the text box straight away. The field is overwritten from the box on the next
            // read.
            textValue.Text = this.value.ToString();
        }

        public override string GetValueJson()
        {
            ApplyValue();
            return EscapeString(value);
        }

        private void ApplyValue()
        {
            value = textValue.Text;
        }

        protected override void ValueNameChanged(string valueName)
        {
            textLabel.Text = valueName;
        }

        protected override void ReadOnlyChanged(bool readOnly)
        {
            textValue.IsReadOnly = readOnly;
            // Read-only both blocks editing and disables the box.
            textValue.IsEnabled = !readOnly;
        }

        public override void SetHorizontalContentMargins(double left, double right)
        {
            textLabel.Margin = new Thickness(left, textLabel.Margin.Top, right, textLabel.Margin.Bottom);
            textValue.Margin = new Thickness(left, textValue.Margin.Top, right, textValue.Margin.Bottom);
        }

        public override void SetValueText(string text)
        {
            textValue.Text = text;
            // The text box is set first and the field copied from it, so the two match.
            ApplyValue();
        }

        public override bool ValidateInput()
        {
            // Only emptiness is checked, and only when a value is required. Whitespace-only text
            // passes.
            if (IsValueRequired && string.IsNullOrEmpty(textValue.Text))
            {
                textValue.Background = errorBrush;
                return false;
            }

            textValue.Background = backgroundBrush;

            return true;
        }
    }
}
