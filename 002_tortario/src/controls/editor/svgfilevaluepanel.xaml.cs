/*
 * Path value panel for SVG files. The path can be typed or picked through an open-file dialog
 * filtered to .svg. Validation first tries to resolve the typed path, in order: as entered, with
 * ".svg" appended, then under the base SVG folder from Settings.AppPaths. It rewrites the text box
 * to the first candidate that exists, then requires the file to exist. Value and GetValueJson read
 * the text box, so a path that validation resolved is what they return afterwards.
 */
using tortario.common;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace tortario.controls.editor
{
    /// <summary>
    /// Interaction logic for svgfilevaluepanel.xaml
    /// </summary>
    public partial class SvgFileValuePanel : ValuePanel
    {
        public string Value
        {
            get { return GetValue(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Used only by the file dialog; typed paths are resolved in ApplyBaseSvgPath instead.
        /// </summary>
        private string defaultExtension = ".svg";
        private string fileFilter = "SVG Files (*.svg)|*.svg";

        private string value;

        public SvgFileValuePanel()
        {
            InitializeComponent();
        }

        public SvgFileValuePanel(string valueName) : base(valueName)
        {
            InitializeComponent();

            ValueNameChanged(valueName);
        }

        public SvgFileValuePanel(string valueName, string defaultValue) : base(valueName)
        {
            InitializeComponent();

            Value = defaultValue;

            ValueNameChanged(valueName);
        }

        private string GetValue()
        {
            ApplyValue();
            return value;
        }

        private void SetValue(string value)
        {
            this.value = value;
            textValue.Text = this.value.ToString();
        }

        public override string GetValueJson()
        {
            ApplyValue();
            return EscapeString(value);
        }

        private void ApplyValue()
        {
            value = textValue.Text;
        }

        /// <summary>
        /// Tries to find the given file first as entered (adding the .svg extension if missing) and then in the base svgs dir.  If found, the text field is updated to the found path
        /// </summary>
        private void ApplyBaseSvgPath()
        {
            string enteredPath = textValue.Text;

            // A path that already exists is left alone, even when it lacks the .svg extension.
            if (!File.Exists(enteredPath))
            {
                if (!string.IsNullOrEmpty(enteredPath))
                {
                    string candidatePath = enteredPath;
                    // The extension check ignores case, so "logo.SVG" is not extended again.
                    if (!candidatePath.ToLower().EndsWith(".svg"))
                    {
                        candidatePath += ".svg";
                    }

                    if (File.Exists(candidatePath))
                    {
                        textValue.Text = candidatePath;
                    }
                    else
                    {
                        // A rooted candidatePath makes Combine return candidatePath alone, so only relative names
                        // are looked up under the base folder.
                        candidatePath = System.IO.Path.Combine(Settings.AppPaths.BaseSvg, candidatePath);
                        // Example: typing "arrow" with no local match tries "arrow.svg" and then
                        // BaseSvg combined with "arrow.svg". If neither exists, the text stays as
                        // typed.
                        if (File.Exists(candidatePath))
                            textValue.Text = candidatePath;
                    }
                }
            }
        }

        protected override void ValueNameChanged(string valueName)
        {
            textLabel.Text = valueName;
        }

        public override void SetValueText(string text)
        {
            textValue.Text = text;
            ApplyValue();
        }

        public override bool ValidateInput()
        {
            ApplyBaseSvgPath();

            // Runs after path resolution. When no value is required, an empty path still fails the
            // next check because File.Exists returns false for an empty string.
            if (IsValueRequired && string.IsNullOrEmpty(textValue.Text))
            {
                textValue.Background = errorBrush;
                return false;
            }

            if (!File.Exists(textValue.Text))
            {
                textValue.Background = errorBrush;
                return false;
            }

            textValue.Background = backgroundBrush;
            return true;
        }

        private void btnSelectFile_Click(object sender, RoutedEventArgs e)
        {
            PromptSelectFile();
        }

        private void PromptSelectFile()
        {
            var openFileDlg = new OpenFileDialog();

            openFileDlg.DefaultExt = defaultExtension;
            openFileDlg.Filter = fileFilter;

            var result = openFileDlg.ShowDialog();

            // ShowDialog returns a nullable bool, and comparing with true treats both null and
            // false as a cancel.
            if (result == true)
            {
                // Only the text box changes here; the value field picks it up on the next read.
                textValue.Text = openFileDlg.FileName;
            }
        }
    }
}
