/*
 * Builds the ellipse input form from width, height, an ellipse point count starting at 32, and the
 * shared fields.
 */
using tortario.controls.editor;

namespace tortario.controls.shapes
{
    /// <summary>
    /// 楕円の入力欄
    /// </summary>
    public partial class EllipseShapePanel : ShapePanel
    {
        public EllipseShapePanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            // The type is set before any panel is added, and GetJson writes it as "ellipse".
            shapeType = ShapeType.Ellipse;
            AddValuePanel("Width", new FloatValuePanel());
            AddValuePanel("Height", new FloatValuePanel());
            AddValuePanel(new IntValuePanel("Ellipse Points", defaultPointCount));
            base.LoadCommonPanels();
        }
    }
}
