/*
 * Builds the polygon input form, which takes its outline as one WKT text field instead of numeric
 * sizes, followed by the shared fields.
 */
using tortario.controls.editor;

namespace tortario.controls.shapes
{
    /// <summary>
    /// 多角形の入力欄
    /// </summary>
    public partial class PolygonShapePanel : ShapePanel
    {
        public PolygonShapePanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            shapeType = ShapeType.Polygon;
            AddValuePanel("Polygon WKT", new StringValuePanel());
            base.LoadCommonPanels();
        }
    }
}
