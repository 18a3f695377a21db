/*
 * Collects maze generation settings: the grid size as integer columns and rows, the overall width
 * and height as floats, and a seed. The constructor creates the fields. MazeWidth and MazeHeight
 * read the column and row fields live.
 */
using tortario.controls.editor;

namespace tortario.controls.operations
{
    public class MazeGeneratorPanel : EditorPanel
    {
        private IntValuePanel mazeWidthPanel;
        private IntValuePanel mazeHeightPanel;
        private SeedValuePanel seedPanel;
        private FloatValuePanel widthPanel;
        private FloatValuePanel heightPanel;

        public int MazeWidth { get { return GetMazeWidth(); } }
        public int MazeHeight { get { return GetMazeHeight(); } }


        public MazeGeneratorPanel()
        {
            LoadPanels();
        }

        protected void LoadPanels()
        {
            // The mazeWidth field is labelled Columns and the mazeHeight field is labelled Rows.
            // MazeWidth is therefore the column count and MazeHeight the row count, not the
            // physical size held by widthPanel and heightPanel.
            mazeWidthPanel = new IntValuePanel();
            AddValuePanel("Columns", mazeWidthPanel);
            mazeHeightPanel = new IntValuePanel();
            AddValuePanel("Rows", mazeHeightPanel);
            widthPanel = new FloatValuePanel();
            AddValuePanel("Width", widthPanel);
            heightPanel = new FloatValuePanel();
            AddValuePanel("Height", heightPanel);
            seedPanel = new SeedValuePanel();
            AddValuePanel("Seed", seedPanel);
        }

        private int GetMazeWidth()
        {
            return mazeWidthPanel.Value;
        }

        private int GetMazeHeight()
        {
            return mazeHeightPanel.Value;
        }
    }
}
