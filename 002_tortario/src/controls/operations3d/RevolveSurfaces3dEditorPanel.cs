/*
 * Builds the settings form for revolving surfaces into 3D. It has a radius, a sweep angle, a step
 * count, and the same five scale, translate and rotate expression fields as the extrude form. The
 * constructor creates every field with its default, and the class defines no typed properties.
 */
using tortario.controls.editor;


namespace tortario.controls.operations3d
{
    public class RevolveSurfaces3dEditorPanel : EditorPanel
    {
        private FloatValuePanel radiusPanel;
        private RotationValuePanel anglePanel;
        private IntValuePanel stepCountPanel;
        private ScalingExpressionValuePanel scaleXPanel;
        private ScalingExpressionValuePanel scaleYPanel;
        private ScalingExpressionValuePanel translateXPanel;
        private ScalingExpressionValuePanel translateYPanel;
        private ScalingExpressionValuePanel rotateZPanel;

        public RevolveSurfaces3dEditorPanel()
        {
            LoadPanels();
        }

        protected void LoadPanels()
        {
            // Radius defaults to 10.0 and, like the angle below, is flagged IsGreaterThanZero.
            radiusPanel = new FloatValuePanel();
            radiusPanel.Value = 10.0f;
            radiusPanel.IsGreaterThanZero = true;
            AddValuePanel("Radius", radiusPanel);
            anglePanel = new RotationValuePanel();
            // The angle is seeded with Math.PI cast to float, which is a half turn in radians.
            // Rotate Z below is entered in degrees instead, so the two fields use different units.
            anglePanel.Value = (float)System.Math.PI;
            anglePanel.IsGreaterThanZero = true;
            AddValuePanel("Angle", anglePanel);
            stepCountPanel = new IntValuePanel();
            // The step count starts at 32, the same value as Shape3dPanel's default curve point
            // count. The expression defaults of 1.0 and 0 mean no scaling, offset or twist.
            stepCountPanel.Value = 32;
            AddValuePanel("Step Count", stepCountPanel);
            scaleXPanel = new ScalingExpressionValuePanel();
            scaleXPanel.ExpressionText = "1.0";
            AddValuePanel("Scale X", scaleXPanel);
            scaleYPanel = new ScalingExpressionValuePanel();
            scaleYPanel.ExpressionText = "1.0";
            AddValuePanel("Scale Y", scaleYPanel);
            translateXPanel = new ScalingExpressionValuePanel();
            translateXPanel.ExpressionText = "0";
            AddValuePanel("Translate X", translateXPanel);
            translateYPanel = new ScalingExpressionValuePanel();
            translateYPanel.ExpressionText = "0";
            AddValuePanel("Translate Y", translateYPanel);
            rotateZPanel = new ScalingExpressionValuePanel();
            rotateZPanel.ExpressionText = "0";
            rotateZPanel.InDegrees = true;
            AddValuePanel("Rotate Z", rotateZPanel);
        }
    }
}
