/*
 * Builds the grid and snapping settings form. The constructor creates the orientation, size,
 * visibility, snap, highlight and snap-amount panels in display order, and the properties read
 * their current values back. SnapToGrid is the only property that can also write: it pushes a new
 * value into its checkbox panel, so outside code can switch snapping on or off.
 */
using System.Collections.Generic;
using tortario.controls.editor;

namespace tortario.controls.operations3d
{
    public class GridSettings3dEditorPanel : EditorPanel
    {
        private BoolValuePanel gridVisiblePanel;
        private BoolValuePanel highlightCenterAxesPanel;
        private BoolValuePanel snapToGridPanel;
        private StringDictionaryValuePanel gridOrientationPanel;
        private FloatDictionaryValuePanel snapAmountPanel;
        private FloatDictionaryValuePanel rotateSnapAmountPanel;
        private IntSliderPanel gridSizePanel;

        public bool GridVisible => GetGridVisible();
        public bool HighlightCenterAxes => GetHighlightCenterAxes();
        public bool SnapToGrid
        {
            get => GetSnapToGrid();
            set => SetSnapToGrid(value);
        }

        public int GridSize => GetGridSize();
        public float SnapAmount => GetSnapAmount();
        public float RotateSnapAmount => GetRotateSnapAmount();
        public string GridOrientation => GetGridOrientation();

        public GridSettings3dEditorPanel()
        {
            LoadPanels();
        }

        protected void LoadPanels()
        {

            // Keys and labels are the same strings here, so the orientation comes back as "X/Y",
            // "X/Z" or "Y/Z". This differs from the lowercase "xy"-style keys used by the place
            // panels.
            gridOrientationPanel = new StringDictionaryValuePanel("Grid Orientation", new Dictionary<string, string> { { "X/Y", "X/Y" }, { "X/Z", "X/Z" }, { "Y/Z", "Y/Z" } }, "X/Y");
            AddValuePanel(gridOrientationPanel);

            // The default of 80 lies inside the 50 to 250 range set on the slider.
            gridSizePanel = new IntSliderPanel("Grid Size", 80) { MinValue = 50, MaxValue = 250 };
            AddValuePanel(gridSizePanel);

            gridVisiblePanel = new BoolValuePanel("Grid Visible") { Value = true };
            snapToGridPanel = new BoolValuePanel("Snap to Grid") { Value = true };
            // Both checkboxes start checked and are handed over together as one group rather than
            // one at a time.
            AddValuePanels(Panels(gridVisiblePanel, snapToGridPanel));

            highlightCenterAxesPanel = new BoolValuePanel("Highlight Center Axes") { Value = false, DisplayName = "Highlight Axes" };
            AddValuePanel(highlightCenterAxesPanel);

            // The field is assigned inside the call, so the panel is stored and registered under
            // "Snap Amount" in one step. Each entry halves the one before it, from 1 down to
            // 0.0625, and "Quarter" selects 0.25 by default.
            AddValuePanel("Snap Amount", snapAmountPanel = new FloatDictionaryValuePanel("Snap Amount",
                new Dictionary<string, float> { { "Full", 1f }, { "Half", 0.5f }, { "Quarter", 0.25f }, { "Eighth", 0.125f }, { "Sixteenth", 0.0625f } }, "Quarter"));

            rotateSnapAmountPanel = new FloatDictionaryValuePanel("Rotate Snap Amount",
                new Dictionary<string, float> { { "30", 30f }, { "15", 15f }, { "5", 5f }, { "1", 1f } }, "15");
            AddValuePanel(rotateSnapAmountPanel);
        }

        private bool GetGridVisible()
        {
            return gridVisiblePanel.Value;
        }
        private bool GetHighlightCenterAxes()
        {
            return highlightCenterAxesPanel.Value;
        }
        private bool GetSnapToGrid()
        {
            return snapToGridPanel.Value;
        }
        private void SetSnapToGrid(bool value)
        {
            snapToGridPanel.Value = value;
        }

        private string GetGridOrientation()
        {
            return gridOrientationPanel.Value;
        }
        private float GetRotateSnapAmount()
        {
            return rotateSnapAmountPanel.Value;
        }
        private float GetSnapAmount()
        {
            return snapAmountPanel.Value;
        }

        private int GetGridSize()
        {
            return gridSizePanel.Value;
        }
    }
}
