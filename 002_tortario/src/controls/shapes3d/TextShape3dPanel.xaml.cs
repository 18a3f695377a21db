/*
 * Builds the editor panel for 3D text: required text and font fields, with font choices and
 * default from common.Settings, a text height defaulting to 2 and a height defaulting to 1, then
 * the shared Shape3dPanel fields.
 */
using System.Windows;
using System.Windows.Controls;

namespace tortario.controls.shapes3d
{
    /// <summary>
    /// Interaction logic for TextShape3dPanel.xaml
    /// </summary>
    public partial class TextShape3dPanel : Shape3dPanel
    {
        public TextShape3dPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }
        private void LoadDefaults()
        {
            shapeType = Shape3dType.Text;
            // Only Text and Font are marked IsValueRequired; the two height fields start with
            // defaults instead.
            AddValuePanel(
                "Text",
                new editor.StringValuePanel() { IsValueRequired = true }
                );
            AddValuePanel(
                "Font",
                new editor.FontDictionaryValuePanel("Font", common.Settings.FontFiles, common.Settings.DefaultFontKey) { IsValueRequired = true }
                );
            AddValuePanel(
                new editor.FloatValuePanel(
                    "Text Height",
                    2.0f
                    )
                );
            AddValuePanel(
                new editor.FloatValuePanel(
                    "Height",
                    1.0f
                    )
                );
            LoadCommonPanels();
        }
    }
}
