/*
 * Shows the planes of one source as a stack of PlanePanel controls and passes each panel's edits
 * on to the engine. Panels are kept in a dictionary by plane key and in panelPlaneHost, where each
 * new panel is inserted at the top, so a plane's child position is the panel count minus its order
 * index minus one. Delete, reorder and length events from a panel call the matching engine method
 * with SourceKey, and after a removal or reorder the engine's plane order is read back to renumber
 * every panel. A double-click on a panel opens a 2D shape editor window, and its PlaneChanged
 * event reloads that panel's state from the engine. Engine and SourceKey must be set before any of
 * these events arrive, since each handler uses them.
 */
using hosted_controls;
using tortario.windows;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;


namespace tortario.controls {
    /// <summary>
    /// Interaction logic for PlaneListPanel.xaml
    /// </summary>
    public partial class PlaneListPanel : UserControl 
    {
        /// <summary>
        /// Fixed height given to every panel in AddPlane.
        /// </summary>
        private const int PLANE_PANEL_HEIGHT = 100;

        /// <summary>
        /// Panels by plane key. It holds the same panels that sit in panelPlaneHost, and every add
        /// or remove updates both.
        /// </summary>
        private Dictionary<string, PlanePanel> planePanels;
        private EngineWrapper engine;
        /// <summary>
        /// Key of the last panel that was right-clicked, or empty when none is selected; the copy,
        /// paste and delete menu handlers act on it.
        /// </summary>
        private string selectedPlaneKey;
        /// <summary>
        /// Key stored by the copy handler and used as the paste source; it stays null until the
        /// first copy.
        /// </summary>
        private string copyPlaneKey;

        /// <summary>
        /// Timer and window from the most recently opened editor; each new editor replaces both.
        /// </summary>
        private System.Timers.Timer openTimer;
        private HostToolWindow openWindow;

        public delegate void PlaneViewHandler(object sender, PlaneViewEventArgs e);

        public event PlaneViewHandler PlaneViewRequested;
        
        /// <summary>
        /// Identifies the source whose planes are listed, and is passed as the first argument to
        /// every engine call here.
        /// </summary>
        public string SourceKey { get; set; }
        public EngineWrapper Engine 
        { 
            get 
            { 
                return this.engine; 
            }
            set
            {
                this.SetEngine(value);
            }
        }
        public PlaneListPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }
        public void LoadDefaults()
        {
            // An empty string means nothing is selected, which HandleCopy, HandlePaste and
            // HandleDelete test with IsNullOrEmpty.
            this.selectedPlaneKey = "";
            this.planePanels = new Dictionary<string, PlanePanel>();
        }

        public void SetEngine(EngineWrapper engine)
        {
            this.engine = engine;
        }

        public void AddPlane(PlaneState plane)
        {
            // A key that is already present is ignored, so adding the same plane twice leaves one
            // panel.
            if (!this.planePanels.ContainsKey(plane.Key))
            {
                PlanePanel planePanel = new PlanePanel();
                planePanel.Plane = plane;
                planePanel.Height = PLANE_PANEL_HEIGHT;
                planePanel.PlaneViewRequested += Panel_PlaneViewRequested;
                planePanel.PlaneLengthChanged += Panel_PlaneLengthChanged;
                planePanel.PlaneOrderChanged += Panel_PlaneOrderChanged;
                planePanel.PlaneDeleted += Panel_PlaneDeleted;
                planePanel.PlaneSelected += Panel_PlaneSelected;
                // Inserting at 0 puts the newest panel at the top. ChangePlaneOrder's index math
                // expects the last child to hold order index 0, which holds when planes are added
                // in ascending OrderIndex.
                this.panelPlaneHost.Children.Insert(0, planePanel);
                this.planePanels.Add(plane.Key, planePanel);
            }
        }

        private void Panel_PlaneDeleted(object sender, PlaneKeyEventArgs e)
        {
            this.DeletePlane(e.GetPlaneKey());
        }

        private void Panel_PlaneSelected(object sender, PlaneKeyEventArgs e)
        {
            // Set by a right-click on a panel, before its context menu command reads the key.
            this.selectedPlaneKey = e.GetPlaneKey();
        }

        private void Panel_PlaneOrderChanged(object sender, PlaneOrderChangedEventArgs e)
        {
            this.ChangePlaneOrder(e.GetPlaneKey(), e.GetOrderDelta());
        }

