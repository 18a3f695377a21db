/*
 * Keeps the 2D shape editor panel in step with the engine and turns user edits on its controls
 * into engine calls. Engine events are filtered by plane key and run on the UI thread through the
 * Dispatcher. Each handler re-reads item or path state from the engine into plane, then creates,
 * updates or removes the matching SvgItemControl or SvgPathControl and its entry in the side
 * panel. The svgItemLookup and svgPathLookup dictionaries map plane keys to the generated SVG
 * keys, and every add, update and remove has to keep them in step with items, paths, itemControls
 * and pathControls. Drags, node moves, rotations and alignments are converted from canvas to unit
 * values and sent to the engine. The file also builds the brush overlay window and highlights the
 * active mouse mode button.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using hosted_controls;

using Microsoft.Win32;

using tortario.common;
using System.Windows.Threading;
using System.Runtime.CompilerServices;

namespace tortario.controls
{
    /// <summary>
    /// Interaction logic for Shape2dEditorPanel.xaml
    /// </summary>
    public partial class Shape2dEditorPanel : UserControl
    {

        /// <summary>
        /// Builds the brush overlay window once. It is a borderless, transparent, topmost window
        /// owned by the panel's window, so it stays above that window and closes with it. All of
        /// its preview mouse and key input is forwarded to the HandleBrush* methods, and brush
        /// shapes are drawn on canvasItemBrush inside a stretching Grid.
        /// </summary>
        private void SetupBrushWindow()
        {
            // The rotate mode is applied before the window and canvasItemBrush exist, so it must
            // not depend on them.
            ApplyBrushRotateMode();

            brushWindow = new Window();
            // Each handler is detached before it is attached, so a handler is never subscribed
            // twice.
            brushWindow.PreviewMouseMove -= BrushWindow_PreviewMouseMove;
            brushWindow.PreviewMouseMove += BrushWindow_PreviewMouseMove;
            brushWindow.PreviewMouseDown -= BrushWindow_PreviewMouseDown;
            brushWindow.PreviewMouseDown += BrushWindow_PreviewMouseDown;
            brushWindow.PreviewKeyDown -= BrushWindow_PreviewKeyDown;
            brushWindow.PreviewKeyDown += BrushWindow_PreviewKeyDown;
            brushWindow.PreviewMouseWheel -= BrushWindow_PreviewMouseWheel;
            brushWindow.PreviewMouseWheel += BrushWindow_PreviewMouseWheel;
            brushWindow.PreviewMouseRightButtonUp -= BrushWindow_PreviewMouseRightButtonUp;
            brushWindow.PreviewMouseRightButtonUp += BrushWindow_PreviewMouseRightButtonUp;

            // Owner makes the overlay minimise, restore and close along with the window that hosts
            // this panel.
            brushWindow.Owner = Window.GetWindow(this);
            brushWindow.Topmost = true;
            // WPF only accepts AllowsTransparency while the window has not been shown yet, and
            // only with WindowStyle.None, so both must be set here, before ShowBrushWindow first
            // calls Show.
            brushWindow.AllowsTransparency = true;
            brushWindow.WindowStyle = WindowStyle.None;
            brushWindow.Background = Brushes.Transparent;

            Grid container = new Grid()
            {
                HorizontalAlignment= HorizontalAlignment.Stretch,
                VerticalAlignment= VerticalAlignment.Stretch
            };
            canvasItemBrush = new Canvas();
            container.Children.Add(canvasItemBrush);
            brushWindow.Content = container;
        }

        /// <summary>
        /// The five BrushWindow_* handlers pass the overlay's preview events straight to the
        /// matching HandleBrush* method, with the same sender and arguments.
        /// </summary>
        private void BrushWindow_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            HandleBrushMouseRightButtonUp(sender, e);
        }

        private void BrushWindow_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            HandleBrushMouseWheel(sender, e);
        }

        private void BrushWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            HandleBrushKeyDown(sender, e);
        }

        private void BrushWindow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandleBrushMouseDown(sender, e);
        }

        private void BrushWindow_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            HandleBrushMouseMove(sender, e);
        }

        /// <summary>
        /// Creates the overlay on first use and shows it. Later calls reuse the same window,
        /// because HideBrushWindow only hides it.
        /// </summary>
        private void ShowBrushWindow()
        {
            if (brushWindow == null)
            {
                SetupBrushWindow();
            }
            brushWindow.Show();
        }

        /// <summary>
        /// Does nothing if the overlay was never created.
        /// </summary>
        private void HideBrushWindow()
        {
            if (brushWindow != null)
            {
                brushWindow.Hide();
            }
        }

        /// <summary>
        /// First resets every mode button to the standard style, then gives the active style to the
        /// one button that matches mouseMode. For brush and line modes the button is picked by the
        /// sub-type. For example, MouseMode.Line with lineModePathType Curve3 highlights only
        /// btnCurve3Mode. A Brush or Line mode whose sub-type matches none of the checks leaves
        /// every button standard.
        /// </summary>
        private void ApplyButtonStyles()
        {
            btnSelectMode.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
            btnMarkerMode.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
            btnPolygonMode.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
            btnLineMode.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
            btnCurve3Mode.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
            btnCurve4Mode.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
            btnBrushUnionMode.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
            btnBrushDifferenceMode.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
            btnBrushPlaceMode.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
            // Each break inside an if leaves the whole switch, so at most one button gets the
            // active style.
            switch (mouseMode)
            {
                case MouseMode.Brush:
                    if (brushType == BrushType.Place)
                    {
                        btnBrushPlaceMode.Style = (Style)Application.Current.Resources["ButtonStyleActive"];
                        break;
                    }
                    if (brushType == BrushType.Union)
                    {
                        btnBrushUnionMode.Style = (Style)Application.Current.Resources["ButtonStyleActive"];
                        break;
                    }
                    if (brushType == BrushType.Difference)
                    {
                        btnBrushDifferenceMode.Style = (Style)Application.Current.Resources["ButtonStyleActive"];
                        break;
                    }
                    break;
                case MouseMode.Line:
                    if (lineModePathType == PathType.Line)
                    {
                        btnLineMode.Style = (Style)Application.Current.Resources["ButtonStyleActive"];
                        break;
                    }
                    if (lineModePathType == PathType.Curve3)
                    {
                        btnCurve3Mode.Style = (Style)Application.Current.Resources["ButtonStyleActive"];
                        break;
                    }
                    if (lineModePathType == PathType.Curve4)
                    {
                        btnCurve4Mode.Style = (Style)Application.Current.Resources["ButtonStyleActive"];
                        break;
                    }
                    break;
                case MouseMode.Marker:
                    btnMarkerMode.Style = (Style)Application.Current.Resources["ButtonStyleActive"];
                    break;
                case MouseMode.PolygonDefine:
                    btnPolygonMode.Style = (Style)Application.Current.Resources["ButtonStyleActive"];
                    break;
                case MouseMode.Select:
                    btnSelectMode.Style = (Style)Application.Current.Resources["ButtonStyleActive"];
                    break;
                default:
                    btnSelectMode.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
                    btnMarkerMode.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
                    btnLineMode.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
                    btnCurve3Mode.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
                    btnCurve4Mode.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
                    btnBrushUnionMode.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
                    btnBrushDifferenceMode.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
                    btnBrushPlaceMode.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
                    break;
            }
        }

        /// <summary>
        /// Closes popups and resets any half-drawn polygon before the mode changes, so nothing from
        /// the old mode carries over. The button highlight is refreshed last, from the new
        /// mouseMode.
        /// </summary>
        private void SetMouseMode(MouseMode mode)
        {
            ClosePopups();
            HidePolygonDefine();
            mouseMode = mode;
            ApplyButtonStyles();
        }

        /// <summary>
        /// Hides the polygon definition overlay and resets its points, so the next polygon starts
        /// empty.
        /// </summary>
        private void HidePolygonDefine()
        {
            polygonDefine.Visibility = Visibility.Collapsed;
            polygonDefine.Reset();
        }

        /// <summary>
        /// Double click to edit svg item
        /// </summary>
        private void svgItemPanel_ItemDoubleClicked(object sender, SvgEditorItemEventArgs e)
        {
            // Double-click editing is active only in Select mode. The clicked key is checked first
            // against SVG items and then against path controls.
            if (mouseMode == MouseMode.Select)
            {
                SvgEditorItem item = e.GetItem();
                if (items.ContainsKey(item.Key))
                {
                    SvgItem svgItem = items[item.Key];
                    EditItem(svgItem);
                }
                else if (pathControls.ContainsKey(item.Key))
                {
                    // For a path, the current type and JSON come from the engine's state for the
                    // mapped plane path, not from the local copy.
                    string planePathKey = paths[item.Key].MappedPlanePathKey;
                    PlanePathState pathState = engine.GetSourcePlanePathState(SourceKey, plane.Key, planePathKey);
                    PathType pathType;
                    // The TryParse result is not checked. If PathState.PathType does not parse,
                    // pathType keeps the default value of the PathType enum.
                    Enum.TryParse<PathType>(pathState.PathType, true, out pathType);
                    PromptEditPathType(pathType, planePathKey, pathState.JsonText);
                }
            }
        }

        /// <summary>
        /// Selecting an entry in the side panel mirrors canvas selection. With either Ctrl key
        /// held, the entry is added to the current selection. Without Ctrl, it becomes the only
        /// selected item or path.
        /// </summary>
        private void svgItemPanel_ItemSelected(object sender, SvgEditorItemEventArgs e)
        {
            SvgEditorItem item = e.GetItem();
            bool ctrlIsDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            if (items.ContainsKey(item.Key))
            {
                if (ctrlIsDown)
                {
                    SelectItem(item.Key, true);
                }
                else
                {
                    SelectSingleItem(item.Key);
                }
            }
            else if (pathControls.ContainsKey(item.Key))
            {
                if (ctrlIsDown)
                {
                    SelectPath(item.Key, false);
                }
                else
                {
                    SelectSinglePath(item.Key);
                }
            }
        }

        /// <summary>
        /// When Settings.IsRegistered is false, both SVG export menu entries are disabled and
        /// relabelled. Registered installs keep the labels and enabled state set in XAML.
        /// </summary>
        private void ApplyTrialLimits()
        {
            if (!Settings.IsRegistered)
            {
                miCopySvg.Header = "Copy SVG to Clipboard (Inactive - Trial Mode)";
                miCopySvg.IsEnabled = false;
                miSaveSvgToFile.Header = "Save SVG to File (Inactive - Trial Mode)";
                miSaveSvgToFile.IsEnabled = false;
            }
        }

        /// <summary>
        /// Creates one counter per ShapeType value, each starting at 0. Square then starts at 1
        /// instead.
        /// </summary>
        private void SetupShapeTypeCounters()
        {
            this.shapeTypeCounters = new Dictionary<ShapeType, int>();

            var shapeTypes = Enum.GetValues(typeof(ShapeType));
            foreach (ShapeType shapeType in shapeTypes)
            {
                this.shapeTypeCounters.Add(shapeType, 0);
            }

            shapeTypeCounters[ShapeType.Square] += 1;
        }

        /// <summary>
        /// The handle reports the new rotation for an SVG item key. It is forwarded to the engine
        /// under the mapped plane item key, and PlaneChanged is raised. Keys that are not in items
        /// are ignored.
        /// </summary>
        private void rotationHandle_RotationCompleted(object sender, RotationEventArgs e)
        {
            string rotationItemKey = e.GetSvgItemKey();
            if (items.ContainsKey(rotationItemKey))
            {
                string mappedItemKey = items[rotationItemKey].MappedPlaneItemKey;
                PlaneItemState mappedPlaneItem = plane.Items[mappedItemKey];
                float newRotation = (float)e.GetRotation();

                engine.UpdateSourcePlaneItemRotation(SourceKey, plane.Key, mappedItemKey, newRotation);

                RaisePlaneChanged();
            }
        }

        /// <summary>
        /// Works out the reference point for the alignment, in plane units, and asks the engine to
        /// align every selected plane item to it. Nothing happens when no plane items are selected.
        /// </summary>
        private void btnSetAlignment_AlignmentModeUpdated(object sender, AlignmentModeEventArgs e)
        {
            AlignmentMode mode = e.GetMode();
            string alignmentMode = mode.ToString().ToLower();

            List<string> itemKeys = GetSelectedPlaneItemKeys();
            if (itemKeys.Count > 0)
            {
                float modeX = 0;
                float modeY = 0;
                // An active marker wins: its canvas position is converted to units through the top
                // and left rulers.
                if (markerActive)
                {
                    modeX = (float)rulerTop.GetUnitValue(markerX);
                    modeY = (float)rulerLeft.GetUnitValue(markerY);
                }
                else
                {
                    // Without a marker, the reference comes from the first selected item's engine
                    // state, taking X and Y as its centre. For example, an item at X=10 with
                    // Width=4 gives 8 for Left and 12 for Right. With Y=5 and Height=2, it gives 4
                    // for Bottom and 6 for Top, so Y grows upward here.
                    string itemKey = items[firstSelectedItemKey].MappedPlaneItemKey;
                    PlaneItemState itemState = engine.GetSourcePlaneItemState(SourceKey, plane.Key, itemKey);
                    float halfWidth = itemState.Width * 0.5f;
                    float halfHeight = itemState.Height * 0.5f;
                    switch (mode)
                    {
                        case AlignmentMode.Bottom:
                            modeX = itemState.X;
                            modeY = itemState.Y - halfHeight;
                            break;
                        case AlignmentMode.CenterX:
                            modeX = itemState.X;
                            modeY = itemState.Y;
                            break;
                        case AlignmentMode.CenterY:
                            modeX = itemState.X;
                            modeY = itemState.Y;
                            break;
                        case AlignmentMode.Left:
                            modeX = itemState.X - halfWidth;
                            modeY = itemState.Y;
                            break;
                        case AlignmentMode.Right:
                            modeX = itemState.X + halfWidth;
                            modeY = itemState.Y;
                            break;
                        case AlignmentMode.Top:
                            modeX = itemState.X;
                            modeY = itemState.Y + halfHeight;
                            break;
                        default:
                            modeX = itemState.X;
                            modeY = itemState.Y;
                            break;
                    }
                }
                // The mode is passed to the engine as lower-case text, such as "centerx".
                engine.AlignSourcePlaneItems(SourceKey, plane.Key, itemKeys, alignmentMode, modeX, modeY);
            }
        }

        private void btnSelectUnderlay_PlaneUnderlayModeUpdated(object sender, PlaneUnderlayModeEventArgs e)
        {
            HandlePlaneUnderlayUpdated(e.GetMode(), e.GetOrderIndex());
        }

        /// <summary>
        /// Sends each underlay mode to its show or hide method. orderIndex is used only for
        /// PlaneUnderlayMode.Index, and unlisted modes do nothing.
        /// </summary>
        private void HandlePlaneUnderlayUpdated(PlaneUnderlayMode mode, int orderIndex)
        {
            switch (mode)
            {
                case PlaneUnderlayMode.None:
                    HidePlaneUnderlay();
                    break;
                case PlaneUnderlayMode.Previous:
                    ShowPreviousPlaneUnderlay();
                    break;
                case PlaneUnderlayMode.Next:
                    ShowNextPlaneUnderlay();
                    break;
                case PlaneUnderlayMode.Index:
                    ShowIndexPlaneUnderlay(orderIndex);
                    break;
            }
        }

        /// <summary>
        /// Stores the engine and subscribes to its state events. Removing the handler first means
        /// calling this again with the same engine does not cause duplicate notifications.
        /// </summary>
        public void SetEngine(EngineWrapper engine)
        {
            this.engine = engine;
            this.engine.EngineStateUpdated -= Engine_EngineStateUpdated;
            this.engine.EngineStateUpdated += Engine_EngineStateUpdated;
        }
        
        /// <summary>
        /// Events are handled only while the engine reports it is running. Events from the edited
        /// plane are dispatched by their type. Any event at all from the underlay plane refreshes
        /// the underlay image. Events from other planes are ignored.
        /// </summary>
        private void Engine_EngineStateUpdated(object sender, EngineEventArgs e)
        {
            if (engine.GetIsRunning())
            {
                string eventSenderKey = e.SenderKey;
                string senderType = e.SenderType;

                if (eventSenderKey == plane.Key)
                {
                    // Only events whose SenderType is "PLANE" are processed for the edited plane.
                    // Unknown event types fall through the switch and do nothing.
                    if (senderType == "PLANE")
                    {
                        string eventType = e.EventType;
                        switch (eventType)
                        {
                            case "PLANE_ITEM_ADDED":
                                {
                                    // Each case copies EventValue into a local before the lambda,
                                    // and Dispatcher.Invoke runs the handler on the control's UI
                                    // thread. Invoke blocks the raising thread until the handler
                                    // has finished.
                                    string addedItemKey = e.EventValue;
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        // The refresh handler adds the item when its key is not
                                        // yet in plane.Items, so an added event and an updated
                                        // event both arrive here.
                                        HandleRefreshPlaneItem(addedItemKey);
                                    });
                                }
                                break;
                            case "PLANE_PATH_ADDED":
                                {
                                    string addedPathKey = e.EventValue;
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        HandleRefreshPlanePath(addedPathKey);
                                    });
                                }
                                break;
                            case "PLANE_ITEM_REMOVED":
                                {
                                    string removedItemKey = e.EventValue;
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        HandleRemovePlaneItem(removedItemKey);
                                    });
                                }
                                break;
                            case "PLANE_PATH_REMOVED":
                                {
                                    string removedPathKey = e.EventValue;
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        HandleRemovePlanePath(removedPathKey);
                                    });
                                }
                                break;
                            case "PLANE_ITEM_UPDATED":
                                {
                                    string updatedItemKey = e.EventValue;
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        HandleRefreshPlaneItem(updatedItemKey);
                                    });
                                }
                                break;
                            case "PLANE_PATH_UPDATED":
                                {
                                    string updatedPathKey = e.EventValue;
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        HandleRefreshPlanePath(updatedPathKey);
                                    });
                                }
                                break;
                            case "PLANE_DEBUG_MESSAGE":
                                {
                                    string debugMessage = e.EventValue;
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        HandlePlaneDebugMessage(debugMessage);
                                    });
                                }
                                break;
                        }
                    }
                }
                else if (eventSenderKey == underlayPlaneKey)
                {
                    // The key is copied into a local so the lambda captures a plain string rather
                    // than the event arguments.
                    string planeKey = eventSenderKey;
                    this.Dispatcher.Invoke(() =>
                    {
                        HandleRefreshPlaneUnderlay(planeKey);
                    });
                }
            }
        }

        /// <summary>
        /// Notifies listeners with the whole plane. Nothing happens when PlaneChanged has no
        /// subscribers.
        /// </summary>
        private void RaisePlaneChanged()
        {
            PlaneChanged?.Invoke(this, new PlaneChangedEventArgs(plane));
        }

        /// <summary>
        /// Removes the SVG control for a plane item, then the lookup entry, then the plane entry.
        /// Keys that are not in plane.Items are ignored. An item without an SVG mapping is still
        /// removed from plane.
        /// </summary>
        private void HandleRemovePlaneItem(string planeItemKey)
        {
            if (plane.Items.ContainsKey(planeItemKey))
            {
                if (svgItemLookup.ContainsKey(planeItemKey))
                {
                    string svgItemKey = svgItemLookup[planeItemKey];
                    RemoveSvgItem(svgItemKey);
                    svgItemLookup.Remove(planeItemKey);
                }
                plane.Items.Remove(planeItemKey);
            }
        }

        /// <summary>
        /// Same order as HandleRemovePlaneItem, applied to paths and svgPathLookup.
        /// </summary>
        private void HandleRemovePlanePath(string planePathKey)
        {
            if (plane.Paths.ContainsKey(planePathKey))
            {
                if (svgPathLookup.ContainsKey(planePathKey))
                {
                    string svgPathKey = svgPathLookup[planePathKey];
                    RemoveSvgPath(svgPathKey);
                    svgPathLookup.Remove(planePathKey);
                }
                plane.Paths.Remove(planePathKey);
            }
        }

        /// <summary>
        /// The control is taken from itemControls before that entry is removed: it is taken off the
        /// canvas, then cleaned up, then dropped from the dictionaries and the side panel. A key
        /// that is not in itemControls throws KeyNotFoundException.
        /// </summary>
        private void RemoveSvgItem(string svgItemKey)
        {
            canvasShapes.Children.Remove(itemControls[svgItemKey]);
            itemControls[svgItemKey].Cleanup();
            itemControls.Remove(svgItemKey);
            items.Remove(svgItemKey);
            svgItemPanel.RemoveItem(svgItemKey);
        }

        /// <summary>
        /// Path controls get no Cleanup call. They are only detached from the canvas, both
        /// dictionaries and the side panel.
        /// </summary>
        private void RemoveSvgPath(string svgPathKey)
        {
            canvasShapes.Children.Remove(pathControls[svgPathKey]);
            pathControls.Remove(svgPathKey);
            paths.Remove(svgPathKey);
            svgItemPanel.RemoveItem(svgPathKey);
        }

        /// <summary>
        /// Re-reads the item's state from the engine and stores it under the event key, because Key
        /// is overwritten with planeItemKey. A known key updates the existing SVG item. An unknown
        /// key creates a new SVG item and control.
        /// </summary>
        private void HandleRefreshPlaneItem(string planeItemKey)
        {
            if (plane.Items.ContainsKey(planeItemKey))
            {
                PlaneItemState itemState = engine.GetSourcePlaneItemState(SourceKey, plane.Key, planeItemKey);
                itemState.Key = planeItemKey;
                plane.Items[itemState.Key] = itemState;

                SvgItem svgItem = CreateSvgItemFromPlaneItem(itemState);
                UpdateSvgItem(svgItem);
            }
            else
            {
                // New item: plane.Items.Add is used, so this branch depends on the key being
                // absent, which the ContainsKey check above guarantees.
                PlaneItemState itemState = engine.GetSourcePlaneItemState(SourceKey, plane.Key, planeItemKey);
                itemState.Key = planeItemKey;
                plane.Items.Add(planeItemKey, itemState);
                
                SvgItem svgItem = CreateSvgItemFromPlaneItem(itemState);
                AddSvgItem(svgItem);
                
                // While a paste is running, each newly added item counts against pasteCount and is
                // recorded in newPastedItemKeys. For example, pasting three items sets pasteCount
                // to 3, and the third add brings it to 0 and ends inPasteOperation. A shift
                // copy-drag records the new items but leaves selection unchanged.
                if(inPasteOperation && pasteCount > 0)
                {
                    newPastedItemKeys.Add(svgItem.Key);
                    if(!shiftCopyDrag)
                    {
                        SelectItem(svgItem.Key, false);
                    }
                    pasteCount--;
                    if(pasteCount == 0)
                    {
                        inPasteOperation = false;
                    }
                }
            }
        }

        private void HandlePlaneDebugMessage(string debugMessage)
        {
            textDebugWindow.DebugMessage = debugMessage;
        }

        /// <summary>
        /// Path version of HandleRefreshPlaneItem. The engine state is fetched and stored under the
        /// event key, then the existing control is updated or a new one is added.
        /// </summary>
        private void HandleRefreshPlanePath(string planePathKey)
        {
            if (plane.Paths.ContainsKey(planePathKey))
            {
                PlanePathState pathState = engine.GetSourcePlanePathState(SourceKey, plane.Key, planePathKey);
                pathState.Key = planePathKey;
                plane.Paths[pathState.Key] = pathState;

                UpdateSvgPath(pathState);
            }
            else
            {
                PlanePathState pathState = engine.GetSourcePlanePathState(SourceKey, plane.Key, planePathKey);
                pathState.Key = planePathKey;
                // In this branch the key is absent, so the indexer adds the path to plane.Paths.
                plane.Paths[pathState.Key] = pathState;

                AddSvgPath(pathState);

                // AddSvgPath skips paths with fewer than two canvas points, so the svgPathLookup
                // check makes sure only paths that actually got a control are counted against
                // pasteCount and selected.
                if(inPasteOperation && pasteCount > 0 && svgPathLookup.ContainsKey(planePathKey))
                {
                    string svgPathKey = svgPathLookup[planePathKey];

                    newPastedPathKeys.Add(svgPathKey);

                    if(!shiftCopyDrag)
                    {
                        SelectPath(svgPathKey, false);
                    }
                    pasteCount--;
                    if(pasteCount == 0)
                    {
                        inPasteOperation = false;
                    }
                }
            }
        }

        private void HandleRefreshPlaneUnderlay(string planeKey)
        {
            ShowUnderlayImage(planeKey);
        }

        /// <summary>
        /// Stores the group and shows its name in the header text block.
        /// </summary>
        private void SetGroup(SvgItemGroup value)
        {
            group = value;
            tblkSvgGroupName.Text = group.Name;
        }

        private void btnAddSvg_Click(object sender, RoutedEventArgs e)
        {
            PromptAddSvg();
        }

        /// <summary>
        /// Lets the user pick an .svg file. Only a true dialog result with a non-empty path goes
        /// on: the item is created from the file, added to the canvas and made the only selection.
        /// Cancelling leaves everything unchanged.
        /// </summary>
        private void PromptAddSvg()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = ".svg";
            openFileDialog.Filter = "SVG Files (*.svg)|*.svg";
            bool? result = openFileDialog.ShowDialog();
            if(result == true)
            {
                string filePath = openFileDialog.FileName;
                if (!String.IsNullOrEmpty(filePath))
                {
                    SvgItem item = SvgItem.CreateFromPath(filePath);
                    AddSvgItem(item);
                    SelectSingleItem(item.Key);
                }
            }
        }

        /// <summary>
        /// Swaps a freshly built SvgItem in for the one already shown for the same plane item. It
        /// takes over the existing SVG key, so items, itemControls and the side panel entry keep
        /// the same key. A plane item with no entry in svgItemLookup is ignored.
        /// </summary>
        private void UpdateSvgItem(SvgItem item)
        {
            string mappedPlaneItemKey = item.MappedPlaneItemKey;
           
            if (svgItemLookup.ContainsKey(mappedPlaneItemKey))
            {
                string itemKey = svgItemLookup[mappedPlaneItemKey];

                item.Key = itemKey;
                items[itemKey] = item;

                itemControls[itemKey].Item = item;

                svgItemPanel.UpdateItem(item);

                // For a selected item, the rotation handle and marker lines are redrawn at the
                // item's new canvas position and bounding box.
                if (selectedItemKeys.Contains(itemKey))
                {
                    ShowRotationHandle(item.Key);
                    UpdateMarkerLines(item.CanvasX, item.CanvasY, item.CanvasWidthAabb, item.CanvasHeightAabb, item);
                }
            }
        }

        /// <summary>
        /// Rebuilds the path's SvgPathItem under its existing SVG key and redraws the line at the
        /// converted canvas points. Paths with no lookup entry, such as those skipped for having
        /// fewer than two points, are not drawn here.
        /// </summary>
        private void UpdateSvgPath(PlanePathState planePath)
        {
            if (svgPathLookup.ContainsKey(planePath.Key))
            {
                string svgPathKey = svgPathLookup[planePath.Key];

                List<Point> pathPoints = GetCanvasPoints(planePath.Points);

                SvgPathItem item = new SvgPathItem();
                item.Key = svgPathKey;
                item.Name = planePath.Name;
                item.MappedPlanePathKey = planePath.Key;

                paths[svgPathKey] = item;

                pathControls[svgPathKey].PathItem = item;
                pathControls[svgPathKey].UpdateLine(pathPoints);
             
                svgItemPanel.UpdateItem(item);
            }
        }

        /// <summary>
        /// Copies each PointState's X and Y into a WPF Point exactly as they are, with no ruler
        /// conversion, unlike GetCanvasPoints.
        /// </summary>
        private List<Point> ToWindowsPoints(List<PointState> points)
        {
            List<Point> results = new List<Point>();
            foreach(PointState p in points)
            {
                results.Add(new Point(p.X, p.Y));
            }
            return results;
        }

        /// <summary>
        /// Adds one info status message with the label followed by each point, shown as its index
        /// and its X and Y. The points are written one after another.
        /// </summary>
        private void LogPoints(string label, List<Point> points)
        {
            string message = "";
            for (int i = 0; i < points.Count; i++)
            {
                string pointMessage = "[" + i.ToString() + "] X: " + points[i].X.ToString() + ", Y: " + points[i].Y.ToString();
                message += pointMessage;
            }
            message = label + ": " + message;
            AddStatusMessage(StatusType.Info, message);
        }

        /// <summary>
        /// Gives the item a new "SVG-" GUID key and records the mapping from its plane item key to
        /// that key. Dictionary.Add throws ArgumentException if the plane item key is already
        /// mapped.
        /// </summary>
        private void AddSvgItem(SvgItem item)
        {
            item.Key = "SVG-" + Guid.NewGuid().ToString();
            items.Add(item.Key, item);

            svgItemLookup.Add(item.MappedPlaneItemKey, item.Key);

            // The control is added to itemControls and the canvas before Item is assigned. Its
            // handlers are detached before they are attached, so each one is subscribed only once.
            SvgItemControl itemControl = new SvgItemControl();
            itemControl.Grid = gridLinesShapes;
            itemControl.MouseDown -= ItemControl_MouseDown;
            itemControl.MouseDown += ItemControl_MouseDown;
            itemControls.Add(item.Key, itemControl);
            canvasShapes.Children.Add(itemControl);
            itemControl.ImagePool = imagePool;
            itemControl.Item = item;
            itemControl.ScalePopup = popupScaleDisplay;
            itemControl.ItemChanged -= ItemControl_ItemChanged;
            itemControl.ItemChanged += ItemControl_ItemChanged;
            itemControl.ItemChangeCompleted -= ItemControl_ItemChangeCompleted;
            itemControl.ItemChangeCompleted += ItemControl_ItemChangeCompleted;
            itemControl.MouseDoubleClick -= ItemControl_MouseDoubleClick;
            itemControl.MouseDoubleClick += ItemControl_MouseDoubleClick;

            svgItemPanel.AddItem(item);
        }

        /// <summary>
        /// Converts unit coordinates to canvas coordinates, X through the top ruler and Y through
        /// the left ruler. It is the inverse of the GetUnitValue calls used when edits go back to
        /// the engine.
        /// </summary>
        private List<Point> GetCanvasPoints(List<PointState> unitPoints)
        {
            List<Point> canvasPoints = new List<Point>(); 
            for (int i = 0; i < unitPoints.Count; i++)
            {
                PointState p = unitPoints[i];

                double valueX = rulerTop.GetSizeValue(p.X);
                double valueY = rulerLeft.GetSizeValue(p.Y);
                Point canvasPoint = new Point(valueX, valueY);
                canvasPoints.Add(canvasPoint);
            }
            return canvasPoints;
        }

        /// <summary>
        /// Only paths with at least two canvas points get a "PATH-" GUID key, lookup and dictionary
        /// entries, a control and a side panel entry. Shorter paths are left out entirely, even
        /// though the caller has already stored them in plane.Paths.
        /// </summary>
        private void AddSvgPath(PlanePathState planePath)
        {
            SvgPathItem item = new SvgPathItem();
            item.Name = planePath.Name;
            item.MappedPlanePathKey = planePath.Key;
            List<Point> pathPoints = GetCanvasPoints(planePath.Points);
            if (pathPoints.Count >= 2)
            {
                item.Key = "PATH-" + Guid.NewGuid().ToString();
                paths.Add(item.Key, item);

                svgPathLookup.Add(item.MappedPlanePathKey, item.Key);

                SvgPathControl pathControl = new SvgPathControl();
                pathControl.Key = item.Key;
                pathControl.PathName = item.Name;
                pathControl.Grid = gridLinesShapes;
                pathControl.PathItem = item;        
                pathControl.SetupLine(pathPoints);
                pathControl.PathChanged -= pathControl_PathChanged;
                pathControl.PathChanged += pathControl_PathChanged;
                pathControl.PathChangeCompleted -= pathControl_PathChangeCompleted;
                pathControl.PathChangeCompleted += pathControl_PathChangeCompleted;
                pathControl.PathSelected -= pathControl_PathSelected;
                pathControl.PathSelected += pathControl_PathSelected;
                pathControl.NodeChangeCompleted -= pathControl_NodeChangeCompleted;
                pathControl.NodeChangeCompleted += pathControl_NodeChangeCompleted;

                pathControls.Add(pathControl.Key, pathControl);
                canvasShapes.Children.Add(pathControl);

                // The control is placed on the canvas at the path's first point.
                pathControl.SetValue(Canvas.LeftProperty, pathPoints[0].X);
                pathControl.SetValue(Canvas.TopProperty, pathPoints[0].Y);

                svgItemPanel.AddItem(pathControl.PathItem);
            }
        }

        /// <summary>
        /// While a path is being dragged, the rotation handle is hidden. The same canvas delta is
        /// then applied to every other selected item and path, so a mixed selection moves together.
        /// The dragged path's key is passed so it is excluded from the paths moved.
        /// </summary>
        private void pathControl_PathChanged(object sender, SvgPathChangedEventArgs e)
        {
            HideRotationHandle();

            if (e.Dragging)
            {
                if (selectedItemKeys.Count > 0)
                {
                    MoveOtherSelectedItems("", e.GetDeltaX(), e.GetDeltaY());
                }
                if(selectedPathKeys.Count > 0)
                {
                    MoveOtherSelectedPaths(e.GetPath().Key, e.GetDeltaX(), e.GetDeltaY());
                }
            }
        }

        /// <summary>
        /// Commits a finished path drag or transform as one engine action. StartActionSourcePlane
        /// and EndActionSourcePlane are called only when committingOtherItems is false. That flag
        /// is true while other selected items and paths are being committed, so only the outer call
        /// brackets the action.
        /// </summary>
        private void pathControl_PathChangeCompleted(object sender, SvgPathChangedEventArgs e)
        {
            if (sender is SvgPathControl)
            {
                SvgPathItem pathItem = ((SvgPathControl)sender).PathItem;

                if (!committingOtherItems)
                {
                    engine.StartActionSourcePlane(SourceKey, plane.Key);
                }

                // After a drag, the other selected items and paths are committed first, with the
                // flag set, and only then the dragged path itself.
                if (e.Dragging)
                {
                    committingOtherItems = true;

                    if (selectedItemKeys.Count > 0)
                    {
                        CommitOtherSelectedItems("");
                    }
                    if (selectedPathKeys.Count > 1)
                    {
                        CommitOtherSelectedPaths(e.GetPath().Key);
                    }

                    committingOtherItems = false;
                }

                if (plane.Paths.ContainsKey(pathItem.MappedPlanePathKey))
                {
                    string planePathKey = pathItem.MappedPlanePathKey;
                    bool flipX = e.GetFlipX();
                    bool flipY = e.GetFlipY();
                    // The drag delta is turned from canvas pixels into plane units through the
                    // rulers, then applied together with any flip to the path's bounds.
                    PointState dragOffset = new PointState();
                    dragOffset.X = (float)gridLinesShapes.HorizontalRuler.GetUnitDelta(e.GetDeltaX());
                    dragOffset.Y = (float)gridLinesShapes.VerticalRuler.GetUnitDelta(e.GetDeltaY());

                    UpdatePathBounds(planePathKey, dragOffset, flipX, flipY);
                    RaisePlaneChanged();
                }

                if (!committingOtherItems)
                {
                    engine.EndActionSourcePlane(SourceKey, plane.Key);
                }
            }
        }

        /// <summary>
        /// Sends one moved node to the engine. The node point is relative to the path control, so
        /// the path's canvas position is added back before converting. For example, a path at (100,
        /// 50) and a node at (20, 10) give canvas (120, 60), which the rulers turn into unit
        /// values.
        /// </summary>
        private void pathControl_NodeChangeCompleted(object sender, SvgPathNodeChangedEventArgs e)
        {
            if (sender is SvgPathControl)
            {
                SvgPathControl pathControl = (SvgPathControl)sender;
                string pathKey = pathControl.Key;
                if(paths.ContainsKey(pathKey))
                {
                    string planePathKey = paths[pathKey].MappedPlanePathKey;

                    Point nodePoint = e.GetPoint();
                    Point pathPoint = e.GetPathPoint();
                    double valueX = pathPoint.X + nodePoint.X;
                    double valueY = pathPoint.Y + nodePoint.Y;
                    double unitX = gridLinesShapes.HorizontalRuler.GetUnitValue(valueX);
                    double unitY = gridLinesShapes.VerticalRuler.GetUnitValue(valueY);
                    
                    engine.UpdateSourcePlanePathPoint(SourceKey, plane.Key, planePathKey, e.GetNode().NodeIndex, new PointState() { X = (float)unitX, Y=(float)unitY });
                }
            }
        }

        private void ItemControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is SvgItemControl)
            {
                SvgItem item = ((SvgItemControl)sender).Item;
                EditItem(item);
            }
        }

        /// <summary>
        /// Opens the shape editor for an item whose plane item still exists. The shape type and
        /// JSON come from the engine. Mouse events on the item's control are blocked for the
        /// duration of the PromptEditShapeType call and unblocked afterwards.
        /// </summary>
        private void EditItem(SvgItem item)
        {
            if (plane.Items.ContainsKey(item.MappedPlaneItemKey))
            {
                SvgItemControl control = itemControls[item.Key];
                control.MouseEventsBlocked = true;

                PlaneItemState itemState = engine.GetSourcePlaneItemState(SourceKey, plane.Key, item.MappedPlaneItemKey);

                ShapeType shapeType = ShapeTypeFromString(itemState.ShapeType);
                PromptEditShapeType(shapeType, itemState.Key, itemState.JsonText);
                control.MouseEventsBlocked = false;
            }
        }

        
    }
}
