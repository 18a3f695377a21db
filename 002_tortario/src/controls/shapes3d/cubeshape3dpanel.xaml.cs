/*
 * Cube form with one edge Length field that defaults to 2.0, followed by the shared position and
 * Name fields from LoadCommonPanels.
 */
using tortario.controls.editor;
using System.Windows.Controls;


namespace tortario.controls.shapes3d
{
    public partial class CubeShape3dPanel : Shape3dPanel
    {
        public CubeShape3dPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            this.shapeType = Shape3dType.Cube;
            AddValuePanel(new FloatValuePanel("Length", 2.0f));
            LoadCommonPanels();
        }
    }
}
