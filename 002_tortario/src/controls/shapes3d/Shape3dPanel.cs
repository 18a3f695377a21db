/*
 * Base form for 3D primitive shapes. Each subclass sets shapeType, adds its own fields and then
 * calls LoadCommonPanels to append position and name fields. GetJson then serializes the result:
 * the JSON opens with the lowercase shape type and appends each registered field's own fragment,
 * in the order that values yields its keys.
 */
using tortario.controls.editor;
using System;
using System.Linq;
using System.Text;

namespace tortario.controls.shapes3d
{
    public class Shape3dPanel : EditorPanel
    {
        protected Shape3dType shapeType;
        protected int defaultCurvePoints;

        public Shape3dPanel()
        {
            // The base constructor runs before any subclass LoadDefaults, so defaultCurvePoints is
            // already 32 when subclasses read it. A subclass that never sets shapeType serializes
            // as "unknown".
            this.shapeType = Shape3dType.Unknown;
            this.defaultCurvePoints = 32;
        }

        protected void LoadCommonPanels()
        {
            AddValuePanels(Panels(new ValuePanel[] {
                new FloatValuePanel("X", 0.0f),
                new FloatValuePanel("Y", 0.0f),
                new FloatValuePanel("Z", 0.0f),
            }));
            AddValuePanels(Panels(new ValuePanel[] {
                new StringValuePanel("Name", "") { IsValueRequired = true, IsMultiLine = false },
            }));
        }

        public override string GetJson()
        {
            StringBuilder jsonBuilder = new StringBuilder();
            // Shape3dType.MeshFile yields "shape_type": "meshfile", because ToString gives the
            // enum member name and ToLower flattens it.
            string shapeTypeText = "\"shape_type\": " + "\"" + this.shapeType.ToString().ToLower() + "\"";
            
            jsonBuilder.Append("{");
            jsonBuilder.Append(shapeTypeText);
            foreach (string key in values.Keys)
            {
                ValuePanel panel = values[key];
                // Each field fragment is preceded by a comma and a newline. This is valid because
                // shape_type is always written first.
                jsonBuilder.Append(",\n");
                jsonBuilder.Append(panel.GetJson());
            }
            jsonBuilder.Append("}");
            return jsonBuilder.ToString();
        }
    }
}
