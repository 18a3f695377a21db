/*
 * Builds the settings form for extruding surfaces into 3D. It has an extrusion length, a step
 * count hint, and five expression fields for scaling, translating and rotating. The constructor
 * creates every field with a default: scale expressions of 1.0 and translation and rotation
 * expressions of 0. The class defines no typed properties of its own.
 */
using tortario.controls.editor;


namespace tortario.controls.operations3d
{
    public class ExtrudeSurfaces3dEditorPanel : EditorPanel
    {
        private FloatValuePanel lengthPanel;
        private IntValuePanel stepCountHintPanel;
        private ScalingExpressionValuePanel scaleXPanel;
        private ScalingExpressionValuePanel scaleYPanel;
        private ScalingExpressionValuePanel translateXPanel;
        private ScalingExpressionValuePanel translateYPanel;
        private ScalingExpressionValuePanel rotateZPanel;

        public ExtrudeSurfaces3dEditorPanel()
        {
            LoadPanels();
        }

        protected void LoadPanels()
        {
            // Length starts at 1.0 and is flagged IsGreaterThanZero. The step count hint below has
            // no such flag and starts at 0.
            lengthPanel = new FloatValuePanel();
            lengthPanel.Value = 1.0f;
            lengthPanel.IsGreaterThanZero = true;
            AddValuePanel("Length", lengthPanel);
            stepCountHintPanel = new IntValuePanel();
            stepCountHintPanel.Value = 0;
            AddValuePanel("Step Count Hint", stepCountHintPanel);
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
            // Only the rotation expression sets InDegrees, so its text is taken in degrees. The
            // other four expressions are scale or offset values.
            rotateZPanel.InDegrees = true;
            AddValuePanel("Rotate Z", rotateZPanel);
        }
    }
}
