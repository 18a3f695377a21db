/*
 * Tests that ViewGrid takes the Grid Settings dialog's JSON through JsonText and goes back to its
 * defaults when that text is empty.
 */
using tortario.controls;
using Xunit;

namespace tortario.Tests
{
    public class ViewGridTests
    {
        // Workplane > Grid Settings: the dialog's JSON sets the grid; empty text restores the defaults.
        [Fact]
        public void GridSettingsJsonSetsValuesAndEmptyTextRestoresDefaults()
        {
            var grid = new ViewGrid();
            // Each dropdown value arrives as an object with a key field, and ViewGrid exposes only
            // that key string.
            grid.JsonText = "{\"grid_visible\": false, \"snap_to_grid\": false, \"highlight_center_axes\": true," +
                "\"grid_orientation\": {\"key\": \"X/Z\"}, \"snap_amount\": {\"key\": \"Half\"}, \"rotate_snap_amount\": {\"key\": \"30\"}}";

            Assert.False(grid.IsVisible);
            Assert.False(grid.SnapToGrid);
            Assert.True(grid.HighlightCenterAxes);
            Assert.Equal(("X/Z", "Half", "30"), (grid.Orientation, grid.SnapAmount, grid.RotateSnapAmount));

            // The empty text comes after non-default values, so the checks below show a reset to
            // X/Y, Quarter and 15 with the grid visible again.
            grid.JsonText = "";

            Assert.True(grid.IsVisible);
            Assert.Equal(("X/Y", "Quarter", "15"), (grid.Orientation, grid.SnapAmount, grid.RotateSnapAmount));
        }
    }
}
