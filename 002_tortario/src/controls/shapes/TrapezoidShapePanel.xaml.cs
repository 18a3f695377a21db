/*
 * Builds the editor panel for a trapezoid shape from a top width, a bottom width and a height,
 * each registered under an explicit name, followed by the shared shape fields from ShapePanel.
 */
using System.Windows;
using System.Windows.Controls;

namespace tortario.controls.shapes
{
    /// <summary>
    /// Interaction logic for TrapezoidShapePanel.xaml
    /// </summary>
    public partial class TrapezoidShapePanel : ShapePanel
    {
        public TrapezoidShapePanel()
        {
            InitializeComponent();
            LoadDefaults();
        }
        private void LoadDefaults()
        {
            // The tag is set before any field is added, and LoadCommonPanels is called last, after
            // the three trapezoid fields.
            shapeType = ShapeType.Trapezoid;
            AddValuePanel(
                "Top Width",
                new editor.FloatValuePanel()
                );
            AddValuePanel(
                "Bottom Width",
                new editor.FloatValuePanel()
                );
            AddValuePanel(
                "Height",
                new editor.FloatValuePanel()
                );
            LoadCommonPanels();
        }
    }
}
