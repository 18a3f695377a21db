/*
 * Editor panel with one numeric Buffer Distance field. The BufferDistance property reads the
 * field's Value each time it is accessed instead of keeping its own copy.
 */
using tortario.controls.editor;


namespace tortario.controls.operations
{
    public class BackplateEditorPanel : EditorPanel
    {
        private FloatValuePanel bufferDistancePanel;

        public float BufferDistance { get { return GetBufferDistance(); } }

        public BackplateEditorPanel()
        {
            LoadPanels();
        }

        protected void LoadPanels()
        {
            bufferDistancePanel = new FloatValuePanel();
            AddValuePanel("Buffer Distance", bufferDistancePanel);
        }

        private float GetBufferDistance()
        {
            return bufferDistancePanel.Value;
        }
    }
}
