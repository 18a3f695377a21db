/*
 * Form for a shape loaded from a mesh file. It has a file picker filtered to .obj, .ply and .stl,
 * a target size of 4.0 on each axis, a Keep Proportional flag that starts off, and the common
 * fields.
 */
using tortario.controls.editor;


namespace tortario.controls.shapes3d
{
    public partial class MeshFileShape3dPanel : Shape3dPanel
    {
        public MeshFileShape3dPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            this.shapeType = Shape3dType.MeshFile;

            FileValuePanel filePanel = new FileValuePanel();
            filePanel.FileFilter = "Mesh Files|*.obj; *.ply; *.stl";

            AddValuePanel("Mesh Path", filePanel);
            AddValuePanel(new FloatValuePanel("Size X", 4.0f));
            AddValuePanel(new FloatValuePanel("Size Y", 4.0f));
            AddValuePanel(new FloatValuePanel("Size Z", 4.0f));
            AddValuePanel(new BoolValuePanel("Keep Proportional", false));

            LoadCommonPanels();
        }

        /// <summary>
        /// SetMeshPath finds the picker by the "Mesh Path" label it was registered under in
        /// LoadDefaults. If that label changes there, this lookup must change too.
        /// </summary>
        public void SetMeshPath(string path)
        {
            values["Mesh Path"].SetValueText(path);
        }
    }
}
