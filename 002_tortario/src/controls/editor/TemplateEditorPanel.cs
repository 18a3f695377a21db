/*
 * Builds one value panel per template parameter and picks the panel kind from the parameter's type
 * string. Each panel goes to the base EditorPanel through AddValuePanels. The constructor stores
 * the template and loads the panels at once, so the parameter list must be filled in before
 * construction.
 */
using tortario.common;
using System;

namespace tortario.controls.editor
{
    public class TemplateEditorPanel : EditorPanel
    {
        TemplateFile templateFile;

        public TemplateEditorPanel(TemplateFile templateFile) : base()
        {
            // Must be assigned before LoadPanels, which iterates its Parameters.
            this.templateFile = templateFile;
            LoadPanels();
        }

        protected void LoadPanels()
        {
            foreach (TemplateFileParameter param in templateFile.Parameters)
            {
                // The type match ignores case because of ToLower. A type outside the five handled
                // names, such as "double", gets no panel and is skipped without notice.
                if (param.ParameterType.ToLower() == "string")
                {
                    StringValuePanel valuePanel = new StringValuePanel(param.DisplayName);
                    valuePanel.IsValueRequired = true;
                    valuePanel.IsMultiLine = false;

                    // Only string parameters carry their existing value into the panel. A null or
                    // empty ParameterValue leaves the text box as constructed.
                    if (!string.IsNullOrEmpty(param.ParameterValue))
                    {
                        valuePanel.Value = param.ParameterValue;
                    }

                    AddValuePanels(Panels(valuePanel));
                }
                else if (param.ParameterType.ToLower() == "float")
                {
                    FloatValuePanel valuePanel = new FloatValuePanel(param.DisplayName);
                    valuePanel.IsValueRequired = true;
                    AddValuePanels(Panels(valuePanel));
                }
                else if (param.ParameterType.ToLower() == "int")
                {
                    IntValuePanel valuePanel = new IntValuePanel(param.DisplayName);
                    valuePanel.IsValueRequired = true;
                    AddValuePanels(Panels(valuePanel));
                }
                else if (param.ParameterType.ToLower() == "bool")
                {
                    BoolValuePanel valuePanel = new BoolValuePanel(param.DisplayName);
                    valuePanel.IsValueRequired = true;
                    AddValuePanels(Panels(valuePanel));
                }
                else if (param.ParameterType.ToLower() == "filevalue")
                {
                    // File panels are not marked required, while the string, float, int and bool
                    // panels all are.
                    FileValuePanel valuePanel = new FileValuePanel(param.DisplayName);
                    AddValuePanels(Panels(valuePanel));
                }
            }
        }
    }}
