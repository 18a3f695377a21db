/*
 * Builds an editor form for laying items out on a two-axis grid. The constructor fills it with a
 * plane choice, two integer counts and two float step sizes, each kept in a field, and the
 * read-only properties return whatever each panel currently holds. Nothing is cached here, so
 * every property read goes straight to its panel's Value.
 */
using System.Collections.Generic;
using tortario.controls.editor;

namespace tortario.controls.operations3d
{
    public class GridPlace3dEditorPanel : EditorPanel
    {
        private StringDictionaryValuePanel planePanel;
        private IntValuePanel axis1CountPanel;
        private IntValuePanel axis2CountPanel;
        private FloatValuePanel axis1StepSizePanel;
        private FloatValuePanel axis2StepSizePanel;

        public GridPlace3dEditorPanel()
        {
            // LoadPanels must run here so that every panel field is assigned before any property
            // getter can touch it.
            LoadPanels();
        }

        protected void LoadPanels()
        {

            {
                // Dictionary.Add throws on a repeated key, so each plane key must stay unique. The
                // default "xy" passed below is one of these keys.
                var dict = new Dictionary<string, string>();
                dict.Add("xy", "X/Y");
                dict.Add("xz", "X/Z");
                dict.Add("yz", "Y/Z");
                planePanel = new StringDictionaryValuePanel("Plane", dict, "xy");
                AddValuePanel("Plane", planePanel);
            }

            axis1CountPanel = new IntValuePanel("Axis 1 Count", 3);
            AddValuePanel(axis1CountPanel);

            axis2CountPanel = new IntValuePanel("Axis 2 Count", 3);
            AddValuePanel(axis2CountPanel);


            axis1StepSizePanel = new FloatValuePanel("Axis 1 Step Size", 2f);
            AddValuePanel(axis1StepSizePanel);

            axis2StepSizePanel = new FloatValuePanel("Axis 2 Step Size", 2f);
            AddValuePanel(axis2StepSizePanel);
        }

        public string Plane => GetPlane();
        public int Axis1Count => GetAxis1Count();
        public int Axis2Count => GetAxis2Count();
        public float Axis1StepSize => GetAxis1StepSize();
        public float Axis2StepSize => GetAxis2StepSize();

        private float GetAxis1StepSize()
        {
            return axis1StepSizePanel.Value;
        }
        private float GetAxis2StepSize()
        {
            return axis2StepSizePanel.Value;
        }

        private int GetAxis1Count()
        {
            return axis1CountPanel.Value;
        }
        private int GetAxis2Count()
        {
            return axis2CountPanel.Value;
        }

        private string GetPlane()
        {
            return planePanel.Value;
        }


    }
}
