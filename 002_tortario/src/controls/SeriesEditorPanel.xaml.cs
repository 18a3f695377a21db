/*
 * Hosts a WPF editor for one product-series source held by an engine wrapper, so Engine must be
 * set before LoadSource, and SourceSettings must be set before loading for stored JSON to apply.
 * LoadSource creates the source and attaches it to the script context's view. It then either reads
 * the planes at once or starts a file load whose planes arrive with the SOURCE_SERIES_LOADED
 * event. Engine events are filtered by source key and passed to the UI thread with
 * Dispatcher.Invoke, where they keep the planes dictionary and the plane list panel in step. A run
 * executes on a worker task while a one-second timer drives the progress panel; completion, stop
 * and engine-error events reset the buttons and the progress display.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Timers;
using hosted_controls;

namespace  tortario.controls
{
    /// <summary>
    /// Interaction logic for SeriesEditorPanel.xaml
    /// </summary>
    public partial class SeriesEditorPanel : UserControl, ISourcePanelEvents
    {
        /// <summary>
        /// Used both as the engine source parameter name for the series JSON and as the key in
        /// SourceSettings.Values.
        /// </summary>
        private const string SETTING_SERIES_JSON = "series_json";

        /// <summary>
        /// Copied from ogcScriptContext.ViewId in LoadSource and passed to AddSourceToView and
        /// SetViewAvailable.
        /// </summary>
        private int viewId;
        private bool isRunning;
        private bool isProgressVisible;
        /// <summary>
        /// Makes SetViewAvailable run only on the first Loaded event that finds an engine set.
        /// </summary>
        private bool firstLoad;
        /// <summary>
        /// Cleared by RunSeriesAsync and set by the first timer tick of a run; after that, ticks
        /// update the panel instead of showing it.
        /// </summary>
        private bool progressPanelStarted;
        /// <summary>
        /// Set for template sources and consumed once by HandleReloadSeries, which starts the run
        /// after the series has loaded.
        /// </summary>
        private bool runSeriesOnSetup;
        private string seriesFileName;
        /// <summary>
        /// Pending JSON from SetSourceSettings, pushed into the engine by LoadInitialPlanes;
        /// LoadSeriesFromFile nulls it so file content is not replaced by stored settings.
        /// </summary>
        private string settingsSeriesJson;
        private DateTime startTime;
        private BitmapImage runImage;
        private BitmapImage stopImage;
        private generators.SeriesSource source;
        private EngineWrapper engine;
        private Timer progressTimer;
        /// <summary>
        /// Local mirror of the plane states shown in planeListPanel, keyed by plane key; it decides
        /// between add and refresh, and lets removals of unknown keys be ignored.
        /// </summary>
        private Dictionary<string, PlaneState> planes;
        public int ViewId
        {
            get { return viewId; }
        }

        public SourceSettings SourceSettings
        {
            // Reads from the engine on every get, so both the engine and the source must already
            // be set.
            get { return GetSourceSettings(); }
            // Only stores the JSON; it takes effect at the next LoadInitialPlanes call.
            set { SetSourceSettings(value); }
        }
        
        public ViewSettings ViewSettings
        {
            get { return this.ogcScriptContext.ViewSettings; }
            set { ogcScriptContext.ViewSettings = value; }
        }

        public EngineWrapper Engine
        {
            get { return engine; }
            set { SetEngine(value); }
        }

        public event SourceChangedHandler SourceChanged;

        public SeriesEditorPanel()
        {
            InitializeComponent();
            // Runs after InitializeComponent because LoadDefaults touches panelProgress and
            // ogcScriptContext, which come from the XAML.
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            this.isRunning = false;
            this.runSeriesOnSetup = false;
            this.firstLoad = true;
            this.seriesFileName = "";
            this.planes = new Dictionary<string, PlaneState>();

            // System.Timers.Timer raises Elapsed on a thread-pool thread, which is why its handler
            // marshals every UI change through the Dispatcher; the 1000 ms interval means the
            // progress panel appears only once a run has lasted about a second.
            this.progressTimer = new Timer(1000.0);
            this.progressTimer.Elapsed += progressTimer_Elapsed;

            string imagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images");
            string runImagePath = Path.Combine(imagePath, "ic_play_arrow_white_24dp.png");
            string stopImagePath = Path.Combine(imagePath, "ic_stop_white_24dp.png");            
            this.runImage = new BitmapImage(new Uri(runImagePath));
            this.stopImage = new BitmapImage(new Uri(stopImagePath));

            this.panelProgress.Visibility = System.Windows.Visibility.Collapsed;

            this.ogcScriptContext.ExpandRequested += OgcScriptContext_ExpandRequested;
        }

        private void ShowProgress(bool visible)
        {
            // Acts only on a change of state, so repeated calls with the same value do not toggle
            // the host panel again.
            if(visible != this.isProgressVisible)
            {
                this.isProgressVisible = visible;

                if(this.isProgressVisible)
                {
                    this.panelProgress.Visibility = Visibility.Visible;
                    this.ogcScriptContext.ShowHostPanel(true);
                }
                else
                {
                    this.ogcScriptContext.ShowHostPanel(false);
                    this.panelProgress.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Tick sequence for a run started at t0: the tick near t0+1s only shows the panel, and
        /// later ticks, e.g. near t0+2s, post an elapsed time of 2 and the engine's current
        /// message.
        /// </summary>
        private void progressTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Divert progress timer to panel depending on whether the series set is loading or running.
            if (isRunning && !this.progressPanelStarted)
            {
                // Process is running.  Show progress only if breaks into longer operation.
                this.progressPanelStarted = true;
                // Invoke blocks this timer thread until the UI thread has shown the panel.
                this.Dispatcher.Invoke(() =>
                    {
                        ShowProgress(true);                        
                    });
            }
            else if (progressPanelStarted && !this.Dispatcher.HasShutdownStarted)
            {
                // Show running process is in progress.
                TimeSpan span = DateTime.Now - this.startTime;
                // The cast truncates, so 2.9 elapsed seconds shows as 2.
                int runtimeSeconds = (int)span.TotalSeconds;
                // Queried on the timer thread; a null or empty message leaves the panel's previous
                // text and seconds as they were.
                string progressMessage = this.engine.GetSourceParameter(this.source.Key, "load_progress_message");
                if(!string.IsNullOrEmpty(progressMessage))
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.panelProgress.RuntimeSeconds = runtimeSeconds;
                        this.panelProgress.MessageText = progressMessage;
                    });
                }
            }
        }

        /// <summary>
        /// Also hands the engine to the plane list and the script context so all three talk to the
        /// same instance.
        /// </summary>
        public void SetEngine(EngineWrapper engine)
        {
            this.engine = engine;
            this.planeListPanel.Engine = engine;
            this.ogcScriptContext.Engine = engine;
            // Removing before adding keeps a repeated call with the same engine from subscribing
            // this handler twice.
            this.engine.EngineStateUpdated -= Engine_EngineStateUpdated;
            this.engine.EngineStateUpdated += Engine_EngineStateUpdated;
        }

        /// <summary>
        /// Plane events carry the plane key in EventValue; every reaction is marshalled to the UI
        /// thread because the handlers touch controls and the planes dictionary.
        /// </summary>
        private void Engine_EngineStateUpdated(object sender, EngineEventArgs e)
        {
            string senderKey = e.SenderKey;
            string senderType = e.SenderType;

            // Relies on LoadSource having set source before this source's events arrive; events
            // from other sources are ignored here.
            if (senderKey == this.source.Key && senderType == "SOURCE")
            {
                switch (e.EventType)
                {
                    case "SOURCE_PLANE_ADDED":
                        string addedPlaneKey = e.EventValue;
                        this.Dispatcher.Invoke(() => HandleRefreshPlane(addedPlaneKey));
                        break;                    
                    case "SOURCE_PLANE_REMOVED":
                        string removedPlaneKey = e.EventValue;
                        this.Dispatcher.Invoke(() => HandleRemovedPlane(removedPlaneKey));
                        break;
                    case "SOURCE_PLANE_UPDATED":
                        string updatedPlaneKey = e.EventValue;
                        this.Dispatcher.Invoke(() => HandleRefreshPlane(updatedPlaneKey));
                        break;
                    case "SOURCE_SERIES_LOADED":
                        this.Dispatcher.Invoke(() => HandleReloadSeries());
                        break;
                    case "SOURCE_SERIES_RUN_COMPLETED":
                        // The comparison is case-insensitive through ToLower; any other value
                        // leaves the running state unchanged.
                        if(e.EventValue.ToLower() == "success")
                        {
                            this.Dispatcher.Invoke(() => HandleSeriesRunCompleted());
                        }
                        break;
                    case "SOURCE_SERIES_RUN_STOPPED":
                        if (e.EventValue.ToLower() == "stopped")
                        {
                            this.Dispatcher.Invoke(() => HandleSeriesLoadStopped());
                        }
                        break;
                    default:
                        break;
                }
            }
            // An ENGINE_ERROR from any sender ends the run display like a stop, without raising
            // SourceChanged.
            if(senderType == "ENGINE" && e.EventType == "ENGINE_ERROR")
            {
                this.Dispatcher.Invoke(() => HandleSeriesLoadStopped());
            }
        }

        /// <summary>
        /// Reads the live JSON from the engine rather than settingsSeriesJson, so the returned
        /// settings include edits made since loading.
        /// </summary>
        private SourceSettings GetSourceSettings()
        {
            SourceSettings retval = new SourceSettings();
            string seriesJson = engine.GetSourceParameter(this.source.Key, SETTING_SERIES_JSON);
            retval.Values.Add(SETTING_SERIES_JSON, seriesJson);
            return retval;
        }

        private void SetSourceSettings(SourceSettings value)
        {
            // A settings object without the key leaves any previously stored JSON in place.
            if(value.Values.ContainsKey(SETTING_SERIES_JSON))
            {
                this.settingsSeriesJson = value.Values[SETTING_SERIES_JSON];
            }
        }

        private void HandleReloadSeries()
        {
            // LoadInitialPlanes adds only keys not yet in planes, so a reload after edits does not
            // duplicate panel entries.
            LoadInitialPlanes(this.source.Key);
            if(this.runSeriesOnSetup)
            {
                RunSeriesAsync();
                // Cleared after starting so later SOURCE_SERIES_LOADED events do not start another
                // run.
                this.runSeriesOnSetup = false;
            }
        }

        private void HandleSeriesRunCompleted()
        {
            SetIsRunning(false);
            this.progressTimer.Stop();
            ShowProgress(false); // If series is already loaded then the progress timer will not have been divered to the panel.
            // Only a successful completion notifies SourceChanged subscribers; stops and errors do
            // not.
            NotifySourceChange();
        }

        private void HandleSeriesLoadStopped()
        {
            SetIsRunning(false);
            this.progressTimer.Stop();
            ShowProgress(false); // If series is already loaded then the progress timer will not have been divered to the panel.
        }

        /// <summary>
        /// Serves both ADDED and UPDATED events: each fetches fresh state from the engine, and a
        /// key already held is refreshed in the panel while a new key is added to it.
        /// </summary>
        private void HandleRefreshPlane(string planeKey)
        {
            PlaneState updatedState;
            if (this.planes.ContainsKey(planeKey))
            {
                // Plane has been updated.
                updatedState = this.engine.GetSourcePlaneState(this.source.Key, planeKey);
                this.planes[planeKey] = updatedState;
                this.planeListPanel.RefreshPlanePanel(updatedState);
            }
            else
            {
                // Plane is new.
                updatedState = this.engine.GetSourcePlaneState(this.source.Key, planeKey);
                this.planes.Add(planeKey, updatedState);
                this.planes[planeKey] = updatedState;
                this.planeListPanel.AddPlane(updatedState);
            }
        }

        private void HandleRemovedPlane(string planeKey)
        {
            // Keys never added are skipped, so the panel is only asked to remove entries it holds.
            if (this.planes.ContainsKey(planeKey))
            {
                this.planes.Remove(planeKey);
                this.planeListPanel.HandleRemovedPlane(planeKey);
            }
        }

        /// <summary>
        /// Applies any pending settings JSON between suppress_events set to true and then false,
        /// then reads every current plane state back and adds those not yet known.
        /// </summary>
        public void LoadInitialPlanes(string sourceKey)
        {
            this.planeListPanel.SourceKey = sourceKey;
            if(!string.IsNullOrEmpty(this.settingsSeriesJson))
            {
                this.engine.SetSourceParameter(this.source.Key, "suppress_events", true);
                this.engine.SetSourceParameter(this.source.Key, SETTING_SERIES_JSON, this.settingsSeriesJson);
                this.engine.SetSourceParameter(this.source.Key, "suppress_events", false);
            }
            List<PlaneState> currentPlaneStates = this.engine.GetSourcePlaneState(sourceKey);
            foreach(PlaneState planeState in currentPlaneStates)
            {
                if (!this.planes.ContainsKey(planeState.Key))
                {
                    this.planes.Add(planeState.Key, planeState);
                    this.planeListPanel.AddPlane(planeState);
                }
            }
        }

        public void RaiseSourceChange(SourceEventState state)
        {
            // With no subscribers the event is simply not raised.
            if (SourceChanged != null)
            {
                SourceChanged(this, new SourceChangedEventArgs(state));
            }
        }

        public void LoadSource(generators.SeriesSource source)
        {
            this.source = source;

            // The key returned by CreateSource replaces the source's key; if it is null or empty,
            // nothing further is done.
            this.source.Key = engine.CreateSource(MeshSourceType.ProductSeries, this.source.Key);

            if (!string.IsNullOrEmpty(this.source.Key))
            {
                this.viewId = ogcScriptContext.ViewId;

                this.engine.SetSourceParameter(this.source.Key, "requires_path", common.Settings.AppPaths.Requires);
                this.engine.AddSourceToView(this.source.Key, viewId);



                // Without a file path the planes are read at once; with one, load_series is
                // started and the planes arrive through HandleReloadSeries.
                if (string.IsNullOrEmpty(source.SeriesPath))
                {
                    LoadInitialPlanes(this.source.Key);
                }
                else
                {
                    LoadSeriesFromFile(this.source.SeriesPath);
                }

                // The run for a template waits for the next SOURCE_SERIES_LOADED event, which
                // HandleReloadSeries handles.
                if (this.source.IsTemplate)
                {
                    runSeriesOnSetup = true;
                }
            }
        }

        private void OgcScriptContext_ExpandRequested(object sender, ExpandRequestedEventArgs e)
        {
            // Expanding gives the series item column zero width so the view fills the grid;
            // collapsing restores Auto width.
            if(e.GetExpanded())
            {
                this.colDefSeriesItems.Width = new GridLength(0);
            }
            else
            {
                this.colDefSeriesItems.Width = GridLength.Auto;
            }
        }

        private void RunSeriesAsync()
        {
            // Resets the panel text and start time, clears the panel flag and starts the timer
            // before marking the run and launching it on a worker thread; the end of the run is
            // learned from engine events, not from the task.
            SetRunningState();
            this.progressPanelStarted = false;
            this.progressTimer.Start();
            SetIsRunning(true);
            Task.Run(() => RunEngineSeries());
        }

        private void RunEngineSeries()
        {
            this.engine.RunSourceMethod(this.source.Key, "run_series");
        }

        private void LoadEngineSeries()
        {
            this.engine.RunSourceMethod(this.source.Key, "load_series");
        }

        private void SetRunningState()
        {
            this.panelProgress.HeaderText = "Loading Series";
            this.panelProgress.MessageText = "Loading series and rendering mesh...";
            this.panelProgress.RuntimeSeconds = 0;
            // Base for the elapsed seconds computed on each timer tick.
            this.startTime = DateTime.Now;
        }

        private void PromptAddPlane()
        {
            // Default plane length offered in the popup.
            this.tbPlaneLength.Text = "1";
            this.popupAddPlane.IsOpen = true;
        }

        private void btnAddPlane_Click(object sender, RoutedEventArgs e)
        {
            this.PromptAddPlane();
        }

        private void btnPopupStopSeries_Click(object sender, RoutedEventArgs e)
        {
            this.StopSeries();
            this.popupStopSeries.IsOpen = false;
        }

        private void btnPopupCancel_Click(object sender, RoutedEventArgs e)
        {
            this.popupStopSeries.IsOpen = false;
        }

        private void StopSeries()
        {
            // Only requests the stop; the buttons and timer reset when the engine reports
            // SOURCE_SERIES_RUN_STOPPED with "stopped" or an engine error.
            this.engine.RunSourceMethod(this.source.Key, "stop_series");
        }

        private void btnRunSeries_Click(object sender, RoutedEventArgs e)
        {
            // While running, the same button asks for confirmation to stop instead of starting
            // again.
            if (isRunning)
            {
                this.PromptStopScript();
            }
            else
            {
                this.RunSeriesAsync();
            }
        }

        private void PromptStopScript()
        {
            this.popupStopSeries.IsOpen = true;
        }

        private void SetIsRunning(bool value)
        {
            // Acts only on a change; while running, open and save are disabled so no file is
            // loaded or saved mid-run, and stopping closes the stop popup.
            if (value != this.isRunning)
            {
                this.isRunning = value;

                if (this.isRunning)
                {
                    this.btnRunSeries.Style = (Style)Application.Current.Resources["ButtonStyleActive"];
                    this.imageRunSeries.Source = this.stopImage;
                    this.btnOpenSeries.IsEnabled = false;
                    this.btnSaveSeries.IsEnabled = false;
                    this.btnOpenSeries.Style = (Style)Application.Current.Resources["ButtonStyleInactive"];
                    this.btnSaveSeries.Style = (Style)Application.Current.Resources["ButtonStyleInactive"];
                }
                else
                {
                    this.btnRunSeries.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
                    this.imageRunSeries.Source = this.runImage;
                    this.popupStopSeries.IsOpen = false;
                    this.btnOpenSeries.IsEnabled = true;
                    this.btnSaveSeries.IsEnabled = true;
                    this.btnOpenSeries.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
                    this.btnSaveSeries.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
                }
            }
        }

        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            // F5 only starts a run when idle; unlike the button it never offers to stop.
            if (e.Key == Key.F5 && !this.isRunning)
            {
                this.RunSeriesAsync();
            }
        }

        private void btnPopupAddPlane_Click(object sender, RoutedEventArgs e)
        {
            this.AddPlane();
        }

        private void btnPopupCancelPlane_Click(object sender, RoutedEventArgs e)
        {
            this.popupAddPlane.IsOpen = false;
        }

        private void AddPlane()
        {
            // The popup closes first, so even invalid input dismisses it.
            this.popupAddPlane.IsOpen = false;
            float length;
            // Parses with the current culture; on failure length stays 0, so "2.5" adds a plane of
            // length 2.5 while "abc", "0" or "-1" add nothing.
            float.TryParse(tbPlaneLength.Text, out length);
            if (length > 0)
            {
                this.engine.AddSourcePlane(this.source.Key, length);
            }
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the open popup adds the plane and is marked handled so it goes no further.
            if (e.Key == Key.Return && this.popupAddPlane.IsOpen)
            {
                e.Handled = true;
                this.AddPlane();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Star widths split the grid in proportion: with 1000 pixels in total, the columns
            // become 280* and 720*, so the editor keeps 28 percent on later resizes.
            double editorWidth = 280;            
            double totalWidth = this.colDefSeriesItems.ActualWidth + this.colDefView.ActualWidth;
            if (totalWidth > 0)
            {
                this.colDefSeriesItems.Width = new GridLength(editorWidth, GridUnitType.Star);
                this.colDefView.Width = new GridLength(totalWidth - editorWidth, GridUnitType.Star);
            }
            else
            {
                // When the columns have no width yet, the width comes from the parent TabControl,
                // which requires this control to sit directly in a TabItem inside a TabControl.
                var tabPanel = (TabControl)((TabItem)this.Parent).Parent;
                totalWidth = tabPanel.ActualWidth;
                
                this.colDefSeriesItems.Width = new GridLength(editorWidth, GridUnitType.Star);
                this.colDefView.Width = new GridLength(totalWidth - editorWidth, GridUnitType.Star);
            }

            if (this.engine != null && this.firstLoad)
            {
                // Reports the control's pixel size, truncated to integers, as the view's available
                // area.
                this.engine.SetViewAvailable(viewId, (int)(this.ActualWidth), (int)(this.ActualHeight));
                this.firstLoad = false;
            }
        }

        private void PromptSaveSeries()
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.DefaultExt = ".ejson";
            dlg.Filter = "Editor Series Files (*.ejson)|*.ejson";
            

            bool? dlgResult = dlg.ShowDialog();

            // The engine writes the file; this only passes the chosen path as save_path and calls
            // save_series.
            if (dlgResult == true && dlg.FileName.Length > 0)
            {
                string filename = dlg.FileName;
                if (!string.IsNullOrEmpty(filename))
                {
                    this.engine.SetSourceParameter(this.source.Key, "save_path", filename);
                    this.engine.RunSourceMethod(this.source.Key, "save_series");
                }
            }
        }

        private void btnSaveSeries_Click(object sender, RoutedEventArgs e)
        {
            this.PromptSaveSeries();
        }

        private void btnOpenSeries_Click(object sender, RoutedEventArgs e)
        {
            this.PromptOpenSeries();
        }

        private void PromptOpenSeries()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".ejson";
            dlg.Filter = "Editor Serie Files (*.ejson)|*.ejson";

            bool? dlgResult = dlg.ShowDialog();

            // A cancelled dialog leaves the current series untouched.
            if (dlgResult == true)
            {
                this.LoadSeriesFromFile(dlg.FileName);
            }
        }

        private void LoadSeriesFromFile(string seriesPath)
        {
            // Set from the path before the empty check, so an empty path still clears the stored
            // file name.
            this.seriesFileName = Path.GetFileName(seriesPath);

            if (!string.IsNullOrEmpty(seriesPath))
            {
                // Clearing the pending JSON keeps HandleReloadSeries from replacing the file's
                // content with stored settings.
                this.settingsSeriesJson = null;
                this.planeListPanel.SourceKey = this.source.Key;
                this.engine.SetSourceParameter(this.source.Key, "load_path", seriesPath);
                this.LoadEngineSeries();
            }
        }

        /// <summary>
        /// Sends subscribers a snapshot of the source's name, key, thumbnail and working paths.
        /// </summary>
        private void NotifySourceChange()
        {
            SourceEventState state = new SourceEventState();
            state.Name = this.source.Name;
            state.SourceKey = this.source.Key;
            state.ThumbnailPath = this.source.ThumbnailPath;
            state.WorkingPath = this.source.WorkingPath;
            this.RaiseSourceChange(state);
        }
        
    }
}
