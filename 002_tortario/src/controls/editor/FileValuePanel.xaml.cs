/*
 * A labelled text field holding a file path, with a browse button and a check against the file
 * system. The text box is the source of truth: every read first copies its text into the value
 * field, so typed and browsed paths are both picked up.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace tortario.controls.editor {
    public partial class FileValuePanel : ValuePanel {
        private string value;
        public bool IsValidPathRequired { get; set; }

        public string Value {
            get { return GetValue(); }
            set { SetValue(value); }
        }

        public string DefaultExtension { get; set; }
        public string FileFilter { get; set; }

        public FileValuePanel() {
            InitializeComponent();
            // Paths must name an existing file unless a caller clears this.
            IsValidPathRequired = true;
        }

        public FileValuePanel(string valueName)
            : base(valueName) {
            InitializeComponent();
            ValueNameChanged(valueName);
            IsValidPathRequired = true;
        }

        public FileValuePanel(string valueName, string defaultValue)
            : base(valueName) {
            InitializeComponent();
            // InitializeComponent must run first, because setting Value writes to textValue.
            this.Value = defaultValue;
            ValueNameChanged(valueName);
            IsValidPathRequired = true;
        }

        private string GetValue() {
            ApplyValue();
            return value;
        }

        private void SetValue(string value) {
            this.value = value;
            textValue.Text = this.value.ToString();
        }

        public override string GetValueJson() {
            ApplyValue();
            // Emits the path as a quoted JSON string, so C:\a.stl becomes "C:\\a.stl".
            return EscapeString( value );
        }

        private void ApplyValue() {
            this.value = textValue.Text;
        }

        protected override void ValueNameChanged(string valueName) {
            textLabel.Text = valueName;
        }

        public override void SetValueText(string text) {
            this.textValue.Text = text;
            ApplyValue();
        }

        public override bool ValidateInput() {
            // The empty check runs first. An empty path still fails when IsValueRequired is false
            // but IsValidPathRequired is true, since File.Exists returns false for an empty
            // string.
            if (IsValueRequired && string.IsNullOrEmpty(textValue.Text)) {
                textValue.Background = errorBrush;
                return false;
            } else if (IsValidPathRequired && !System.IO.File.Exists(textValue.Text)) {
                textValue.Background = errorBrush;
                return false;
            } else {
                textValue.Background = backgroundBrush;
                return true;
            }
        }

        private void btnSelectFile_Click(object sender, RoutedEventArgs e) {
            PromptSelectFile();
        }

        private void PromptSelectFile() {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.DefaultExt = DefaultExtension;
            dialog.Filter = FileFilter;

            Nullable<bool> result = dialog.ShowDialog();

            // A cancelled dialog leaves the current text unchanged. The chosen path reaches the
            // value field only on the next read.
            if (result == true ) {
                textValue.Text = dialog.FileName;
            }
        }
    }
}
