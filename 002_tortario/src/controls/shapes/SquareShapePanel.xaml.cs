/*
 * Builds the square input form from a single length field followed by the shared fields, tagged
 * with the Square shape type.
 */
using tortario.controls.editor;

namespace tortario.controls.shapes
{
    /// 正方形入力欄
    public partial class SquareShapePanel : ShapePanel
    {
        public SquareShapePanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            shapeType = ShapeType.Square;
            AddValuePanel("Length", new FloatValuePanel());
            base.LoadCommonPanels();
        }
    }
}
