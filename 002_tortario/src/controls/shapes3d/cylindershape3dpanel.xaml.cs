/*
 * Cylinder form with the same fields as the cone: radius 1.0, height 4.0 and circle points from
 * the inherited default of 32, followed by the common fields. InitializeComponent runs before any
 * fields are added.
 */
using tortario.controls.editor;
using System.Windows.Controls;


namespace tortario.controls.shapes3d
{
    public partial class CylinderShape3dPanel : Shape3dPanel
    {
        public CylinderShape3dPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            this.shapeType = Shape3dType.Cylinder;
            AddValuePanel(new FloatValuePanel("Radius", 1.0f));
            AddValuePanel(new FloatValuePanel("Height", 4.0f));
            AddValuePanel(new IntValuePanel("Circle Points", this.defaultCurvePoints));
            LoadCommonPanels();
        }
    }
}
