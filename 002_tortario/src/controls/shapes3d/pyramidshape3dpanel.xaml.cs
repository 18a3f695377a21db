/*
 * Pyramid form with a base length of 2.0 and a height of 4.0, then the common position and Name
 * fields. The shape type is set before any fields are added.
 */
using tortario.controls.editor;
using System.Windows.Controls;


namespace tortario.controls.shapes3d
{
    public partial class PyramidShape3dPanel : Shape3dPanel
    {
        public PyramidShape3dPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            this.shapeType = Shape3dType.Pyramid;
            AddValuePanel(new FloatValuePanel("Base Length", 2.0f));
            AddValuePanel(new FloatValuePanel("Height", 4.0f));
            LoadCommonPanels();
        }
    }
}
