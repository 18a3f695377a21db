/*
 * Edits a single color through a picker button and shows the selected color's hex code in a text
 * block. Reading Value or the JSON first copies the picker's current selection into the stored
 * field. Setting Value pushes the color into the picker and clears the edited flag, which a user
 * selection sets again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace tortario.controls.editor
{
    /// <summary>
    /// ColorValuePanel.xaml の相互作用ロジック
    /// </summary>
    public partial class ColorValuePanel : ValuePanel
    {
        private Color value;
        /// <summary>
        /// The getter calls GetValueJson only to refresh the field from the picker and discards the
        /// string it returns.
        /// </summary>
        public Color Value { get { return GetValue(); } set { SetValue(value); } }

        public ColorValuePanel()
        {
            InitializeComponent();
        }

        public ColorValuePanel(string valueName) : base(valueName)
        {
            InitializeComponent();
            ValueNameChanged(valueName);
        }

        public ColorValuePanel(string valueName, Color defaultValue) : base(valueName)
        {
            InitializeComponent();
            Value = defaultValue;
            ValueNameChanged(valueName);
        }

        private Color GetValue()
        {
            GetValueJson();
            return value;
        }

        private void SetValue(Color value)
        {
            this.value = value;
            btnColorPicker.SelectedColor = this.value;
            tblkSelectedColor.Text = btnColorPicker.SelectedColorHex;
            isEdited = false;
        }

        public override string GetValueJson()
        {
            ApplyValue();
            // Alpha is dropped: A=80, R=255, G=0, B=16 gives "#FF0010", which is lowercased to
            // "#ff0010" before escaping.
            return EscapeString(GetHexColor(value).ToLower());
        }

        private string GetHexColor(Color c)
        {
            return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }

        private void ApplyValue()
        {
            value = btnColorPicker.SelectedColor;
            tblkSelectedColor.Text = btnColorPicker.SelectedColorHex;
        }

        protected override void ValueNameChanged(string valueName)
        {
            textLabel.Text = valueName;
        }

        public override void SetValueText(string text)
        {
            // WPF's ColorConverter accepts forms such as named colors or #AARRGGBB, and it throws
            // on text it cannot parse.
            Color c = (Color)ColorConverter.ConvertFromString(text);
            btnColorPicker.SelectedColor = c;

            // Unlike SetValue, this leaves isEdited as it was.
            ApplyValue();
        }

        public override bool ValidateInput()
        {
            return true;
        }

        private void btnColorPicker_ColorSelected(object sender, ColorSelectedEventArgs e)
        {
            tblkSelectedColor.Text = btnColorPicker.SelectedColorHex;
            // Only SetValue clears this flag again.
            isEdited = true;
        }
    }
}
