/*
 * Builds the capsule input form by registering width and height fields and an arc point count
 * under the Capsule shape type, then adding the shared fields.
 */
using tortario.controls.editor;

namespace tortario.controls.shapes
{
    /// <summary>
    /// カプセル形の入力欄
    /// </summary>
    public partial class CapsuleShapePanel : ShapePanel
    {
        public CapsuleShapePanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            shapeType = ShapeType.Capsule;
            AddValuePanel("Width", new FloatValuePanel());
            AddValuePanel("Height", new FloatValuePanel());
            // The count starts at defaultPointCount, which the base constructor sets to 32 before
            // this body runs.
            AddValuePanel(new IntValuePanel("Arc Points", defaultPointCount));
            base.LoadCommonPanels();
        }
    }
}
