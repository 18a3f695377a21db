/*
 * Builds the rhombus input form with width and height fields and then the shared fields.
 */
using tortario.controls.editor;

namespace tortario.controls.shapes
{
    /// <summary>
    /// ひし形の入力欄
    /// </summary>
    public partial class RhombusShapePanel : ShapePanel
    {
        public RhombusShapePanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            shapeType = ShapeType.Rhombus;
            AddValuePanel("Width", new FloatValuePanel());
            AddValuePanel("Height", new FloatValuePanel());
            // Adds the position, scale, rotation, flip and name fields after width and height.
            base.LoadCommonPanels();
        }
    }
}
