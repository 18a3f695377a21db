/*
 * Builds the editor panel for a 3D shape read from an SVG file: a file picker filtered to .svg,
 * X/Y/Z sizes defaulting to 10, 10 and 1, an integer sampling level defaulting to 5, and the
 * shared Shape3dPanel fields. SetSvgPath lets other code fill the file field after construction.
 */
using System.Windows;
using System.Windows.Controls;
using tortario.controls.editor;

namespace tortario.controls.shapes3d
{
    /// <summary>
    /// Interaction logic for SvgShape3dPanel.xaml
    /// </summary>
    public partial class SvgShape3dPanel : Shape3dPanel
    {
        public SvgShape3dPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }
        private void LoadDefaults()
        {
            shapeType = Shape3dType.Svg;
            FileValuePanel filePanel = new FileValuePanel();
            // The string follows the file-dialog filter format, with the description before the
            // bar and the file pattern after it.
            filePanel.FileFilter = "SVG Files (*.svg)|*.svg";
            AddValuePanel(
                "SVG Path",
                filePanel
                );
            AddValuePanel(
                new editor.FloatValuePanel(
                    "Size X",
                    10f 
                    )
                );
            AddValuePanel(
                new editor.FloatValuePanel(
                    "Size Y",
                    10f 
                    )
                );
            AddValuePanel(
                new editor.FloatValuePanel(
                    "Size Z",
                    1.0f
                    )
                );
            AddValuePanel(
                "Sampling Level",
                new editor.IntValuePanel(
                    "Sampling Level",
                    5
                )
            );
            LoadCommonPanels();
        }

        public void SetSvgPath(string path)
        {
            // The key must match the "SVG Path" name used in LoadDefaults.
            this.values["SVG Path"].SetValueText(path);
        }
    }
}
