/*
 * Builds the form for a measurement between two items. Each item gets a hidden read-only key
 * field, a visible read-only name field and a position choice, alongside a measure type choice and
 * three offsets. After the panels are created, margins are adjusted on the visible panels by name
 * and the right edge is padded. Only the measure type and the two names are exposed as properties.
 * The offset panels are kept in no field and appear below only through the values lookup.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using tortario.controls.editor;

namespace tortario.controls.operations3d
{
    public class Measure3dEditorPanel : EditorPanel
    {
        private StringDictionaryValuePanel measureTypePanel;

        private StringValuePanel itemName1Panel;
        private StringValuePanel itemName2Panel;
        private StringValuePanel itemKey1Panel;
        private StringValuePanel itemKey2Panel;
        private StringDictionaryValuePanel item1PositionPanel;
        private StringDictionaryValuePanel item2PositionPanel;




        public string MeasureType => GetMeasureType();
        public string Item1Name => GetItem1Name();
        public string Item2Name => GetItem2Name();

        public Measure3dEditorPanel()
        {
            LoadPanels();
        }
        protected void LoadPanels()
        {
            // Margins are set on the whole form first, and then again on individual panels near
            // the end of this method.
            SetHorizontalContentMargins(8,0);

            // Hidden and read-only, so the user neither sees nor edits the key; it starts empty.
            itemKey1Panel = new StringValuePanel("Item1 Key", "")
            {
                IsHidden = true,
                IsReadOnly = true
            };
            AddValuePanel(itemKey1Panel);

            itemKey2Panel = new StringValuePanel("Item2 Key", "")
            {
                IsHidden = true,
                IsReadOnly = true
            };
            AddValuePanel(itemKey2Panel);

            itemName1Panel = new StringValuePanel("Item1 Name", "")
            {
                IsReadOnly = true
            };
            AddValuePanel(itemName1Panel);

            itemName2Panel = new StringValuePanel("Item2 Name", "")
            {
                IsReadOnly = true
            };
            AddValuePanel(itemName2Panel);

            {
                var dict = new Dictionary<string, string>();
                dict.Add("measure", "Measure");
                dict.Add("measurex", "Measure X");
                dict.Add("measurey", "Measure Y");
                dict.Add("measurez", "Measure Z");
                dict.Add("measurexy", "Measure XY");
                dict.Add("measurexz", "Measure XZ");
                dict.Add("measureyz", "Measure YZ");
                measureTypePanel = new StringDictionaryValuePanel("Measure Type", dict, "measure");
                AddValuePanel(measureTypePanel);
            }

            {
                // One dictionary instance is passed to both position panels. Both therefore offer
                // the same nine entries in the same order, and both default to "center".
                var thePositionDict = new Dictionary<string, string>();
                thePositionDict.Add("center", "Center");
                thePositionDict.Add("min", "Min");
                thePositionDict.Add("max", "Max");
                thePositionDict.Add("left", "Left");
                thePositionDict.Add("right", "Right");
                thePositionDict.Add("front", "Front");
                thePositionDict.Add("back", "Back");
                thePositionDict.Add("top", "Top");
                thePositionDict.Add("bottom", "Bottom");
                item1PositionPanel = new StringDictionaryValuePanel("Item1 Position", thePositionDict, "center");
                AddValuePanel(item1PositionPanel);
                item2PositionPanel = new StringDictionaryValuePanel("Item2 Position", thePositionDict, "center");
                AddValuePanel(item2PositionPanel);
            }

            // The three offset panels start at zero. They display as OffsetX, OffsetY and OffsetZ
            // but are registered under the short names OX, OY and OZ used in the lookups below.
            AddValuePanels(
                Panels(
                    new FloatValuePanel("OX", 0F) { DisplayName = "OffsetX" },
                    new FloatValuePanel("OY", 0F) { DisplayName = "OffsetY" },
                    new FloatValuePanel("OZ", 0F) { DisplayName = "OffsetZ" }
                ));

            // Each key repeats a name given to a constructor above, so renaming a panel means
            // changing its lookup here too. The two hidden key panels are left out.
            values["Item1 Name"].SetHorizontalContentMargins(8, 0);
            values["Item2 Name"].SetHorizontalContentMargins(8, 0);
            values["Item1 Position"].SetHorizontalContentMargins(8, 0);
            values["Item2 Position"].SetHorizontalContentMargins(8, 0);

            values["Measure Type"].SetHorizontalContentMargins(8, 0);

            values["OX"].SetHorizontalContentMargins(8, 0);
            values["OY"].SetHorizontalContentMargins(8, 0);
            values["OZ"].SetHorizontalContentMargins(8, 0);

            // Thickness takes left, top, right and bottom, so this adds 8 units of space on the
            // right edge only.
            Padding = new Thickness(0, 0, 8, 0);

        }

        private string GetItem1Name()
        {
            return itemName1Panel.Value;
        }

        private string GetItem2Name()
        {
            return itemName2Panel.Value;
        }

        private string GetMeasureType()
        {
            return measureTypePanel.Value;
        }


    }
}
