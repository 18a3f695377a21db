	/*
	 * Turns keyboard shortcuts and mouse gestures into edits on the current plane, and manages the
	 * marker, the drag-selection box, line drawing and shift-drag copies. Key presses go to the
	 * brush handler first. Otherwise they act only while no popup is open and no text box has
	 * focus, and they dispatch on whether Ctrl is held. Geometry operations map the selected local
	 * item and path keys to plane keys and pass them, with SourceKey and plane.Key, to the engine.
	 * Those operations use the marker, converted to ruler units, as their centre when it is
	 * active, and the origin otherwise. Mouse handling is split: PreviewMouseDown serves the
	 * marker, line and polygon modes, MouseDown starts a selection, MouseMove updates drags and
	 * MouseUp ends them through ReleaseSelection.
	 */
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Text;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Documents;
	using System.Windows.Input;
	using System.Windows.Shapes;
	using hosted_controls;
	using NLog;

	namespace tortario.controls
	{

	/// <summary>
	/// Interaction logic for Shape2dEditorPanel.xaml
	/// </summary>
	public partial class Shape2dEditorPanel : UserControl
	{

		/// <summary>
		/// Preview handler, so it sees keys before child controls do. While the brush is active
		/// every key goes to HandleBrushKeyDown. A key that comes from a TextBox skips all
		/// shortcuts, so typing into popups and fields is never taken as a command.
		/// </summary>
		private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			bool textBoxNotInFocus = ((e.OriginalSource as TextBox) == null);

			if (brushActive)
			{
				HandleBrushKeyDown(sender, e);
				return;
			}

			if (!popupActive && textBoxNotInFocus)
			{
				// ctrlKeyActive is read by pathControl_PathSelected to add a clicked path to the
				// selection instead of replacing it.
				if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
				{
					ctrlKeyActive = true;
				}

				// With Ctrl held, letters map to clipboard, select-all, z-order and undo/redo. The
				// same letters without Ctrl map to different operations in the else branch, for
				// example A encloses paths and B enters brush placement.
				if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
				{
					if (e.Key == Key.C)
					{
						Copy();
						return;
					}

					if(e.Key == Key.V)
					{
						Paste();
						return;
					}

					if(e.Key == Key.A)
					{
						SelectAllItems();
						return;
					}

					if (e.Key == Key.B)
					{
						SendSelectedToBack();
						return;
					}

					if(e.Key == Key.F)
					{
						BringSelectedToFront();
						return;
					}

					if(e.Key == Key.Z)
					{
						Undo();
						return;
					}

					if(e.Key == Key.Y)
					{
						Redo();
						return;
					}
				}
				else
				{
					if (e.Key == Key.Left)
					{
						MoveSelectedItemsLeft();
						return;
					}

					if (e.Key == Key.Right)
					{
						MoveSelectedItemsRight();
						return;
					}

					if (e.Key == Key.Up)
					{
						MoveSelectedItemsUp();
						return;
					}

					if (e.Key == Key.Down)
					{
						MoveSelectedItemsDown();
						return;
					}

					// a for enclose paths
					if (e.Key == Key.A)
					{
						EncloseSelectedPaths();
						return;
					}

					if (e.Key == Key.B)
					{
						ApplyBrushMode(BrushType.Place);
						return;
					}

					if (e.Key == Key.C)
					{
						// C centres both selected items and selected paths, around the marker when
						// it is active, going by the menu header set in SetMarkerActive.
						CenterSelectedItems();
						CenterSelectedPaths();
						return;
					}

					if (e.Key == Key.D)
					{
						DifferenceSelectedItemsSingle();
						return;
					}

					// E and O act only on a workplane surface; elsewhere the key matches no branch
					// and nothing happens.
					if (e.Key == Key.E && isWorkplaneSurface)
					{
						ExtrudeInWorkplane();
						return;
					}

					if (e.Key == Key.F)
					{
						// The event is marked handled before ShowDimensions moves keyboard focus
						// into the width text box.
						e.Handled = true;
						ShowDimensions();
						return;
					}

					if (e.Key == Key.G)
					{
						MergeSelectedItems();
						return;
					}

					if (e.Key == Key.L)
					{
						ToggleSnapToGrid();
						return;
					}

					if(e.Key == Key.M)
					{
						// M toggles or moves the marker at the mouse position measured against the
						// grid-lines control; see UpdateMarkerPosition.
						UpdateMarkerPosition(Mouse.GetPosition(gridLinesShapes));
						return;
					}

					if (e.Key == Key.O && isWorkplaneSurface)
					{
						RevolveInWorkplane();
						return;
					}

					if (e.Key == Key.P)
					{
						PolygonDefineMode();
						return;
					}

					if (e.Key == Key.R)
					{
						InvertSelectedItems();
						return;
					}

					if (e.Key == Key.S)
					{
						SplitUpSelectedItems();
						return;
					}

					if (e.Key == Key.T)
					{
						TogglePreviousPlaneUnderlay();
						return;
					}

					if (e.Key == Key.U)
					{
						UnionSelectedItems();
						return;
					}

					if (e.Key == Key.W)
					{
						PromptWidenPaths();
						return;
					}

					if (e.Key == Key.X)
					{
						FlipSelected("x");
						return;
					}

					if (e.Key == Key.Y)
					{
						FlipSelected("y");
						return;
					}
				}
			}
		}

		/// <summary>
		/// Clears selectionMouseDown so a later mouse-up does not finish a selection box. It also
		/// resets the polygon helper and binds it to the shape canvas and grid before switching the
		/// mouse mode.
		/// </summary>
		private void PolygonDefineMode()
		{
			selectionMouseDown = false;
			polygonDefine.Reset();
			polygonDefine.Canvas = canvasShapes;
			polygonDefine.Grid = gridLinesShapes;
			SetMouseMode(MouseMode.PolygonDefine);
		}

		private void ClosePopups()
		{
			HideBrushWindow();
			brushActive = false;
		}

		/// <summary>
		/// Keeps the paste and centre context-menu labels in step with whether operations will use
		/// the marker or the origin.
		/// </summary>
		private void SetMarkerActive(bool value)
		{
			markerActive = value;
			miPasteItem.Header = (markerActive) ? "Paste (At Marker)" : "Paste (At Origin)";
			miCenterItem.Header = (markerActive) ? "Center (At Marker)" : "Center (At Origin)";
		}

		/// <summary>
		/// Three cases. If the marker is inactive, it is activated at the point. If it is active
		/// and the point equals the stored position, it is deactivated and reset to 0,0. Otherwise
		/// it moves to the point.
		/// </summary>
		private void UpdateMarkerPosition(Point point)
		{
			if (markerActive)
			{
				if (point.X == markerX && point.Y == markerY)
				{
					SetMarkerActive(false);
					markerX = 0;
					markerY = 0;
				}
				else
				{
					markerX = point.X;
					markerY = point.Y;
				}
			}
			else
			{
				SetMarkerActive(true);
				markerX = point.X;
				markerY = point.Y;
			}

			// Snaps to the nearest cell by adding half a cell before truncating. With a 10-wide
			// cell, x 14 gives (14+5)/10 = 1.9, so cell 1 and x 10; x 16 gives 2.1, so cell 2 and
			// x 20.
			if (gridLinesShapes.SnapToGrid && markerActive)
			{
				double cellW = gridLinesShapes.HorizontalSnapCellSize;
				double cellH = gridLinesShapes.VerticalSnapCellSize;
				double cellWH = cellW * 0.5;
				double cellHH = cellH * 0.5;
				int markerGridX = (int)((markerX + cellWH) / cellW);
				markerX = (markerGridX * cellW);
				int markerGridY = (int)((markerY + cellHH) / cellH);
				markerY = (markerGridY * cellH);
			}

			if(markerActive)
			{
				// The stored marker is divided by the zoom scale before it goes to the grid. At
				// ScaleX 2 a snapped x of 40 is stored as 20.
				markerX = markerX * (1 / transformZoom.ScaleX);
				markerY = markerY * (1 / transformZoom.ScaleY);
				gridLinesShapes.ActivateMarker(markerX, markerY);
			}
			else
			{
				gridLinesShapes.DeactivateMarker();
			}
		}

		/// <summary>
		/// Sends the engine a snapshot of the group's name and key plus the key, name, XML,
		/// position and size of every item in items.
		/// </summary>
		private void UpdateSvgItemGroup()
		{
			SvgItemGroupState groupState = new SvgItemGroupState();
			groupState.Name = group.Name;
			groupState.Key = group.Key;

			foreach (string itemKey in items.Keys)
			{
				SvgItem item = items[itemKey];

				SvgItemState itemState = new SvgItemState();
				itemState.Key = item.Key;
				itemState.Name = item.Name;
				itemState.Xml = item.Xml;
				itemState.X = item.X;
				itemState.Y = item.Y;
				itemState.Width = item.Width;
				itemState.Height = item.Height;
				groupState.Items.Add(itemState);
			}

			engine.UpdateSvgItemGroup(groupState);
		}

		/// <summary>
		/// Detaches the engine state handler on unload. If engine was never assigned, nothing is
		/// detached.
		/// </summary>
		private void RemoveEngineHandler()
		{
			if(engine != null)
			{
				engine.EngineStateUpdated -= Engine_EngineStateUpdated;
			}
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			RemoveEngineHandler();
		}

		private void btnMirrorY_Click(object sender, RoutedEventArgs e)
		{
			// Each mirror button applies the same mode string to the selected items and then to
			// the selected paths.
			MirrorSelectedItems("y");
			MirrorSelectedPaths("y");
		}

		private void btnMirrorX_Click(object sender, RoutedEventArgs e)
		{
			MirrorSelectedItems("x");
			MirrorSelectedPaths("x");
		}

		private void btnMirrorXY_Click(object sender, RoutedEventArgs e)
		{
			MirrorSelectedItems("xy");
			MirrorSelectedPaths("xy");
		}

		/// <summary>
		/// The mirror centre stays at 0,0 unless the marker is active. The marker is then converted
		/// to units, rulerTop for X and rulerLeft for Y, because the engine works in ruler units
		/// rather than canvas coordinates.
		/// </summary>
		private void MirrorSelectedItems(string mirrorMode)
		{
			List<string> planeItemKeys = GetSelectedPlaneItemKeys();
			float midPointX = 0;
			float midPointY = 0;

			// If marker active, mirror at marker point
			if (markerActive)
			{
				midPointX = (float)rulerTop.GetUnitValue(markerX);
				midPointY = (float)rulerLeft.GetUnitValue(markerY);
			}

			engine.MirrorSourcePlaneItems(SourceKey, plane.Key, planeItemKeys, mirrorMode, midPointX, midPointY);
		}

		private void MirrorSelectedPaths(string mirrorMode)
		{
			List<string> planePathKeys = GetSelectedPlanePathKeys();
			float midPointX = 0;
			float midPointY = 0;

			// If marker active, mirror at marker point
			if (markerActive)
			{
				midPointX = (float)rulerTop.GetUnitValue(markerX);
				midPointY = (float)rulerLeft.GetUnitValue(markerY);
			}

			engine.MirrorSourcePlanePaths(SourceKey, plane.Key, planePathKeys, mirrorMode, midPointX, midPointY);
		}

		/// <summary>
		/// Maps local selected item keys to the engine's plane item keys. Keys no longer present in
		/// items are skipped. The order follows selectedItemKeys, which decides the base item for
		/// difference.
		/// </summary>
		private List<string> GetSelectedPlaneItemKeys()
		{
			List<string> planeItemKeys = new List<string>();

			foreach(string itemKey in selectedItemKeys)
			{
				if (items.ContainsKey(itemKey))
				{
					string planeItemKey = items[itemKey].MappedPlaneItemKey;
					planeItemKeys.Add(planeItemKey);
				}
			}

			return planeItemKeys;
		}

		/// <summary>
		/// Reads the selection from each path control's IsSelected flag rather than from
		/// selectedPathKeys. It indexes paths with every key of pathControls, so a control without
		/// a matching path would throw KeyNotFoundException.
		/// </summary>
		private List<string> GetSelectedPlanePathKeys()
		{
			List<string> planePathKeys = new List<string>();

			foreach (string pathKey in pathControls.Keys)
			{
				SvgPathControl pathCtl = pathControls[pathKey];

				if (pathCtl.IsSelected)
				{
					string planePathKey = paths[pathKey].MappedPlanePathKey;
					planePathKeys.Add(planePathKey);
				}
			}

			return planePathKeys;
		}

		private void btnUnion_Click(object sender, RoutedEventArgs e)
		{
			UnionSelectedItems();
		}

		/// <summary>
		/// The union result comes back from the engine, so the local selection is cleared once the
		/// request is sent.
		/// </summary>
		private void UnionSelectedItems()
		{
			List<string> itemKeys = GetSelectedPlaneItemKeys();
			engine.UnionSourcePlaneItems(SourceKey, plane.Key, itemKeys);
			DeselectAllItems();
			DeselectAllPaths();
		}

		/// <summary>
		/// Needs exactly two selected items: the first in selection order is the base and the
		/// second is cut out of it. With any other count only a message is shown and the engine is
		/// not called.
		/// </summary>
		private void DifferenceSelectedItemsSingle()
		{
			List<string> itemKeys = GetSelectedPlaneItemKeys();

			if (itemKeys.Count == 2)
			{
				List<string> baseItemKeys = new List<string>() { itemKeys[0] };
				List<string> cutOutItemKeys = new List<string>() { itemKeys[1] };

				engine.DifferenceSourcePlaneItems(SourceKey, plane.Key, baseItemKeys, cutOutItemKeys);

				DeselectAllItems();
				DeselectAllPaths();
			}
			else
			{
				messagePopup.ShowMessage(canvasShapes, "Incorrect Selection Count", "Must select two items for difference operation.");
			}
		}

		/// <summary>
		/// Same two-item rule as difference; the order is passed through as the a and b operands.
		/// </summary>
		private void IntersectSelectedItemsSingle()
		{
			List<string> itemKeys = GetSelectedPlaneItemKeys();

			if (itemKeys.Count == 2)
			{
				List<string> aItemKeys = new List<string>() { itemKeys[0] };
				List<string> bItemKeys = new List<string>() { itemKeys[1] };

				engine.IntersectSourcePlaneItems(SourceKey, plane.Key, aItemKeys, bItemKeys);

				DeselectAllItems();
				DeselectAllPaths();
			}
			else
			{
				messagePopup.ShowMessage(canvasShapes, "Incorrect Selection Count", "Must select two items for intersect operation.");
			}
		}

		/// <summary>
		/// Same two-item rule; the engine computes the symmetric difference.
		/// </summary>
		private void SymDiffSelectedItemsSingle()
		{
			List<string> itemKeys = GetSelectedPlaneItemKeys();

			if (itemKeys.Count == 2)
			{
				List<string> aItemKeys = new List<string>() { itemKeys[0] };
				List<string> bItemKeys = new List<string>() { itemKeys[1] };

				engine.SymDifferenceSourcePlaneItems(SourceKey, plane.Key, aItemKeys, bItemKeys);

				DeselectAllItems();
				DeselectAllPaths();
			}
			else
			{
				messagePopup.ShowMessage(canvasShapes, "Incorrect Selection Count", "Must select two items for XOR operation.");
			}
		}

		private void btnDifference_Click(object sender, RoutedEventArgs e)
		{
			DifferenceSelectedItemsSingle();
		}

		/// <summary>
		/// Each key is first translated to a local path key through svgPathLookup, whose indexer
		/// throws for an unknown key. Node positions are offset by the control's Canvas.Left and
		/// Canvas.Top and converted to units. The points list lives outside the loop, so each curve
		/// call also includes the nodes of earlier paths.
		/// </summary>
		private void TestUnitPoints(List<string> pathKeys)
		{
			List<Point> points = new List<Point>();

			foreach (string pathKey in pathKeys)
			{
				string localPathKey = svgPathLookup[pathKey];

				if (paths.ContainsKey(localPathKey))
				{
					SvgPathControl pathControl = pathControls[localPathKey];

					foreach (SvgPathNodeItem pathNodeItem in pathControl.PathItem.Nodes)
					{
						double pathLeft = (double)pathControl.GetValue(Canvas.LeftProperty);
						double pathTop = (double)pathControl.GetValue(Canvas.TopProperty);
						double pathOffsetX = pathLeft + pathNodeItem.Position.X;
						double pathOffsetY = pathTop + pathNodeItem.Position.Y;
						double offsetUnitX = gridLinesShapes.HorizontalRuler.GetUnitValue(pathOffsetX);
						double offsetUnitY = gridLinesShapes.VerticalRuler.GetUnitValue(pathOffsetY);
						Point point = new Point(offsetUnitX, offsetUnitY);
						points.Add(point);
					}

					TestMakeCurvePoints(points, 0.6);
				}
			}
		}

		/// <summary>
		/// Builds cubic Bezier control points in a cardinal-spline style. It returns null for fewer
		/// than two points; otherwise it returns the first point plus three per segment, so n
		/// points give 1 + 3(n-1) entries.
		/// </summary>
		private List<Point> TestMakeCurvePoints(List<Point> points, double tension)
		{
			if (points.Count < 2)
			{
				return null;
			}

			// Tension 0.6 gives f = (0.6/0.5)*0.175 = 0.21.
			double f = ((tension / 0.5) * 0.175);
			List<Point> controlPoints = new List<Point>();
			controlPoints.Add(points[0]);

			for (int i = 0; i < points.Count - 1; i++)
			{
				// Neighbour indices are clamped at both ends. For points (0,0),(10,0), p0 = p1 =
				// (0,0) and p2 = p3 = (10,0), which gives cp1 = (2.1,0), cp2 = (7.9,0) and cp3 =
				// (10,0).
				Point point0 = points[Math.Max(i - 1, 0)];
				Point point1 = points[i];
				Point point2 = points[i + 1];
				Point point3 = points[Math.Min(i + 2, points.Count - 1)];

				Point cp3 = point2;

				double dx = point2.X - point0.X;
				double dy = point2.Y - point0.Y;
				Point cp1 = new Point(point1.X + (f * dx), point1.Y + (f * dy));
				dx = point3.X - point1.X;
				dy = point3.Y - point1.Y;
				Point cp2 = new Point(point2.X - (f * dx), point2.Y - (f * dy));

				controlPoints.Add(cp1);
				controlPoints.Add(cp2);
				controlPoints.Add(cp3);
			}

			return controlPoints;
		}

		/// <summary>
		/// Clears any started two-step operation and its stored first keys, drops the selection and
		/// refreshes the operation buttons to match.
		/// </summary>
		private void CancelOperation()
		{
			operationNameStarted = "";
			firstPlaneItemKeys = new List<string>();
			DeselectAllItems();
			DeselectAllPaths();
			RefreshOperationButtons();
		}

		private void btnIntersect_Click(object sender, RoutedEventArgs e)
		{
			IntersectSelectedItemsSingle();
		}

		private void btnSymDifference_Click(object sender, RoutedEventArgs e)
		{
			SymDiffSelectedItemsSingle();
		}

		private void HidePlaneUnderlay()
		{
			canvasLayerUnderlay.Children.Clear();
			// Clearing underlayPlaneKey together with the layer's children leaves no underlay
			// recorded as shown.
			underlayPlaneKey = "";
		}

		private void TogglePreviousPlaneUnderlay()
		{
			// underlayActive tracks the toggle, so T alternately shows the previous plane's
			// underlay and hides it.
			if (underlayActive)
			{
				HidePlaneUnderlay();
				underlayActive = false;
			}
			else
			{
				ShowPreviousPlaneUnderlay();
				underlayActive = true;
			}
		}

		private void gridShapes_MouseUp(object sender, MouseButtonEventArgs e)
		{
			ReleaseSelection(e);
		}

		/// <summary>
		/// Ends exactly one pending gesture, checked in order: selection box, line draw, then
		/// shift-copy drag.
		/// </summary>
		private void ReleaseSelection(MouseButtonEventArgs e)
		{
			if (selectionMouseDown)
			{
				selectionMouseDown = false;
				canvasShapes.ReleaseMouseCapture();
				selectionBox.Visibility = Visibility.Hidden;

				// A click without movement past MIN_DRAG_DISTANCE selects nothing here. The box is
				// normalised from the start and end points so dragging in any direction works.
				// Matches are added without clearing, because the clear already happened when the
				// drag began.
				if (dragSelectMoved)
				{
					Point endDragPoint = e.GetPosition(canvasShapes);
					Point minPoint = new Point();
					minPoint.X = Math.Min(selectionPoint.X, endDragPoint.X);
					minPoint.Y = Math.Min(selectionPoint.Y, endDragPoint.Y);
					Point maxPoint = new Point();
					maxPoint.X = Math.Max(selectionPoint.X, endDragPoint.X);
					maxPoint.Y = Math.Max(selectionPoint.Y, endDragPoint.Y);
					SelectItemsInBox(minPoint, maxPoint);
					SelectPathsInBox(minPoint, maxPoint);
					e.Handled = true;
				}
			}
			else if (lineMouseDown)
			{
				lineMouseDown = false;
				canvasShapes.ReleaseMouseCapture();
				linePathDisplay.Visibility = Visibility.Hidden;

				// A path is created only if the line was dragged. The mode always returns to
				// Select, so each line needs the line mode again.
				if (dragLineMoved)
				{
					Point lineEndPoint = e.GetPosition(canvasShapes);
					string newPathJson = GetNewPathJson(lineModePathType, linePoint, lineEndPoint);
					AddNewPath(newPathJson);
				}

				SetMouseMode(MouseMode.Select);
			}
			else if (shiftCopyDragInit || shiftCopyDrag)
			{
				shiftCopyDragInit = false;
				shiftCopyDrag = false;
			}
		}

		/// <summary>
		/// Converts canvas points to ruler units, one axis per ruler, keeping their order.
		/// </summary>
		private List<Point> TranslatePointsToUnits(List<Point> points)
		{
			List<Point> unitPoints = new List<Point>();

			for(int index = 0; index < points.Count; index++)
			{
				Point point = points[index];
				double offsetUnitX = gridLinesShapes.HorizontalRuler.GetUnitValue(point.X);
				double offsetUnitY = gridLinesShapes.VerticalRuler.GetUnitValue(point.Y);
				unitPoints.Add(new Point(offsetUnitX, offsetUnitY));
			}
				
			return unitPoints;
		}

		/// <summary>
		/// Builds the path JSON by hand, for example {"path_type": "&lt;type&gt;","x1": …,"y1":
		/// …,"x2": …} followed by the default transform and a generated name. Points are numbered
		/// from 1 in the order GetInitialPoints returns them.
		/// </summary>
		private string GetNewPathJson(PathType pathType, Point startPoint, Point endPoint)
		{
			StringBuilder jb = new StringBuilder();
			List<Point> points = SvgPathItem.GetInitialPoints(pathType, startPoint, endPoint);
			List<Point> unitPoints = TranslatePointsToUnits(points);
			string startChunk = "\"path_type\": \"" + pathType.ToString().ToLower() + "\"";
			jb.Append("{");
			jb.Append(startChunk);
			int pointNumber = 1;

			foreach (Point point in unitPoints)
			{
				// InvariantCulture keeps a '.' decimal separator whatever the user's locale, so
				// the numbers stay valid JSON.
				string pointJson = ",\"x" + pointNumber.ToString() + "\": " + point.X.ToString(CultureInfo.InvariantCulture);
				pointJson = pointJson + ",\"y" + pointNumber.ToString() + "\": " + point.Y.ToString(CultureInfo.InvariantCulture);
				jb.Append(pointJson);
				pointNumber++;
			}

			string restChunk = ",\"scale_x\": 1, \"scale_y\": 1, \"rotation\": 0, \"flip_x\": false, \"flip_y\": false";
			jb.Append(restChunk);
			string nameChunk = ", \"name\": \"" + GetNextPathName() + "\"";
			jb.Append(nameChunk);
			jb.Append("}");
			return jb.ToString();
		}

		/// <summary>
		/// Item bounds are stored in units, so each item's centre is converted to canvas
		/// coordinates with GetSizeValue before it is compared with the box. An item is picked only
		/// when its centre lies inside, edges included.
		/// </summary>
		private void SelectItemsInBox(Point minPoint, Point maxPoint)
		{
			foreach (string itemKey in items.Keys)
			{
				SvgItem item = items[itemKey];
				double centerX = rulerTop.GetSizeValue(item.X + (item.Width * 0.5));
				double centerY = rulerLeft.GetSizeValue(item.Y + (item.Height * 0.5));
				bool withinX = (centerX >= minPoint.X && centerX <= maxPoint.X);
				bool withinY = (centerY >= minPoint.Y && centerY <= maxPoint.Y);

				if (withinX && withinY)
				{
					SelectItem(itemKey, false);
				}
			}
		}

		private void SelectPathsInBox(Point minPoint, Point maxPoint)
		{
			foreach (string pathKey in pathControls.Keys)
			{
				SvgPathControl pathControl = pathControls[pathKey];

				double minX = (double)pathControl.GetValue(Canvas.LeftProperty);
				double minY = (double)pathControl.GetValue(Canvas.TopProperty);
				// Path controls are already in canvas coordinates: the centre is the control's
				// position plus the path's minimum offset plus half its size.
				double centerX = minX + pathControl.PathMinX + (pathControl.PathWidth * 0.5);
				double centerY = minY  + pathControl.PathMinY + (pathControl.PathHeight * 0.5);

				bool withinX = (centerX >= minPoint.X && centerX <= maxPoint.X);
				bool withinY = (centerY >= minPoint.Y && centerY <= maxPoint.Y);

				if (withinX && withinY)
				{
					SelectPath(pathKey, false);
				}
			}
		}

		private void pathControl_PathSelected(object sender, SvgPathItemEventArgs e)
		{
			SvgPathItem pathItem = e.GetItem();

			// With Ctrl held, the clicked path is added to the selection; without it, a new click
			// replaces the selection.
			if (ctrlKeyActive)
			{
				SelectPath(pathItem.Key, true);
			}
			else
			{
				// If already selected, selction might be all nodes, cannot accept loss of other paths
				bool alreadySelected = selectedPathKeys.Contains(pathItem.Key);
				
				if(!alreadySelected)
				{
					SelectSinglePath(pathItem.Key);
				}
			}
		}

		private void gridShapes_MouseMove(object sender, MouseEventArgs e)
		{
			if (mouseMode == MouseMode.Select)
			{
				HandleSelectionMove(e);
			}
			else if (mouseMode == MouseMode.Line)
			{
				HandleLineMove(e);
			}
		}

		/// <summary>
		/// Moves the preview line's end to the mouse. dragLineMoved becomes true once either axis
		/// moves past MIN_DRAG_DISTANCE and is not cleared here.
		/// </summary>
		private void HandleLineMove(MouseEventArgs e)
		{
			if (lineMouseDown)
			{
				Point movePoint = e.GetPosition(canvasShapes);
				linePathDisplay.X2 = movePoint.X;
				linePathDisplay.Y2 = movePoint.Y;
				double moveDistanceX = Math.Abs(linePoint.X - movePoint.X);
				double moveDistanceY = Math.Abs(linePoint.Y - movePoint.Y);

				if (moveDistanceX > MIN_DRAG_DISTANCE || moveDistanceY > MIN_DRAG_DISTANCE)
				{
					dragLineMoved = true;
				}
			}
		}

		private void HandleSelectionMove(MouseEventArgs e)
		{
			if (selectionMouseDown)
			{
				Point movePoint = e.GetPosition(canvasShapes);

				// The box is placed at the smaller corner with positive width and height, so it
				// follows the mouse in every direction.
				if (selectionPoint.X < movePoint.X)
				{
					Canvas.SetLeft(selectionBox, selectionPoint.X);
					selectionBox.Width = movePoint.X - selectionPoint.X;
				}
				else
				{
					Canvas.SetLeft(selectionBox, movePoint.X);
					selectionBox.Width = selectionPoint.X - movePoint.X;
				}

				if (selectionPoint.Y < movePoint.Y)
				{
					Canvas.SetTop(selectionBox, selectionPoint.Y);
					selectionBox.Height = movePoint.Y - selectionPoint.Y;
				}
				else
				{
					Canvas.SetTop(selectionBox, movePoint.Y);
					selectionBox.Height = selectionPoint.Y - movePoint.Y;
				}

				double moveDistanceX = Math.Abs(selectionPoint.X - movePoint.X);
				double moveDistanceY = Math.Abs(selectionPoint.Y - movePoint.Y);

				// The !dragSelectMoved check clears the selection and hides the rotation handle
				// only once per drag, when the threshold is first crossed.
				if ((moveDistanceX > MIN_DRAG_DISTANCE || moveDistanceY > MIN_DRAG_DISTANCE) && !dragSelectMoved)
				{
					dragSelectMoved = true;
					DeselectAllItems();
					DeselectAllPaths();
					HideRotationHandle();
				}
			}
			else if (shiftCopyDrag)
			{
				if (shiftCopyDragInit)
				{
					ShiftDragCopy(shiftCopyDragStart);
					shiftCopyDragInit = false;
				}
			}
			else if (shiftCopyDragInit)
			{
				Point movePoint = e.GetPosition(canvasShapes);
				double moveDistanceX = Math.Abs(selectionPoint.X - movePoint.X);
				double moveDistanceY = Math.Abs(selectionPoint.Y - movePoint.Y);

				// The distance is measured from selectionPoint. Crossing the threshold turns the
				// pending shift-click into a copy drag.
				if (moveDistanceX > MIN_DRAG_DISTANCE || moveDistanceY > MIN_DRAG_DISTANCE)
				{
					shiftCopyDrag = true;
				}
			}
				
		}

		/// <summary>
		/// Pastes the copied selection at the start point by briefly forcing the marker fields and
		/// then restoring them. SetMarkerActive is not called, so the menu labels and the drawn
		/// marker stay unchanged.
		/// </summary>
		private void ShiftDragCopy(Point startPoint)
		{
			Copy();
			bool oldMarkerActive = markerActive;
			double oldMarkerX = markerX;
			double oldMarkerY = markerY;

			markerActive = true;
			markerX = startPoint.X;
			markerY = startPoint.Y;
			Paste();

			markerActive = oldMarkerActive;
			markerX = oldMarkerX;
			markerY = oldMarkerY;


		}

		private void miBringToFront_Click(object sender, RoutedEventArgs e)
		{
			BringSelectedToFront();
		}

		private void miSendToBack_Click(object sender, RoutedEventArgs e)
		{
			SendSelectedToBack();
		}

		/// <summary>
		/// Every selected item and path gets the same frontZIndex, and the counter then rises, so
		/// each later bring-to-front lands above. With frontZIndex 5, this call uses 5 and the next
		/// uses 6.
		/// </summary>
		private void BringSelectedToFront()
		{
			foreach (string itemKey in selectedItemKeys)
			{
				if (itemControls.ContainsKey(itemKey))
				{
					Panel.SetZIndex(itemControls[itemKey], frontZIndex);
				}
			}

			foreach (string pathKey in selectedPathKeys)
			{
				if (pathControls.ContainsKey(pathKey))
				{
					Panel.SetZIndex(pathControls[pathKey], frontZIndex);
				}
			}

			frontZIndex++;
		}

		/// <summary>
		/// Mirror of bring-to-front: the shared backZIndex goes down after each call, so later
		/// sends go further back.
		/// </summary>
		private void SendSelectedToBack()
		{
			foreach (string itemKey in selectedItemKeys)
			{

				if (itemControls.ContainsKey(itemKey))
				{
					Panel.SetZIndex(itemControls[itemKey], backZIndex);
				}
			}

			foreach (string pathKey in selectedPathKeys)
			{
				if (pathControls.ContainsKey(pathKey))
				{
					Panel.SetZIndex(pathControls[pathKey], backZIndex);
				}
			}

			backZIndex--;
		}

		private void miCopySvg_Click(object sender, RoutedEventArgs e)
		{
			CopySelectedSvgItemToClipboard();
		}

		/// <summary>
		/// Acts only when an item is selected. Unregistered copies show a trial message instead of
		/// touching the clipboard.
		/// </summary>
		private void CopySelectedSvgItemToClipboard()
		{
			if (!String.IsNullOrEmpty(firstSelectedItemKey))
			{
				if (common.Settings.IsRegistered)
				{
					string itemSvg = GetSelectedItemsSvg();
					Clipboard.SetText(itemSvg);
				}
				else
				{
					messagePopup.ShowMessage(canvasShapes, "App Not Registered", "SVG Export Limited in Trial Mode.");
				}
			}
		}

		/// <summary>
		/// Keeps both rulers scrolled with the grid and records the view centre in units. With
		/// ActualWidth 800 at ScaleX 2, the view is 400 wide. A horizontal offset of 200 becomes
		/// 100, so the centre is 300 before the ruler converts it.
		/// </summary>
		private void ScrollGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			scrollRulerTop.ScrollToHorizontalOffset(e.HorizontalOffset);
			scrollRulerLeft.ScrollToVerticalOffset(e.VerticalOffset);

			double actualZoomScaleX = transformZoom.ScaleX;
			double actualZoomScaleY = transformZoom.ScaleY;

			double viewActualWidth = scrollGrid.ActualWidth / actualZoomScaleX;
			double viewActualHeight = scrollGrid.ActualHeight / actualZoomScaleY;

			double viewActualOffsetX = e.HorizontalOffset / actualZoomScaleX;
			double viewActualOffsetY = e.VerticalOffset / actualZoomScaleY;

			double viewActualCenterX = viewActualOffsetX + (viewActualWidth * 0.5);
			double viewActualCenterY = viewActualOffsetY + (viewActualHeight * 0.5);

			double viewUnitCenterRulerX = rulerTop.GetUnitValue(viewActualCenterX);
			double viewUnitCenterRulerY = rulerLeft.GetUnitValue(viewActualCenterY);

			viewUnitCenterX = viewUnitCenterRulerX;
			viewUnitCenterY = viewUnitCenterRulerY;
		}

		private void btnSelectMode_Click(object sender, RoutedEventArgs e)
		{
			SetMouseMode(MouseMode.Select);
		}

		/// <summary>
		/// Preview handler for modes that must act before child controls. Setting Handled stops the
		/// press from going any further. In polygon mode the left button adds a point and the right
		/// button removes the last one.
		/// </summary>
		private void gridShapes_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if(mouseMode == MouseMode.Marker)
			{
				if (e.LeftButton == MouseButtonState.Pressed)
				{
					UpdateMarkerPosition(Mouse.GetPosition(gridLinesShapes));
					e.Handled = true;
				}
			}
			else if (mouseMode == MouseMode.Line)
			{
				if (e.LeftButton == MouseButtonState.Pressed)
				{
					DeselectAllItems();
					DeselectAllPaths();
					HideRotationHandle();
					CaptureLineStart(e);
					e.Handled = true;
				}
			}
			else if (mouseMode == MouseMode.PolygonDefine)
			{
				if (e.LeftButton == MouseButtonState.Pressed)
				{
					polygonDefine.AddPoint(e.GetPosition(canvasShapes));
					e.Handled = true;
					return;
				}

				if (e.RightButton == MouseButtonState.Pressed)
				{
					polygonDefine.RemoveLastPoint();
					e.Handled = true;
					return;
				}
			}
		}

		private void gridShapes_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// In Select mode a left press clears the selection before starting a box. A right
			// press starts capture but keeps the current selection.
			if (mouseMode == MouseMode.Select)
			{
				if (e.LeftButton == MouseButtonState.Pressed)
				{
					DeselectAllItems();
					DeselectAllPaths();
					HideRotationHandle();
					CaptureSelectionStart(e);
				}
				else if (e.RightButton == MouseButtonState.Pressed)
				{
					CaptureSelectionStart(e);
				}
			}
		}

		private void miCopyItem_Click(object sender, RoutedEventArgs e)
		{
			Copy();
		}

		private void Copy()
		{
			// Refreshes the plane clipboard before copying the selected items and then the
			// selected paths.
			UpdatePlaneClipboard();
			CopySelectedItems();
			CopySelectedPaths();
		}

		private void miPasteItem_Click(object sender, RoutedEventArgs e)
		{
			Paste();
		}

		private void miPasteItemAt_Click(object sender, RoutedEventArgs e)
		{
			PasteAt(contextMenuMouseStart);
		}

		/// <summary>
		/// Pastes at the given point by temporarily overriding the marker fields and restoring them
		/// afterwards; the shown marker and menu labels do not change.
		/// </summary>
		private void PasteAt(Point point)
		{
			bool oldMarkerActive = markerActive;
			double oldMarkerX = markerX;
			double oldMarkerY = markerY;

			markerActive = true;
			markerX = point.X;
			markerY = point.Y;
			Paste();

			markerActive = oldMarkerActive;
			markerX = oldMarkerX;
			markerY = oldMarkerY;
		}

		private void btnRadialPlace_Click(object sender, RoutedEventArgs e)
		{
			ToggleRadialPlace();
		}

		/// <summary>
		/// The mode and heading are set only when the popup is opening. popupActive follows IsOpen,
		/// so keyboard shortcuts stay off while the popup is open.
		/// </summary>
		private void ToggleRadialPlace()
		{
			if(!popupRadialOp.IsOpen)
			{
				radialOpMode = "Place";
				textRadialOpHeading.Text = "Radial Place";
				popupRadialOp.PlacementTarget = btnRadialPlace;

			}

			popupRadialOp.IsOpen = !popupRadialOp.IsOpen;
			popupActive = popupRadialOp.IsOpen;
		}

		/// <summary>
		/// Falls back to the last edited item when nothing is selected. Width and height show three
		/// decimals, so 12.5 becomes "12.500". The item is looked up in itemControls once items has
		/// been checked, and popupActive ends up matching the popup's open state.
		/// </summary>
		private void ShowDimensions()
		{
			if (!String.IsNullOrEmpty(firstSelectedItemKey))
			{
				dimensionsEditItemKey = firstSelectedItemKey;
			}

			if (!String.IsNullOrEmpty(dimensionsEditItemKey) && items.ContainsKey(dimensionsEditItemKey))
			{
				string itemKey = dimensionsEditItemKey;
				SvgItemControl itemControl = itemControls[itemKey];
				SvgItem item = itemControl.Item;
				double origWidth = item.Width;
				double origHeight = item.Height;
				string format = "0.000";
				textDimensionsHeading.Text = item.Name + " - Dimensions";
				tbDimensionsWidth.Text = origWidth.ToString(format);
				tbDimensionsHeight.Text = origHeight.ToString(format);

				popupDimensions.PlacementTarget = itemControl;
				popupDimensions.Placement = PlacementMode.Right;
				popupDimensions.HorizontalOffset = 8;
				popupDimensions.IsOpen = true;
				tbDimensionsWidth.Focus();
			}

			popupActive = popupDimensions.IsOpen;
		}

		private void HideDimensions()
		{
			popupDimensions.IsOpen = false;
			popupActive = false;
		}

		/// <summary>
		/// Places copies of the selected items around the marker when it is active, otherwise
		/// around the origin.
		/// </summary>
		private void RadialPlaceSelectedItems(float radius, int placeCount, float startAngle)
		{
			List<string> planeItemKeys = GetSelectedPlaneItemKeys();
			float midPointX = 0;
			float midPointY = 0;

			// If marker active, place around marker point
			if (markerActive)
			{
				midPointX = (float)rulerTop.GetUnitValue(markerX);
				midPointY = (float)rulerLeft.GetUnitValue(markerY);
			}

			engine.RadialPlaceSourcePlaneItems(SourceKey, plane.Key, planeItemKeys, radius, placeCount, startAngle, midPointX, midPointY);
		}

		/// <summary>
		/// Same centre rule as radial place; the engine punches the items around it instead of
		/// placing them.
		/// </summary>
		private void RadialPunchSelectedItems(float radius, int placeCount, float startAngle)
		{
			List<string> planeItemKeys = GetSelectedPlaneItemKeys();
			float midPointX = 0;
			float midPointY = 0;

			// If marker active, punch around marker point
			if (markerActive)
			{
				midPointX = (float)rulerTop.GetUnitValue(markerX);
				midPointY = (float)rulerLeft.GetUnitValue(markerY);
			}

			engine.RadialPunchSourcePlaneItems(SourceKey, plane.Key, planeItemKeys, radius, placeCount, startAngle, midPointX, midPointY);
		}

		/// <summary>
		/// Starts the countX by countY grid at the marker when it is active, otherwise at the
		/// origin, stepping by the given unit sizes.
		/// </summary>
		private void GridPlaceSelectedItems(int countX, int countY, float stepSizeX, float stepSizeY)
		{
			List<string> planeItemKeys = GetSelectedPlaneItemKeys();
			float midPointX = 0;
			float midPointY = 0;

			// If marker active, place grid at marker point
			if (markerActive)
			{
				midPointX = (float)rulerTop.GetUnitValue(markerX);
				midPointY = (float)rulerLeft.GetUnitValue(markerY);
			}

			engine.GridPlaceSourcePlaneItems(SourceKey, plane.Key, planeItemKeys, countX, countY, stepSizeX, stepSizeY, midPointX, midPointY);
		}
	}
}
