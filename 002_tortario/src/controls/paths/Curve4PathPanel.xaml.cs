/*
 * Builds the editor panel for a four-point curve path. The constructor loads the XAML layout and
 * then LoadDefaults, which tags the path type, adds four X/Y coordinate pairs in point order and
 * finishes with the shared scale, rotation, flip and name fields from PathPanel.
 */
using System.Windows;

namespace tortario.controls.paths
{
    /// <summary>
    /// Interaction logic for Curve4PathPanel.xaml
    /// </summary>
    public partial class Curve4PathPanel : PathPanel
    {
        public Curve4PathPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }
        private void LoadDefaults()
        {
            // PathPanel.GetJson writes this as "curve4"; it replaces the Unknown tag the base
            // constructor set.
            pathType = PathType.Curve4;
            AddValuePanels(
                Panels(
                    new editor.FloatValuePanel("X1"),
                    new editor.FloatValuePanel("Y1")
                    )
                );
            AddValuePanels(
                Panels(
                    new editor.FloatValuePanel("X2"),
                    new editor.FloatValuePanel("Y2")
                    )
                );
            AddValuePanels(
                Panels(
                    new editor.FloatValuePanel("X3"),
                    new editor.FloatValuePanel("Y3")
                    )
                );
            AddValuePanels(
                Panels(
                    new editor.FloatValuePanel("X4"),
                    new editor.FloatValuePanel("Y4")
                    )
                );
            LoadCommonPanels();
        }
    }
}
