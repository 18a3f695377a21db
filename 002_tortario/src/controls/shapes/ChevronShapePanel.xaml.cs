/*
 * Builds the chevron input form: width and height fields, then the shared panels from the base
 * class.
 */
using tortario.controls.editor;

namespace tortario.controls.shapes
{
    /// <summary>
    /// シェブロンの入力欄
    /// </summary>
    public partial class ChevronShapePanel : ShapePanel
    {
        public ChevronShapePanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            shapeType = ShapeType.Chevron;
            AddValuePanel("Width", new FloatValuePanel());
            AddValuePanel("Height", new FloatValuePanel());
            // Adds the position, scale, rotation, flip and name fields after width and height.
            base.LoadCommonPanels();
        }
    }
}
