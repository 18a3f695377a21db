/*
 * Tube form with outer radius 1.0, inner radius 0.75, height 4.0 and circle points from the base
 * default of 32, then the common fields. The defaults keep the inner radius below the outer one.
 */
using tortario.controls.editor;
using System.Windows.Controls;

namespace tortario.controls.shapes3d
{
    public partial class TubeShape3dPanel : Shape3dPanel
    {
        public TubeShape3dPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            this.shapeType = Shape3dType.Tube;
            AddValuePanel(new FloatValuePanel("Outer Radius", 1.0f));
            AddValuePanel(new FloatValuePanel("Inner Radius", 0.75f));
            AddValuePanel(new FloatValuePanel("Height", 4.0f));
            AddValuePanel(new IntValuePanel("Circle Points", this.defaultCurvePoints));
            LoadCommonPanels();
        }
    }
}
