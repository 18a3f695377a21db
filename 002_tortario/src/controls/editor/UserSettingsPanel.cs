/*
 * Presents the user's settings as four value panels: the two colors are grouped under "Visual",
 * and the font size and import path under "Script". Each panel is seeded from UserSettings. The
 * public properties read the panels live, so they return what is currently edited on screen, not
 * what UserSettings holds. The panel fields stay null until LoadPanels has run, which the
 * constructor does.
 */
using tortario.common;
using System.Collections.Generic;
using System.Windows.Media;

namespace tortario.controls.editor
{
    public class UserSettingsPanel : EditorPanel
    {
        /// <summary>
        /// Each getter forwards to its panel on every read. Nothing is written back into
        /// userSettings here.
        /// </summary>
        public Color ModelColor { get { return GetModelColor(); } }
        public Color BackgroundColor { get { return GetBackgroundColor(); } }
        public string ScriptImportPath { get { return GetScriptImportPath(); } }
        public int ScriptFontSize { get { return GetScriptFontSize(); } }

        private ColorValuePanel modelColorPanel;
        private ColorValuePanel backgroundColorPanel;
        private StringValuePanel scriptImportPathPanel;
        private IntDictionaryValuePanel scriptFontSizePanel;
        private UserSettings userSettings;

        public UserSettingsPanel(UserSettings userSettings) : base()
        {
            this.userSettings = userSettings;
            LoadPanels();
        }

        protected void LoadPanels()
        {
            {
                modelColorPanel = new ColorValuePanel("View Model Color");
                modelColorPanel.GroupName = "Visual";
                // ColorConverter.ConvertFromString returns object, which is why the cast to Color
                // is needed. It accepts forms such as "#FF0000" or named colors.
                modelColorPanel.Value = (Color)ColorConverter.ConvertFromString(userSettings.ViewModelColor);
                AddValuePanels(Panels(modelColorPanel));
            }
            {
                backgroundColorPanel = new ColorValuePanel("View Background Color");
                backgroundColorPanel.GroupName = "Visual";
                backgroundColorPanel.Value = (Color)ColorConverter.ConvertFromString(userSettings.ViewBackgroundColor);
                AddValuePanels(Panels(backgroundColorPanel));
            }
            {
                // Maps display labels to point sizes. The list skips 15, 17 and 19, so only these
                // ten sizes are offered.
                Dictionary<string, int> fontSizeMap = new Dictionary<string, int>();
                fontSizeMap.Add("8pt", 8);
                fontSizeMap.Add("9pt", 9);
                fontSizeMap.Add("10pt", 10);
                fontSizeMap.Add("11pt", 11);
                fontSizeMap.Add("12pt", 12);
                fontSizeMap.Add("13pt", 13);
                fontSizeMap.Add("14pt", 14);
                fontSizeMap.Add("16pt", 16);
                fontSizeMap.Add("18pt", 18);
                fontSizeMap.Add("20pt", 20);

                // The default entry is named by its label, which is one of the keys added above.
                scriptFontSizePanel = new IntDictionaryValuePanel("Font Size", fontSizeMap, "12pt");
                scriptFontSizePanel.GroupName = "Script";
                // The stored size is assigned after the default label has been passed to the
                // constructor.
                scriptFontSizePanel.Value = userSettings.ScriptFontSize;
                AddValuePanels(Panels(scriptFontSizePanel));
            }
            {
                scriptImportPathPanel = new StringValuePanel("Import Path");
                scriptImportPathPanel.GroupName = "Script";
                scriptImportPathPanel.Value = userSettings.ScriptImportPath;
                AddValuePanels(Panels(scriptImportPathPanel));
            }

            // Runs only after all four panels have been added and given their GroupName.
            ApplyGrouping();
        }

        private Color GetModelColor()
        {
            return modelColorPanel.Value;
        }

        private Color GetBackgroundColor()
        {
            return backgroundColorPanel.Value;
        }

        private string GetScriptImportPath()
        {
            return scriptImportPathPanel.Value;
        }

        private int GetScriptFontSize()
        {
            return scriptFontSizePanel.Value;
        }
    }
}
