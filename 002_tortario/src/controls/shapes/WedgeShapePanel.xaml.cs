/*
 * Builds the editor panel for a wedge shape with a radius, an angle edited through a rotation
 * panel and an arc point count, then the shared shape fields.
 */
using System.Windows;
using System.Windows.Controls;

namespace tortario.controls.shapes
{
    /// <summary>
    /// Interaction logic for WedgeShapePanel.xaml
    /// </summary>
    public partial class WedgeShapePanel : ShapePanel
    {
        public WedgeShapePanel()
        {
            InitializeComponent();
            LoadDefaults();
        }
        private void LoadDefaults()
        {
            shapeType = ShapeType.Wedge;
            AddValuePanel(
                "Radius",
                new editor.FloatValuePanel()
                );
            AddValuePanel(
                "Angle",
                new editor.RotationValuePanel()
                );
            // The arc point count starts at defaultPointCount, which this class inherits rather
            // than defines.
            AddValuePanel(
                new editor.IntValuePanel(
                    "Arc Points", 
                    defaultPointCount
                    )
                );
            LoadCommonPanels();
        }
    }
}
