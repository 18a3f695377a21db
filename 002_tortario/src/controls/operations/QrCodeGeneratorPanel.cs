/*
 * Input form for a QR code generator with a text field and a numeric size field. The Text property
 * returns the text field's current value on each read, and the size has no accessor in this class.
 */
using tortario.controls.editor;

namespace tortario.controls.operations
{
    public class QrCodeGeneratorPanel : EditorPanel
    {     
        private StringValuePanel textPanel;
        private FloatValuePanel sizePanel;

        public string Text { get { return GetText(); } }

        public QrCodeGeneratorPanel()
        {
            LoadPanels();
        }

        protected void LoadPanels()
        {
            textPanel = new StringValuePanel();
            AddValuePanel("Text", textPanel);
            sizePanel = new FloatValuePanel();
            AddValuePanel("Size", sizePanel);
        }

        private string GetText()
        {
            return textPanel.Value;
        }
    }
}
