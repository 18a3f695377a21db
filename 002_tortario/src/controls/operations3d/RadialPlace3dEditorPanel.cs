/*
 * Builds the form for placing items in a circle: a plane choice, an item count defaulting to 6 and
 * a radius defaulting to 5. Each is held in a field that the matching property reads when
 * accessed.
 */
using System.Collections.Generic;
using tortario.controls.editor;

namespace tortario.controls.operations3d
{
    public class RadialPlace3dEditorPanel : EditorPanel
    {
        private StringDictionaryValuePanel planePanel;
        private IntValuePanel countPanel;
        private FloatValuePanel radiusPanel;

        public string Plane => GetPlane();
        public int Count => GetCount();
        public float Radius => GetRadius();

        public RadialPlace3dEditorPanel()
        {
            LoadPanels();
        }

        protected void LoadPanels()
        {

            {
                var dict = new Dictionary<string, string>();
                dict.Add("xy", "X/Y");
                dict.Add("xz", "X/Z");
                dict.Add("yz", "Y/Z");
                planePanel = new StringDictionaryValuePanel("Plane", dict, "xy");
                // The plane is registered under an explicit name. The count and radius panels
                // below use the overload that takes only the panel.
                AddValuePanel("Plane", planePanel);
            }

            countPanel = new IntValuePanel("Count", 6);
            AddValuePanel(countPanel);

            radiusPanel = new FloatValuePanel("Radius", 5);
            AddValuePanel(radiusPanel);

        }

        private float GetRadius()
        {
            return radiusPanel.Value;
        }

        private int GetCount()
        {
            return countPanel.Value;
        }

        private string GetPlane()
        {
            return planePanel.Value;
        }


    }
}
