/*
 * Builds the circular ring input form: outer and inner radius, a circle point count and the shared
 * fields.
 */
using tortario.controls.editor;

namespace tortario.controls.shapes
{
    //円形Ring入力欄
    public partial class RingShapePanel : ShapePanel
    {
        public RingShapePanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            shapeType = ShapeType.Ring;
            AddValuePanel("Outer Radius", new FloatValuePanel());
            AddValuePanel("Inner Radius", new FloatValuePanel());
            // The count starts at 32, which the base constructor sets before this body runs.
            AddValuePanel(new IntValuePanel("Circle Points", defaultPointCount));
            base.LoadCommonPanels();
        }
    }
}
