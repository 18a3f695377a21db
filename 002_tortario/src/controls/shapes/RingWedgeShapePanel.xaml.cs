/*
 * Builds the ring wedge input form: outer and inner radius, an angle flagged as greater than zero,
 * an arc point count, and the shared fields.
 */
using tortario.controls.editor;

namespace tortario.controls.shapes
{
    /// <summary>
    /// 扇形Ringの入力欄
    /// </summary>
    public partial class RingWedgeShapePanel : ShapePanel
    {
        public RingWedgeShapePanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            shapeType = ShapeType.RingWedge;
            AddValuePanel("Outer Radius", new FloatValuePanel());
            AddValuePanel("Inner Radius", new FloatValuePanel());
            // IsGreaterThanZero is set on this rotation field, while the shared Rotation field has
            // no such flag.
            AddValuePanel("Angle", new RotationValuePanel() { IsGreaterThanZero = true });
            AddValuePanel(new IntValuePanel("Arc Points", defaultPointCount));
            base.LoadCommonPanels();
        }
    }
}
