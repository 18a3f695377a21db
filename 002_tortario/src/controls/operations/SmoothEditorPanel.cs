/*
 * Form for a smoothing operation with two bounded sliders, a ratio and a count, each read live by
 * its property.
 */
using tortario.controls.editor;


namespace tortario.controls.operations
{
    public class SmoothEditorPanel : EditorPanel
    {
        private IntSliderPanel smoothCountPanel;
        private FloatSliderPanel smoothRatioPanel;

        public int SmoothCount { get { return GetSmoothCount(); } }
        public float SmoothRatio { get { return GetSmoothRatio(); } }

        public SmoothEditorPanel()
        {
            LoadPanels();
        }

        protected void LoadPanels()
        {
            // The ratio slider gets bounds of 0.0 to 1.0 through MinValue and MaxValue and starts
            // at 0.5. The count slider below runs from 1 to 5 and starts at 1.
            smoothRatioPanel = new FloatSliderPanel("Ratio", 0.5f);
            smoothRatioPanel.MinValue = 0.0f;
            smoothRatioPanel.MaxValue = 1.0f;
            AddValuePanel("Ratio", smoothRatioPanel);
            smoothCountPanel = new IntSliderPanel("Smooth Count", 1);
            smoothCountPanel.MinValue = 1;
            smoothCountPanel.MaxValue = 5;
            AddValuePanel("Smooth Count", smoothCountPanel);
        }

        private int GetSmoothCount()
        {
            return smoothCountPanel.Value;
        }

        private float GetSmoothRatio()
        {
            return smoothRatioPanel.Value;
        }
    }
}
