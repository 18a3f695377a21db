/*
 * Holds a boolean setting shown as a check box with a label, and turns it into the JSON literal
 * true or false. The check box is the source of truth. Reading Value or the JSON first copies
 * IsChecked into the cached field. Setting Value writes both the field and the check box, and
 * clears the edited flag that the Checked handler raises.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace tortario.controls.editor
{
    /// <summary>
    /// BoolValuePanel.xaml の相互作用ロジック
    /// </summary>
    public partial class BoolValuePanel : ValuePanel
    {

        private bool value;

        public bool Value
        {
            // Reading goes through GetValueJson, so the field is refreshed from the check box
            // before it is returned.
            get => GetValue();
            set => SetValue(value);
        }

        public BoolValuePanel()
        {
            InitializeComponent();
        }

        public BoolValuePanel(string valueName) : base(valueName)
        {
            InitializeComponent();
            ValueNameChanged(valueName);
        }

        public BoolValuePanel(string valueName, bool defaultValue) : base(valueName)
        {
            InitializeComponent();
            Value = defaultValue;
            ValueNameChanged(valueName);
        }

        /**
         * Value Process
         */
        private bool GetValue()
        {
            GetValueJson();
            return value;
        }

        private void SetValue( bool value )
        {
            this.value = value;
            checkValue.IsChecked = this.value;
            // A programmatic set resets the edit flag, so it is not mistaken for a user change;
            // checkValue_Checked raises it again.
            isEdited = false;
        }

        public override String GetValueJson()
        {
            ApplyValue();
            // bool.ToString gives True or False, and lowercasing turns that into the JSON literals
            // true and false.
            return value.ToString().ToLower();
        }

        private void ApplyValue()
        {
            value = (bool)checkValue.IsChecked;
        }

        protected override void ValueNameChanged(string valueName ) {
            textLabel.Text = valueName;
        }

        protected override void DisplayNameChanged(string displayName) {
            textLabel.Text = displayName;
        }

        public override void SetValueText(string text) {
            // The comparison ignores case, so TRUE checks the box, while any other text, including
            // false or garbage, unchecks it.
            checkValue.IsChecked = text.ToLower() == "true";
            ApplyValue();
        }

        public override bool ValidateInput() {
            return true;
        }

        private void checkValue_Checked(object sender, RoutedEventArgs e)
        {
            isEdited = true;
        }
    }
}
