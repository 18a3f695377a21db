/*
 * Builds the rectangle input form from width and height fields plus the shared fields.
 */
using tortario.controls.editor;

namespace tortario.controls.shapes
{
    /// <summary>
    /// 長方形の入力欄
    /// </summary>
    public partial class RectangleShapePanel : ShapePanel
    {
        public RectangleShapePanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            // This must be set before GetJson runs, or the base default of Unknown is written as
            // "unknown".
            shapeType = ShapeType.Rectangle;
            AddValuePanel("Width", new FloatValuePanel());
            AddValuePanel("Height", new FloatValuePanel());
            base.LoadCommonPanels();
        }
    }
}
