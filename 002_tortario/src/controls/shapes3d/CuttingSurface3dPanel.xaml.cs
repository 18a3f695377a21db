/*
 * Builds the editor panel for a cutting surface, a 3D shape type sized only in X and Y, with both
 * sizes defaulting to 20, followed by the shared Shape3dPanel fields.
 */
using System.Windows;

namespace tortario.controls.shapes3d
{
    /// <summary>
    /// Interaction logic for CuttingSurface3dPanel.xaml
    /// </summary>
    public partial class CuttingSurface3dPanel : Shape3dPanel
    {
        public CuttingSurface3dPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }
        private void LoadDefaults()
        {
            // No Z size field is added for this type.
            shapeType = Shape3dType.CuttingSurface;
            AddValuePanel(
                new editor.FloatValuePanel(
                    "Size X",
                    20.0f
                    )
                );
            AddValuePanel(
                new editor.FloatValuePanel(
                    "Size Y",
                    20.0f
                    )
                );
            LoadCommonPanels();
        }
    }
}
