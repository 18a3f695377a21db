/*
 * Builds the elliptical ring input form: outer and inner width and height, an ellipse point count
 * and the shared fields, tagged with the EllipseRing shape type.
 */
using tortario.controls.editor;

namespace tortario.controls.shapes
{
    /// <summary>
    /// 楕円Ringの入力欄
    /// </summary>
    public partial class EllipseRingShapePanel : ShapePanel
    {
        public EllipseRingShapePanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            // GetJson lowercases the enum name, so this is written as "ellipsering".
            shapeType = ShapeType.EllipseRing;
            AddValuePanel("Outer Width", new FloatValuePanel());
            AddValuePanel("Outer Height", new FloatValuePanel());
            AddValuePanel("Inner Width", new FloatValuePanel());
            AddValuePanel("Inner Height", new FloatValuePanel());
            AddValuePanel(new IntValuePanel("Ellipse Points", defaultPointCount));
            base.LoadCommonPanels();
        }
    }
}
