/*
 * Editor panel with one boolean field labelled Log Output, starting false; LogOutput reads that
 * field's current value on each access.
 */
using tortario.controls.editor;

namespace tortario.controls {
	public class ScriptSettingsEditorPanel : EditorPanel {
		private BoolValuePanel logOutputPanel;

		public bool LogOutput {
			get {
				return GetLogOutput();
			}
		}

		public ScriptSettingsEditorPanel() {
			LoadPanels();
		}

		protected void LoadPanels() {
			logOutputPanel = new BoolValuePanel("Log Output") {
				Value = false
			};
			AddValuePanel(logOutputPanel);
		}

		private bool GetLogOutput() {
			return logOutputPanel.Value;
		}
	}
}
