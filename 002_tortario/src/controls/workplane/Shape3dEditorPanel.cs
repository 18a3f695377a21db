/*
 * Property editor for a 3D shape, laid out as a Name field, then X/Y/Z triples for center,
 * rotation, scale and bounds, then color, visibility and hole settings. LoadPanels adds each value
 * panel to the inherited EditorPanel and then finds the new panels again by name in the base
 * class's values dictionary to set their horizontal content margins. ApplyGrouping is called last,
 * so the "Dimensions" and "Visual" groups are built from group names that are already assigned.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using tortario.controls.editor;
using Newtonsoft.Json;

namespace tortario.controls.workplane
{
    public class Shape3dEditorPanel : EditorPanel
    {
        public Shape3dEditorPanel()
        {
            LoadPanels();
        }

        protected void LoadPanels()
        {
            this.AddValuePanel(new StringValuePanel("Name") { IsMultiLine = false, GroupName = "Dimensions" });
            // The values dictionary is keyed by the name passed to each panel's constructor, so a
            // lookup must come after the panel is added and must use that name, such as "PX", not
            // its DisplayName.
            values["Name"].SetHorizontalContentMargins(8d, 0d);
            
            AddValuePanels(Panels(new ValuePanel[]
            { 
                new FloatValuePanel("PX", 0f) { DisplayName = "CenterX", GroupName = "Dimensions"},
                new FloatValuePanel("PY", 0f) { DisplayName = "CenterY", GroupName = "Dimensions"},
                new FloatValuePanel("PZ", 0f) { DisplayName = "CenterZ", GroupName = "Dimensions"}
            }));

            values["PX"].SetHorizontalContentMargins(8d, 0d);
            values["PY"].SetHorizontalContentMargins(8d, 0d);
            values["PZ"].SetHorizontalContentMargins(8d, 0d);

            // Rotation uses RotationValuePanel instead of FloatValuePanel, and all three axes
            // start at 0.
            AddValuePanels(Panels(new ValuePanel[]
            { 
                new RotationValuePanel("RX", 0f) { DisplayName = "Rotate X", GroupName = "Dimensions"},
                new RotationValuePanel("RY", 0f) { DisplayName = "RotateY", GroupName = "Dimensions"},
                new RotationValuePanel("RZ", 0f) { DisplayName = "RotateZ", GroupName = "Dimensions"}
            }));

            values["RX"].SetHorizontalContentMargins(8d, 0d);
            values["RY"].SetHorizontalContentMargins(8d, 0d);
            values["RZ"].SetHorizontalContentMargins(8d, 0d);

            // Scale starts at 1 on every axis, while center, rotation and bounds all start at 0.
            AddValuePanels(Panels(new ValuePanel[]
            { 
                new FloatValuePanel("SX", 1f) { DisplayName = "ScaleX", GroupName = "Dimensions"},
                new FloatValuePanel("SY", 1f) { DisplayName = "ScaleY", GroupName = "Dimensions"},
                new FloatValuePanel("SZ", 1f) { DisplayName = "ScaleZ", GroupName = "Dimensions"}
            }));

            values["SX"].SetHorizontalContentMargins(8d, 0d);
            values["SY"].SetHorizontalContentMargins(8d, 0d);
            values["SZ"].SetHorizontalContentMargins(8d, 0d);

            AddValuePanels(Panels(new ValuePanel[]
            { 
                new FloatValuePanel("BX", 0f) { DisplayName = "BoundsX", GroupName = "Dimensions"},
                new FloatValuePanel("BY", 0f) { DisplayName = "BoundsY", GroupName = "Dimensions"},
                new FloatValuePanel("BZ", 0f) { DisplayName = "BoundsZ", GroupName = "Dimensions"}
            }));

            values["BX"].SetHorizontalContentMargins(8d, 0d);
            values["BY"].SetHorizontalContentMargins(8d, 0d);
            values["BZ"].SetHorizontalContentMargins(8d, 0d);

            // Color starts as white; the two flags below are added without setting an initial
            // Value.
            AddValuePanel(new ColorValuePanel("Color") { GroupName = "Visual", Value = Colors.White });

            AddValuePanel(new BoolValuePanel("Is Visible") { GroupName = "Visual" });
            AddValuePanel(new BoolValuePanel("Is Hole") { GroupName = "Visual" });

            this.Margin = new Thickness(0, 0, 8, 0);
            // Called once, after every panel with a GroupName has been added.
            ApplyGrouping();
        }

    }
}
