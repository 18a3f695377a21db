/*
 * Form for a rounding operation with a buffer distance, a number of circle points and a Maintain
 * Scale flag. The constructor creates the fields once, and the three properties read the current
 * field values each time they are accessed.
 */
using tortario.controls.editor;


namespace tortario.controls.operations
{
    public class RoundEditorPanel : EditorPanel
    {
        private BoolValuePanel maintainScalePanel;
        private IntValuePanel circlePointsPanel;
        private FloatValuePanel bufferDistancePanel;

        public bool MaintainScale { get { return GetMaintainScale(); } }
        public int CirclePoints { get { return GetCirclePoints(); } }
        public float BufferDistance { get { return GetBufferDistance(); } }

        public RoundEditorPanel()
        {
            LoadPanels();
        }

        protected void LoadPanels()
        {
            bufferDistancePanel = new FloatValuePanel();
            AddValuePanel("Buffer Distance", bufferDistancePanel);
            circlePointsPanel = new IntValuePanel();
            AddValuePanel("Circle Points", circlePointsPanel);
            maintainScalePanel = new BoolValuePanel();
            // Maintain Scale is set to false explicitly, so the flag starts off whatever the bool
            // panel's own default is. The distance and point count keep whatever their
            // parameterless constructors give.
            maintainScalePanel.Value = false;
            AddValuePanel("Maintain Scale", maintainScalePanel);
        }

        private float GetBufferDistance()
        {
            return bufferDistancePanel.Value;
        }

        private int GetCirclePoints()
        {
            return circlePointsPanel.Value;
        }

        private bool GetMaintainScale()
        {
            return maintainScalePanel.Value;
        }
    }
}
