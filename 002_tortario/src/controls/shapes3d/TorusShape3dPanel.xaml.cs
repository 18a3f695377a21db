/*
 * Builds the editor panel for a torus. It adds an ellipse width and height (2 each), an ellipse
 * point count, a radius of 3, an angle edited as a rotation and a step count of 64, followed by
 * the shared Shape3dPanel fields.
 */
using System;
using System.Windows;

namespace tortario.controls.shapes3d
{
    /// <summary>
    /// Interaction logic for TorusShape3dPanel.xaml
    /// </summary>
    public partial class TorusShape3dPanel : Shape3dPanel
    {
        public TorusShape3dPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }
        private void LoadDefaults()
        {
            shapeType = Shape3dType.Torus;
            AddValuePanel(
                new editor.FloatValuePanel(
                    "Ellipse Width",
                    2.0f
                    )
                );
            AddValuePanel(
                new editor.FloatValuePanel(
                    "Ellipse Height",
                    2.0f
                    )
                );
            // Ellipse Points starts at defaultCurvePoints, which is inherited rather than defined
            // here.
            AddValuePanel(
                new editor.IntValuePanel(
                    "Ellipse Points", 
                    defaultCurvePoints
                    )
                );
            AddValuePanel(
                new editor.FloatValuePanel(
                    "Radius",
                    3.0f
                    )
                );
            // Math.PI is a double, so the product is computed as a double and then cast: 2π ≈
            // 6.2832, one full turn in radians, is the default angle.
            AddValuePanel(
                new editor.RotationValuePanel(
                    "Angle",
                    (float)(Math.PI * 2.0f)
                    )
                );
            AddValuePanel(
                new editor.IntValuePanel(
                    "Step Count",
                    64
                    )
                );
            LoadCommonPanels();
        }
    }
}
