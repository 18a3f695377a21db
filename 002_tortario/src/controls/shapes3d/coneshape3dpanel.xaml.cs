/*
 * Cone form: sets the shape type, adds radius 1.0, height 4.0 and a circle point count taken from
 * the base default of 32, then appends the common position and name fields.
 */
using tortario.controls.editor;
using System.Windows.Controls;


namespace tortario.controls.shapes3d
{
    public partial class ConeShape3dPanel : Shape3dPanel
    {
        public ConeShape3dPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            this.shapeType = Shape3dType.Cone;
            AddValuePanel(new FloatValuePanel("Radius", 1.0f));
            AddValuePanel(new FloatValuePanel("Height", 4.0f));
            AddValuePanel(new IntValuePanel("Circle Points", this.defaultCurvePoints));
            LoadCommonPanels();
        }
    }
}
