/*
 * Editor panel with two boolean settings, "Drop Shapes" (on by default) and "Log Output" (off by
 * default), whose values are exposed as read-only properties. The constructor adds both to the
 * inherited EditorPanel through AddValuePanel. Each property reads its panel's Value at the moment
 * it is asked, so it reflects the user's latest choice rather than the default.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using tortario.controls.editor;
using Newtonsoft.Json;

namespace tortario.controls.workplane
{
    public class ScriptConsoleEditorPanel : EditorPanel
    {
        private BoolValuePanel dropShapesPanel;
        private BoolValuePanel logOutputPanel;

        public bool DropShapes
        {
            get { return GetDropShapes(); }
        }

        public bool LogOutput
        {
            get { return GetLogOutput(); }
        }

        public ScriptConsoleEditorPanel()
        {
            LoadPanels();
        }

        protected void LoadPanels()
        {
            dropShapesPanel = new BoolValuePanel("Drop Shapes");
            dropShapesPanel.Value = true;
            AddValuePanel(dropShapesPanel);

            logOutputPanel = new BoolValuePanel("Log Output");
            logOutputPanel.Value = false;
            AddValuePanel(logOutputPanel);
        }

        private bool GetDropShapes()
        {
            return dropShapesPanel.Value;
        }

        private bool GetLogOutput()
        {
            return logOutputPanel.Value;
        }

    }
}
