/*
 * Configures a repeat operation with a direction chosen from four axis options, a count and a
 * spacing. The constructor builds all three fields. Each public property reads its field's current
 * value when accessed, and RepeatDirection yields the chosen option's value string.
 */
using tortario.controls.editor;
using System.Collections.Generic;

namespace tortario.controls.operations
{
    public class RepeatEditorPanel : EditorPanel
    {
        private StringDictionaryValuePanel repeatDirectionPanel;
        private IntValuePanel repeatCountPanel;
        private FloatValuePanel spacingPanel;

        public string RepeatDirection { get { return GetRepeatDirection(); } }
        public int RepeatCount { get { return GetRepeatCount(); } }
        public float Spacing { get { return GetSpacing(); } }

        public RepeatEditorPanel()
        {
            LoadPanels();
        }

        protected void LoadPanels()
        {
            // Each option maps a key to an identical value, so RepeatDirection returns the same
            // text the user picks, such as "+X". The panel starts on +X.
            Dictionary<string, string> options = new Dictionary<string, string>();
            options.Add("-X", "-X");
            options.Add("+X", "+X");
            options.Add("-Y", "-Y");
            options.Add("+Y", "+Y");
            repeatDirectionPanel = new StringDictionaryValuePanel("Repeat Direction", options, "+X");
            AddValuePanel("Repeat Direction", repeatDirectionPanel);
            // The count starts at 3 and the spacing is set to 0. An unedited panel therefore
            // reports direction +X, count 3 and spacing 0.
            repeatCountPanel = new IntValuePanel("Count", 3);
            AddValuePanel("Count", repeatCountPanel);
            spacingPanel = new FloatValuePanel();
            spacingPanel.Value = 0.0f;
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
