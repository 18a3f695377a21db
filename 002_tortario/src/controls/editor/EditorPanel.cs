/*
 * A form control that lays out ValuePanel fields in tabbed groups and converts their values to and
 * from a flat JSON object. Subclasses add panels and headers through the protected Add methods,
 * and each call goes through PanelsAdded. PanelsAdded places the visible panels of each group side
 * by side in one new grid row under that group's tab and records the row height. The values
 * dictionary keys panels by name, and valueNameLookup maps the JSON key form back to that name.
 * Tab headers stay hidden until a panel lands in a non-default group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace tortario.controls.editor {
    public class EditorPanel : UserControl {
        private const string NAME_VALUE_KEY = "Name";
        /// <summary>
        /// Internal key for panels that have no group; its tab is labelled "Default".
        /// </summary>
        private const string DEFAULT_GROUP_NAME = "~~DEFAULT_GROUP~~";
        /// <summary>
        /// Height added for each header row; also used for the height of tab header borders.
        /// </summary>
        private const double DEFAULT_HEADER_HEIGHT = 28;
        /// <summary>
        /// Added once by GetExpectedHeight when tab headers are shown.
        /// </summary>
        private const double TAB_HEADER_HEIGHT = 24;
        private bool tabsVisible;
        private Style visibleStyle;

        protected EditorTabControl tabHost;
        protected TabItem defaultTabItem;
        protected Dictionary<string, ValuePanel> values;
        /// <summary>
        /// Maps keys like "wall_thickness" to panel names like "Wall Thickness". Two names that
        /// differ only in case or spaces produce the same key, and the second Add throws.
        /// </summary>
        protected Dictionary<string, string> valueNameLookup;

        protected Dictionary<string, StackPanel> groupedHostPanels;
        /// <summary>
        /// Running height of each group's content, summed from header rows (28) and panel rows
        /// (60). GetExpectedHeight takes the largest.
        /// </summary>
        protected Dictionary<string, double> groupedHostPanelHeights;

        public EditorPanel() {
            tabsVisible = false;
            values = new Dictionary<string, ValuePanel>();
            valueNameLookup = new Dictionary<string, string>();
            groupedHostPanels = new Dictionary<string, StackPanel>();
            groupedHostPanelHeights = new Dictionary<string, double>();
            Background = (SolidColorBrush) Resources["StandardDarkBackgroundBrush"];
            SetupValuesHostPanel();
        }

        private void SetupValuesHostPanel() {
            StackPanel defaultValuesPanel = new StackPanel();
            tabHost = new EditorTabControl();
            // Keeps the tab control's own style so ShowTabHeader can later put it on the tab
            // items.
            visibleStyle = tabHost.Style;
            HideTabHeader();

            defaultValuesPanel.Margin = new Thickness(0, 8, 0, 8);

            // The default group is registered up front so headers and ungrouped panels always have
            // a host.
            groupedHostPanels.Add(DEFAULT_GROUP_NAME, defaultValuesPanel);
            groupedHostPanelHeights.Add(DEFAULT_GROUP_NAME, 0);
            AddTabItem(DEFAULT_GROUP_NAME, defaultValuesPanel);

            AddChild(tabHost);
        }

        private void HideTabHeader() {
            Style hiddenStyle = new Style();
            // The container style sets every tab item to Collapsed.
            hiddenStyle.Setters.Add(new Setter(VisibilityProperty, Visibility.Collapsed));
            tabHost.ItemContainerStyle = hiddenStyle;
            tabsVisible = false;
        }

        private void ShowTabHeader() {
            tabHost.ItemContainerStyle = visibleStyle;
            tabsVisible = true;
        }

        public void SetHorizontalContentMargins(double left, double right) {
        }

        protected void ApplyGrouping() {
            // Takes the default group's tab out of the tab control. Its panels stay in values and
            // still appear in GetJson.
            tabHost.Items.Remove(defaultTabItem);
        }

        protected void AddValuePanel(ValuePanel panel) {
            // Hidden panels get zero height and collapse, but they are still added to values, so
            // they still take part in GetJson, SetJson and validation.
            if (panel.IsHidden) {
                panel.Height = 0;
                panel.Visibility = Visibility.Collapsed;
            }
            // Dictionary.Add throws on a repeated ValueName.
            values.Add(panel.ValueName, panel);
            valueNameLookup.Add(panel.ValueName.ToLower().Replace(" ", "_"), panel.ValueName);
            PanelsAdded(new List<ValuePanel>() { panel });
        }

        protected void AddHeaderSection(string headerText) {
            AddHeaderSection(headerText, DEFAULT_GROUP_NAME);
        }

        protected void AddHeaderSection(string headerText, string groupName) {
            Grid grid = new Grid();
            TextBlock headerTextBlock = new TextBlock();
            headerTextBlock.Text = headerText;
            headerTextBlock.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#AAAAAA"));
            headerTextBlock.Margin = new Thickness(8, 0, 0, 0);
            grid.Children.Add(headerTextBlock);
            // The indexer throws KeyNotFoundException if groupName has no host yet. Only the
            // default group and groups created by earlier panels have one.
            groupedHostPanelHeights[groupName] += DEFAULT_HEADER_HEIGHT;
            groupedHostPanels[groupName].Children.Add(grid);
        }

        protected void AddValuePanel(string name, ValuePanel panel) {
            // Assigning ValueName runs the panel's ValueNameChanged hook before registration. This
            // overload does not apply the IsHidden collapse.
            panel.ValueName = name;
            values.Add(panel.ValueName, panel);
            valueNameLookup.Add(panel.ValueName.ToLower().Replace(" ", "_"), panel.ValueName);
            PanelsAdded(new List<ValuePanel>() { panel });
        }

        /// <summary>
        /// All panels are registered first and then laid out together, so panels of one group in
        /// this list share one grid row.
        /// </summary>
        protected void AddValuePanels(List<ValuePanel> panels) {
            foreach (ValuePanel panel in panels) {
                if (panel.IsHidden) {
                    panel.Height = 0;
                    panel.Visibility = Visibility.Collapsed;
                }
                values.Add(panel.ValueName, panel);
                valueNameLookup.Add(panel.ValueName.ToLower().Replace(" ", "_"), panel.ValueName);
            }
            PanelsAdded(panels);
        }

        public void SetDefaultName(string defaultName) {
            if (values.ContainsKey(NAME_VALUE_KEY)) {
                // Acts only when a panel named exactly "Name" exists.
                values[NAME_VALUE_KEY].SetValueText(defaultName);
            }
        }

        protected string EscapeString(string text) {
            // Returns the text as a quoted, escaped JSON string literal, so a"b becomes "a\"b".
            return JsonConvert.ToString(text);
        }

        protected List<ValuePanel> Panels(params ValuePanel[] list) {
            List<ValuePanel> panelList = new List<ValuePanel>();
            for (int i = 0; i < list.Length; i++) {
                panelList.Add(list[i]);
            }
            return panelList;
        }

        /// <summary>
        /// Example: panel A has no group, B and C are in "Size", and C is hidden. A gets the
        /// default group name and a column in the default grid. B gets a column in the Size grid; C
        /// is counted but gets no column. A Size tab is created and both grids are appended as
        /// rows. Each group height rises by 60, and tab headers are shown because Size is not the
        /// default group.
        /// </summary>
        protected virtual void PanelsAdded(List<ValuePanel> panels) {
            Dictionary<string, Grid> groupedPanels = new Dictionary<string, Grid>();
            Dictionary<string, int> columnCounts = new Dictionary<string, int>();

            for (int i = 0; i < panels.Count; i++) {
                ValuePanel panel = panels[i];
                if (string.IsNullOrEmpty(panel.GroupName)) {
                    // Writes the default name back onto the panel, so later reads of GroupName
                    // return it.
                    panel.GroupName = DEFAULT_GROUP_NAME;
                }
                if (!columnCounts.ContainsKey(panel.GroupName)) {
                    columnCounts.Add(panel.GroupName, 0);
                    groupedPanels.Add(panel.GroupName, new Grid());
                }
                if (!panel.IsHidden) {
                    columnCounts[panel.GroupName]++;
                    // Columns are zero-based and assigned in list order, so visible panels sit
                    // left to right in the order given.
                    panel.SetValue(Grid.ColumnProperty, columnCounts[panel.GroupName] - 1);
                    groupedPanels[panel.GroupName].ColumnDefinitions.Add(new ColumnDefinition());
                    groupedPanels[panel.GroupName].Children.Add(panel);
                }

                // A group gets its own host panel and tab the first time it is seen.
                if (!groupedHostPanels.ContainsKey(panel.GroupName)) {
                    StackPanel groupHostPanel = new StackPanel();
                    groupHostPanel.Margin = new Thickness(0, 8, 0, 8);
                    groupedHostPanels.Add(panel.GroupName, groupHostPanel);
                    groupedHostPanelHeights.Add(panel.GroupName, 0);
                    AddTabItem(panel.GroupName, groupedHostPanels[panel.GroupName]);
                }
            }
            foreach (string groupName in columnCounts.Keys) {
                // A row made only of hidden panels adds no height, though its empty grid is still
                // appended.
                if (columnCounts[groupName] > 0) {
                    groupedHostPanelHeights[groupName] += ValuePanel.DEFAULT_PANEL_HEIGHT;
                }
                groupedHostPanels[groupName].Children.Add(groupedPanels[groupName]);
                if (groupName != DEFAULT_GROUP_NAME && !tabsVisible) {
                    ShowTabHeader();
                }
            }
        }

        private void AddTabItem(string groupName, StackPanel host) {
            TabItem item = new TabItem();
            item.Content = host;

            Border border = new Border();
            border.Margin = new Thickness(2, 4, 2, 0);
            border.Padding = new Thickness(4, 4, 4, 4);
            border.Background = (SolidColorBrush)Resources["StandardDarkBackgroundBrush"];
            border.BorderBrush = (SolidColorBrush)Resources["StandardDarkItemBackgroundBrush"];
            border.CornerRadius = new CornerRadius(4, 4, 0, 0);
            border.BorderThickness = new Thickness(1, 1, 1, 0);
            border.Height = DEFAULT_HEADER_HEIGHT;

            StackPanel stackPanel = new StackPanel() { Orientation = Orientation.Horizontal };
            TextBlock textBlock = new TextBlock();
            textBlock.Text = groupName == DEFAULT_GROUP_NAME ? "Default" : groupName;
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            textBlock.Margin = new Thickness(6, 0, 4, 0);
            stackPanel.Children.Add(textBlock);

            item.Header = stackPanel;

            tabHost.Items.Add(item);
            if (groupName == DEFAULT_GROUP_NAME) {
                // Remembered so ApplyGrouping can remove it.
                defaultTabItem = item;
            }
        }

        /// <summary>
        /// Example: the default group holds one header and one row (28 + 60 = 88) and Size holds
        /// one row (60). The largest is 88, and with tabs shown 24 is added, giving 112.
        /// </summary>
        public virtual double GetExpectedHeight() {
            double longestSide = 0;
            foreach (string groupName in groupedHostPanelHeights.Keys) {
                double height = groupedHostPanelHeights[groupName];
                if (height > longestSide) {
                    longestSide = height;
                }
            }
            if (tabsVisible) {
                longestSide += TAB_HEADER_HEIGHT;
            }
            return longestSide;
        }

        public virtual string GetJson() {
            StringBuilder builder = new StringBuilder();
            builder.Append("{");
            foreach (string valueKey in values.Keys) {
                ValuePanel panel = values[valueKey];
                // A length above 1 means an entry already follows the opening brace. The separator
                // therefore goes only between entries, as in {"name": "Box",\n"width": 2.5}.
                if (builder.Length > 1) {
                    builder.Append(",\n");
                }
                builder.Append(panel.GetJson());
            }
            builder.Append("}");
            return builder.ToString();
        }

        public bool AllValuesValid() {
            bool valid = true;
            foreach (string valueKey in values.Keys) {
                // Every panel is validated with no early exit, so each one updates its error
                // highlight.
                if (!values[valueKey].ValidateInput()) {
                    valid = false;
                }
            }
            return valid;
        }

        public virtual void SetJson(string jsonText) {
            string tokenName = null;
            string tokenValue = null;
            JObject jsonObject = JObject.Parse(jsonText);
            foreach (JToken child in jsonObject.Children()) {
                // For a top-level property, Path is its name. It is matched against the lowercase
                // underscore keys, so keys written by GetJson map back to their panels and unknown
                // keys are skipped.
                tokenName = child.Path.ToString();

                if (valueNameLookup.ContainsKey(tokenName)) {
                    string valueName = valueNameLookup[tokenName];
                    if (child.Type == JTokenType.Property) {
                        JProperty childProperty = (JProperty)child;
                        // A nested object is flattened into a one-level JSON string whose values
                        // are all strings and handed to the panel as text. For example, {"x": 1,
                        // "y": true} becomes {"x": "1","y": "True"}.
                        if (childProperty.Value.Type == JTokenType.Object) {
                            string propertiesJson = "";
                            foreach (JProperty item in childProperty.Value.Children()) {
                                if (string.IsNullOrEmpty(propertiesJson)) {
                                    propertiesJson = EscapeString(item.Name) + ": " + EscapeString(item.Value.ToString());
                                } else {
                                    propertiesJson = propertiesJson + "," + EscapeString(item.Name) + ": " + EscapeString(item.Value.ToString());
                                }
                            }
                            propertiesJson = "{" + propertiesJson + "}";
                            values[valueName].SetValueText(propertiesJson);
                        } else {
                            // Scalars and arrays pass as their token text; a string value arrives
                            // without its quotes.
                            tokenValue = childProperty.Value.ToString();
                            values[valueName].SetValueText(tokenValue);
                        }
                    }
                }
            }
        }
    }
}
