/*
 * Toolbar, popup and dialog handlers of the 2D shape editor panel that turn the current selection
 * into geometry operations. Most handlers collect keys with GetSelectedPlaneItemKeys or
 * GetSelectedPlanePathKeys and pass them, with SourceKey and plane.Key, to an engine method. The
 * radial, grid and marker popups share the popupActive flag, and the mode strings radialOpMode and
 * gridOpMode decide what their confirm buttons run. Dialog operations read their settings only
 * after the dialog returns true. SVG file drags and the brush surface keep their state in fields
 * that later mouse and drag events read and reset.
 */
using hosted_controls;
using Newtonsoft.Json.Linq;
using NLog.Layouts;
using tortario.common;
using tortario.windows;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace tortario.controls
{
	public partial class Shape2dEditorPanel : UserControl
	{
		/// <summary>
		/// Punches the selected items in a countX by countY grid. The marker position is converted
		/// from canvas size to ruler units (top ruler for X, left ruler for Y) only when the marker
		/// is active; otherwise the engine gets 0,0 as the reference point.
		/// </summary>
		private void GridPunchSelectedItems(int countX, int countY, float stepSizeX, float stepSizeY)
		{
			List<string> itemKeys = GetSelectedPlaneItemKeys();
			float markerUnitX = 0.0f;
			float markerUnitY = 0.0f;
			if (markerActive)
			{
				markerUnitX = (float)rulerTop.GetUnitValue(markerX);
				markerUnitY = (float)rulerLeft.GetUnitValue(markerY);
			}
			engine.GridPunchSourcePlaneItems(SourceKey, plane.Key, itemKeys, countX, countY, stepSizeX, stepSizeY, markerUnitX, markerUnitY);
		}

		private void btnPopupRadialOp_Click(object sender, RoutedEventArgs e)
		{
			// The popup is closed and popupActive cleared before parsing, so even an input that
			// fails validation still dismisses the popup.
			popupRadialOp.IsOpen = false;
			popupActive = false;
			float placeRadius = -1f;
			int placeCount = -1;
			float startAngle = 0f;
			// TryParse writes 0 to its out value when parsing fails, so the -1 starting values are
			// overwritten either way; bad count text gives 0, which the check below rejects, while
			// bad radius or angle text gives 0 and is passed on.
			float.TryParse(tbRadialPlaceRadius.Text, out placeRadius);
			int.TryParse(tbRadialPlaceCount.Text, out placeCount);
			float.TryParse(tbRadialPlaceStartAngle.Text, out startAngle);
			if (placeCount > 0)
			{
				// The mode is lower-cased before comparing, so "Punch" set by ToggleRadialPunch
				// matches "punch"; the empty mode left by the cancel button matches neither branch
				// and nothing runs.
				if (radialOpMode.ToLower() == "place")
				{
					RadialPlaceSelectedItems(placeRadius, placeCount, startAngle);
				}
				else if (radialOpMode.ToLower() == "punch")
				{
					RadialPunchSelectedItems(placeRadius, placeCount, startAngle);
				}
			}
		}

		private void btnPopupRadialOpCancel_Click(object sender, RoutedEventArgs e)
		{
			popupRadialOp.IsOpen = false;
			popupActive = false;
			radialOpMode = "";
		}

		private void btnRadialPunch_Click(object sender, RoutedEventArgs e)
		{
			ToggleRadialPunch();
		}

		private void ToggleRadialPunch()
		{
			// Mode, heading and anchor are set only when opening, so a click while the popup is
			// open just closes it and keeps the previous mode.
			if (popupRadialOp.IsOpen == false)
			{
				radialOpMode = "Punch";
				textRadialOpHeading.Text = "Radial Punch";
				popupRadialOp.PlacementTarget = btnRadialPunch;
			}
			popupRadialOp.IsOpen = !popupRadialOp.IsOpen;
			// popupActive mirrors the popup's new open state after the toggle.
			popupActive = popupRadialOp.IsOpen;
		}

		private void btnPopupGridOp_Click(object sender, RoutedEventArgs e)
		{
			popupGridOp.IsOpen = false;
			popupActive = false;
			float sizeX = -1f;
			float sizeY = -1f;
			int countX = -1;
			int countY = -1;
			// Failed parses leave 0 here too; both counts must be positive, but a step size of 0
			// is passed on unchanged.
			float.TryParse(tbGridPlaceStepSizeX.Text, out sizeX);
			float.TryParse(tbGridPlaceStepSizeY.Text, out sizeY);
			int.TryParse(tbGridPlaceCountX.Text, out countX);
			int.TryParse(tbGridPlaceCountY.Text, out countY);
			if (countX > 0 && countY > 0)
			{
				// Same case-insensitive mode test as the radial popup; gridOpMode is "Place" or
				// "Punch" from the toggles below, or empty after cancel.
				if (gridOpMode.ToLower() == "place")
				{
					GridPlaceSelectedItems(countX, countY, sizeX, sizeY);
				}
				else if (gridOpMode.ToLower() == "punch")
				{
					GridPunchSelectedItems(countX, countY, sizeX, sizeY);
				}
			}
		}

		private void btnPopupGridOpCancel_Click(object sender, RoutedEventArgs e)
		{
			popupGridOp.IsOpen = false;
			popupActive = false;
			gridOpMode = "";
		}

		private void ToggleGridPlace()
		{
			// As with the radial popup, settings change only on the opening click.
			if (popupGridOp.IsOpen == false)
			{
				gridOpMode = "Place";
				textGridOpHeading.Text = "Grid Place";
				popupGridOp.PlacementTarget = this.btnGridPlace;
			}
			popupGridOp.IsOpen = !popupGridOp.IsOpen;
			popupActive = popupGridOp.IsOpen;
		}

		private void ToggleGridPunch()
		{
			if (popupGridOp.IsOpen == false)
			{
				gridOpMode = "Punch";
				textGridOpHeading.Text = "Grid Punch";
				popupGridOp.PlacementTarget = this.btnGridPlace;
			}
			popupGridOp.IsOpen = !popupGridOp.IsOpen;
			popupActive = popupGridOp.IsOpen;
		}

		private void btnGridPlace_Click(object sender, RoutedEventArgs e)
		{
			ToggleGridPlace();
		}

		private void btnGridPunch_Click(object sender, RoutedEventArgs e)
		{
			ToggleGridPunch();
		}

		private void btnLineMode_Click(object sender, RoutedEventArgs e)
		{
			// All three line tools share MouseMode.Line; lineModePathType alone selects straight,
			// three-point or four-point curve segments.
			lineModePathType = PathType.Line;
			SetMouseMode(MouseMode.Line);
		}

		private void btnCurve3Mode_Click(object sender, RoutedEventArgs e)
		{
			lineModePathType = PathType.Curve3;
			SetMouseMode(MouseMode.Line);
		}

		private void btnCurve4Mode_Click(object sender, RoutedEventArgs e)
		{
			lineModePathType = PathType.Curve4;
			SetMouseMode(MouseMode.Line);
		}

		private void btnSplit_Click(object sender, RoutedEventArgs e)
		{
			SplitSelectedItems();
		}

		private void SplitSelectedItems()
		{

			// Splitting needs at least one item and exactly one path, which acts as the cutting
			// line; any other count shows a message and changes nothing.
			List<string> itemKeys = GetSelectedPlaneItemKeys();
			List<string> pathKeys = GetSelectedPlanePathKeys();
			if (itemKeys.Count > 0 && pathKeys.Count == 1)
			{
				engine.SplitSourcePlaneItems(SourceKey, plane.Key, itemKeys, pathKeys);
				// Both selections are cleared after the split.
				this.DeselectAllItems();
				this.DeselectAllPaths();
			}
			else
			{
				messagePopup.ShowMessage(this.canvasShapes, "Incorrect Selection Count", "Must select at least one item and a single path to use for split operation.");
			}
		}



		private void SaveSelectedSvgItemToFile()
		{
			// Nothing happens without a first selected item; in trial mode a message is shown
			// instead of the save dialog.
			if (string.IsNullOrEmpty(firstSelectedItemKey) == false)
			{
				if (Settings.IsRegistered)
				{
					PromptSaveSvgItem();
				}
				else
				{
					messagePopup.ShowMessage(this.canvasShapes, "App Not Registered", "SVG Export Limited in Trial Mode.");
				}
			}
		}

		private void PromptSaveSvgItem()
		{
			Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
			dlg.DefaultExt = ".svg";
			dlg.Filter = "SVG Files (*.svg)|*.svg";
			// ShowDialog returns a nullable bool; only an explicit true (Save pressed) continues.
			var result = dlg.ShowDialog();
			if (result == true)
			{
				string filename = dlg.FileName;
				if (string.IsNullOrEmpty(filename) == false)
				{
					// GetSelectedItemsSvg returns an empty string when no item is selected, in
					// which case an empty file is written.
					File.WriteAllText(filename, GetSelectedItemsSvg());
					messagePopup.ShowMessage(this.canvasShapes, "SVG Saved", "Saved SVG to file: " + filename);
				}
			}
		}

		private void miSaveSvgToFile_Click(object sender, RoutedEventArgs e)
		{
			SaveSelectedSvgItemToFile();
		}

		private void miCenterItem_Click(object sender, RoutedEventArgs e)
		{
			CenterSelectedItems();
		}

		private void btnPopupMarkerPositionUpdate_Click(object sender, RoutedEventArgs e)
		{

			// Marker coordinates are typed in ruler units; failed parses give 0, which places the
			// marker at the ruler's zero point.
			string positionXText = tbMarkerPositionX.Text;
			string positionYText = tbMarkerPositionY.Text;
			double positionXUnits = 0.0;
			double positionYUnits = 0.0;
			double.TryParse(positionXText, out positionXUnits);
			double.TryParse(positionYText, out positionYUnits);
			// GetSizeValue converts units back to canvas size, the inverse of the GetUnitValue
			// call used to fill these boxes in ShowMarkerPositionPopup.
			markerX = rulerTop.GetSizeValue(positionXUnits);
			markerY = rulerLeft.GetSizeValue(positionYUnits);
			SetMouseMode(MouseMode.Marker);
			gridLinesShapes.ActivateMarker(markerX, markerY);
			SetMarkerActive(true);
			popupMarkerPosition.IsOpen = false;
		}

		private void btnPopupMarkerPositionCancel_Click(object sender, RoutedEventArgs e)
		{
			HideMarkerPositionPopup();
		}

		private void btnMarkerMode_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// A right-button press opens the position popup and returns early, leaving the mouse
			// mode unchanged; any other button hides the popup and switches to marker mode.
			if (e.RightButton == MouseButtonState.Pressed)
			{
				ShowMarkerPositionPopup();
				return;
			}
			HideMarkerPositionPopup();
			SetMouseMode(MouseMode.Marker);
		}

		private void ShowMarkerPositionPopup()
		{
			// The current marker position is shown in ruler units with four decimals, e.g. 12.5
			// becomes "12.5000".
			double unitMarkerX = rulerTop.GetUnitValue(markerX);
			double unitMarkerY = rulerLeft.GetUnitValue(markerY);
			tbMarkerPositionX.Text = unitMarkerX.ToString("0.0000");
			tbMarkerPositionY.Text = unitMarkerY.ToString("0.0000");
			popupMarkerPosition.IsOpen = true;
			popupActive = true;
		}

		private void HideMarkerPositionPopup()
		{
			popupMarkerPosition.IsOpen = false;
			popupActive = false;
		}

		private void AddStatusMessage(StatusType statusType, string messageText)
		{
			// Each status type maps to one log level; types other than these three are not logged.
			if (statusType == StatusType.Message)
			{
				Logger.Info(messageText);
			}
			else if (statusType == StatusType.Warning)
			{
				Logger.Warn(messageText);
			}
			else if (statusType == StatusType.Error)
			{
				Logger.Error(messageText);
			}
		}

		private void btnRedo_Click(object sender, RoutedEventArgs e)
		{
			Redo();
		}

		private void btnUndo_Click(object sender, RoutedEventArgs e)
		{
			Undo();
		}

		private void btnClearInteriors_Click(object sender, RoutedEventArgs e)
		{
			ClearInteriorsSelectedItems();
		}

		private void ClearInteriorsSelectedItems()
		{
			// The guard reads selectedItemKeys, while the keys sent to the engine come from
			// GetSelectedPlaneItemKeys.
			if (this.selectedItemKeys.Count > 0)
			{
				// The rotation handle is hidden before the engine changes the items, the same
				// order every item operation below uses.
				HideRotationHandle();
				List<string> itemKeys = GetSelectedPlaneItemKeys();
				engine.ClearInteriorSourcePlaneItems(SourceKey, plane.Key, itemKeys);
			}
		}

		private void btnBackplate_Click(object sender, RoutedEventArgs e)
		{
			PromptBackplate();
		}

		private EditorPanelHostWindow CreateOperationWindow(string operationName)
		{
			var window = new EditorPanelHostWindow();
			// Setting Owner ties the modal dialog to the window that hosts this panel.
			window.Owner = Window.GetWindow(this);
			window.ActionButtonText = operationName;
			window.ActivateOperationMode();
			window.Width = DEFAULT_OPERATION_POPUP_WIDTH;
			return window;
		}

		/// <summary>
		/// Configured exactly like CreateOperationWindow; only the button caption differs.
		/// </summary>
		private EditorPanelHostWindow CreateGenerateWindow(string generateName)
		{
			var window = new EditorPanelHostWindow();
			window.Owner = Window.GetWindow(this);
			window.ActionButtonText = generateName;
			window.ActivateOperationMode();
			window.Width = DEFAULT_OPERATION_POPUP_WIDTH;
			return window;
		}

		/// <summary>
		/// Asks for a buffer distance in a modal dialog and backplates the selected items;
		/// cancelling or closing the dialog leaves the plane untouched.
		/// </summary>
		private void PromptBackplate()
		{
			if (this.selectedItemKeys.Count > 0)
			{
				var window = CreateOperationWindow("Backplate");
				var bufferPanel = new controls.operations.BackplateEditorPanel();
				window.Panel = bufferPanel;
				bool? result = window.ShowDialog();
				if (result == true)
				{
					// Panel values are read only after the dialog returns true, so settings from a
					// cancelled dialog are never used.
					float bufferDistance = bufferPanel.BufferDistance;
					HideRotationHandle();
					List<string> itemKeys = GetSelectedPlaneItemKeys();
					engine.BackplateSourcePlaneItems(SourceKey, plane.Key, itemKeys, bufferDistance);
				}
			}
		}

		/// <summary>
		/// Same flow as PromptBackplate, sending the morph panel's buffer distance to the engine.
		/// </summary>
		private void PromptMorph()
		{
			if (this.selectedItemKeys.Count > 0)
			{
				var window = CreateOperationWindow("Morph");
				var morphPanel = new controls.operations.MorphEditorPanel();
				window.Panel = morphPanel;
				bool? result = window.ShowDialog();
				if (result == true)
				{
					float bufferDistance = morphPanel.BufferDistance;
					HideRotationHandle();
					List<string> itemKeys = GetSelectedPlaneItemKeys();
					engine.MorphSourcePlaneItems(SourceKey, plane.Key, itemKeys, bufferDistance);
				}
			}
		}

		/// <summary>
		/// Reads a direction string, a count and a spacing from the repeat panel and passes them
		/// unchanged to the engine.
		/// </summary>
		private void PromptRepeat()
		{
			if (this.selectedItemKeys.Count > 0)
			{
				var window = CreateOperationWindow("Repeat");
				var repeatPanel = new controls.operations.RepeatEditorPanel();
				window.Panel = repeatPanel;
				bool? result = window.ShowDialog();
				if (result == true)
				{
					string repeatDirection = repeatPanel.RepeatDirection;
					int repeatCount = repeatPanel.RepeatCount;
					float spacing = repeatPanel.Spacing;
					HideRotationHandle();
					List<string> itemKeys = GetSelectedPlaneItemKeys();
					engine.RepeatSourcePlaneItems(SourceKey, plane.Key, itemKeys, repeatDirection, repeatCount, spacing);
				}
			}
		}

		/// <summary>
		/// Same flow, with a wall thickness as the only parameter.
		/// </summary>
		private void PromptBorder()
		{
			if (this.selectedItemKeys.Count > 0)
			{
				var window = CreateOperationWindow("Border");
				var borderPanel = new controls.operations.BorderEditorPanel();
				window.Panel = borderPanel;
				bool? result = window.ShowDialog();
				if (result == true)
				{
					float wallThickness = borderPanel.WallThickness;
					HideRotationHandle();
					List<string> itemKeys = GetSelectedPlaneItemKeys();
					engine.BorderSourcePlaneItems(SourceKey, plane.Key, itemKeys, wallThickness);
				}
			}
		}

		private void btnRound_Click(object sender, RoutedEventArgs e)
		{
			PromptRound();
		}

		/// <summary>
		/// Round takes three settings: buffer distance, the number of points used to approximate
		/// circles, and whether to keep the original scale.
		/// </summary>
		private void PromptRound()
		{
			if (this.selectedItemKeys.Count > 0)
			{
				var window = CreateOperationWindow("Round");
				var roundPanel = new controls.operations.RoundEditorPanel();
				window.Panel = roundPanel;
				bool? result = window.ShowDialog();
				if (result == true)
				{
					float bufferDistance = roundPanel.BufferDistance;
					int circlePoints = roundPanel.CirclePoints;
					bool maintainScale = roundPanel.MaintainScale;
					HideRotationHandle();
					List<string> itemKeys = GetSelectedPlaneItemKeys();
					engine.RoundSourcePlaneItems(SourceKey, plane.Key, itemKeys, bufferDistance, circlePoints, maintainScale);
				}
			}
		}

		private void btnBorder_Click(object sender, RoutedEventArgs e)
		{
			PromptBorder();
		}

		private void btnMorph_Click(object sender, RoutedEventArgs e)
		{
			PromptMorph();
		}

		private void btnSplitUp_Click(object sender, RoutedEventArgs e)
		{
			SplitUpSelectedItems();
		}

		/// <summary>
		/// Split-up keeps the selection afterwards, unlike merge below.
		/// </summary>
		private void SplitUpSelectedItems()
		{
			if (this.selectedItemKeys.Count > 0)
			{
				HideRotationHandle();
				List<string> itemKeys = GetSelectedPlaneItemKeys();
				engine.SplitUpSourcePlaneItems(SourceKey, plane.Key, itemKeys);
			}
		}

		private void MergeSelectedItems()
		{
			if (this.selectedItemKeys.Count > 0)
			{
				HideRotationHandle();
				List<string> itemKeys = GetSelectedPlaneItemKeys();
				engine.MergeSourcePlaneItems(SourceKey, plane.Key, itemKeys);
				// After merging, the item selection is cleared.
				this.DeselectAllItems();
			}
		}

		private void InvertSelectedItems()
		{
			if (this.selectedItemKeys.Count > 0)
			{
				HideRotationHandle();
				List<string> itemKeys = GetSelectedPlaneItemKeys();
				engine.InvertSourcePlaneItems(SourceKey, plane.Key, itemKeys);
			}
		}

		/// <summary>
		/// Solidifies the selected paths through the engine, then lifts each path's control to
		/// frontZIndex so it draws above other items.
		/// </summary>
		private void EncloseSelectedPaths()
		{

			if (this.selectedPathKeys.Count > 0)
			{
				List<string> pathKeys = this.GetSelectedPlanePathKeys();
				engine.SolidifySourcePlanePaths(SourceKey, plane.Key, pathKeys);
				foreach (string pathKey in pathKeys)
				{
					// svgPathLookup maps a path key to the key used in pathControls; paths with no
					// entry are skipped.
					if (svgPathLookup.ContainsKey(pathKey))
					{
						string pathPaneKey = svgPathLookup[pathKey];
						Panel.SetZIndex(pathControls[pathPaneKey], frontZIndex);
					}
				}
			}
		}

		private string GetSelectedItemsSvg()
		{
			if (this.selectedItemKeys.Count > 0)
			{
				List<string> itemKeys = this.GetSelectedPlaneItemKeys();
				// Exports the selected items as SVG text with a fixed fill colour; returns an
				// empty string when nothing is selected.
				return engine.GetSourcePlaneItemsSvgText(SourceKey, plane.Key, itemKeys, "#333399");
			}
			return "";
		}

		private void btnMerge_Click(object sender, RoutedEventArgs e)
		{
			MergeSelectedItems();
		}

		private void UserControl_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			// Every mouse-up on the panel goes through HandleSvgDragEnd, which adds a shape only
			// if an SVG drag is in progress and otherwise just resets the drag state.
			var point = e.GetPosition(this.canvasShapes);
			HandleSvgDragEnd(point);
		}

		private void HandleSvgDragEnd(Point point)
		{
			// The canvas drop point is converted to ruler units, the shape type is taken from the
			// dragged name, and a default shape JSON is built at that unit position before being
			// added and reported as a plane change.
			if (svgButtonDragging == true)
			{
				svgButtonDragging = false;
				double x = point.X;
				double y = point.Y;
				double unitX = this.gridLinesShapes.HorizontalRuler.GetUnitValue(x);
				double unitY = this.gridLinesShapes.VerticalRuler.GetUnitValue(y);
				ShapeType shapeType = this.ShapeTypeFromString(svgButtonMouseDownName);
				string json = this.CreateDefaultShapeJson(shapeType, svgButtonMouseDownName, (float)unitX, (float)unitY);


				this.AddNewShape(json);
				RaisePlaneChanged();
			}
			// These resets run whether or not a drag finished, so a mouse-up or drop always closes
			// the drag preview popup.
			popupSvgButton.IsOpen = false;
			svgButtonMouseDown = false;
			svgButtonMouseDownName = "";
			fileSvgDrag = false;
			fileSvgDragPath = "";
		}

		private void UserControl_DragOver(object sender, DragEventArgs e)
		{
			// Once a file drag has started, each DragOver only moves the preview popup so its
			// centre follows the cursor, offset by halfDefaultSvgSize.
			if (fileSvgDrag == true)
			{
				Point mouse = e.GetPosition(this);
				popupSvgButton.HorizontalOffset = mouse.X - halfDefaultSvgSize;
				popupSvgButton.VerticalOffset = mouse.Y - halfDefaultSvgSize;
			}
			else
			{
				// The first time, the dropped file list is scanned and the first file with a .svg
				// extension (compared in lower case, so ".SVG" counts) starts the drag state;
				// break stops at that file.
				if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
				{
					Array array = e.Data.GetData(DataFormats.FileDrop, true) as Array;
					for (int i = 0; i < array.Length; i++)
					{
						string path = array.GetValue(i).ToString();
						string extension = Path.GetExtension(path).ToLower();

						if (extension == ".svg")
						{
							svgButtonMouseDown = true;
							svgButtonMouseDownName = "svg";
							svgButtonDragging = true;
							svgButtonMouseStart = e.GetPosition(this);
							imagePopupSvgButton.Source = svgShapeTypeImages["Svg"];
							fileSvgDrag = true;
							fileSvgDragPath = path;
							// The popup is placed relative to this panel at offset 0,0; the next
							// DragOver moves it under the cursor.
							popupSvgButton.Placement = PlacementMode.Relative;
							popupSvgButton.PlacementTarget = this;
							popupSvgButton.HorizontalOffset = 0;
							popupSvgButton.VerticalOffset = 0;
							popupSvgButton.IsOpen = true;
							break;
						}
					}
				}
			}
			return;
		}

		private void UserControl_Drop(object sender, DragEventArgs e)
		{
			// A drop finishes the drag the same way as a mouse-up, measured on canvasShapes.
			var point = e.GetPosition(this.canvasShapes);
			HandleSvgDragEnd(point);
		}

		private void btnBrushUnionMode_Click(object sender, RoutedEventArgs e)
		{
			ApplyBrushMode(BrushType.Union);
		}

		/// <summary>
		/// Scale and rotate brush modes are mutually exclusive; each turns the other off.
		/// </summary>
		private void ApplyBrushScaleMode()
		{
			brushRotateMode = false;
			brushScaleMode = true;
		}

		private void ApplyBrushRotateMode()
		{
			brushRotateMode = true;
			brushScaleMode = false;
		}

		private void ToggleBrushFlipX()
		{
			brushFlipX = !brushFlipX;
			// The flip sign multiplies the combined brush scale and zoom; e.g. brushScale 1.5,
			// zoom 2 and flipX on gives ScaleX -3.
			brushScaleTransform.ScaleX = (brushFlipX ? -1.0 : 1.0) * brushScale * transformZoom.ScaleX;
		}

		private void ToggleBrushFlipY()
		{
			brushFlipY = !brushFlipY;
			brushScaleTransform.ScaleY = (brushFlipY ? -1.0 : 1.0) * brushScale * transformZoom.ScaleY;
		}

		private void ApplyBrushMode(BrushType brushType)
		{
			// Clicking the active brush type again turns the brush off and returns to select mode.
			if (this.brushType == brushType && brushActive)
			{
				brushActive = false;
				HideBrushWindow();
				SetMouseMode(MouseMode.Select);
			}
			else if (brushActive)
			{
				// Choosing another type while a brush is active only changes the type and button
				// styles; the existing brush surface is kept.
				this.brushType = brushType;
				ApplyButtonStyles();
			}
			else if (this.selectedItemKeys.Count > 0)
			{
				this.brushType = brushType;
				this.selectedBrushKeys = new HashSet<string>();
				this.brushRotation = 0;
				this.brushScale = 1.0;
				this.brushEditRotation = 0;
				this.brushEditScale = 1.0;
				foreach (string itemKey in selectedItemKeys)
				{
					this.selectedBrushKeys.Add(itemKey);
				}
				SetMouseMode(MouseMode.Brush);
				this.CreateBrushSurface(selectedBrushKeys);
			}
		}

		/// <summary>
		/// Builds the floating brush preview from the selected items' rendered bitmaps, registers
		/// the matching plane items as an engine brush, and opens the brush window over the screen
		/// the mouse is on.
		/// </summary>
		private void CreateBrushSurface(HashSet<string> itemKeys)
		{

			canvasItemBrush.Children.Clear();
			Dictionary<string, Image> brushItems = new Dictionary<string, Image>();
			Dictionary<string, hosted_controls.BoundingBoxState> brushAabbs = new Dictionary<string, hosted_controls.BoundingBoxState>();
			double minX = double.MaxValue;
			double minY = double.MaxValue;
			double maxX = double.MinValue;
			double maxY = double.MinValue;
			List<string> parentPlaneItemKeys = new List<string>();
			foreach (string itemKey in itemKeys)
			{
				// Keys without an item control are skipped and contribute nothing to the bounds.
				if (this.itemControls.ContainsKey(itemKey))
				{
					BitmapImage bitmap = this.itemControls[itemKey].ItemImage;
					SvgItem svgItem = this.itemControls[itemKey].Item;
					parentPlaneItemKeys.Add(svgItem.MappedPlaneItemKey);
					hosted_controls.BoundingBoxState state = this.CalculateAabb(svgItem);
					brushAabbs.Add(itemKey, state);
					double halfWidth = state.Width * 0.5;
					double halfHeight = state.Height * 0.5;
					// CalculateAabb returns a negative height, so adding the negative half height
					// gives the smaller Y; e.g. Y 20 and height -6 give minItemY 17 and maxItemY
					// 23.
					double minItemX = state.X - halfWidth;
					double minItemY = state.Y + halfHeight;
					double maxItemX = state.X + halfWidth;
					double maxItemY = state.Y - halfHeight;
					minX = Math.Min(minX, minItemX);
					minY = Math.Min(minY, minItemY);
					maxX = Math.Max(maxX, maxItemX);
					maxY = Math.Max(maxY, maxItemY);
					Image brushImage = new Image();
					brushImage.Margin = new Thickness(0);
					brushImage.Width = svgItem.CanvasWidth;
					brushImage.Height = Math.Abs(svgItem.CanvasHeight);
					brushImage.Stretch = Stretch.Fill;
					brushImage.Source = bitmap;
					brushItems.Add(itemKey, brushImage);
				}
			}
			// The engine brush is created only when at least one item was found.
			if (parentPlaneItemKeys.Count > 0)
			{
				engine.CreateSourceBrush(SourceKey, plane.Key, parentPlaneItemKeys);
			}


			double centerX = (maxX + minX) * 0.5;
			double centerY = (maxY + minY) * 0.5;
			double width = (maxX - minX);
			// Abs keeps the brush canvas height positive whichever way the Y bounds are ordered.
			double height = Math.Abs(maxY - minY);

			foreach (string itemKey in brushItems.Keys)
			{
				var brushImage = brushItems[itemKey];
				var aabb = brushAabbs[itemKey];
				var item = itemControls[itemKey].Item;
				canvasItemBrush.Children.Add(brushImage);
				TransformGroup transform = new TransformGroup();
				RotateTransform rotate = new RotateTransform();
				TranslateTransform translate = new TranslateTransform();
				transform.Children.Add(rotate);
				transform.Children.Add(translate);
				brushImage.RenderTransform = transform;
				brushImage.RenderTransformOrigin = new Point(0.5, 0.5);
				// The image keeps its unrotated size but rotates about its centre, so these terms
				// shift it to share its AABB centre; for X, itemX equals the AABB left edge minus
				// minX, and adding strokeHalfWidthX gives aabb.X minus half the unrotated width
				// minus minX. Y follows the same pattern with negated heights.
				double strokeHalfWidthX = (aabb.Width - item.CanvasWidth) * 0.5;
				double strokeHalfWidthY = (-(aabb.Height - item.CanvasHeight)) * 0.5;
				double itemX = aabb.X - centerX + (width * 0.5 - aabb.Width * 0.5);
				double itemY = aabb.Y - centerY + (height * 0.5 + aabb.Height * 0.5);
				double x = strokeHalfWidthX + itemX;
				double y = strokeHalfWidthY + itemY;
				brushImage.SetValue(Canvas.LeftProperty, x);
				brushImage.SetValue(Canvas.TopProperty, y);
				// Item rotation is stored in radians and WPF angles are degrees; e.g. π/2 becomes
				// 90.
				double rotation = item.Rotation * 180.0 / Math.PI;
				rotate.Angle = rotation;
			}

			// Selection is cleared once the brush images exist; the brush keeps its own copy in
			// selectedBrushKeys.
			this.DeselectAllItems();
			this.DeselectAllPaths();
			var brushMouse = Mouse.GetPosition(this);
			this.canvasItemBrush.Width = width;
			this.canvasItemBrush.Height = height;
			var window = Window.GetWindow(this);
			var mp = System.Windows.Input.Mouse.GetPosition(window);
			brushScreenRect = Tools.WindowRect(window);
			brushFlipX = false;
			brushFlipY = false;
			// TransformGroup applies its children in order: scale (including flips), then
			// rotation, then translation.
			brushTransform = new TransformGroup();
			brushTranslateTransform = new TranslateTransform();
			brushRotateTransform = new RotateTransform();
			brushScaleTransform = new ScaleTransform();
			brushTransform.Children.Add(brushScaleTransform);
			brushTransform.Children.Add(brushRotateTransform);
			brushTransform.Children.Add(brushTranslateTransform);
			canvasItemBrush.RenderTransform = brushTransform;
			canvasItemBrush.RenderTransformOrigin = new Point(0.5, 0.5);
			// brushScale was reset to 1 in ApplyBrushMode, so the preview starts at the current
			// zoom.
			brushScaleTransform.ScaleX = brushScale * transformZoom.ScaleX;
			brushScaleTransform.ScaleY = brushScale * transformZoom.ScaleY;
			// The brush window takes the size of the host window's rectangle and starts at 0,0
			// until the mouse's screen tile is known.
			this.brushWindow.Width = brushScreenRect.Width;
			this.brushWindow.Height = brushScreenRect.Height;
			this.brushWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
			this.brushWindow.Left = 0;
			this.brushWindow.Top = 0;
				Point mousePosition = Mouse.GetPosition(this.canvasShapes);
				// The move state keeps the mouse start point, brush size, grid snap settings and
				// zoom, so brush movement can snap the same way the grid does.
				brushMoveState = new BrushMoveState(mousePosition, width, height);
				brushMoveState.SnapToGrid = gridLinesShapes.SnapToGrid;
				brushMoveState.SnapAmount = gridLinesShapes.SnapAmount;
				brushMoveState.HorizontalCellSize = gridLinesShapes.HorizontalCellSize;
				brushMoveState.HorizontalSnapCellSize = gridLinesShapes.HorizontalSnapCellSize;
				brushMoveState.VerticalCellSize = gridLinesShapes.VerticalCellSize;
				brushMoveState.VerticalSnapCellSize = gridLinesShapes.VerticalSnapCellSize;
				brushMoveState.ZoomX = this.transformZoom.ScaleX;
				brushMoveState.ZoomY = this.transformZoom.ScaleY;
			this.ApplyBrushSnapMode();
			this.ShowBrushWindow();
			System.Windows.Point posScreen = brushWindow.PointToScreen(Mouse.GetPosition(this.brushWindow));
			// Integer division picks the screen tile under the mouse; e.g. a width of 1920 and
			// screen X 2500 give column 1 and Left 1920.
			int screenCol = (int)posScreen.X / (int)brushScreenRect.Width;
			int screenRow = (int)posScreen.Y / (int)brushScreenRect.Height;
			brushScreenOffsetX = screenCol * brushScreenRect.Width;
			brushScreenOffsetY = screenRow * brushScreenRect.Height;
			brushWindow.Left = brushScreenOffsetX;
			brushWindow.Top = brushScreenOffsetY;
			// brushActive is set last, after the window has been placed.
			this.brushActive = true;
		}

		/// <summary>
		/// Rotates the item's four corners about its canvas centre by Rotation (radians) and
		/// returns the centre and size of their bounding box; Height is minY - maxY, so it is zero
		/// or negative. Example: width 4, height 2 and rotation π/2 give width 2 and height -4.
		/// </summary>
		private hosted_controls.BoundingBoxState CalculateAabb(SvgItem item)
		{
			double rotation = item.Rotation;
			hosted_controls.BoundingBoxState state = new hosted_controls.BoundingBoxState();
			double sin = Math.Sin(rotation);
			double cos = Math.Cos(rotation);
			double originX = item.CanvasX;
			double originY = item.CanvasY;
			double halfWidth = item.CanvasWidth * 0.5;
			double halfHeight = item.CanvasHeight * 0.5;
			List<Point> pts = new List<Point>();
			// The corners are symmetric about the origin, so a negative CanvasHeight yields the
			// same box.
			pts.Add(new Point(originX - halfWidth, originY - halfHeight));
			pts.Add(new Point(originX + halfWidth, originY - halfHeight));
			pts.Add(new Point(originX - halfWidth, originY + halfHeight));
			pts.Add(new Point(originX + halfWidth, originY + halfHeight));
			double minX = double.MaxValue;
			double minY = double.MaxValue;
			double maxX = double.MinValue;
			double maxY = double.MinValue;
			foreach (var corner in pts)
			{
				double opx = corner.X - originX;
				double opy = corner.Y - originY;
				double rotatedX = (opx * cos) - (opy * sin);
				double rotatedY = (opx * sin) + (opy * cos);
				double uPx = rotatedX + originX;
				double uPy = rotatedY + originY;
				minX = Math.Min(uPx, minX);
				minY = Math.Min(uPy, minY);
				maxX = Math.Max(uPx, maxX);
				maxY = Math.Max(uPy, maxY);
			}
			var width = (float)(maxX - minX);
			var height = (float)(minY - maxY);
			var x = (float)(maxX + minX) * 0.5f;
			var y = (float)(minY + maxY) * 0.5f;
			state.Width = width;
			state.Height = height;
			state.X = x;
			state.Y = y;
			return state;
		}

		/// <summary>
		/// Same computation for a bare width, height and rotation about the origin, so the returned
		/// centre is 0,0 up to rounding and Height is again zero or negative.
		/// </summary>
		private hosted_controls.BoundingBoxState CalculateAabb(double width, double height, double rotation)
		{
			hosted_controls.BoundingBoxState state = new hosted_controls.BoundingBoxState();
			double sin = Math.Sin(rotation);
			double cos = Math.Cos(rotation);
			double originX = 0;
			double originY = 0;
			double halfWidth = width * 0.5;
			double halfHeight = height * 0.5;
			List<Point> pts = new List<Point>();
			pts.Add(new Point(originX - halfWidth, originY - halfHeight));
			pts.Add(new Point(originX + halfWidth, originY - halfHeight));
			pts.Add(new Point(originX - halfWidth, originY + halfHeight));
			pts.Add(new Point(originX + halfWidth, originY + halfHeight));
			double minX = double.MaxValue;
			double minY = double.MaxValue;
			double maxX = double.MinValue;
			double maxY = double.MinValue;
			foreach (var corner in pts)
			{
				double opx = corner.X - originX;
				double opy = corner.Y - originY;
				double rotatedX = (opx * cos) - (opy * sin);
				double rotatedY = (opx * sin) + (opy * cos);
				double uPx = rotatedX + originX;
				double uPy = rotatedY + originY;
				minX = Math.Min(uPx, minX);
				minY = Math.Min(uPy, minY);
				maxX = Math.Max(uPx, maxX);
				maxY = Math.Max(uPy, maxY);
			}
			var state_width = (float)(maxX - minX);
			var state_height = (float)(minY - maxY);
			var x = (float)(maxX + minX) * 0.5f;
			var y = (float)(minY + maxY) * 0.5f;
			state.Width = state_width;
			state.Height = state_height;
			state.X = x;
			state.Y = y;
			return state;
		}

		private void btnBrushDifferenceMode_Click(object sender, RoutedEventArgs e)
		{
			ApplyBrushMode(BrushType.Difference);
		}

		private void btnBrushPlaceMode_Click(object sender, RoutedEventArgs e)
		{
			ApplyBrushMode(BrushType.Place);
		}

		/// <summary>
		/// Sends the brush stamp to the engine method for its type; values are narrowed to float,
		/// and any other brush type is ignored.
		/// </summary>
		private void BrushItems(BrushType brushType, List<string> brushKeys, double scale, double rotation, Point position, bool flipX, bool flipY)
		{
			if (brushType == BrushType.Place)
			{
				engine.BrushPlaceSourcePlaneItems(SourceKey, plane.Key, brushKeys, (float)scale, (float)rotation, (float)position.X, (float)position.Y, flipX, flipY);
			}
			else if (brushType == BrushType.Union)
			{
				engine.BrushUnionSourcePlaneItems(SourceKey, plane.Key, brushKeys, (float)scale, (float)rotation, (float)position.X, (float)position.Y, flipX, flipY);
			}
			else if (brushType == BrushType.Difference)
			{
				engine.BrushDifferenceSourcePlaneItems(SourceKey, plane.Key, brushKeys, (float)scale, (float)rotation, (float)position.X, (float)position.Y, flipX, flipY);
			}
		}

		private void UserControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Every mouse press on the panel is forwarded to the brush handler, which decides
			// whether the brush applies.
			HandleBrushMouseDown(sender, e);
		}
	}
}
