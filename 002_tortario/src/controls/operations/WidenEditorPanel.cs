/*
 * Form for a widen operation with one Thickness field that starts at 1.0. The Thickness property
 * reads the field on each access.
 */
using tortario.controls.editor;


namespace tortario.controls.operations
{
    public class WidenEditorPanel : EditorPanel
    {
        private FloatValuePanel thicknessPanel;

        public float Thickness { get { return GetThickness(); } }

        public WidenEditorPanel()
        {
            LoadPanels();
        }

        protected void LoadPanels()
        {
            // The label is passed to the field's constructor, and the field is then added through
            // the single-argument AddValuePanel overload.
            thicknessPanel = new FloatValuePanel("Thickness", 1.0f);
            AddValuePanel(thicknessPanel);
        }

        private float GetThickness()
        {
            return thicknessPanel.Value;
        }
    }
}
