/*
 * Builds the editor panel for a tetrahedron with a base length and a height, both defaulting to 2,
 * followed by the shared Shape3dPanel fields.
 */
using System.Windows;

namespace tortario.controls.shapes3d
{
    /// <summary>
    /// Interaction logic for TetrahedronShape3dPanel.xaml
    /// </summary>
    public partial class TetrahedronShape3dPanel : Shape3dPanel
    {
        public TetrahedronShape3dPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }
        private void LoadDefaults()
        {
            // The type tag is set before the fields, and LoadCommonPanels is called last.
            shapeType = Shape3dType.Tetrahedron;
            AddValuePanel(
                new editor.FloatValuePanel(
                    "Base Length",
                    2.0f
                    )
                );
            AddValuePanel(
                new editor.FloatValuePanel(
                    "Height",
                    2.0f
                    )
                );
            LoadCommonPanels();
        }
    }
}
