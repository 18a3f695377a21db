/*
 * Builds the editor panel for a straight line path from two X/Y points, followed by the shared
 * path fields; the constructor loads the XAML layout before adding them.
 */
using System.Windows;

namespace tortario.controls.paths
{
    /// <summary>
    /// Interaction logic for LinePathPanel.xaml
    /// </summary>
    public partial class LinePathPanel : PathPanel
    {
        public LinePathPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }
        private void LoadDefaults()
        {
            // Replaces the base Unknown tag; PathPanel.GetJson writes it as "line".
            pathType = PathType.Line;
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
            LoadCommonPanels();
        }
    }
}