        private void DeletePlane(string planeKey)
        {
            // Unknown keys are ignored. The engine removes the plane first, then the panel leaves
            // both the host and the dictionary, and the remaining panels are renumbered from the
            // engine's order.
            if (this.planePanels.ContainsKey(planeKey))
            {
                this.engine.RemoveSourcePlane(this.SourceKey, planeKey);
                this.panelPlaneHost.Children.Remove(this.planePanels[planeKey]);
                this.planePanels.Remove(planeKey);
                this.RefreshPlaneOrderDisplay();
            }
        }

        /// <summary>
        /// Removes only the panel and renumbers the rest, without calling the engine, unlike
        /// DeletePlane.
        /// </summary>
        public void HandleRemovedPlane(string planeKey)
        {
            if (this.planePanels.ContainsKey(planeKey))
            {
                this.panelPlaneHost.Children.Remove(this.planePanels[planeKey]);
                this.planePanels.Remove(planeKey);
                this.RefreshPlaneOrderDisplay();
            }
        }

        private void ChangePlaneOrder(string planeKey, int orderDelta)
        {
            if (this.planePanels.ContainsKey(planeKey))
            {
                PlanePanel panel = this.planePanels[planeKey];
                PlaneState plane = panel.Plane;
                int panelCount = this.planePanels.Count;
                int panelOrderIndex = plane.OrderIndex;
                // Children run in reverse order index: with 3 panels, order 0 is child 2 and order
                // 2 is child 0.
                int currentChildIndex = this.planePanels.Count - panelOrderIndex - 1;

                if (orderDelta > 0)
                {
                    // A move up is allowed only while the new index stays below the count, so with
                    // 3 panels, order 2 plus 1 is refused. For example, order 0 with delta 1
                    // becomes order 1, and the panel goes from child 2 to child 1.
                    if (plane.OrderIndex + orderDelta < panelCount)
                    {
                        int newOrderIndex = plane.OrderIndex + orderDelta;
                        int newChildIndex = this.planePanels.Count - newOrderIndex - 1;
                        this.engine.UpdateSourcePlaneOrder(this.SourceKey, planeKey, orderDelta);
                        plane.OrderIndex = newOrderIndex;

                        // RemoveAt then Insert shifts the neighbouring panel by one place; its
                        // OrderIndex is corrected by RefreshPlaneOrderDisplay below.
                        this.panelPlaneHost.Children.RemoveAt(currentChildIndex);
                        this.panelPlaneHost.Children.Insert(newChildIndex, panel);
                    }
                }
                else if (orderDelta < 0)
                {
                    // A move down stops at order 0, so order 1 with delta -2 gives -1 and is
                    // refused.
                    if (plane.OrderIndex + orderDelta >= 0)
                    {
                        int newOrderIndex = plane.OrderIndex + orderDelta;
                        int newChildIndex = this.planePanels.Count - newOrderIndex - 1;
                        this.engine.UpdateSourcePlaneOrder(this.SourceKey, planeKey, orderDelta);
                        plane.OrderIndex = newOrderIndex;

                        this.panelPlaneHost.Children.RemoveAt(currentChildIndex);
                        this.panelPlaneHost.Children.Insert(newChildIndex, panel);
                    }
                }
                // Runs even when the move was refused, renumbering every panel from the engine's
                // order so the swapped neighbour's label changes too.
                this.RefreshPlaneOrderDisplay();
            }
        }

        private void RefreshPlaneOrderDisplay()
        {
            // A key's position in the engine's list becomes that panel's order index; keys with no
            // panel here are skipped.
            List<string> keys = this.engine.GetSourcePlaneOrder(this.SourceKey);
            for (int i = 0; i < keys.Count; i++)
            {
                string key = keys[i];
                if (this.planePanels.ContainsKey(key))
                {
                    this.planePanels[key].UpdatePlaneOrderIndex(i);
                }
            }
        }

        private void Panel_PlaneViewRequested(object sender, PlaneViewEventArgs e)
        {
            // Opens the editor directly; the list's own PlaneViewRequested event is not raised
            // here.
            this.ShowShape2dEditor(e.GetPlane());
        }

        private void Panel_PlaneLengthChanged(object sender, PlaneLengthChangedEventArgs e)
        {
            // The event carries only the length, so the plane key comes from the sending panel.
            if (sender is PlanePanel)
            {
                string key = ((PlanePanel)sender).Plane.Key;
                float length = e.GetLength();
                this.engine.SetSourcePlaneLength(this.SourceKey, key, length);
            }
        }

