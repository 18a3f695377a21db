/*
 * Builds the editor panel for a 3D box with X, Y and Z size fields, defaulting to a 4 by 2 by 2
 * box, followed by the shared fields from Shape3dPanel.
 */
using System.Windows;

namespace tortario.controls.shapes3d
{
    /// <summary>
    /// Interaction logic for BoxShape3dPanel.xaml
    /// </summary>
    public partial class BoxShape3dPanel : Shape3dPanel
    {
        public BoxShape3dPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }
        private void LoadDefaults()
        {
            // The tag is set first; LoadCommonPanels is called only after the three size fields
            // are added.
            shapeType = Shape3dType.Box;
            AddValuePanel(
                new editor.FloatValuePanel(
                    "Size X",
                    4.0f
                    )
                );
            AddValuePanel(
                new editor.FloatValuePanel(
                    "Size Y",
                    2.0f
                    )
                );
            AddValuePanel(
                new editor.FloatValuePanel(
                    "Size Z",
                    2.0f
                    )
                );
            LoadCommonPanels();
        }
    }
}
