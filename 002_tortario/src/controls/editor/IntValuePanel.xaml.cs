/*
 * Holds an integer setting edited as text in a text box beside a label. The text box is the source
 * of truth: reading Value or its JSON reparses the text into the cached field, and setting Value
 * writes the number back as text. ValidateInput checks the text separately and colours the box
 * with the normal or error brush. It also requires a positive number when IsGreaterThanZero is
 * set.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace tortario.controls.editor
{
    /// <summary>
    /// IntValuePanel.xaml の相互作用ロジック
    /// </summary>
    public partial class IntValuePanel : ValuePanel
    {
        private int value;

        /// <summary>
        /// When true, ValidateInput rejects zero and negatives as well as unparsable text.
        /// </summary>
        public bool IsGreaterThanZero { get; set; }

        public int Value
        {
            get => GetValue();
            set => SetValue(value);
        }

        public IntValuePanel()
        {
            InitializeComponent();
        }

        public IntValuePanel(string valueName) : base(valueName)
        {
            InitializeComponent();
            ValueNameChanged(valueName);
        }

        public IntValuePanel(string valueName, int defaultValue) : base(valueName)
        {
            InitializeComponent();
            Value = defaultValue;
            ValueNameChanged(valueName);
        }

        /**
         * Value Process
         */
        private int GetValue()
        {
            GetValueJson();
            return value;
        }

        private void SetValue( int value )
        {
            this.value = value;
            textValue.Text = this.value.ToString();
        }

        public override String GetValueJson()
        {
            ApplyValue();
            return value.ToString();
        }

        private void ApplyValue()
        {
            // On unparsable text TryParse stores 0, so "12a" yields a Value of 0 and JSON "0" even
            // though ValidateInput reports it invalid.
            int.TryParse( this.textValue.Text, out value );
        }

        protected override void ValueNameChanged(string valueName ) {
            textLabel.Text = valueName;
        }

        public override void SetValueText(string text) {
            textValue.Text = text;
            ApplyValue();
        }

        public override void SetHorizontalContentMargins( double left, double right )
        {
            // Only left and right change; top and bottom keep each control's current margins.
            this.textLabel.Margin = new Thickness( left, this.textLabel.Margin.Top, right, this.textLabel.Margin.Bottom );
            this.textValue.Margin = new Thickness( left, this.textValue.Margin.Top, right, this.textValue.Margin.Bottom );
        }

        public override bool ValidateInput() {
            int intValue = -1;
            bool isParsable = int.TryParse(textValue.Text, out intValue);
            if (IsGreaterThanZero && isParsable)
            {
                // For example, with the flag set, "0" parses but becomes invalid, while "5" stays
                // valid.
                isParsable = intValue > 0;
            }
            if (isParsable) {
                textValue.Background = backgroundBrush;
            } else {
                textValue.Background = errorBrush;
            }
            return isParsable;
        }
    }
}
