/*
 * Editor panel with one numeric Wall Thickness field. The WallThickness property reads the field's
 * Value on every access rather than storing a copy.
 */
using tortario.controls.editor;


namespace tortario.controls.operations
{
    public class BorderEditorPanel : EditorPanel
    {
        private FloatValuePanel wallThicknessPanel;

        public float WallThickness { get { return GetWallThickness(); } }

        public BorderEditorPanel()
        {
            LoadPanels();
        }

        protected void LoadPanels()
        {
            wallThicknessPanel = new FloatValuePanel();
            AddValuePanel("Wall Thickness", wallThicknessPanel);
        }

        private float GetWallThickness()
        {
            return wallThicknessPanel.Value;
        }
    }
}
