/*
 * Popup content for choosing between a fixed value and a start-end range, with a text box for each
 * number and radio buttons for the form. The getters parse their text boxes again on every read,
 * and ExpressionType reads the radio buttons, so the values reflect the current entries rather
 * than what was last set. Clicking the update button raises Updated. ScalingExpressionValuePanel
 * handles that by reading these properties back and closing its popup.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace tortario.controls.editor
{
    /// <summary>
    /// Interaction logic for ScalingexpressiontypePanel.xaml
    /// </summary>
    public partial class ScalingExpressionTypePanel : UserControl
    {
        public delegate void UpdatedHandler(object sender, EventArgs e);
        public event UpdatedHandler Updated;
        
        private float fixedValue;
        public float FixedValue { get => GetFixedValue(); set => SetFixedValue(value); }

        private float rangeStartValue;
        public float RangeStartValue { get => GetRangeStartValue(); set => SetRangeStartValue(value); }

        private float rangeEndValue;
        public float RangeEndValue { get => GetRangeEndValue(); set => SetRangeEndValue(value); }

        public string FloatDisplayFormat { get; set; }

        private string expressionType; // either "fixed" or "range"
        public string ExpressionType { get => GetExpressionType(); set => SetExpressionType(value); }

        public ScalingExpressionTypePanel()
        {
            InitializeComponent();

            LoadDefaults();
        }

        private void LoadDefaults()
        {
            FloatDisplayFormat = "0.00000";
            // The setters format with FloatDisplayFormat, so values given after construction show
            // five decimals.
            Height = 200;
        }

        // ------- //
        // Getters //
        // ------- //
        private float GetFixedValue()
        {
            // An unparsable entry stores and returns zero.
            float.TryParse(textFixed.Text, out fixedValue);
            return fixedValue;
        }

        private float GetRangeStartValue()
        {
            float.TryParse(textRangeStart.Text, out rangeStartValue);
            return rangeStartValue;
        }

        private float GetRangeEndValue()
        {
            float.TryParse(textRangeEnd.Text, out rangeEndValue);
            return rangeEndValue;
        }

        private string GetExpressionType()
        {
            // Only the range button is consulted; when it is unchecked, the type reads as fixed.
            if (radioRange.IsChecked.Value)
            {
                return "range";
            }
            // default to fixed
            return "fixed";
        }

        // ------- //
        // Setters //
        // ------- //
        private void SetFixedValue(float value)
        {
            fixedValue = value;
            textFixed.Text = fixedValue.ToString(FloatDisplayFormat);
        }

        private void SetRangeStartValue(float value)
        {
            rangeStartValue = value;
            textRangeStart.Text = rangeStartValue.ToString(FloatDisplayFormat);
        }

        private void SetRangeEndValue(float value)
        {
            rangeEndValue = value;
            textRangeEnd.Text = rangeEndValue.ToString(FloatDisplayFormat);
        }

        private void SetExpressionType(string value)
        {
            if (value == "range")
            {
                radioRange.IsChecked = true;
                expressionType = "range";
            }
            else // default to fixed for unrecognized strings
            {
                radioFixed.IsChecked = true;
                expressionType = "fixed";
            }
        }

        // --------------- //
        // UI Interaction //
        // --------------- //
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The event carries no payload, so handlers read the properties, which parse the text
            // boxes at that moment.
            Updated(this, new EventArgs());
        }
    }
}
