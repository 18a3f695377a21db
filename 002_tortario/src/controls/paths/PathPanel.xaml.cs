/*
 * Base for the path editor panels. Subclasses set pathType, add their point fields and then call
 * LoadCommonPanels for the shared fields. GetJson writes one JSON object: the path type first,
 * then each registered value panel's own fragment.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Text;
using tortario.controls.editor;

namespace tortario.controls.paths
{
    public class PathPanel : EditorPanel
    {
        /// <summary>
        /// Stays Unknown unless a subclass assigns it; the base constructor body runs before the
        /// subclass constructor body, so the subclass value wins.
        /// </summary>
        protected PathType pathType;
        public PathPanel()
        {
            pathType = PathType.Unknown;
        }

        protected void LoadCommonPanels()
        {
            AddValuePanels(
                Panels(
                    new editor.FloatValuePanel("Scale X", 1.0f),
                    new editor.FloatValuePanel("Scale Y", 1.0f)
                    )
                );
            AddValuePanels(
                Panels(
                    new editor.FloatValuePanel("Rotation", 0.0f)
                    )
                );
            AddValuePanels(
                Panels(
                    new BoolValuePanel("Flip X", false),
                    new BoolValuePanel("Flip Y", false)
                    )
                );
            AddValuePanels(Panels(
                new StringValuePanel("Name", "")
                ));
        }

        public override string GetJson()
        {
            StringBuilder json = new StringBuilder();
            // The enum name is lowercased, so PathType.Curve3 yields "path_type": "curve3"; with
            // no registered values the whole result is just {"path_type": "curve3"}.
            string pathTypeName = "\"path_type\": " + "\"" + pathType.ToString().ToLower() + "\"";
            json.Append("{");
            json.Append(pathTypeName);
            foreach (string name in values.Keys)
            {
                ValuePanel valuePanel = values[name];
                // The separator goes before each fragment, so no trailing comma follows the last
                // one.
                json.Append(",\n");
                json.Append(valuePanel.GetJson());
            }
            json.Append("}");
            return json.ToString();
        }
    }
}
