/*
 * Builds the editor panel for a 3D shape traced from an image file: a file picker filtered to
 * bitmap, JPEG and PNG files, X/Y/Z sizes defaulting to 10, 10 and 1, and smoothing controls, then
 * the shared Shape3dPanel fields. SetImagePath lets other code fill the file field after
 * construction.
 */
using System.Windows;
using System.Windows.Controls;
using tortario.controls.editor;

namespace tortario.controls.shapes3d
{
    /// <summary>
    /// Interaction logic for TraceShape3dPanel.xaml
    /// </summary>
    public partial class TraceShape3dPanel : Shape3dPanel
    {
        public TraceShape3dPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }
        private void LoadDefaults()
        {
            shapeType = Shape3dType.Trace;
            FileValuePanel filePanel = new FileValuePanel();
            filePanel.FileFilter = "Image Files| *.bmp; *.jpg; *.png";
            AddValuePanel(
                "Image Path",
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

            // Smoothing is off by default. The ratio slider is limited to 0 to 1 and starts at
            // 0.5, and the count slider is limited to 1 to 5 and starts at 1.
            var smoothPanel = new BoolValuePanel("Smooth", false);
            AddValuePanel("Smooth", smoothPanel);
            var smoothRatioPanel = new FloatSliderPanel("Smooth Ratio", 0.5f) { MinValue = 0.0f, MaxValue = 1.0f };
            AddValuePanel("Smooth Ratio", smoothRatioPanel);
            var smoothCountPanel = new IntSliderPanel("Smooth Count", 1) { MinValue = 1, MaxValue = 5 };
            AddValuePanel("Smooth Count", smoothCountPanel);
            LoadCommonPanels();
        }

        public void SetImagePath(string path)
        {
            // Uses the same "Image Path" key the file panel was registered under in LoadDefaults.
            this.values["Image Path"].SetValueText(path);
        }
    }
}
