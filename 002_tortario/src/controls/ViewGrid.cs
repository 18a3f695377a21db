/*
 * Holds grid view settings read from a JSON string, starting from built-in defaults. Setting
 * JsonText stores the text, resets every setting to its default and, if the text is not empty,
 * overwrites them from fixed keys. The three choice settings are nested objects whose "key" field
 * is read as a string. All settings are exposed read-only.
 */
using Newtonsoft.Json.Linq;

namespace tortario.controls {
	public class ViewGrid {
		private string jsonText;
		private bool isVisible;
		private bool highlightCenterAxes;
		private bool snapToGrid;
		private string orientation;
		private string snapAmount;
		private string rotateSnapAmount;

		public bool IsVisible {
			get { return isVisible; }
		}
		public bool HighlightCenterAxes {
			get { return highlightCenterAxes; }
		}
		public bool SnapToGrid {
			get { return snapToGrid; }
		}
		public string SnapAmount {
			get { return snapAmount; }
		}
		public string RotateSnapAmount {
			get { return rotateSnapAmount; }
		}
		public string Orientation {
			get { return orientation; }
		}
		public string JsonText {
			get { return jsonText; }
			set { SetJsonText(value); }
		}

		public ViewGrid() {
			LoadDefaults();
		}

		private void LoadDefaults() {
			orientation = "X/Y";
			isVisible = true;
			highlightCenterAxes = false;
			snapToGrid = true;
			snapAmount = "Quarter";
			rotateSnapAmount = "15";
		}

		private void SetJsonText(string value) {
			jsonText = value;
			ApplyValues();
		}

		/// <summary>
		/// Defaults are reloaded first so that empty or null text leaves every setting at its
		/// default. If parsing throws, jsonText already holds the new text while the settings stay
		/// at their defaults.
		/// </summary>
		private void ApplyValues() {
			LoadDefaults();
			if(!string.IsNullOrEmpty(jsonText)) {
				JObject jsonObject = JObject.Parse(jsonText);
				isVisible = jsonObject.Value<bool>("grid_visible");
				snapToGrid = jsonObject.Value<bool>("snap_to_grid");
				highlightCenterAxes = jsonObject.Value<bool>("highlight_center_axes");
				orientation = jsonObject["grid_orientation"].Value<string>("key");
				snapAmount = jsonObject["snap_amount"].Value<string>("key");
				rotateSnapAmount = jsonObject["rotate_snap_amount"].Value<string>("key");
			}
		}
	}
}