        private void ShowShape2dEditor(PlaneState plane)
        {
            // Order index plus one, matching the 1-based number shown on the panel label.
            string planeString = $"Plane {(plane.OrderIndex + 1)}";

            HostToolWindow window = new HostToolWindow();
            Window mainWindow = Application.Current.MainWindow;
            // With no main window, the editor opens unowned.
            if (mainWindow != null)
            {
                window.Owner = mainWindow;
            }
            window.Title = $"2D Shape Editor - {planeString}";
            window.Width = 1064;
            window.Height = 932;
            window.WindowState = WindowState.Normal;
            window.WindowStyle = WindowStyle.SingleBorderWindow;
            // The editor shares this list's engine and source key, and its PlaneChanged event
            // refreshes the matching panel.
            Shape2dEditorPanel shapeEditor = new Shape2dEditorPanel();
            shapeEditor.Engine = this.engine;
            shapeEditor.SourceKey = this.SourceKey;
            shapeEditor.PlaneChanged -= editorPanel_PlaneChanged;
            shapeEditor.PlaneChanged += editorPanel_PlaneChanged;
            shapeEditor.SetPlaneToLoad(plane);
            window.LoadUserControl(shapeEditor);
            window.Show();
            // One second after showing, OnTimedEvent clears the window's Owner. The editor first
            // opens owned by the main window, and after that it is no longer kept above it or
            // closed with it.
            this.openTimer = new System.Timers.Timer(1000);
            this.openTimer.Elapsed -= this.OnTimedEvent;
            this.openTimer.Elapsed += this.OnTimedEvent;
            this.openWindow = window;
            this.openTimer.Start();
        }

        private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the Owner change and
            // the stop are marshalled to the UI thread through the Dispatcher.
            this.Dispatcher.Invoke((Action)(() =>
            {
                if (this.openWindow != null)
                {
                    this.openWindow.Owner = null;
                }
                // Stopping here makes the timer fire only once.
                this.openTimer.Stop();
        }));
        }

        private void editorPanel_PlaneChanged(object sender, PlaneChangedEventArgs e)
        {
            this.RefreshPlanePanel(e.GetPlane());
        }

        /// <summary>
        /// The panel gets a fresh state read from the engine instead of the object passed in.
        /// Assigning it re-runs SetPlane, so length, number and image all update. Keys without a
        /// panel are ignored.
        /// </summary>
        public void RefreshPlanePanel(PlaneState plane)
        {
            if (this.planePanels.ContainsKey(plane.Key))
            {
                PlaneState updatedPlane = this.engine.GetSourcePlaneState(this.SourceKey, plane.Key);
                this.planePanels[plane.Key].Plane = updatedPlane;
            }
        }

        private void RaisePlaneViewRequested(PlaneState plane)
        {
            this.PlaneViewRequested?.Invoke(this, new PlaneViewEventArgs(plane));
        }

        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            bool rightButton = e.RightButton == MouseButtonState.Pressed;
        }

        /// <summary>
        /// Only records the key; nothing is duplicated until paste.
        /// </summary>
        private void HandleCopy()
        {
            if (!string.IsNullOrEmpty(this.selectedPlaneKey))
            {
                this.copyPlaneKey = this.selectedPlaneKey;
            }

        }

        /// <summary>
        /// Needs both a selected target and an earlier copy; the copied key and the selected key go
        /// to the engine, which performs the paste.
        /// </summary>
        private void HandlePaste()
        {
            if (!string.IsNullOrEmpty(this.selectedPlaneKey))
            {
                if (!string.IsNullOrEmpty(this.copyPlaneKey))
                {
                    string targetPlaneKey = this.selectedPlaneKey;
                     this.engine.PasteSourcePlane(this.SourceKey, this.copyPlaneKey, targetPlaneKey, true);
                }
            }
        }

        private void CmiPlaneCopy_Click(object sender, RoutedEventArgs e)
        {
            this.HandleCopy();
        }

        private void CmiPlanePaste_Click(object sender, RoutedEventArgs e)
        {
            this.HandlePaste();
        }

        private void cmiPlaneDelete_Click(object sender, RoutedEventArgs e)
        {
            this.HandleDelete();
        }
        private void HandleDelete()
        {
            // Deletes the right-clicked plane through the same path as a panel's Delete key,
            // engine call included.
            if (!string.IsNullOrEmpty(this.selectedPlaneKey))
            {
                string planeKey = this.selectedPlaneKey;
                this.DeletePlane(planeKey);

            }
        }

    }
}
