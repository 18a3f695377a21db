/*
 * Lets the user pick one named float from a dictionary through a list whose items are the
 * dictionary's keys, and reports the choice as JSON holding the key and its float. The list's
 * selection is the source of truth: reading Value or the JSON first copies the selected key and
 * its float into the fields through ApplyValue. Setting Value looks up the first key whose float
 * equals it and selects that key. SetValueText selects by the "key" property of a JSON object.
 * ValidateInput restyles the list when a required choice is empty.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog.LayoutRenderers.Wrappers;

namespace tortario.controls.editor
{
    /// <summary>
    /// FloatDictionaryValuePanel.xaml の相互作用ロジック
    /// </summary>
    public partial class FloatDictionaryValuePanel : ValuePanel
    {
        /// <summary>
        /// Holds the last set or applied float; every read through Value or GetValueJson first
        /// overwrites it from the current selection, if there is one.
        /// </summary>
        private float value;
        public float Value {
            get { return GetValue(); }
            set { SetValue(value); }
        }

        private string key;

        private Dictionary<string, float> values;
        public FloatDictionaryValuePanel()
        {
            InitializeComponent();
        }

        public FloatDictionaryValuePanel(string valueName, Dictionary<string, float> values) : base(valueName)
        {
            // The dictionary must be stored before LoadValues, which also needs the list created
            // by InitializeComponent.
            this.values = values;
            InitializeComponent();
            LoadValues();
            ValueNameChanged(valueName);
        }

        public FloatDictionaryValuePanel(string valueName, Dictionary<string, float> values, string defaultKey) : base(valueName)
        {
            this.values = values;
            InitializeComponent();
            LoadValues();
            // Throws if defaultKey is absent. The key is found again by reverse float lookup, so
            // with {"a":1,"b":1} and defaultKey "b", the key that comes first in enumeration gets
            // selected.
            Value = values[defaultKey];
            ValueNameChanged(valueName);
        }

        private void LoadValues()
        {
            // Items are the key strings themselves, so SelectedItem is a key and SelectedItem =
            // key selects it.
            listValue.Items.Clear();
            foreach (string key in this.values.Keys)
            {
                listValue.Items.Add(key);
            }
        }

        private float GetValue() {
            ApplyValue();
            return value; 
        }

        private void SetValue(float value) {
            this.value = value;
            foreach (string key in this.values.Keys)
            {
                // Exact float equality; if nothing matches, key keeps its previous value and that
                // earlier key stays selected.
                if (this.values[key] == value)
                {
                    this.key = key;
                    break;
                }
            }
            listValue.SelectedItem = this.key;
        }

        public override string GetValueJson()
        {
            ApplyValue();
            // Invariant culture keeps the decimal point, so 0.5 is written as 0.5 and not 0,5. The
            // float goes out as an unquoted JSON number.
            return "{ \"key\": " + EscapeString(key) + ", \"value\" : " + value.ToString(System.Globalization.CultureInfo.InvariantCulture) + "}";
        }

        private void ApplyValue()
        {
            // With no selection, key and value keep their old contents.
            if (listValue.SelectedItem != null) {
                key = listValue.SelectedItem.ToString();
                value = values[key];
            }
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
                    // Only "key" is read, matched case-insensitively; any "value" property is
                    // ignored and the float is taken from the dictionary instead.
                    if (property.Name.ToLower() == "key")
                    {
                        label = property.Value.ToString();
                    }
                }
            }
            if (label != null)
            {
                key = label;
                listValue.SelectedItem = key;
                // Re-reads key and value from whatever the list actually selected.
                ApplyValue();
            }
        }

        public override bool ValidateInput()
        {
            String text = "";

            if (listValue.SelectedItem != null)
            {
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
