/*
 * Builds the circle input form from a radius, a point count for the outline and the shared fields.
 */
using tortario.controls.editor;

namespace tortario.controls.shapes
{
    /// <summary>
    /// 円形の入力欄
    /// </summary>
    public partial class CircleShapePanel : ShapePanel
    {
        public CircleShapePanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            shapeType = ShapeType.Circle;
            AddValuePanel("Radius", new FloatValuePanel());
            // The point count starts at 32, which the base constructor sets before this runs.
            AddValuePanel(new IntValuePanel("Circle Points", defaultPointCount));
            base.LoadCommonPanels();
        }
    }
}
