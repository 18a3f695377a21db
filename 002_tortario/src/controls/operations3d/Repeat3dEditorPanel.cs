/*
 * Builds the form for repeating an item along one axis. It holds a signed direction choice, a
 * count and a spacing, and its properties read each panel's current value on demand.
 */
using System.Collections.Generic;
using tortario.controls.editor;

namespace tortario.controls.operations3d
{
    public class Repeat3dEditorPanel : EditorPanel
    {
        private StringDictionaryValuePanel repeatDirectionPanel;
        private IntValuePanel repeatCountPanel;
        private FloatValuePanel spacingPanel;


        public string RepeatDirection => GetRepeatDirection();
        public int RepeatCount => GetRepeatCount();
        public float Spacing => GetSpacing();

        public Repeat3dEditorPanel()
        {
            LoadPanels();
        }


        protected void LoadPanels()
        {
            {
                var dict = new Dictionary<string, string>();
                dict.Add("-X", "-X");
                dict.Add("+X", "+X");
                dict.Add("-Y", "-Y");
                dict.Add("+Y", "+Y");
                dict.Add("-Z", "-Z");
                dict.Add("+Z", "+Z");
                // Keys and labels match, so the direction comes back in signed form such as "+X",
                // which is also the default.
                repeatDirectionPanel = new StringDictionaryValuePanel("Repeat Direction", dict, "+X");
                AddValuePanel("Repeat Direction", repeatDirectionPanel);
            }

            repeatCountPanel = new IntValuePanel("Count", 3);
            AddValuePanel("Count", repeatCountPanel);

            // Unlike the other panels, this one uses the parameterless constructor and gets its
            // starting value of zero through the initializer. It is given the name "Spacing" only
            // in the AddValuePanel call.
            spacingPanel = new FloatValuePanel() { Value = 0 };
            AddValuePanel("Spacing", spacingPanel);
        }


        private float GetSpacing()
        {
            return spacingPanel.Value;
        }

        private int GetRepeatCount()
        {
            return repeatCountPanel.Value;
        }

        private string GetRepeatDirection()
        {
            return repeatDirectionPanel.Value;
        }


    }
}
