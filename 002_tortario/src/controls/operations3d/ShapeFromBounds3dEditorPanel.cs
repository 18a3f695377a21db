/*
 * Collects three padding amounts, for X, Y and Z, in float panels that all start at zero.
 * Properties return each panel's current value when read.
 */
using tortario.controls.editor;

namespace tortario.controls.operations3d
{
    public class ShapeFromBounds3dEditorPanel : EditorPanel
    {
        private FloatValuePanel paddingXPanel;
        private FloatValuePanel paddingYPanel;
        private FloatValuePanel paddingZPanel;

        public float PaddingX => GetPaddingX();
        public float PaddingY => GetPaddingY();
        public float PaddingZ => GetPaddingZ();

        public ShapeFromBounds3dEditorPanel()
        {
            // LoadPanels runs in the constructor, so the three fields are set before PaddingX,
            // PaddingY or PaddingZ can be read.
            LoadPanels();
        }

        protected void LoadPanels()
        {

            paddingXPanel = new FloatValuePanel("Padding X", 0f);
            AddValuePanel(paddingXPanel);

            paddingYPanel = new FloatValuePanel("Padding Y", 0f);
            AddValuePanel(paddingYPanel);

            paddingZPanel = new FloatValuePanel("Padding Z", 0f);
            AddValuePanel(paddingZPanel);

        }

        private float GetPaddingX()
        {
            return paddingXPanel.Value;
        }
        private float GetPaddingY()
        {
            return paddingYPanel.Value;
        }
        private float GetPaddingZ()
        {
            return paddingZPanel.Value;
        }


    }
}
