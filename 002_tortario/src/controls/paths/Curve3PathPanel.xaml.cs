/*
 * Sets up an editor panel for a three-point curve path. The constructor loads the XAML layout,
 * then LoadDefaults tags the path type and adds three X/Y coordinate pairs before the shared path
 * fields from PathPanel.
 */
using System.Windows;

namespace tortario.controls.paths
{
    /// <summary>
    /// Interaction logic for Curve3PathPanel.xaml
    /// </summary>
    public partial class Curve3PathPanel : PathPanel
    {
        public Curve3PathPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }
        private void LoadDefaults()
        {
            // The tag overwrites the Unknown value set by the base constructor, and
            // PathPanel.GetJson writes it as path_type "curve3".
            pathType = PathType.Curve3;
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
            LoadCommonPanels();
        }
    }
}
