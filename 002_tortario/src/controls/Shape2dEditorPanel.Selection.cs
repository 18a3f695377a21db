/*
 * Manages the selection and editing side of a WPF panel that shows one plane's SVG items and
 * paths: clicking and multi-selecting, dragging a group, copy, paste, centering and deleting, the
 * neighbouring-plane underlay, arrow-key moves, Ctrl+wheel zoom and the shape palette buttons.
 * Selection lives in the selectedItemKeys and selectedPathKeys sets, mirrored into each control's
 * IsSelected flag and into svgItemPanel, so each select or deselect method updates all three
 * together. Edits are not applied to the plane directly; they go to engine calls keyed by
 * SourceKey and plane.Key. The engine addresses elements by the MappedPlaneItemKey or
 * MappedPlanePathKey stored on each view item.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Threading;

using hosted_controls;

using tortario.common;
using tortario.windows;

namespace tortario.controls
{
    /// <summary>
    /// Interaction logic for Shape2dEditorPanel.xaml
    /// </summary>
    public partial class Shape2dEditorPanel : UserControl
    {
        //===================================
        //==         Item Events           ==
        //===================================
        #region Item Events

        //========================
        //==         Mouse      ==
        //========================
        #region Mouse

        private void ItemControl_ItemChangeCompleted(object sender, SvgItemChangedEventArgs e)
        {
            // Only item controls raise this; other senders are ignored, so the whole body assumes
            // an SvgItem is available from the event args.
            if (sender is SvgItemControl)
            {
                SvgItem svgItem = e.GetItem();

                // committingOtherItems is false on the outer call, so one undoable engine action
                // is opened here. If this handler is re-entered while the flag is set, no new
                // action is opened. Any bounds updates from that nested call then fall inside the
                // outer action.
                if (!committingOtherItems)
                {
                    engine.StartActionSourcePlane(SourceKey, plane.Key);
                }

                // Update other selected items when dragging single item
                if (e.Dragging)
                {
                    // The flag stays set around both commit loops. Any completion raised by the
                    // other controls' CommitMove calls therefore skips StartAction and EndAction
                    // and joins this action.
                    committingOtherItems = true;

                    if (selectedItemKeys.Count > 1)
                    {
                        // The dragged item is excluded by its key because its own change is
                        // committed below through UpdateShapeBounds.
                        CommitOtherSelectedItems(e.GetItem().Key);
                    }

                    if (selectedPathKeys.Count > 0)
                    {
                        // An empty primary key is passed because the dragged element is an item
                        // rather than a path, so no selected path is treated as the one being
                        // dragged.
                        CommitOtherSelectedPaths("");
                    }

                    committingOtherItems = false;
                }

                // The view item's X and Y are its centre, and the engine is given a box whose X is
                // an edge. Items with no matching plane item, such as the underlay, are skipped.
                if (plane.Items.ContainsKey(svgItem.MappedPlaneItemKey))
                {
                    string planeItemKey = svgItem.MappedPlaneItemKey;
                    PlaneItemState planeItem = plane.Items[svgItem.MappedPlaneItemKey];
                    double x = svgItem.X;
                    double y = svgItem.Y;
                    bool flipX = e.GetFlipX();
                    bool flipY = e.GetFlipY();

                    BoundingBoxState box = new BoundingBoxState();

                    // Width and Height can be negative on a flipped item, so the box size uses
                    // magnitudes. A width of -40 becomes 40.
                    box.Width = (float)Math.Abs(svgItem.Width);
                    box.Height = (float)Math.Abs(svgItem.Height);

                    // Unflipped, the box starts half a width left of centre: X 100 with width 40
                    // gives box.X 80. Flipped horizontally, it uses the opposite edge, 120.
                    if (flipX)
                    {
                        box.X = (float)(svgItem.X + (box.Width * 0.5f));
                    }
                    else
                    {
                        box.X = (float)(svgItem.X - (box.Width * 0.5f));
                    }

                    if (flipY)
                    {
                        box.Y = (float)(svgItem.Y - (box.Height * 1.5));
                    }
                    else
                    {
                        box.Y = (float)(svgItem.Y - (box.Height * 0.5f));
                    }

                    // The flip flags go to the engine alongside the box, so the box itself carries
                    // only position and positive size.
                    UpdateShapeBounds(planeItemKey, box, flipX, flipY);

                    RaisePlaneChanged();
                }

                // This closes the action only on the outer call, pairing with the
                // StartActionSourcePlane above.
                if (!committingOtherItems)
                {
                    engine.EndActionSourcePlane(SourceKey, plane.Key);
                }
            }
        }

        private void RefreshPlaneItemImage(string planeItemKey)
        {
            HandleRefreshPlaneItem(planeItemKey);
        }

        private void UpdateShapeBounds(string planeItemKey, BoundingBoxState box, bool flipX, bool flipY)
        {
            engine.UpdateSourcePlaneItemBounds(SourceKey, plane.Key, planeItemKey, box, flipX, flipY);
        }

        private void UpdatePathBounds(string planePathKey, PointState delta, bool flipX, bool flipY)
        {
            engine.UpdateSourcePlanePathBounds(SourceKey, plane.Key, planePathKey, delta, flipX, flipY);
        }

        /// <summary>
        /// The engine renders another plane of the same source as SVG text recoloured with the
        /// given colour string, and the panel shows it on the underlay layer as a single
        /// non-editable item.
        /// </summary>
        private void ShowUnderlayImage(string planeKey)
        {
            string toColor = "#DC3545";
            string planeSvgText = engine.GetSourcePlaneSvgText(SourceKey, planeKey, toColor);

            // An empty render leaves the current underlay untouched, because the clear happens
            // only inside this branch.
            if (!string.IsNullOrEmpty(planeSvgText))
            {
                BoundingBoxState planeBounds = engine.GetSourcePlaneBounds(SourceKey, planeKey);
                double x = planeBounds.X;
                double y = planeBounds.Y;
                double width = planeBounds.Width;
                double height = planeBounds.Height;

                canvasLayerUnderlay.Children.Clear();

                SvgItem svgItem = SvgItem.CreateFromText("PLANE_UNDERLAY", planeSvgText);
                svgItem.Width = width;
                svgItem.Height = height;
                // Engine bounds use the top-left corner, while SvgItem positions are centres.
                // Bounds (10, 20, 100, 50) place the item at (60, 45).
                svgItem.X = x + (width * 0.5f);
                svgItem.Y = y + (height * 0.5f);
                // An empty mapped key keeps the underlay from matching any plane item, so
                // completing a change on it never updates engine bounds.
                svgItem.MappedPlaneItemKey = "";

                SvgItemControl svgItemControl = new SvgItemControl();
                // The control shares the shapes grid and the panel's image pool, so it draws in
                // the same coordinate space as the plane's own items.
                svgItemControl.Grid = gridLinesShapes;
                svgItemControl.ImagePool = this.imagePool;
                svgItemControl.Item = svgItem;

                canvasLayerUnderlay.Children.Add(svgItemControl);
            }
        }

        #endregion

        //========================
        //==         Plane      ==
        //========================
        #region Plane

        public void LoadFromPlane(PlaneState plane)
        {
            // This only adds view items for the plane's contents. The header is set from the order
            // index only when no header text exists yet.
            this.plane = plane;

            if (string.IsNullOrEmpty(headerText))
            {
                // OrderIndex is zero-based, so the header counts from one: index 0 becomes "Plane
                // 1".
                string headerText = "Plane " + (this.plane.OrderIndex + 1).ToString();
                SetHeaderText(headerText);
            }

            // The underlay selector is updated before the items are added, because it needs only
            // the index and the engine's plane count.
            SetPlaneUnderlaySettings(this.plane.OrderIndex);

            foreach (string planeItemKey in this.plane.Items.Keys)
            {
                PlaneItemState planeItem = this.plane.Items[planeItemKey];
                SvgItem svgItem = CreateSvgItemFromPlaneItem(planeItem);
                AddSvgItem(svgItem);
            }

            foreach (string planePathKey in this.plane.Paths.Keys)
            {
                PlanePathState planePath = this.plane.Paths[planePathKey];
                AddSvgPath(planePath);
            }
        }

        /// <summary>
        /// Saving is done by the engine. This method only picks the file. A cancelled dialog
        /// returns false or null, and nothing is saved.
        /// </summary>
        private void PromptSavePlane()
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.DefaultExt = ".ejson";
            dialog.Filter = "Editor Plane Files (*.ejson)|*.ejson";

            Nullable<bool> dialogResult = dialog.ShowDialog();

            if (dialogResult == true)
            {
                string fileName = dialog.FileName;

                if (!string.IsNullOrEmpty(fileName))
                {
                    engine.SaveSourcePlane(SourceKey, plane.Key, fileName);
                }
            }
        }

        /// <summary>
        /// Only a dialog result of true loads. Unlike save, the file name is not checked for
        /// emptiness before being handed to the engine.
        /// </summary>
        private void PromptOpenPlane()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.DefaultExt = ".ejson";
            dialog.Filter = "Editor Plane Files (*.ejson)|*.ejson";

            Nullable<bool> dialogResult = dialog.ShowDialog();

            if (dialogResult == true)
            {
                string filename = dialog.FileName;

                engine.LoadSourcePlane(SourceKey, plane.Key, filename);
            }
        }

        /// <summary>
        /// This only stores the plane. Nothing is loaded or drawn here.
        /// </summary>
        public void SetPlaneToLoad(PlaneState plane)
        {
            this.planeToLoad = plane;
        }

        private void SetHeaderText(string value)
        {
            headerText = value;
            tblkSvgGroupName.Text = headerText;
        }

        /// <summary>
        /// The underlay button gets this plane's position and the source's plane count, which bound
        /// the indexes it can offer.
        /// </summary>
        private void SetPlaneUnderlaySettings(int orderIndex)
        {
            List<string> sourcePlaneOrder = engine.GetSourcePlaneOrder(SourceKey);
            int planeCount = sourcePlaneOrder.Count;

            btnSelectUnderlay.PlaneOrderIndex = orderIndex;
            btnSelectUnderlay.PlaneCount = planeCount;
        }

        #endregion

        //================================
        //==         SvgItem            ==
        //================================
        #region SvgItem

        private SvgItem CreateSvgItemFromPlaneItem(PlaneItemState planeItem)
        {
            // The view item is keyed by the plane item's own key, and that key is also stored as
            // the mapped key. For loaded items, the view and engine keys are therefore equal.
            SvgItem svgItem = SvgItem.CreateFromText(planeItem.Key, planeItem.SvgText);

            svgItem.Name = planeItem.Name;
            svgItem.Width = planeItem.Width;
            svgItem.Height = planeItem.Height;
            svgItem.X = planeItem.X;
            svgItem.Y = planeItem.Y;
            svgItem.Rotation = planeItem.Rotation;

            svgItem.MappedPlaneItemKey = planeItem.Key;

            return svgItem;
        }

        /// <summary>
        /// Path points are stored in plane units and converted to canvas positions through the
        /// rulers: X through the top ruler, Y through the left ruler.
        /// </summary>
        private SvgPathItem CreateSvgPathFromPlanePath(PlanePathState planePath)
        {
            SvgPathItem svgPath = SvgPathItem.CreateFromState(planePath);

            svgPath.Name = planePath.Name;

            svgPath.MappedPlanePathKey = planePath.Key;

            for (int i = 0; i < planePath.Points.Count; i++)
            {
                PointState point = planePath.Points[i];

                double x = rulerTop.GetSizeValue(point.X);
                double y = rulerLeft.GetSizeValue(point.Y);

                System.Windows.Point p = new System.Windows.Point(x, y);

                SvgPathNodeItem nodeItem = new SvgPathNodeItem();
                nodeItem.Position = p;
                // NodeIndex records each node's position in the plane path's point list, so nodes
                // keep the same order as the stored points.
                nodeItem.NodeIndex = i;
                nodeItem.IsSelected = false;

                svgPath.Nodes.Add(nodeItem);
            }

            return svgPath;
        }

        /// <summary>
        /// X and Y are the item's centre, so the edges are half the size away. Centre 50 with width
        /// 20 puts markers at 40 and 60.
        /// </summary>
        private void UpdateMarkerLines(double x, double y, double width, double height, SvgItem item)
        {
            double left = x - (0.5f * width);
            double top = y - (0.5f * height);
            double right = left + width;
            double bottom = top + height;

            rulerTop.UpdateMarkerPosition("START_X", left);
            rulerTop.UpdateMarkerPosition("END_X", right);

            rulerLeft.UpdateMarkerPosition("START_Y", top);
            rulerLeft.UpdateMarkerPosition("END_Y", bottom);
        }

        #endregion

        #endregion


        //===================================
        //==         Item Controls         ==
        //===================================
        #region Item Controls

        //============================
        //==         Events         ==
        //============================
        #region Events

        private void ItemControl_ItemChanged(object sender, SvgItemChangedEventArgs e)
        {
            // This fires repeatedly during a move or resize. It refreshes the ruler markers, the
            // status line and any group drag, while ItemControl_ItemChangeCompleted does the
            // engine update.
            SvgItem svgItem = e.GetItem();

            // The markers use the axis-aligned size the event reports rather than the item's own
            // Width and Height, so they frame a rotated item's full extent.
            UpdateMarkerLines(e.GetX(), e.GetY(), e.GetWidthAabb(), e.GetHeightAabb(), svgItem);

            double width = Math.Abs(svgItem.Width);
            string numberFormat = "0.000";
            string info = "X: " + svgItem.X.ToString(numberFormat) + ", Y: " + svgItem.Y.ToString(numberFormat) + " - Width: " + width.ToString(numberFormat) + ", Height: " + svgItem.Height.ToString(numberFormat);

            // The rotation handle is hidden while an item changes. Selecting an item shows it
            // again.
            HideRotationHandle();

            // Only the dragged control reports the drag, so the other selected items and paths are
            // shifted here by the same delta to keep the group together.
            if (e.Dragging)
            {
                if (selectedItemKeys.Count > 1)
                {
                    MoveOtherSelectedItems(e.GetItem().Key, e.DragDeltaX, e.DragDeltaY);
                }

                if (selectedPathKeys.Count > 0)
                {
                    MoveOtherSelectedPaths("", e.DragDeltaX, e.DragDeltaY);
                }
            }

            // Width is shown as a magnitude, while Height is shown as stored.
            SetStatusText(StatusType.Info, info);
        }

        /// <summary>
        /// Each other selected item with a live control gets the same offset. Keys without a
        /// control are skipped, so a stale selection key does nothing.
        /// </summary>
        private void MoveOtherSelectedItems(string primaryItemKey, double deltaX, double deltaY)
        {
            foreach (string itemKey in selectedItemKeys)
            {
                if (itemKey != primaryItemKey)
                {
                    if (itemControls.ContainsKey(itemKey))
                    {
                        itemControls[itemKey].MoveDelta(deltaX, deltaY);
                    }
                }
            }
        }

        private void MoveOtherSelectedPaths(string primaryPathKey, double deltaX, double deltaY)
        {
            foreach (string pathKey in selectedPathKeys)
            {
                if (pathKey != primaryPathKey)
                {
                    if (pathControls.ContainsKey(pathKey))
                    {
                        pathControls[pathKey].MoveDelta(deltaX, deltaY);
                    }
                }
            }
        }

        /// <summary>
        /// This pairs with MoveOtherSelectedItems. The live moves are visual until CommitMove is
        /// called on each control when the drag completes.
        /// </summary>
        private void CommitOtherSelectedItems(string primaryItemKey)
        {
            foreach (string itemKey in selectedItemKeys)
            {
                if (itemKey != primaryItemKey)
                {
                    if (itemControls.ContainsKey(itemKey))
                    {
                        itemControls[itemKey].CommitMove();
                    }
                }
            }
        }

        private void CommitOtherSelectedPaths(string primaryPathKey)
        {
            foreach (string pathKey in selectedPathKeys)
            {
                if (pathKey != primaryPathKey)
                {
                    if (pathControls.ContainsKey(pathKey))
                    {
                        pathControls[pathKey].CommitMove();
                    }
                }
            }
        }

        #endregion

        //============================
        //==         Mouse          ==
        //============================
        #region Mouse

        private void ItemControl_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Selection by clicking works only in select mode, with the left button, on item
            // controls.
            if (mouseMode == MouseMode.Select)
            {
                if (sender is SvgItemControl)
                {
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        // With Shift held, the press is recorded as the possible start of a
                        // copy-drag and the selection is left alone. The start point is in
                        // canvasShapes coordinates.
                        if ((Keyboard.IsKeyDown(Key.LeftShift)) || (Keyboard.IsKeyDown(Key.RightShift)))
                        {
                            shiftCopyDrag = false;
                            shiftCopyDragInit = true;
                            shiftCopyDragStart = e.GetPosition(canvasShapes);
                        }
                        else
                        {
                            shiftCopyDrag = false;
                            shiftCopyDragInit = false;
                        }

                        if (!(shiftCopyDrag || shiftCopyDragInit))
                        {
                            SvgItemControl itemControl = (SvgItemControl)sender;
                            string itemKey = itemControl.Item.Key;

                            // Ctrl toggles the clicked item in or out of the current selection.
                            if (ctrlKeyActive)
                            {
                                SelectItem(itemKey, true);
                            }
                            else
                            {
                                // Without Ctrl, clicking an item that is already selected keeps
                                // the whole selection, so a following drag moves the group instead
                                // of collapsing it to one item.
                                if (!selectedItemKeys.Contains(itemKey))
                                {
                                    SelectSingleItem(itemKey);
                                }
                            }
                        }

                        // Marking the left-button press handled stops the routed event from
                        // bubbling up to parent elements such as the canvas.
                        e.Handled = true;
                    }
                }
            }
        }

        #endregion

        //=============================
        //==         Actions         ==
        //=============================
        #region Actions

        private void SelectItem(string key, bool toggleSelected = false)
        {
            // The item is removed only when it is already selected and toggling was asked for.
            // Otherwise it is added; adding a key already in the set leaves the set unchanged.
            if (selectedItemKeys.Contains(key) & toggleSelected)
            {
                DeselectItem(key);
            }
            else
            {
                selectedItemKeys.Add(key);

                // firstSelectedItemKey records the item that started the current selection, that
                // is, the one added when the set held nothing else.
                if (selectedItemKeys.Count == 1)
                {
                    firstSelectedItemKey = key;
                }

                // Visual selection, the item list highlight, the ruler markers and the rotation
                // handle all need a control. A key with no control stays in the set but shows
                // nothing.
                if (itemControls.ContainsKey(key))
                {
                    itemControls[key].IsSelected = true;
                    svgItemPanel.SelectItem(key);

                    SetRulerMarkersVisible(true);

                    ShowRotationHandle(key);
                }
            }
        }

        private void SelectPath(string key, bool toggleSelected = false)
        {
            if (selectedPathKeys.Contains(key) & toggleSelected)
            {
                DeselectPath(key);
            }
            else
            {
                selectedPathKeys.Add(key);

                if (pathControls.ContainsKey(key))
                {
                    pathControls[key].IsSelected = true;
                    svgItemPanel.SelectItem(key);
                }
            }
        }

        /// <summary>
        /// Items are cleared first, so selecting one path this way leaves no items selected. The
        /// path set is then replaced with just this key.
        /// </summary>
        private void SelectSinglePath(string key)
        {
            DeselectAllItems();

            selectedPathKeys = new HashSet<string>();
            selectedPathKeys.Add(key);

            int found = 0;

            // Every path control is visited, so all paths other than the chosen one are deselected
            // both on the canvas and in svgItemPanel.
            foreach (string pathKey in pathControls.Keys)
            {
                if (key == pathKey)
                {
                    pathControls[pathKey].IsSelected = true;
                    svgItemPanel.SelectItem(pathKey);
                    found++;
                }
                else
                {
                    pathControls[pathKey].IsSelected = false;
                    svgItemPanel.DeselectItem(pathKey);
                }
            }
        }

        private void ShowRotationHandle(string key)
        {
            if (itemControls.ContainsKey(key))
            {
                SvgItemControl itemControl = itemControls[key];

                rotationHandle.ShowHandle(itemControl);
            }
        }

        /// <summary>
        /// Debug events are switched on in the engine on every call, before the window is shown.
        /// </summary>
        private void ShowTextDebugWindow()
        {
            engine.SetSourceParameter(SourceKey, "raise_debug_events", true);
            // A closed window cannot be shown again, so a new one takes its place.
            if (textDebugWindowClosed)
            {
                textDebugWindow = new TextDebugWindow();
                textDebugWindow.Closed += TextDebugWindow_Closed;
                textDebugWindowClosed = false;
            }
            textDebugWindow.Show();
        }

        private void TextDebugWindow_Closed(object sender, EventArgs e)
        {
            textDebugWindowClosed = true;
        }

        private void HideRotationHandle()
        {
            rotationHandle.HideHandle();
        }

        private void SetRulerMarkersVisible(bool visible)
        {

            rulerLeft.MarkersVisible = visible;
            rulerTop.MarkersVisible = visible;
        }

        /// <summary>
        /// All item controls are cleared, not only the selected ones, but only when something was
        /// selected. The first-selected key and the rotation handle are reset in every case.
        /// </summary>
        private void DeselectAllItems()
        {
            if (selectedItemKeys.Count > 0)
            {
                foreach (string itemKey in itemControls.Keys)
                {
                    itemControls[itemKey].IsSelected = false;
                    svgItemPanel.DeselectItem(itemKey);
                }

                selectedItemKeys = new HashSet<string>();
                SetRulerMarkersVisible(false);
            }

            firstSelectedItemKey = "";
            HideRotationHandle();
        }

        /// <summary>
        /// Removing a key that is not selected is harmless, and the control is still cleared.
        /// </summary>
        private void DeselectItem(string key)
        {
            if (selectedItemKeys.Contains(key))
            {
                selectedItemKeys.Remove(key);
            }

            // The first-selected key is dropped when that item leaves the selection or when
            // nothing remains selected.
            if (key == firstSelectedItemKey || selectedItemKeys.Count < 1)
            {
                firstSelectedItemKey = "";
            }

            if (itemControls.ContainsKey(key))
            {
                itemControls[key].IsSelected = false;
                svgItemPanel.DeselectItem(key);
                // The rotation handle is hidden even when other items stay selected.
                HideRotationHandle();
            }
        }

        private void DeselectPath(string key)
        {
            if (selectedPathKeys.Contains(key))
            {
                selectedPathKeys.Remove(key);
            }

            if (pathControls.ContainsKey(key))
            {
                pathControls[key].IsSelected = false;
                svgItemPanel.DeselectItem(key);
            }
        }

        /// <summary>
        /// Path deselection does not touch the rulers or the rotation handle, which belong to item
        /// selection.
        /// </summary>
        private void DeselectAllPaths()
        {
            if (selectedPathKeys.Count > 0)
            {
                foreach (string pathKey in pathControls.Keys)
                {
                    pathControls[pathKey].IsSelected = false;
                    svgItemPanel.DeselectItem(pathKey);
                }

                selectedPathKeys = new HashSet<string>();
            }
        }

        private void SelectSingleItem(string key)
        {
            // Paths are cleared first, so an item chosen this way is the only selected element of
            // either kind.
            DeselectAllPaths();

            // so called SelectedSingleItem because when it doesn't toggle the selection
            // only a single item is supposed to remain selected after calling this
            selectedItemKeys = new HashSet<string>();
            selectedItemKeys.Add(key);

            int found = 0;

            foreach (string itemKey in itemControls.Keys)
            {
                if (key == itemKey)
                {
                    itemControls[itemKey].IsSelected = true;
                    svgItemPanel.SelectItem(itemKey);
                    found++;
                }
                else
                {
                    itemControls[itemKey].IsSelected = false;
                    svgItemPanel.DeselectItem(itemKey);
                }
            }

            // The first-selected key is set even when no control matches. The markers and rotation
            // handle appear only if the control was found.
            firstSelectedItemKey = key;

            if (found > 0)
            {
                SetRulerMarkersVisible(true);
                ShowRotationHandle(key);
            }
        }

        /// <summary>
        /// The canvas captures the mouse, so move and release events keep arriving while the rubber
        /// band is dragged outside it. The box starts at zero size at the press point.
        /// </summary>
        private void CaptureSelectionStart(MouseButtonEventArgs e)
        {
            selectionMouseDown = true;
            dragSelectMoved = false;

            selectionPoint = e.GetPosition(canvasShapes);
            canvasShapes.CaptureMouse();

            Canvas.SetLeft(selectionBox, selectionPoint.X);
            Canvas.SetTop(selectionBox, selectionPoint.Y);

            selectionBox.Width = 0;
            selectionBox.Height = 0;
            selectionBox.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// This mirrors CaptureSelectionStart for drawing a line: capture plus a zero-length
        /// preview line at the press point.
        /// </summary>
        private void CaptureLineStart(MouseButtonEventArgs e)
        {
            lineMouseDown = true;
            dragLineMoved = false;

            linePoint = e.GetPosition(canvasShapes);
            canvasShapes.CaptureMouse();

            linePathDisplay.X1 = linePoint.X;
            linePathDisplay.X2 = linePoint.X;
            linePathDisplay.Y1 = linePoint.Y;
            linePathDisplay.Y2 = linePoint.Y;
            linePathDisplay.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The clipboard records which source and plane the copy came from. The paste methods
        /// compare these with the current panel to choose a same-plane or a cross-plane engine
        /// call.
        /// </summary>
        private void UpdatePlaneClipboard()
        {
            Settings.PlaneClipboard.Reset();
            Settings.PlaneClipboard.SourceKey = SourceKey;
            Settings.PlaneClipboard.PlaneKey = plane.Key;
        }

        /// <summary>
        /// Selection is read from each control's IsSelected flag, not from selectedItemKeys. The
        /// engine keys are appended to the shared clipboard list without clearing it first.
        /// </summary>
        private void CopySelectedItems()
        {
            List<string> planeItemKeys = new List<string>();

            foreach (string itemKey in itemControls.Keys)
            {
                SvgItemControl control = itemControls[itemKey];

                if (control.IsSelected)
                {
                    if (items.ContainsKey(itemKey))
                    {
                        SvgItem item = items[itemKey];

                        planeItemKeys.Add(item.MappedPlaneItemKey);

                        Settings.PlaneClipboard.PlaneItemKeys.Add(item.MappedPlaneItemKey);
                    }
                }
            }

            // The engine receives the plane item keys, not the view keys. It is called even when
            // the list is empty.
            engine.ClipboardCopySourcePlaneItems(SourceKey, plane.Key, planeItemKeys);
        }

        /// <summary>
        /// This follows the same pattern as CopySelectedItems but for paths, using
        /// MappedPlanePathKey and the clipboard's path key list.
        /// </summary>
        private void CopySelectedPaths()
        {
            List<string> planePathKeys = new List<string>();

            foreach (string pathKey in pathControls.Keys)
            {
                SvgPathControl control = pathControls[pathKey];

                if (control.IsSelected)
                {
                    if (paths.ContainsKey(pathKey))
                    {
                        SvgPathItem path = paths[pathKey];

                        planePathKeys.Add(path.MappedPlanePathKey);

                        Settings.PlaneClipboard.PlanePathKeys.Add(path.MappedPlanePathKey);
                    }
                }
            }

            engine.ClipboardCopySourcePlanePaths(SourceKey, plane.Key, planePathKeys);
        }

        /// <summary>
        /// Items are pasted before paths. Each step does nothing when its clipboard list is empty.
        /// </summary>
        private void Paste()
        {
            StartPaste();
            PasteSelectedItems();
            PasteSelectedPaths();
        }

        private void PasteSelectedItems()
        {
            if (Settings.PlaneClipboard.PlaneItemKeys.Count > 0)
            {
                float markerUnitX = 0;
                float markerUnitY = 0;
                // The Shift copy-drag state is captured here and passed only to the same-plane
                // paste.
                bool shiftCopyDragFinal = shiftCopyDrag;

                // The paste position comes from the marker, converted from canvas position to
                // plane units by the rulers. Without an active marker both values are 0.
                if (markerActive)
                {
                    markerUnitX = (float)rulerTop.GetUnitValue(markerX);
                    markerUnitY = (float)rulerLeft.GetUnitValue(markerY);
                }

                List<string> planeItemKeys = new List<string>();

                foreach (string planeItemKey in Settings.PlaneClipboard.PlaneItemKeys)
                {
                    planeItemKeys.Add(planeItemKey);
                }

                if (planeItemKeys.Count > 0)
                {
                    // When the copy came from this same plane, the engine already knows the
                    // source. Otherwise the copied source and plane are passed with this panel's
                    // source and plane as the target.
                    if (Settings.PlaneClipboard.SourceKey == SourceKey && Settings.PlaneClipboard.PlaneKey == plane.Key)
                    {
                        engine.ClipboardPasteSourcePlaneItems(SourceKey, plane.Key, markerUnitX, markerUnitY, shiftCopyDragFinal);
                    }
                    else
                    {
                        engine.ClipboardPasteSourcePlaneItems(Settings.PlaneClipboard.SourceKey, Settings.PlaneClipboard.PlaneKey, SourceKey, plane.Key, markerUnitX, markerUnitY);
                    }
                }
            }
        }

        private void PasteSelectedPaths()
        {
            if (Settings.PlaneClipboard.PlanePathKeys.Count > 0)
            {
                float markerUnitX = 0;
                float markerUnitY = 0;

                if (markerActive)
                {
                    markerUnitX = (float)rulerTop.GetUnitValue(markerX);
                    markerUnitY = (float)rulerLeft.GetUnitValue(markerY);
                }

                List<string> planePathKeys = new List<string>();

                foreach (string planePathKey in Settings.PlaneClipboard.PlanePathKeys)
                {
                    planePathKeys.Add(planePathKey);
                }

                if (planePathKeys.Count > 0)
                {
                    // Paths use the same same-plane or cross-plane choice as items, but no
                    // copy-drag flag is passed.
                    if (Settings.PlaneClipboard.SourceKey == SourceKey && Settings.PlaneClipboard.PlaneKey == plane.Key)
                    {
                        engine.ClipboardPasteSourcePlanePaths(SourceKey, plane.Key, markerUnitX, markerUnitY);
                    }
                    else
                    {
                        engine.ClipboardPasteSourcePlanePaths(Settings.PlaneClipboard.SourceKey, Settings.PlaneClipboard.PlaneKey, SourceKey, plane.Key, markerUnitX, markerUnitY);
                    }
                }
            }
        }

        /// <summary>
        /// Selected view keys are mapped to engine keys first. The engine then centres the items on
        /// the marker position, or on 0, 0 when no marker is active.
        /// </summary>
        private void CenterSelectedItems()
        {
            if (selectedItemKeys.Count > 0)
            {
                float markerUnitX = 0;
                float markerUnitY = 0;

                if (markerActive)
                {
                    markerUnitX = (float)rulerTop.GetUnitValue(markerX);
                    markerUnitY = (float)rulerLeft.GetUnitValue(markerY);
                }

                List<string> planeItemKeys = GetSelectedItemEngineKeys();

                if (planeItemKeys.Count > 0)
                {
                    // The rotation handle is hidden before the engine moves the items.
                    HideRotationHandle();
                    engine.CenterSourcePlaneItems(SourceKey, plane.Key, planeItemKeys, markerUnitX, markerUnitY);
                }
            }
        }

        private void CenterSelectedPaths()
        {
            if (selectedPathKeys.Count > 0)
            {
                float markerUnitX = 0;
                float markerUnitY = 0;

                if (markerActive)
                {
                    markerUnitX = (float)rulerTop.GetUnitValue(markerX);
                    markerUnitY = (float)rulerLeft.GetUnitValue(markerY);
                }

                List<string> planePathKeys = GetSelectedPathEngineKeys();

                if (planePathKeys.Count > 0)
                {
                    HideRotationHandle();
                    engine.CenterSourcePlanePaths(SourceKey, plane.Key, planePathKeys, markerUnitX, markerUnitY);
                }
            }
        }

        /// <summary>
        /// This turns selected view keys into engine path keys. Selected keys with no entry in
        /// paths are dropped silently.
        /// </summary>
        private List<string> GetSelectedPathEngineKeys()
        {
            List<string> result = new List<string>();

            foreach (string pathKey in selectedPathKeys)
            {
                if (paths.ContainsKey(pathKey))
                {
                    SvgPathItem path = paths[pathKey];
                    result.Add(path.MappedPlanePathKey);
                }
            }

            return result;
        }

        /// <summary>
        /// This does the same mapping for items, through MappedPlaneItemKey. For loaded items the
        /// two keys are equal.
        /// </summary>
        private List<string> GetSelectedItemEngineKeys()
        {
            List<string> result = new List<string>();

            foreach (string itemKey in selectedItemKeys)
            {
                if (items.ContainsKey(itemKey))
                {
                    SvgItem item = items[itemKey];
                    result.Add(item.MappedPlaneItemKey);
                }
            }

            return result;
        }

        /// <summary>
        /// The selection is cleared before the engine removes the items. Nothing happens when the
        /// key list is empty.
        /// </summary>
        private void DeleteSelectedItems()
        {
            List<string> itemKeys = GetSelectedPlaneItemKeys();

            if (itemKeys.Count > 0)
            {
                selectedItemKeys = new HashSet<string>();

                engine.RemovePlaneItemsState(SourceKey, plane.Key, itemKeys);

                HideRotationHandle();
            }
        }

        /// <summary>
        /// Keys are gathered into a separate list before any removal, so the loop over pathControls
        /// is finished before the engine is asked to remove anything. Each removal is sent to the
        /// engine separately.
        /// </summary>
        private void DeleteSelectedPaths()
        {
            int deleted = 0;
            List<string> keysToDelete = new List<string>();

            foreach (string pathKey in pathControls.Keys)
            {
                if (pathControls[pathKey].IsSelected)
                {
                    keysToDelete.Add(pathKey);
                }
            }

            selectedPathKeys = new HashSet<string>();

            foreach (string pathKey in keysToDelete)
            {
                SvgPathItem pathItem = paths[pathKey];
                RemovePlanePath(pathItem.MappedPlanePathKey);
                deleted++;
            }
        }

        private void RemovePlaneItem(string planeItemKey)
        {
            engine.RemovePlaneItemState(SourceKey, plane.Key, planeItemKey);
        }

        private void RemovePlanePath(string planePathKey)
        {
            engine.RemovePlanePathState(SourceKey, plane.Key, planePathKey);
        }

        #endregion

        #endregion


        //===================================
        //==         Shape Panel           ==
        //===================================
        #region Shape Panel

        //============================
        //==         Events         ==
        //============================
        #region Events

        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            // Key handling is skipped while a popup is open, so typing into it does not delete or
            // move shapes.
            if (!popupActive)
            {
                // Delete and Backspace remove both selected items and selected paths, unless typed
                // into a TextBox.
                if ((e.Key == Key.Delete || e.Key == Key.Back) && (e.OriginalSource as TextBox) == null)
                {
                    DeleteSelectedItems();
                    DeleteSelectedPaths();
                }

                if (e.Key == Key.F6)
                {
                    ShowTextDebugWindow();
                }

                // Every key release handled here clears ctrlKeyActive, whichever key was released.
                e.Handled = true;
                ctrlKeyActive = false;
            }
        }

        #region Underlay

        /// <summary>
        /// Planes are indexed through the engine's source plane order, and plane.OrderIndex is this
        /// plane's position in it. The first plane, with index 0, has no previous underlay.
        /// </summary>
        private void ShowPreviousPlaneUnderlay()
        {
            int previousIndex = plane.OrderIndex - 1;

            if (previousIndex >= 0)
            {
                List<string> sourcePlaneOrder = engine.GetSourcePlaneOrder(SourceKey);
                string prevPlaneKey = sourcePlaneOrder[previousIndex];
                underlayPlaneKey = prevPlaneKey;

                ShowUnderlayImage(underlayPlaneKey);
            }
        }

        /// <summary>
        /// The last plane in the order has no next plane, so nothing changes for it.
        /// </summary>
        private void ShowNextPlaneUnderlay()
        {
            int nextIndex = plane.OrderIndex + 1;

            List<string> sourcePlaneOrder = engine.GetSourcePlaneOrder(SourceKey);

            if (nextIndex < sourcePlaneOrder.Count)
            {
                string nextPlaneKey = sourcePlaneOrder[nextIndex];
                underlayPlaneKey = nextPlaneKey;

                ShowUnderlayImage(underlayPlaneKey);
            }
        }

        /// <summary>
        /// An out-of-range index leaves the underlay and underlayPlaneKey unchanged.
        /// </summary>
        private void ShowIndexPlaneUnderlay(int index)
        {
            List<string> sourcePlaneOrder = engine.GetSourcePlaneOrder(SourceKey);

            if (index >= 0 && index < sourcePlaneOrder.Count)
            {
                string nextPlaneKey = sourcePlaneOrder[index];
                underlayPlaneKey = nextPlaneKey;

                ShowUnderlayImage(underlayPlaneKey);
            }
        }

        #endregion

        #endregion

        //==============================
        //==         Movement         ==
        //==============================
        #region Movement

        private void MoveSelectedItemsLeft()
        {
            // Selection is read from each control's IsSelected flag. Items move first, then paths,
            // each by one step of the control's own MoveLeft.
            foreach (string key in itemControls.Keys)
            {
                if (itemControls[key].IsSelected)
                {
                    itemControls[key].MoveLeft();
                }
            }

            foreach (string key in pathControls.Keys)
            {
                if (pathControls[key].IsSelected)
                {
                    pathControls[key].MoveLeft();
                }
            }
        }

        private void MoveSelectedItemsRight()
        {
            foreach (string key in itemControls.Keys)
            {
                if (itemControls[key].IsSelected)
                {
                    itemControls[key].MoveRight();
                }
            }

            foreach (string key in pathControls.Keys)
            {
                if (pathControls[key].IsSelected)
                {
                    pathControls[key].MoveRight();
                }
            }
        }

        private void MoveSelectedItemsUp()
        {
            foreach (string key in itemControls.Keys)
            {
                if (itemControls[key].IsSelected)
                {
                    itemControls[key].MoveUp();
                }
            }

            foreach (string key in pathControls.Keys)
            {
                if (pathControls[key].IsSelected)
                {
                    pathControls[key].MoveUp();
                }
            }
        }

        private void MoveSelectedItemsDown()
        {
            foreach (string key in itemControls.Keys)
            {
                if (itemControls[key].IsSelected)
                {
                    itemControls[key].MoveDown();
                }
            }

            foreach (string key in pathControls.Keys)
            {
                if (pathControls[key].IsSelected)
                {
                    pathControls[key].MoveDown();
                }
            }
        }

        #endregion

        //=============================
        //==         Wheel           ==
        //=============================
        #region Wheel

        private void gridShapes_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Zoom applies only while Ctrl is held. Any delta that is not positive, including 0,
            // zooms out.
            if (ctrlKeyActive)
            {
                if (e.Delta > 0)
                {
                    ZoomIn();
                }
                else
                {
                    ZoomOut();
                }
            }
        }

        #endregion

        //================================
        //==         Add Shapes         ==
        //================================
        #region Add Shapes

        private void AddShapeTypes()
        {
            // One palette button and one Add Shape menu entry are created for each shape type, in
            // list order.
            foreach (SvgShapeTypeItem item in svgShapeTypeItems)
            {
                AddShapeType(item.Name, item.PathText);
            }
        }

        /// <summary>
        /// Without an explicit path, the SVG resource name is the type name plus ".svg".
        /// </summary>
        private void AddShapeType(string typeName)
        {
            AddShapeType(typeName, typeName + ".svg");
        }

        private void AddShapeType(string typeName, string svgPathText)
        {
            // An empty path adds no button, menu entry or image.
            if (!string.IsNullOrEmpty(svgPathText))
            {
                string svgText = GetSvgText(svgPathText);

                // The SVG text is parsed and rasterised with the Svg library, then converted to a
                // WPF image. That image is kept per type name and reused as the drag popup
                // picture.
                Svg.SvgDocument doc = Svg.SvgDocument.Open<Svg.SvgDocument>(GenerateStreamFromString(svgText));
                Bitmap bmp = doc.Draw();

                BitmapImage bitmapImage = ToBitmapImage(bmp);

                svgShapeTypeImages.Add(typeName, bitmapImage);

                Button buttonShape = new Button();
                buttonShape.Style = (Style)this.Resources["ButtonStyleSquare"];
                buttonShape.BorderThickness = new Thickness(0.0);

                StackPanel buttonPanel = new StackPanel();
                buttonPanel.Orientation = Orientation.Vertical;

                Grid buttonImageGrid = new Grid();
                Grid buttonTextGrid = new Grid();

                buttonImageGrid.Width = SHAPE_BUTTON_WIDTH;
                buttonImageGrid.Height = SHAPE_BUTTON_IMAGE_HEIGHT;

                buttonTextGrid.Width = SHAPE_BUTTON_WIDTH;
                buttonTextGrid.Height = SHAPE_BUTTON_TEXT_HEIGHT;

                System.Windows.Controls.Image buttonImage = new System.Windows.Controls.Image();
                buttonImage.Source = bitmapImage;
                buttonImage.HorizontalAlignment = HorizontalAlignment.Center;

                buttonImageGrid.Children.Add(buttonImage);

                TextBlock buttonTextBlock = new TextBlock();
                buttonTextBlock.Text = typeName;
                buttonTextBlock.HorizontalAlignment = HorizontalAlignment.Center;

                buttonTextGrid.Children.Add(buttonTextBlock);

                buttonShape.Width = SHAPE_BUTTON_WIDTH;
                // The button is square: its height is set to the button width.
                buttonShape.Height = SHAPE_BUTTON_WIDTH;

                buttonPanel.Children.Add(buttonImageGrid);
                buttonPanel.Children.Add(buttonTextGrid);

                buttonShape.Content = buttonPanel;
                // The type name is carried in Tag, and the click, drag and menu handlers read it
                // back to choose the shape.
                buttonShape.Tag = typeName;
                buttonShape.Click -= ButtonShape_Click;
                buttonShape.Click += ButtonShape_Click;
                buttonShape.PreviewMouseDown -= ButtonShape_PreviewMouseDown;
                buttonShape.PreviewMouseDown += ButtonShape_PreviewMouseDown;
                buttonShape.PreviewMouseMove -= ButtonShape_PreviewMouseMove;
                buttonShape.PreviewMouseMove += ButtonShape_PreviewMouseMove;

                MenuItem menuItem = new MenuItem();
                menuItem.Header = typeName;
                menuItem.Tag = typeName;
                menuItem.Foreground = System.Windows.Media.Brushes.Black;
                menuItem.Click += AddShapeMenuItem_Click;

                miAddShape.Items.Add(menuItem);

                panelShapesHost.Children.Add(buttonShape);
            }
        }

        private void AddShapeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem)
            {
                MenuItem menuItem = (MenuItem)sender;
                // The menu path and the button click both end in PromptAddShapeType with the same
                // parsed type.
                string typeName = menuItem.Tag.ToString();
                ShapeType type = ShapeTypeFromString(typeName);

                PromptAddShapeType(type);
            }
        }

        private void ButtonShape_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // A drag begins only after a press on a palette button. The press position is relative
            // to that button.
            if (svgButtonMouseDown)
            {
                if (sender is Button)
                {
                    Button button = (Button)sender;
                    string typeName = button.Tag.ToString();
                    System.Windows.Point buttonPos = e.GetPosition(button);
                    double minDragDistance = 15;
                    double deltaX = buttonPos.X - svgButtonMouseStart.X;
                    double deltaY = buttonPos.Y - svgButtonMouseStart.Y;

                    // The drag must start over the same button that was pressed, and it starts
                    // only once. The pointer must move more than 15 units on either axis. A press
                    // at (10, 10) and a move to (30, 12) gives deltaX 20, so the popup opens.
                    if (!svgButtonDragging && typeName == svgButtonMouseDownName)
                    {

                        if ((Math.Abs(deltaX) > minDragDistance) || (Math.Abs(deltaY) > minDragDistance))
                        {
                            svgButtonDragging = true;
                            imagePopupSvgButton.Source = svgShapeTypeImages[typeName];
                            popupSvgButton.PlacementTarget = button;
                            popupSvgButton.Placement = PlacementMode.Center;
                            popupSvgButton.IsOpen = true;
                        }
                    }

                    // Once dragging, the popup centred on the button is shifted by the pointer's
                    // offset from the press point, so the image follows the cursor.
                    if (svgButtonDragging)
                    {
                        popupSvgButton.HorizontalOffset = deltaX;
                        popupSvgButton.VerticalOffset = deltaY;
                    }
                }
            }
        }

        private void ButtonShape_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Presses are ignored while brushActive is set, so no shape drag can begin then.
            if (sender is Button && !brushActive)
            {
                svgButtonMouseDown = true;
                Button button = (Button)sender;
                svgButtonMouseDownName = button.Tag.ToString();
                svgButtonMouseStart = e.GetPosition(button);
            }
        }

        private void ButtonShape_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                // A click that ends a drag is ignored, so releasing after a drag does not also
                // open the add-shape prompt.
                if (!svgButtonDragging)
                {
                    Button button = (Button)sender;
                    string typeName = button.Tag.ToString();
                    ShapeType type = ShapeTypeFromString(typeName);

                    PromptAddShapeType(type);
                }
            }
        }

        #endregion

        #endregion

    }
}
