/*
 * Builds the hexagon input form: a single radius field followed by the shared fields.
 */
using tortario.controls.editor;

namespace tortario.controls.shapes
{
    /// <summary>
    /// 六角形の入力欄
    /// </summary>
    public partial class HexagonShapePanel : ShapePanel
    {
        public HexagonShapePanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            shapeType = ShapeType.Hexagon;
            // Radius is the only shape-specific field, and no point count is offered.
            AddValuePanel("Radius", new FloatValuePanel());
            base.LoadCommonPanels();
        }
    }
}
