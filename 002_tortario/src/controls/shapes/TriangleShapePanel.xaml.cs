
/*
 * Builds the editor panel for a triangle shape given by three vertices. The constructor loads the
 * XAML layout, then LoadDefaults tags the shape type and adds one X/Y pair per vertex before the
 * shared shape fields.
 */
namespace tortario.controls.shapes
{
    /// <summary>
    /// Interaction logic for TriangleShapePanel.xaml
    /// </summary>
    public partial class TriangleShapePanel : ShapePanel
    {
        public TriangleShapePanel()
        {
            InitializeComponent();
            LoadDefaults();
        }
        private void LoadDefaults()
        {
            shapeType = ShapeType.Triangle;
            // Each Panels call groups one vertex's X and Y fields together, in vertex order 1 to
            // 3.
            AddValuePanels(
                Panels(
                    new editor.FloatValuePanel("X1"), 
                    new editor.FloatValuePanel("Y1")
                    )
                );
            AddValuePanels(
                Panels(
                    new editor.FloatValuePanel("X2"),
                    new editor.FloatValuePanel("Y2")
                    )
                );
            AddValuePanels(
                Panels(
                    new editor.FloatValuePanel("X3"),
                    new editor.FloatValuePanel("Y3")
                    )
                );
            LoadCommonPanels();
        }
    }
}
