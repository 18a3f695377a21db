/*
 * Sphere form with radius 1.0 and a Subdivisions count of 3 instead of circle points, followed by
 * the shared position and Name fields.
 */
using tortario.controls.editor;
using System.Windows.Controls;


namespace tortario.controls.shapes3d
{
    public partial class SphereShape3dPanel : Shape3dPanel
    {
        public SphereShape3dPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            this.shapeType = Shape3dType.Sphere;
            AddValuePanel(new FloatValuePanel("Radius", 1.0f));
            AddValuePanel(new IntValuePanel("Subdivisions", 3));
            LoadCommonPanels();
        }
    }
}
