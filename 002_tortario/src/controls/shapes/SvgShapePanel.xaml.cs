/*
 * Builds the SVG input form: an SVG file path, width, height, a sampling level starting at 5, and
 * then the shared fields.
 */
using tortario.controls.editor;

namespace tortario.controls.shapes
{
    /// SVGの入力欄
    public partial class SvgShapePanel : ShapePanel
    {
        public SvgShapePanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            shapeType = ShapeType.Svg;
            AddValuePanel("Svg Path", new SvgFileValuePanel());
            AddValuePanel("Width", new FloatValuePanel());
            AddValuePanel("Height", new FloatValuePanel());
            // This integer panel starts at 5, whereas the point-count fields of the other shapes
            // start at defaultPointCount.
            AddValuePanel("Sampling Level", new IntValuePanel("Sampling Level", 5));
            base.LoadCommonPanels();
        }
    }
}
