/*
 * Lets the user pick a font by name from a sorted dictionary of font files and reports the choice
 * as JSON holding the name and the font file's path. The list is bound to the dictionary itself,
 * so its items are key/FontFile pairs and selection goes through SelectedValue by key. ApplyValue
 * copies the selected pair's key and Path into the fields before every read. Value searches by
 * path, while Key and SetValueText select by name. Unknown paths and names leave the selection as
 * it was.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using tortario.common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog.LayoutRenderers.Wrappers;

namespace tortario.controls.editor
{
    /// <summary>
    /// FontDictionaryValuePanel.xaml の相互作用ロジック
    /// </summary>
    public partial class FontDictionaryValuePanel : ValuePanel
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
        /// The selected font's file path, not its name.
        /// </summary>
        private string value;

        private string key;

        /// <summary>
        /// Kept sorted by key, so the list shows the font names in that order.
        /// </summary>
        private SortedDictionary<string, FontFile> values;
        public FontDictionaryValuePanel()
        {
            InitializeComponent();
        }

        public FontDictionaryValuePanel(string valueName, SortedDictionary<string, FontFile> values) : base(valueName)
        {
            this.values = values;
            InitializeComponent();
            LoadValues();
            ValueNameChanged(valueName);
        }

        public FontDictionaryValuePanel(string valueName, SortedDictionary<string, FontFile> values, string defaultKey) : base(valueName)
        {
            this.values = values;
            InitializeComponent();
            LoadValues();
            // A missing defaultKey is ignored, but a null one makes ContainsKey throw.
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
                // The first font whose Path equals the given string wins; without a match neither
                // field nor selection changes.
                if (this.values[key].Path == value)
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
            // Unknown names are ignored, so the current selection stays.
            if (this.values.ContainsKey(value))
            {
                this.key = value;
                listValue.SelectedValue = this.key;
            }
        }

        public override string GetValueJson()
        {
            ApplyValue();
            // Both the name and the path are written as escaped JSON strings.
            return "{ \"key\": " + EscapeString(key) + ", \"value\" : " + EscapeString(value) + "}";
        }

        private void ApplyValue()
        {
            if (listValue.SelectedItem != null)
            {
                KeyValuePair<string, FontFile> item = (KeyValuePair<string, FontFile>)listValue.SelectedItem;
                key = item.Key;
                value = values[key].Path;
            }
        }

        protected override void ValueNameChanged(string valueName)
        {
            textLabel.Text = valueName;
        }

        public override void SetValueText(String jsonText)
        {
            JObject jo = JObject.Parse(jsonText);
            String fontName = null;
            foreach (JToken token in jo.Children())
            {
                if (token.Type == JTokenType.Property)
                {
                    JProperty property = (JProperty)token;
                    // Only the "key" property is used, matched case-insensitively; the stored path
                    // is looked up again from the dictionary.
                    if (property.Name.ToLower() == "key")
                    {
                        fontName = property.Value.ToString();
                    }
                }
            }
            if (fontName != null)
            {
                this.key = fontName;
                listValue.SelectedValue = this.key;
                // Refreshes key and path from the list, so a name the list could not select does
                // not survive past this read.
                ApplyValue();
            }
        }

        public override bool ValidateInput()
        {
            String text = "";

            if (listValue.SelectedItem != null)
            {
                // A selected pair prints as "[name, FontFile]" and is never empty, so the required
                // check fails only when nothing is selected.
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
