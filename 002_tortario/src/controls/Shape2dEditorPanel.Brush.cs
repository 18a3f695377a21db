/*
 * Implements the editor panel's brush mode, the dimensions and snap popups, the generate and shape
 * operations, workplane extrude and revolve, and the zoom selector. While brushActive is set, the
 * preview wheel and move handlers steer the floating brush window. The wheel changes rotation or
 * scale, and every such change resizes brushMoveState's box with the rotated, scaled brush bounds.
 * Mouse moves set brushMovedOffCanvas, and a left click only stamps items when that flag is clear.
 * Each operation opens a modal host window and, only when the dialog returns true, passes the
 * panel's values or JSON to the engine together with this panel's SourceKey and the plane key.
 */
using hosted_controls;
using tortario.common;
using tortario.windows;
using tortario.controls.operations3d;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace tortario.controls
{
	/// <summary>
	/// Interaction logic for Shape2dEditorPanel.xaml
	/// </summary>
	public partial class Shape2dEditorPanel : UserControl
	{
		/// <summary>
		/// Stamps copies of the selected brush items at the cursor, but only in Brush mode, on a
		/// left press, while the brush is over the canvas and at least one brush key is selected.
		/// </summary>
		private void HandleBrushMouseDown(object sender, MouseButtonEventArgs e)
		{
			if ((mouseMode == MouseMode.Brush) && (e.LeftButton == MouseButtonState.Pressed))
			{
				if (!brushMovedOffCanvas)
				{
					if (selectedBrushKeys.Count > 0)
					{
						Point mousePoint = e.GetPosition(canvasShapes);
						// Snapping comes from the same snap delta that the move handler uses, so
						// the stamp lands where the brush preview is drawn.
						brushMoveState.UpdatePosition(mousePoint);
						Point snapDelta = brushMoveState.SnapDelta;
						mousePoint = new Point(mousePoint.X + snapDelta.X, mousePoint.Y + snapDelta.Y);
						// Canvas pixels become ruler units: the top ruler gives X and the left
						// ruler gives Y.
						float unitX = (float)rulerTop.GetUnitValue(mousePoint.X);
						float unitY = (float)rulerLeft.GetUnitValue(mousePoint.Y);
						Point p = new Point(unitX, unitY);
						List<string> planeItemKeys = new List<string>();
						foreach (String brushKey in selectedBrushKeys)
						{
							// Keys that are no longer in items are skipped, so a stale selection
							// only stamps the items that remain.
							if (items.ContainsKey(brushKey))
							{
								String planeItemKey = items[brushKey].MappedPlaneItemKey;
								planeItemKeys.Add(planeItemKey);
							}
						}
						// Uses brushEditRotation, which is the snapped angle when grid snap is on,
						// rather than the raw brushRotation.
						BrushItems(brushType, planeItemKeys, brushEditScale, brushEditRotation, p, brushFlipX, brushFlipY);
						e.Handled = true;
					}
				}
			}
		}

		/// <summary>
		/// Records where the menu was opened, then suppresses the context menu while brushing or
		/// defining a polygon; in brush mode a right click ends the mode instead.
		/// </summary>
		private void CanvasShapes_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			contextMenuMouseStart = Mouse.GetPosition(canvasShapes);

			if (brushActive == true)
			{
				e.Handled = true;
			}
			else
			{
				if (mouseMode == MouseMode.PolygonDefine)
				{
					e.Handled = true;
				}
			}
		}

		private void UserControl_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			HandleBrushMouseRightButtonUp(sender, e);
		}

		private void HandleBrushMouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (brushActive == true)
			{
				ExitBrushMode();
			}
		}

		private void btnSavePlane_Click(object sender, RoutedEventArgs e)
		{
			PromptSavePlane();
		}

		private void btnLoadPlane_Click(object sender, RoutedEventArgs e)
		{
			PromptOpenPlane();
		}

		/// <summary>
		/// Rotate mode takes priority over scale mode; with neither mode on, the wheel event is
		/// left unhandled.
		/// </summary>
		private void HandleBrushMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (brushRotateMode == true)
			{
				HandleBrushRotate(sender, e);
			}
			else if (brushScaleMode == true)
			{
				HandleBrushScale(sender, e);
			}
		}

		/// <summary>
		/// A standard wheel notch of 120 gives 120 × 0.0015 = 0.18 radians, or 0.0225 with Ctrl
		/// held. The sign is negated, so rolling forward lowers the angle.
		/// </summary>
		private void HandleBrushRotate(object sender, MouseWheelEventArgs e)
		{
			const double baseRotateFactor = 0.0015;
			double dx = baseRotateFactor;
			if ((Keyboard.IsKeyDown(Key.LeftCtrl)) || (Keyboard.IsKeyDown(Key.RightCtrl)))
			{
				const double ctrlFactor = 0.125;
				dx = baseRotateFactor * ctrlFactor;
			}
			double delta = -e.Delta * dx;

			bool isSnapToGrid = Shape2dEditorSettings.SnapToGrid;
			// Shift inverts the current snap setting for this one step only; the stored setting is
			// not changed.
			if ((Keyboard.IsKeyDown(Key.LeftShift)) || (Keyboard.IsKeyDown(Key.RightShift)))
			{
				isSnapToGrid = !isSnapToGrid;
			}
			if (isSnapToGrid == true)
			{
				// Have to convert to degrees because that is the true math of the grid granularity.
				// Changing the snap amount only affects screen zoom scale factors (not true snap increments).
				int degSnap = 15;
				// For example, a raw 0.5 rad is 28.65°, which truncates to 28, and integer
				// division gives 28 / 15 * 15 = 15°. A raw -0.5 rad gives -15°, because the int
				// cast and the division both truncate toward zero.
				double rawRotation = brushRotation + delta;
				double rawDegrees = (180 / Math.PI) * rawRotation;
				double degrees = ((int)rawDegrees) / degSnap * degSnap;

				// The unsnapped total keeps accumulating, so the snapped angle jumps once the raw
				// angle crosses the next multiple of 15°.
				brushRotation += delta;
				brushEditRotation = Math.PI * degrees / 180;
				brushRotateTransform.Angle = degrees;
			}
			else
			{
				brushRotation += delta;
				brushEditRotation = brushRotation;
				double degrees = (180 / Math.PI) * brushRotation;
				brushRotateTransform.Angle = degrees;
			}

			// The bounds use the unzoomed brush size times brushScale, in canvas units. The height
			// goes through Math.Abs because CalculateAabb may return a negative height.
			BoundingBoxState brushAabb = CalculateAabb(canvasItemBrush.Width * brushScale, canvasItemBrush.Height * brushScale, brushEditRotation);
			brushMoveState.UpdateSize(brushAabb.Width, Math.Abs(brushAabb.Height));

			e.Handled = true;
		}

		/// <summary>
		/// One forward notch lowers the scale by 0.18; the scale is clamped at 0.0001, so it never
		/// reaches zero or flips sign.
		/// </summary>
		private void HandleBrushScale(object sender, MouseWheelEventArgs e)
		{
			const double minScale = 0.0001;
			const double baseScaleFactor = 0.0015;
			double dx = baseScaleFactor;
			if ((Keyboard.IsKeyDown(Key.LeftCtrl)) || (Keyboard.IsKeyDown(Key.RightCtrl)))
			{
				const double ctrlFactor = 0.125;
				dx = baseScaleFactor * ctrlFactor;
			}
			double delta = -e.Delta * dx;

			brushScale += delta;
			if (brushScale < minScale)
			{
				brushScale = minScale;
			}
			brushEditScale = brushScale;

			// The on-screen transform folds in the flip sign and the view zoom, while
			// brushEditScale keeps only the plain scale that stamping uses.
			brushScaleTransform.ScaleX = (brushFlipX ? -1.0 : 1.0) * brushScale * transformZoom.ScaleX;
			brushScaleTransform.ScaleY = (brushFlipY ? -1.0 : 1.0) * brushScale * transformZoom.ScaleY;

			BoundingBoxState brushAabb = CalculateAabb(canvasItemBrush.Width * brushScale, canvasItemBrush.Height * brushScale, brushEditRotation);
			brushMoveState.UpdateSize(brushAabb.Width, Math.Abs(brushAabb.Height));

			e.Handled = true;
		}

		private void UserControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (brushActive == true)
			{
				HandleBrushMouseWheel(sender, e);
			}
		}

		private void UserControl_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (brushActive == true)
			{
				HandleBrushMouseMove(sender, e);
			}
		}

		/// <summary>
		/// Hides the brush window while the pointer is off the scroll area, and otherwise centres
		/// the brush on the snapped cursor position in screen pixels.
		/// </summary>
		private void HandleBrushMouseMove(object sender, MouseEventArgs e)
		{
			// Update the mouse.
			Point mousePoint = e.GetPosition(canvasShapes);

			// Determine whether the mouse move fits within the scrollable area.
			// Thius we can turn off the visibility of the custom brush cursor
			// and ensure the OS mouse cursor is visible.
			const double extraBottomSize = 16;
			Point mousePosition = e.GetPosition(scrollGrid);
			double scrollWidth = scrollGrid.ActualWidth;
			double scrollHeight = scrollGrid.ActualHeight;
			// The right and bottom edges get a 16-pixel margin, and any negative X or Y also
			// counts as being off the canvas.
			bool isOutsideBottom = mousePosition.Y + extraBottomSize > scrollHeight;
			bool isOutsideRight = mousePosition.X + extraBottomSize > scrollWidth;
			if (mousePosition.X < 0)
			{
				isOutsideBottom = true;
			}
			if (mousePosition.Y < 0)
			{
				isOutsideRight = true;
			}
			if ((isOutsideBottom) || (isOutsideRight))
			{
				// The flag blocks stamping in the mouse-down handler. The early return leaves the
				// brush transform at its last position.
				brushMovedOffCanvas = true;
				HideBrushWindow();
				return;
			}
			else
			{
				// The window is shown only on the move that re-enters the area, not on every move.
				if (brushMovedOffCanvas == true)
				{
					brushMovedOffCanvas = false;
					ShowBrushWindow();
				}
			}

			// Position the cursor over the shapes canvas.
			brushMoveState.UpdatePosition(mousePoint);
			Point delta = brushMoveState.SnapDelta;
			Point mousePositionPoint = brushWindow.PointToScreen(Mouse.GetPosition(brushWindow));
			// The snap delta is in canvas units, so it is scaled by the zoom to become a
			// screen-pixel offset.
			Point mousePositionAdjusted = new Point(mousePositionPoint.X + (delta.X * transformZoom.ScaleX), mousePositionPoint.Y + (delta.Y * transformZoom.ScaleY));

			// Subtracting half the brush's screen size centres the brush on the cursor; the stored
			// screen offsets are then removed to get the transform's translation.
			double x = mousePositionAdjusted.X - (brushScreenRect.Width * 0.5);
			double y = mousePositionAdjusted.Y - (brushScreenRect.Height * 0.5);
			brushTranslateTransform.X = x - brushScreenOffsetX;
			brushTranslateTransform.Y = y - brushScreenOffsetY;
		}

		private void btnPopupDimensionsUpdate_Click(object sender, RoutedEventArgs e)
		{
			UpdateDimensions();
		}

		/// <summary>
		/// Resizes the item being edited around its current centre. For example, a centre of (10,
		/// 20) with width 4 and height 6 gives a box at X = 8, Y = 17.
		/// </summary>
		private void UpdateDimensions()
		{
			if (items.ContainsKey(dimensionsEditItemKey))
			{
				SvgItem item = items[dimensionsEditItemKey];
				if (plane.Items.ContainsKey(item.MappedPlaneItemKey))
				{
					String planeItemKey = item.MappedPlaneItemKey;
					PlaneItemState planeItem = plane.Items[item.MappedPlaneItemKey];
					float centerX = (float)item.X;
					float centerY = (float)item.Y;

					BoundingBoxState aabb = new BoundingBoxState();

					double w = 0;
					double h = 0;
					// A failed parse leaves 0, so empty, non-numeric, zero or negative input
					// changes nothing, but the popup still closes.
					double.TryParse(tbDimensionsWidth.Text, out w);
					double.TryParse(tbDimensionsHeight.Text, out h);

					if ((w > 0.0) && (h > 0.0))
					{
						aabb.Width = (float)w;
						aabb.Height = (float)h;
						aabb.X = (float)(centerX - (aabb.Width * 0.5));
						aabb.Y = (float)(centerY - (aabb.Height * 0.5));
						bool isFilled = false;
						bool flipY = false;
						// Passes fixed values: not filled and no Y flip.
						UpdateShapeBounds(planeItemKey, aabb, isFilled, flipY);
						RaisePlaneChanged();
					}
				}
			}
			HideDimensions();
		}

		private void btnPopupDimensionsCancel_Click(object sender, RoutedEventArgs e)
		{
			HideDimensions();
		}

		/// <summary>
		/// Closes the brush and debug windows only if they were created; the fields themselves are
		/// left as they are.
		/// </summary>
		public void CloseChildWindows()
		{
			if (brushWindow != null)
			{
				brushWindow.Close();
			}
			if (textDebugWindow != null)
			{
				textDebugWindow.Close();
			}
		}

		/// <summary>
		/// A right press toggles the snap mode popup; any other press closes that popup and toggles
		/// grid snap.
		/// </summary>
		private void btnToggleSnapToGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.RightButton == MouseButtonState.Pressed)
			{
				ToggleSnapModePopup();
			}
			else
			{
				HideSnapModePopup();
				ToggleSnapToGrid();
			}
		}

		private void ToggleSnapModePopup()
		{
			popupSnapMode.IsOpen = !popupSnapMode.IsOpen;
		}

		private void HideSnapModePopup()
		{
			popupSnapMode.IsOpen = false;
		}

		private void btnPopupSnapModeUpdate_Click(object sender, RoutedEventArgs e)
		{
			ApplySnapMode();
			popupSnapMode.IsOpen = false;
		}

		/// <summary>
		/// Within each radio group, if no option is checked the grid keeps its previous mode for
		/// that group.
		/// </summary>
		private void ApplySnapMode()
		{
			// Set granularity.
			if (rbSnapAmountFull.IsChecked.Value)
			{
				gridLinesShapes.SnapAmount = GridSnapAmount.Full;
			}
			else if (rbSnapAmountHalf.IsChecked.Value)
			{
				gridLinesShapes.SnapAmount = GridSnapAmount.Half;
			}
			else if (rbSnapAmountQuarter.IsChecked.Value)
			{
				gridLinesShapes.SnapAmount = GridSnapAmount.Quarter;
			}
			else if (rbSnapAmountEighth.IsChecked.Value)
			{
				gridLinesShapes.SnapAmount = GridSnapAmount.Eighth;
			}

			// Hold the value in the settings.
			Shape2dEditorSettings.SnapAmount = gridLinesShapes.SnapAmount;

			// Set horizontal edge.
			if (rbHorizontalSnapAuto.IsChecked.Value)
			{
				// ShapeEdge.Unknown stands for the Auto choice.
				gridLinesShapes.ApplyHorizontalSnapMode(ShapeEdge.Unknown);
			}
			else if (rbHorizontalSnapLeft.IsChecked.Value)
			{
				gridLinesShapes.ApplyHorizontalSnapMode(ShapeEdge.Left);
			}
			else if (rbHorizontalSnapRight.IsChecked.Value)
			{
				gridLinesShapes.ApplyHorizontalSnapMode(ShapeEdge.Right);
			}

			// Set vertical edge.
			if (rbVerticalSnapAuto.IsChecked.Value)
			{
				gridLinesShapes.ApplyVerticalSnapMode(ShapeEdge.Unknown);
			}
			else if (rbVerticalSnapTop.IsChecked.Value)
			{
				gridLinesShapes.ApplyVerticalSnapMode(ShapeEdge.Top);
			}
			else if (rbVerticalSnapBottom.IsChecked.Value)
			{
				gridLinesShapes.ApplyVerticalSnapMode(ShapeEdge.Bottom);
			}
		}

		/// <summary>
		/// Copies the grid's current edge modes onto the brush, so the brush preview and stamping
		/// snap against the same edges as the grid.
		/// </summary>
		private void ApplyBrushSnapMode()
		{
			// Set snap mode edges.
			brushMoveState.ApplyHorizontalSnapMode(gridLinesShapes.HorizontalSnapMode);
			brushMoveState.ApplyVerticalSnapMode(gridLinesShapes.VerticalSnapMode);
		}

		private void btnPopupSnapModeCancel_Click(object sender, RoutedEventArgs e)
		{
			popupSnapMode.IsOpen = false;
		}

		private void miShowDimensions_Click(object sender, RoutedEventArgs e)
		{
			ShowDimensions();
		}

		private void miGenerateMaze_Click(object sender, RoutedEventArgs e)
		{
			PromptGenerateMaze();
		}

		/// <summary>
		/// The maze, QR code and contour generators differ only in the window title, the panel type
		/// and the generator name passed to the engine. Each raises PlaneChanged only after a
		/// confirmed dialog.
		/// </summary>
		private void PromptGenerateMaze()
		{
			EditorPanelHostWindow operationWindow = CreateGenerateWindow("Maze");
			controls.operations.MazeGeneratorPanel mazePanel = new controls.operations.MazeGeneratorPanel();
			operationWindow.Panel = mazePanel;
			bool? operationResult = operationWindow.ShowDialog();
			if (operationResult == true)
			{
				string json = mazePanel.GetJson();
				engine.GenerateSourcePlaneItems(this.SourceKey, plane.Key, "maze", json);
				this.RaisePlaneChanged();
			}
		}

		private void PromptGenerateQrCode()
		{
			EditorPanelHostWindow operationWindow = CreateGenerateWindow("QR Code");
			controls.operations.QrCodeGeneratorPanel qrCodePanel = new controls.operations.QrCodeGeneratorPanel();
			operationWindow.Panel = qrCodePanel;
			bool? operationResult = operationWindow.ShowDialog();
			if (operationResult == true)
			{
				string json = qrCodePanel.GetJson();
				engine.GenerateSourcePlaneItems(this.SourceKey, plane.Key, "qrcode", json);
				this.RaisePlaneChanged();
			}
		}

		private void miGenerateQrCode_Click(object sender, RoutedEventArgs e)
		{
			PromptGenerateQrCode();
		}

		private void miGenerateDetectContours_Click(object sender, RoutedEventArgs e)
		{
			PromptGenerateDetectContours();
		}

		private void PromptGenerateDetectContours()
		{
			EditorPanelHostWindow operationWindow = CreateGenerateWindow("Trace Image");
			controls.operations.DetectContoursGeneratorPanel contoursPanel = new controls.operations.DetectContoursGeneratorPanel();
			operationWindow.Panel = contoursPanel;
			bool? operationResult = operationWindow.ShowDialog();
			if (operationResult == true)
			{
				string json = contoursPanel.GetJson();
				engine.GenerateSourcePlaneItems(this.SourceKey, plane.Key, "detectcontours", json);
				this.RaisePlaneChanged();
			}
		}

		private void btnSmooth_Click(object sender, RoutedEventArgs e)
		{
			PromptSmooth();
		}

		/// <summary>
		/// Does nothing without a selection. The rotation handle is hidden before the engine
		/// changes the selected items; unlike the generators, no PlaneChanged is raised here.
		/// </summary>
		private void PromptSmooth()
		{
			if (selectedItemKeys.Count > 0)
			{
				EditorPanelHostWindow operationWindow = CreateOperationWindow("Smooth");
				controls.operations.SmoothEditorPanel smoothPanel = new controls.operations.SmoothEditorPanel();
				operationWindow.Panel = smoothPanel;
				bool? operationResult = operationWindow.ShowDialog();
				if (operationResult == true)
				{
					int smoothCount = smoothPanel.SmoothCount;
					float smoothRatio = smoothPanel.SmoothRatio;
					HideRotationHandle();
					List<string> planeItemKeys = GetSelectedPlaneItemKeys();
					engine.SmoothSourcePlaneItems(this.SourceKey, plane.Key, planeItemKeys, smoothRatio, smoothCount);
				}
			}
		}

		private void PromptWidenPaths()
		{
			if (selectedPathKeys.Count > 0)
			{
				EditorPanelHostWindow operationWindow = CreateOperationWindow("Widen");
				controls.operations.WidenEditorPanel widenPanel = new controls.operations.WidenEditorPanel();
				operationWindow.Panel = widenPanel;
				bool? operationResult = operationWindow.ShowDialog();
				if (operationResult == true)
				{
					float thickness = widenPanel.Thickness;
					List<string> planePathKeys = GetSelectedPlanePathKeys();
					// Converts the selected paths into shapes of the given thickness, then raises
					// each path's control to frontZIndex.
					engine.SourcePlanePathsToShapes(this.SourceKey, plane.Key, planePathKeys, thickness);

					foreach (string pathKey in planePathKeys)
					{
						// Path keys without an entry in svgPathLookup are skipped.
						if (svgPathLookup.ContainsKey(pathKey))
						{
							String itemKey = svgPathLookup[pathKey];
							SvgPathControl pc = pathControls[itemKey];
							Panel.SetZIndex(pc, frontZIndex);
						}
					}
				}
			}
		}

		private void btnConvexHull_Click(object sender, RoutedEventArgs e)
		{
			ConvexHullSelectedItems();
		}

		/// <summary>
		/// Hides the rotation handle and sends the selected plane items to the engine's convex hull
		/// call; it does nothing when nothing is selected.
		/// </summary>
		private void ConvexHullSelectedItems()
		{
			if (selectedItemKeys.Count > 0)
			{
				HideRotationHandle();
				List<string> planeItemKeys = GetSelectedPlaneItemKeys();
				engine.ConvexHullSourcePlaneItems(this.SourceKey, plane.Key, planeItemKeys);
			}
		}

		/// <summary>
		/// Items and paths are flipped in separate engine calls, and each is skipped when its
		/// selection is empty.
		/// </summary>
		private void FlipSelected(string flipMode)
		{
			FlipSelectedItems(flipMode);
			FlipSelectedPaths(flipMode);
		}

		private void FlipSelectedItems(string flipMode)
		{
			if (selectedItemKeys.Count > 0)
			{
				List<string> planeItemKeys = GetSelectedPlaneItemKeys();
				// Only "x" or "y" set a flip axis; any other string passes false for both.
				bool isX = flipMode == "x";
				bool isY = flipMode == "y";
				engine.FlipSourcePlaneItems(this.SourceKey, plane.Key, planeItemKeys, isX, isY);
			}
		}

		private void FlipSelectedPaths(string flipMode)
		{
			if (selectedPathKeys.Count > 0)
			{
				List<string> planePathKeys = GetSelectedPlanePathKeys();
				bool isX = flipMode == "x";
				bool isY = flipMode == "y";
				engine.FlipSourcePlanePaths(this.SourceKey, plane.Key, planePathKeys, isX, isY);
			}
		}

		private void btnRepeat_Click(object sender, RoutedEventArgs e)
		{
			PromptRepeat();
		}

		private void btnPolygonMode_Click(object sender, RoutedEventArgs e)
		{
			PolygonDefineMode();
		}

		private void btnEnclose_Click(object sender, RoutedEventArgs e)
		{
			EncloseSelectedPaths();
		}

		private void btnWiden_Click(object sender, RoutedEventArgs e)
		{
			PromptWidenPaths();
		}

		private void SetIsWorkplaneSurface(bool value)
		{
			isWorkplaneSurface = value;
			SetWorkplaneUiVisibility(isWorkplaneSurface);
		}

		/// <summary>
		/// Hidden still reserves layout space, so the menu items' height is also set to zero to
		/// remove the gap.
		/// </summary>
		private void SetWorkplaneUiVisibility(bool visible)
		{
			sepWorkplaneItems.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
			miExtrudeInWorkplane.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
			miExtrudeInWorkplane.Height = (visible ? 0x1C : 0);
			miRevolveInWorkplane.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
			miRevolveInWorkplane.Height = (visible ? 0x1C : 0);
		}

		private void miExtrudeInWorkplane_Click(object sender, RoutedEventArgs e)
		{
			ExtrudeInWorkplane();
		}

		/// <summary>
		/// Clear the clipboard.
		/// Copy selected shapes to the clipboard.
		/// Invoke the API to paste from the clipboard and extrude in the workplane.
		/// </summary>
		private void ExtrudeInWorkplane()
		{
			// Uses the shared extrudePanel rather than a new panel. After the dialog, the
			// selection is copied to the clipboard, and the engine reads the clipboard's source
			// and plane keys into the workplane with a zero offset vector.
			if (selectedItemKeys.Count > 0)
			{
				EditorPanelHostWindow operationWindow = CreateOperationWindow("Extrude in Workplane");
				operationWindow.Panel = extrudePanel;
				bool? operationResult = operationWindow.ShowDialog();
				if (operationResult == true)
				{
					String json = extrudePanel.GetJson();
					this.Copy();
					Vec3State v = new Vec3State();
					v.X = 0;
					v.Y = 0;
					v.Z = 0;
					engine.WorkplaneExtrudeClipboardPlaneItems(Settings.PlaneClipboard.SourceKey, Settings.PlaneClipboard.PlaneKey, this.WorkplaneSourceKey, v, json);
				}
				// ClearPanel runs whether or not the dialog was confirmed, before the shared panel
				// is placed in another host window.
				operationWindow.ClearPanel();
			}
			else
			{
				messagePopup.ShowMessage(canvasShapes, "No Selected Shapes", "Must have at least one shape selected to extrude.");
			}
		}

		private void miRevolveInWorkplane_Click(object sender, RoutedEventArgs e)
		{
			RevolveInWorkplane();
		}

		/// <summary>
		/// Clear the clipboard.
		/// Copy selected shapes to the clipboard.
		/// Invoke the API to paste from the clipboard and revolve in the workplane.
		/// </summary>
		private void RevolveInWorkplane()
		{
			// Follows the same clipboard path as the extrude operation, with the shared
			// revolvePanel and the engine's revolve call.
			if (selectedItemKeys.Count > 0)
			{
				EditorPanelHostWindow operationWindow = CreateOperationWindow("Revolve in Workplane");
				operationWindow.Panel = revolvePanel;
				bool? operationResult = operationWindow.ShowDialog();
				if (operationResult == true)
				{
					String json = revolvePanel.GetJson();
					this.Copy();
					Vec3State v = new Vec3State();
					v.X = 0;
					v.Y = 0;
					v.Z = 0;
					engine.WorkplaneRevolveClipboardPlaneItems(Settings.PlaneClipboard.SourceKey, Settings.PlaneClipboard.PlaneKey, this.WorkplaneSourceKey, v, json);
				}
				operationWindow.ClearPanel();
			}
			else
			{
				messagePopup.ShowMessage(canvasShapes, "No Selected Shapes", "Must have at least one shape selected to revolve.");
			}
		}

		/// <summary>
		/// In SelectionChanged the combo box's SelectedItem is already the new entry, so the factor
		/// read here belongs to the new selection. A zero result skips the redraw.
		/// </summary>
		private void cboZoomPercentage_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			double existingZoom = GetCurrentScalingFactor();
			selectedZoomIndex = cboZoomPercentage.SelectedIndex;

			// Redraw.
			if (existingZoom > 0)
			{
				UpdateZoom(existingZoom, existingZoom);
			}
		}

		/// <summary>
		/// Strips the percent sign and parses an integer; for example, "150%" gives 1.5. A missing,
		/// non-numeric, zero or negative entry returns 0.
		/// </summary>
		private double GetCurrentScalingFactor()
		{
			double ret = 0.0;
			string zoomString = cboZoomPercentage.SelectedItem.ToString();
			if (string.IsNullOrEmpty(zoomString) == false)
			{
				// Remove any trailing percentage decorator.
				zoomString = zoomString.Replace("%", "");

				// Convert the selected string to a double percentage.
				int zoomPercentage = -1;
				int.TryParse(zoomString, out zoomPercentage);
				if (zoomPercentage > 0)
				{
					ret = (double)zoomPercentage / 100.0;
				}
			}
			return ret;
		}
	}
}
