/*
 * Base class for a single named editor field. Subclasses override the hook methods for display and
 * the virtual value methods. The base turns the value name into a JSON key and supplies the
 * brushes for normal and error states. The ValueName, DisplayName and IsReadOnly setters store the
 * value and then call the matching hook; IsHidden and GroupName only store it.
 */
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace tortario.controls.editor {
    public class ValuePanel : UserControl {
        /// <summary>
        /// Row height that EditorPanel adds for each row of visible panels.
        /// </summary>
        public const double DEFAULT_PANEL_HEIGHT = 60;

        protected bool isHidden;
        protected bool isReadOnly;
        /// <summary>
        /// Starts false, and nothing in this class changes it.
        /// </summary>
        protected bool isEdited;
        protected string displayName;
        protected string groupName;
        protected string valueName;
        protected SolidColorBrush backgroundBrush;
        protected SolidColorBrush errorBrush;

        public bool IsEdited { get { return isEdited; } }

        public bool IsHidden {
            get { return isHidden; }
            set { SetIsHidden(value); }
        }

        public bool IsReadOnly {
            get { return isReadOnly; }
            set { SetIsReadOnly(value); }
        }

        public bool IsValueRequired { get; set; }

        public string ValueName {
            get { return valueName; }
            set { SetValueName(value); }
        }

        public string DisplayName {
            get { return displayName; }
            set { SetDisplayName(value); }
        }

        public string GroupName {
            get { return groupName; }
            set { SetGroupName(value); }
        }

        public ValuePanel() {
            LoadDefaults();
        }

        /// <summary>
        /// This constructor assigns the field directly, so ValueNameChanged does not run here. The
        /// subclasses shown call it themselves.
        /// </summary>
        public ValuePanel(string valueName) {
            this.valueName = valueName;
            LoadDefaults();
        }

        private void LoadDefaults() {
            isEdited = false;
            isHidden = false;
            IsValueRequired = false;

            // Both brushes come from application-level resources, so a running Application is
            // required.
            backgroundBrush = (SolidColorBrush) Application.Current.Resources["StandardDarkEmptyBackgroundBrush"];
            errorBrush = (SolidColorBrush) Application.Current.Resources["StandardDarkActiveBackgroundBrush"];
        }

        public string GetJson() {
            // Example: ValueName "Wall Thickness" with value 3 gives "wall_thickness": 3.
            // EditorPanel uses the same key form for its lookup in SetJson.
            return "\"" + this.valueName.ToLower().Replace(" ", "_") + "\": " + GetValueJson();
        }

        private void SetValueName(string value) {
            valueName = value;
            ValueNameChanged(valueName);
        }

        private void SetDisplayName(string value) {
            displayName = value;
            DisplayNameChanged(displayName);
        }

        private void SetIsHidden(bool value) {
            // Only stored. EditorPanel reads it when the panel is added, so a later change does
            // not alter the layout.
            isHidden = value;
        }

        private void SetIsReadOnly(bool value) {
            isReadOnly = value;
            ReadOnlyChanged(isReadOnly);
        }

        private void SetGroupName(string value) {
            // Also read by EditorPanel when the panel is added; an empty value is replaced there
            // by the default group.
            groupName = value;
        }

        public virtual double GetExpectedHeight() {
            return DEFAULT_PANEL_HEIGHT;
        }

        protected virtual void ValueNameChanged(string valueName) { }
        protected virtual void DisplayNameChanged(string displayName) { }
        protected virtual void ReadOnlyChanged(bool value) { }

        protected string EscapeString(string text) {
            return JsonConvert.ToString(text);
        }

        /// <summary>
        /// Overrides return a complete JSON value, including the quotes for strings, because
        /// GetJson appends it unchanged.
        /// </summary>
        public virtual string GetValueJson() { return ""; }
        public virtual void SetValueText(string text) { }
        public virtual void SetHorizontalContentMargins(double left, double right) { }
        public virtual bool ValidateInput() { return true; }
    }
}
