/*
 * Lets the user pick one string from a dictionary of named strings and reports the choice as JSON
 * holding both the key and its string. The list is bound to the dictionary itself, so its items
 * are key/value pairs and selection is made through SelectedValue by key. Before every read,
 * ApplyValue copies the selected pair into the key and value fields. Value searches by the stored
 * string, while Key and SetValueText select by key. Unknown inputs leave the selection unchanged.
 * Callers can also shift the label and list horizontally.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog.LayoutRenderers.Wrappers;

namespace tortario.controls.editor
{
    /// <summary>
    /// StringDictionaryValuePanel.xaml の相互作用ロジック
    /// </summary>
    public partial class StringDictionaryValuePanel : ValuePanel
    {
        public string Value {
            get { return GetValue(); }
            set { SetValue(value); }
        }

        public string Key
        {
            get { return key; }
            set { SetKey(value); }
        }

        /// <summary>
        /// The selected entry's string, as held in the dictionary, not its key.
        /// </summary>
        private string value;

        private string key;

        private Dictionary<string, string> values;
        public StringDictionaryValuePanel()
        {
            InitializeComponent();
        }

        public StringDictionaryValuePanel(string valueName, Dictionary<string, string> values) : base(valueName)
        {
            this.values = values;
            InitializeComponent();
            LoadValues();
            ValueNameChanged(valueName);
        }

        public StringDictionaryValuePanel(string valueName, Dictionary<string, string> values, string defaultKey) : base(valueName)
        {
            this.values = values;
            InitializeComponent();
            LoadValues();
            // A key the dictionary lacks leaves the list unselected; a null key makes ContainsKey
            // throw.
            this.Key = defaultKey;
            ValueNameChanged(valueName);
        }

        private void LoadValues()
        {
            // Binding the dictionary means SelectedItem is a boxed KeyValuePair, which ApplyValue
            // unboxes.
            listValue.ItemsSource = this.values;
        }
        
        private string GetValue() {
            ApplyValue();
            return value; 
        }

        private void SetValue(string value) {
            bool found = false;
            foreach (string key in this.values.Keys)
            {
                // Ordinal string equality; with {"a":"x","b":"x"}, setting "x" selects the key
                // that comes first in enumeration. Without a match nothing changes.
                if (this.values[key] == value)
                {
                    this.key = key;
                    found = true;
                    break;
                }
            }
            if (found)
            {
                this.value = value;
                listValue.SelectedValue = this.key;
            }
        }

        private void SetKey(string value)
        {
            // Unknown keys are ignored rather than clearing the selection.
            if (this.values.ContainsKey(value))
            {
                this.key = value;
                listValue.SelectedValue = this.key;
            }
        }

        public override string GetValueJson()
        {
            ApplyValue();
            // Key and string are both escaped, so quotes or backslashes in either stay valid JSON.
            return "{ \"key\": " + EscapeString(key) + ", \"value\" : " + EscapeString(value) + "}";
        }

        private void ApplyValue()
        {
            if (listValue.SelectedItem != null)
            {
                KeyValuePair<string, string> item = (KeyValuePair<string, string>)listValue.SelectedItem;
                key = item.Key;
                value = values[key];
            }
        }

        public override void SetHorizontalContentMargins(double left, double right)
        {
            // Only left and right change; each control keeps its own top and bottom margins.
            textLabel.Margin = new Thickness(left, textLabel.Margin.Top, right, textLabel.Margin.Bottom);
            listValue.Margin = new Thickness(left, listValue.Margin.Top, right, listValue.Margin.Bottom);
        }

        protected override void ValueNameChanged(string valueName)
        {
            textLabel.Text = valueName;
        }

        public override void SetValueText(String jsonText)
        {
            JObject jo = JObject.Parse(jsonText);
            String label = null;
            foreach (JToken token in jo.Children())
            {
                if (token.Type == JTokenType.Property)
                {
                    JProperty property = (JProperty)token;
                    // Only the "key" property is read, case-insensitively; any "value" is ignored
                    // and re-derived from the dictionary.
                    if (property.Name.ToLower() == "key")
                    {
                        label = property.Value.ToString();
                    }
                }
            }
            if (label != null)
            {
                key = label;
                listValue.SelectedValue = key;
                // Re-reads key and value from whatever the list actually selected after the
                // assignment above.
                ApplyValue();
            }
        }

        public override bool ValidateInput()
        {
            String text = "";

            if (listValue.SelectedItem != null)
            {
                // A selected pair prints as "[key, value]" and is never empty, so the required
                // check fails only when there is no selection.
                text = listValue.SelectedItem.ToString();
            }

            if (IsValueRequired && (String.IsNullOrEmpty(text)))
            {
                listValue.SetResourceReference(FrameworkElement.StyleProperty, "ComboBoxStyleError");
                return false;
            }

            listValue.SetResourceReference(FrameworkElement.StyleProperty, "ComboBoxStyleStandard");

            return true;
        }
    }

}
