/*
 * Builds the pentagon input form: one radius field and then the shared fields from the base.
 */
using tortario.controls.editor;

namespace tortario.controls.shapes
{
    /// <summary>
    /// 五角形の入力欄
    /// </summary>
    public partial class PentagonShapePanel : ShapePanel
    {
        public PentagonShapePanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            // GetJson emits this as "pentagon" in the shape_type entry.
            shapeType = ShapeType.Pentagon;
            AddValuePanel("Radius", new FloatValuePanel());
            base.LoadCommonPanels();
        }
    }
}
