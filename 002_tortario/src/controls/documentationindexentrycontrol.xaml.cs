/*
 * A WPF user control shows the description of one documentation index entry in a text block. When
 * the grid under it gets a mouse-up, it raises EntrySelected with that entry wrapped in a
 * DocumentationIndexEntryEventArgs. Every assignment to Entry goes through SetEntry, which
 * refreshes the text. A separate event-args class bundles a display mode with a wireframe scale
 * and a brightness.
 */
using tortario.common;
using System;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace tortario.controls
{
    /// <summary>
    /// Interaction logic for DocumentationIndexEntryControl.xaml
    /// </summary>
    public partial class DocumentationIndexEntryControl : UserControl
    {
        private DocumentationIndexEntry entry;
        public DocumentationIndexEntry Entry { get => entry; set => SetEntry(value); }
        public event DocumentationIndexEntrySelectedHandler EntrySelected;
        public DocumentationIndexEntryControl()
        {
            InitializeComponent();
            // Runs after InitializeComponent because SetEntry writes to tblkSearchResultText,
            // which only exists once the XAML has loaded.
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            Entry = new DocumentationIndexEntry();
        }

        private void SetEntry(DocumentationIndexEntry value)
        {
            entry = value;
            // An entry without a Document clears the text instead of reading Description.
            if (Entry.Document == null)
            {
                tblkSearchResultText.Text = "";
                return;
            }
            // A null or empty Description also shows as empty text.
            tblkSearchResultText.Text = string.IsNullOrEmpty(entry.Document.Description) ? "" : entry.Document.Description;
        }

        private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            RaiseEntrySelected(entry);
        }

        public void RaiseEntrySelected(DocumentationIndexEntry entry)
        {
            // Handlers receive this control as sender, and nothing happens when no handler is
            // attached.
            EntrySelected?.Invoke(this, new DocumentationIndexEntryEventArgs(entry));
        }

        public delegate void DocumentationIndexEntrySelectedHandler(object sender, DocumentationIndexEntryEventArgs e);
    }

    public class DocumentationIndexEntryEventArgs
    {
        private DocumentationIndexEntry entry;

        public DocumentationIndexEntryEventArgs(DocumentationIndexEntry entry)
        {
            this.entry = entry;
        }

        public DocumentationIndexEntry GetEntry()
        {
            return entry;
        }
    }
    public class DisplayModeEventArgs : EventArgs
    {
        DisplayMode mode;
        float wireframeScale;
        float brightness;
        /// <summary>
        /// Values are stored as given, with no range check, and can only be read back through the
        /// getters.
        /// </summary>
        public DisplayModeEventArgs(DisplayMode mode, float wireframeScale, float brightness)
        {
            this.mode = mode;
            this.wireframeScale = wireframeScale;
            this.brightness = brightness;
        }

        public DisplayMode GetMode() { return mode; }
        public float GetWireframeScale() { return wireframeScale; }
        public float GetBrightness() { return brightness; }
    }
}
