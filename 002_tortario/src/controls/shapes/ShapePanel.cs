/*
 * Serves as the base for the shape input forms: each subclass sets shapeType, adds its own value
 * panels, then calls LoadCommonPanels. GetJson then turns the type and every registered panel into
 * one JSON object. The constructor sets both fields before any subclass constructor body runs.
 */
using System.Text;
using tortario.controls.editor;

namespace tortario.controls.shapes
{
    public class ShapePanel : EditorPanel
    {
        protected int defaultPointCount;
        protected ShapeType shapeType;

        public ShapePanel()
        {
            shapeType = ShapeType.Unknown;
            defaultPointCount = 32;
        }

        /// <summary>
        /// 共通の入力Panelを追加する
        /// </summary>
        protected void LoadCommonPanels()
        {
            // Scale defaults to 1, while X and Y use the FloatValuePanel default; Name is
            // single-line and required.
            AddValuePanels(Panels(new FloatValuePanel("X"), new FloatValuePanel("Y")));
            AddValuePanels(Panels(new FloatValuePanel("Scale X", 1f), new FloatValuePanel("Scale Y", 1f)));
            AddValuePanels(Panels(new RotationValuePanel("Rotation")));
            AddValuePanels(Panels(new BoolValuePanel("Flip X"), new BoolValuePanel("Flip Y")));
            AddValuePanels(Panels(new StringValuePanel("Name", "") { IsValueRequired = true, IsMultiLine = false }));
        }

        /// <summary>
        /// 入力値のJSON文字列を取得する
        /// </summary>
        public override string GetJson()
        {
            StringBuilder jsonBuilder = new StringBuilder();

            // ToString().ToLower() turns the enum name into the JSON value; for example, RingWedge
            // becomes "ringwedge".
            string json_head = "\"shape_type\": \"" + shapeType.ToString().ToLower() + "\"";

            //json format output
            jsonBuilder.Append("{");
            jsonBuilder.Append(json_head);

            foreach (string key in values.Keys)
            {
                ValuePanel valuePanel = values[key];
                // A comma and newline go before each entry, so no trailing comma appears; with no
                // panels, only the shape_type pair sits inside the braces.
                jsonBuilder.Append(",\n");
                jsonBuilder.Append(valuePanel.GetJson());
            }

            jsonBuilder.Append("}");

            return jsonBuilder.ToString();
        }
    }
}
