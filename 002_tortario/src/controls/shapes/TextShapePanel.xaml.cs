/*
 * Builds the editor panel for a 2D text shape: required text and font fields, with the font
 * choices and default taken from common.Settings, then a height field and the shared shape fields.
 */
using ICSharpCode.AvalonEdit.Document;
using System.Windows;
using System.Windows.Controls;

namespace tortario.controls.shapes
{
    /// <summary>
    /// Interaction logic for TextShapePanel.xaml
    /// </summary>
    public partial class TextShapePanel : ShapePanel
    {
        public TextShapePanel()
        {
            InitializeComponent();
            LoadDefaults();
        }
        private void LoadDefaults()
        {
            shapeType = ShapeType.Text;
            // Text and Font are flagged IsValueRequired; Height has no such flag.
            AddValuePanel(
                "Text",
                new editor.StringValuePanel() { IsValueRequired = true }
                );
            AddValuePanel(
                "Font",
                new editor.FontDictionaryValuePanel("Font", common.Settings.FontFiles, common.Settings.DefaultFontKey) { IsValueRequired = true }
                );
            AddValuePanel(
                "Height",
                new editor.FloatValuePanel()
                );
            LoadCommonPanels();
        }
    }
}
