/*
 * Maps the user's settings to snake_case JSON members. The constructor's values are the defaults
 * that any member missing from a read file keeps.
 */
using Newtonsoft.Json;

namespace tortario.common
{
    /// <summary>
    /// The user's own choices, kept in a JSON file. Colors are #RRGGBB or #AARRGGBB text.
    /// </summary>
    public class UserSettings
    {
        /// <summary>
        /// Ignore leaves null colors and paths out of the written file. The font size has no such
        /// setting, since an int is never null.
        /// </summary>
        [JsonProperty("view_background_color", NullValueHandling = NullValueHandling.Ignore)]
        public string ViewBackgroundColor { get; set; }

        [JsonProperty("view_model_color", NullValueHandling = NullValueHandling.Ignore)]
        public string ViewModelColor { get; set; }

        [JsonProperty("script_import_path", NullValueHandling = NullValueHandling.Ignore)]
        public string ScriptImportPath { get; set; }

        [JsonProperty("script_font_size")]
        public int ScriptFontSize { get; set; }

        public UserSettings()
        {
            ViewBackgroundColor = "#303030";
            ViewModelColor = "#C0C0C0";
            ScriptImportPath = "";
            ScriptFontSize = 12;
        }
    }
}
