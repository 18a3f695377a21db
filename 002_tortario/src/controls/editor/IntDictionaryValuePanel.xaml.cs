/*
 * Lets the user pick one key from a dictionary of named integers in a combo box, and reports the
 * key and its integer as JSON. The dictionary's keys fill the list at construction, and the
 * selected item is the live state. ApplyValue copies the selection into the cached key and value
 * whenever Value or GetValueJson is read. Setting Value maps an integer back to a key and selects
 * it. SetValueText restores a selection from the key field of earlier JSON. ValidateInput restyles
 * the box when a required selection is empty.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;

using Newtonsoft.Json.Linq;

using NLog;

namespace tortario.controls.editor
{
    public partial class IntDictionaryValuePanel : ValuePanel
    {
        public int Value
        {
            get
            {
                return GetValue();
            }
            set
            {
                SetValue(value);
            }
        }
        private int value;
        private string key;
        private Dictionary<string, int> values;

        public IntDictionaryValuePanel() : base()
        {
            InitializeComponent();
        }
        public IntDictionaryValuePanel(string valueName, Dictionary<string, int> values) : base(valueName)
        {
            // values must be stored before LoadValues runs, and InitializeComponent must create
            // listValue before the list is filled.
            this.values = values;
            InitializeComponent();
            LoadValues();
            ValueNameChanged(valueName);
        }
        public IntDictionaryValuePanel(string valueName, Dictionary<string, int> values, string defaultKey) : base(valueName)
        {
            this.values = values;
            InitializeComponent();
            LoadValues();
            // Throws if defaultKey is missing. Because the setter searches by integer, another key
            // holding the same integer can be selected instead of defaultKey.
            Value = values[defaultKey];
            ValueNameChanged(valueName);
        }

        private void LoadValues()
        {
            listValue.Items.Clear();
            foreach (string itemKey in values.Keys)
            {
                listValue.Items.Add(itemKey);
            }
        }

        private int GetValue()
        {
            ApplyValue();
            return value;
        }
        private void SetValue(int value)
        {
            this.value = value;
            // The search stops at the first match in the dictionary's enumeration order. With
            // {"low": 1, "min": 1}, setting 1 selects low. If no key holds the value, key keeps
            // its earlier content.
            foreach (string itemKey in values.Keys)
            {
                if (values[itemKey] == value)
                {
                    this.key = itemKey;
                    break;
                }
            }
            listValue.SelectedItem = key;
        }
        public override string GetValueJson()
        {
            ApplyValue();
            return "{ \"key\": " + EscapeString(key) + ", \"value\" : " + value.ToString() + "}";
        }
        private void ApplyValue()
        {
            // With nothing selected, the cached key and value stay as they were last set or
            // selected.
            if (listValue.SelectedItem != null)
            {
                key = listValue.SelectedItem.ToString();
                value = values[key];
            }
        }

        protected override void ValueNameChanged(string valueName)
        {
            textLabel.Text = valueName;
        }

        public override void SetValueText(string jsonText)
        {
            JObject parsedJson = JObject.Parse(jsonText);
            string key = null;

            foreach (JToken token in parsedJson.Children())
            {
                if (token.Type == JTokenType.Property)
                {
                    JProperty currentProperty = (JProperty)token;
                    string name = currentProperty.Name;
                    if (name.ToLower() == "key")
                    {
                        key = currentProperty.Value.ToString();
                    }
                }
            }

            // Only the key is taken from the JSON. ApplyValue then recomputes the integer from the
            // dictionary, so any value field in the JSON is ignored.
            if (key != null)
            {
                this.key = key;
                listValue.SelectedItem = this.key;
                ApplyValue();
            }
        }

        public override bool ValidateInput()
        {
            string valueText = "";
            if (listValue.SelectedItem != null)
            {
                valueText = listValue.SelectedItem.ToString();
            }
            if (IsValueRequired && String.IsNullOrEmpty(valueText))
            {
                // Resource references resolve the named styles from the surrounding resources.
                listValue.SetResourceReference(ComboBox.StyleProperty, "ComboBoxStyleError");
                return false;
            }
            else
            {
                listValue.SetResourceReference(ComboBox.StyleProperty, "ComboBoxStyleStandard");
                return true;
            }
        }
    }
}
