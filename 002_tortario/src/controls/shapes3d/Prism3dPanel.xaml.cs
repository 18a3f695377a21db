/*
 * Builds the editor panel for a 3D prism. Width, depth and height default to 4, 2 and 2, and a top
 * offset along X defaults to 0. The shared Shape3dPanel fields are appended after these.
 */
using System.Windows;

namespace tortario.controls.shapes3d
{
    /// <summary>
    /// Interaction logic for Prism3dPanel.xaml
    /// </summary>
    public partial class PrismShape3dPanel : Shape3dPanel
    {
        public PrismShape3dPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }
        private void LoadDefaults()
        {
            shapeType = Shape3dType.Prism;
            // This overload takes only the value panel, with no separate name argument like the
            // one the 2D shape panels pass.
            AddValuePanel(
                new editor.FloatValuePanel(
                    "Width",
                    4.0f
                    )
                );
            AddValuePanel(
                new editor.FloatValuePanel(
                    "Depth",
                    2.0f
                    )
                );
            AddValuePanel(
                new editor.FloatValuePanel(
                    "Height",
                    2.0f
                    )
                );
            AddValuePanel(
                new editor.FloatValuePanel(
                    "Top Offset X",
                    0.0f
                    )
                );
            LoadCommonPanels();
        }
    }
}
