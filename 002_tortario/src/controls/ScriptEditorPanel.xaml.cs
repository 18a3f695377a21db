/*
 * Edits the script of one engine script source and runs it, with the resulting mesh shown in the
 * embedded view beside the editor. LoadSource registers the source with the engine and attaches it
 * to the view, and the first Loaded event then makes the view available and may start a run. A run
 * copies the editor text into the engine and starts the engine's run method on a pool thread,
 * while a one-second timer drives the progress overlay. Engine events are passed through the
 * dispatcher to reset the buttons, highlight error lines and raise SourceChanged after a
 * successful run.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit.Rendering;
using hosted_controls;
using tortario.common;
using tortario.windows;

namespace tortario.controls
{
    /// <summary>
    /// The script tab: a script editor with find and replace beside the view the script's mesh is shown in.
    /// </summary>
    public partial class ScriptEditorPanel : UserControl, ISourcePanelEvents
    {
        /// <summary>
        /// Used both as the SourceSettings key and as the engine parameter holding the script.
        /// </summary>
        private const string SETTING_SCRIPT_TEXT = "script_text";
        /// <summary>
        /// The save dialog also uses this filter, together with the ".elua" default extension.
        /// </summary>
        private const string SCRIPT_FILTER = ".elua Files|*.elua";

        /// <summary>
        /// Copied from the embedded view in LoadSource; it stays 0 if the engine gave no source
        /// key.
        /// </summary>
        private int viewId;
        /// <summary>
        /// Changed only through SetIsRunning, so the button styles and images always follow it.
        /// </summary>
        private bool isRunning;
        private bool isProgressVisible;
        /// <summary>
        /// Cleared by the first Loaded that finds an engine, so the view is made available only
        /// once.
        /// </summary>
        private bool firstLoad;
        /// <summary>
        /// Reset at each run start, so the first timer tick of every run shows the overlay again.
        /// </summary>
        private bool progressPanelStarted;
        /// <summary>
        /// Set from IsTemplate in LoadSource and cleared when that run is started.
        /// </summary>
        private bool runScriptOnSetup;
        /// <summary>
        /// Runtime shown in the overlay is measured from here.
        /// </summary>
        private DateTime startTime;
        private BitmapImage runImage;
        private BitmapImage stopImage;
        private generators.ScriptSource source;
        private EngineWrapper engine;
        private Timer progressTimer;
        private LineHighlightRenderer lineHighlightRenderer;
        private ScriptSettingsEditorPanel settingsPanel;

        public int ViewId
        {
            get { return viewId; }
        }

        public SourceSettings SourceSettings
        {
            get { return GetSourceSettings(); }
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

        public ScriptEditorPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        /// <summary>
        /// The timer is only created here; RunScriptAsync starts it and HandleScriptRunStopped
        /// stops it. The settings panel is made once and reused by every settings dialog.
        /// </summary>
        private void LoadDefaults()
        {
            this.firstLoad = true;
            this.progressTimer = new Timer(1000.0);
            this.progressTimer.Elapsed += progressTimer_Elapsed;

            // Icons are loaded from the "images" folder under the program's base directory.
            string imagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images");
            this.runImage = new BitmapImage(new Uri(Path.Combine(imagePath, "ic_play_arrow_white_24dp.png")));
            this.stopImage = new BitmapImage(new Uri(Path.Combine(imagePath, "ic_stop_white_24dp.png")));

            this.editor.FontSize = Settings.UserSettings.ScriptFontSize;
            this.lineHighlightRenderer = new LineHighlightRenderer();
            this.editor.TextArea.TextView.BackgroundRenderers.Add(this.lineHighlightRenderer);
            this.findReplacePanel.CloseClicked += findReplacePanel_CloseClicked;
            this.settingsPanel = new ScriptSettingsEditorPanel();

            this.panelProgress.Visibility = Visibility.Collapsed;
            this.ogcScriptContext.ExpandRequested += OgcScriptContext_ExpandRequested;
        }

        /// <summary>
        /// The handler is removed before it is added, so setting the same engine twice still leaves
        /// one subscription.
        /// </summary>
        public void SetEngine(EngineWrapper engine)
        {
            this.engine = engine;
            this.ogcScriptContext.Engine = engine;
            this.engine.EngineStateUpdated -= Engine_EngineStateUpdated;
            this.engine.EngineStateUpdated += Engine_EngineStateUpdated;
        }

        /// <summary>
        /// Engine must already be set. CreateSource may return a different key, which replaces the
        /// source's key. A template script runs once the view is available (UserControl_Loaded).
        /// </summary>
        public void LoadSource(generators.ScriptSource source)
        {
            this.source = source;

            // If the engine returns an empty key, none of the steps below run: the view is not
            // attached and the editor keeps its text.
            this.source.Key = engine.CreateSource(MeshSourceType.Script, this.source.Key);

            if (!string.IsNullOrEmpty(this.source.Key))
            {
                this.viewId = ogcScriptContext.ViewId;
                this.source.WorkingPath = engine.GetSourceWorkingPath(this.source.Key);
                // Tells the script source where to find the files it may require.
                this.engine.SetSourceParameter(this.source.Key, "requires_path", Settings.AppPaths.Requires);
                this.engine.AddSourceToView(this.source.Key, viewId);

                this.editor.Text = this.source.ScriptText;
                this.runScriptOnSetup = this.source.IsTemplate;
            }
        }

        /// <summary>
        /// With no subscribers nothing happens.
        /// </summary>
        public void RaiseSourceChange(SourceEventState state)
        {
            if (SourceChanged != null)
            {
                SourceChanged(this, new SourceChangedEventArgs(state));
            }
        }

        /// <summary>
        /// Only the script text is saved; engine parameters such as log output are not part of the
        /// settings.
        /// </summary>
        private SourceSettings GetSourceSettings()
        {
            SourceSettings retval = new SourceSettings();
            retval.Values.Add(SETTING_SCRIPT_TEXT, this.editor.Text);
            return retval;
        }

        /// <summary>
        /// A settings set without the script key leaves the editor text unchanged.
        /// </summary>
        private void SetSourceSettings(SourceSettings value)
        {
            if (value.Values.ContainsKey(SETTING_SCRIPT_TEXT))
            {
                this.editor.Text = value.Values[SETTING_SCRIPT_TEXT];
            }
        }

        /// <summary>
        /// Source events count only when their key is this panel's source. All UI work is
        /// dispatched through Dispatcher.Invoke.
        /// </summary>
        private void Engine_EngineStateUpdated(object sender, EngineEventArgs e)
        {
            if (e.SenderKey == this.source.Key && e.SenderType == "SOURCE")
            {
                switch (e.EventType)
                {
                    case "SOURCE_SCRIPT_RUN_COMPLETED":
                        // The value is compared lower-cased, so "Success" and "SUCCESS" both
                        // count; any other value leaves the panel in its running state.
                        if (e.EventValue.ToLower() == "success")
                        {
                            this.Dispatcher.Invoke(() => HandleScriptRunCompleted());
                        }
                        break;
                    case "SOURCE_SCRIPT_RUN_STOPPED":
                        if (e.EventValue.ToLower() == "stopped")
                        {
                            this.Dispatcher.Invoke(() => HandleScriptRunStopped());
                        }
                        break;
                    case "SOURCE_ENGINE_ERROR":
                    case "SOURCE_ERROR_MESSAGE":
                        string message = e.EventValue;
                        // The message is copied to a local before the lambda is queued.
                        this.Dispatcher.Invoke(() => ShowErrorLine(message));
                        break;
                    default:
                        break;
                }
            }
            // Engine-wide errors are not filtered by key: they end the run state and try to
            // highlight a line in any panel that gets them.
            if (e.SenderType == "ENGINE" && e.EventType == "ENGINE_ERROR")
            {
                string engineMessage = e.EventValue;
                this.Dispatcher.Invoke(() =>
                {
                    HandleScriptRunStopped();
                    ShowErrorLine(engineMessage);
                });
            }
        }

        /// <summary>
        /// The source change is announced only after a successful run, never after a stop or an
        /// error.
        /// </summary>
        private void HandleScriptRunCompleted()
        {
            HandleScriptRunStopped();
            NotifySourceChange();
        }

        private void HandleScriptRunStopped()
        {
            SetIsRunning(false);
            this.progressTimer.Stop();
            ShowProgress(false);
        }

        /// <summary>
        /// Lua reports errors as "chunk:line: message"; the line number is highlighted in the editor.
        /// </summary>
        private void ShowErrorLine(string message)
        {
            // The first number between two colons is taken, so "[string \"main\"]:12: bad
            // argument" marks 12. Messages without that pattern highlight nothing; highlights add
            // up until the next run clears them.
            Match match = Regex.Match(message, @":(\d+):");
            int lineNumber;
            if (match.Success && int.TryParse(match.Groups[1].Value, out lineNumber))
            {
                this.lineHighlightRenderer.ErrorLineIndices.Add(lineNumber);
                // Redraws the background layer so the new highlight appears without waiting for
                // other changes.
                this.editor.TextArea.TextView.InvalidateLayer(KnownLayer.Background);
            }
        }

        /// <summary>
        /// Works only on a real change, so repeated calls do not toggle the view's host panel
        /// again.
        /// </summary>
        private void ShowProgress(bool visible)
        {
            if (visible != this.isProgressVisible)
            {
                this.isProgressVisible = visible;
                this.panelProgress.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                // The embedded view's host panel is shown or hidden together with the overlay.
                this.ogcScriptContext.ShowHostPanel(visible);
            }
        }

        /// <summary>
        /// Elapsed comes on a pool thread. The first tick of a run shows the overlay, later ticks show the
        /// runtime and the engine's progress message.
        /// </summary>
        private void progressTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A run shorter than one tick is stopped before this, so it never shows the overlay.
            if (isRunning && !this.progressPanelStarted)
            {
                this.progressPanelStarted = true;
                this.Dispatcher.Invoke(() => ShowProgress(true));
            }
            else if (progressPanelStarted && !this.Dispatcher.HasShutdownStarted)
            {
                // Whole seconds, truncated: a tick 3.7 s after the start shows 3.
                int runtimeSeconds = (int)(DateTime.Now - this.startTime).TotalSeconds;
                // Read on the timer thread, before the dispatch; an empty message leaves the
                // previous text in place.
                string progressMessage = this.engine.GetSourceParameter(this.source.Key, "load_progress_message");
                this.Dispatcher.Invoke(() =>
                {
                    this.panelProgress.RuntimeSeconds = runtimeSeconds;
                    if (!string.IsNullOrEmpty(progressMessage))
                    {
                        this.panelProgress.MessageText = progressMessage;
                    }
                });
            }
        }

        /// <summary>
        /// The script text goes to the engine before the run starts on the thread pool; the end of the
        /// run comes back only through engine events.
        /// </summary>
        private void RunScriptAsync()
        {
            // A second F5 or call during a run does nothing.
            if (this.isRunning)
            {
                return;
            }
            this.panelProgress.HeaderText = "Running Script";
            this.panelProgress.MessageText = "Running script and rendering mesh...";
            this.panelProgress.RuntimeSeconds = 0;
            this.startTime = DateTime.Now;
            // Highlights from the last run are cleared before the new one starts.
            this.lineHighlightRenderer.ErrorLineIndices.Clear();
            this.editor.TextArea.TextView.InvalidateLayer(KnownLayer.Background);

            // The engine gets the text at run start, so edits made while running do not reach that
            // run.
            this.engine.SetSourceParameter(this.source.Key, SETTING_SCRIPT_TEXT, this.editor.Text);
            this.progressPanelStarted = false;
            this.progressTimer.Start();
            SetIsRunning(true);
            // The key is copied to a local so the pool thread uses the key as it was at start.
            string key = this.source.Key;
            Task.Run(() => this.engine.RunSourceMethod(key, "run_script"));
        }

        private void StopScript()
        {
            // Only asks the engine to stop; the buttons reset when the engine sends
            // SOURCE_SCRIPT_RUN_STOPPED with "stopped".
            this.engine.RunSourceMethod(this.source.Key, "stop_script");
        }

        private void SetIsRunning(bool value)
        {
            // Skipped when unchanged, so styles and images are only reset on a real change.
            if (value != this.isRunning)
            {
                this.isRunning = value;
                // Open and save are disabled during a run, so the file buttons take the inactive
                // style.
                string fileButtonStyle = value ? "ButtonStyleInactive" : "ButtonStyleStandard";
                this.btnRunScript.Style = (Style)Application.Current.Resources[value ? "ButtonStyleActive" : "ButtonStyleStandard"];
                this.imageRunScript.Source = value ? this.stopImage : this.runImage;
                this.btnOpenScript.IsEnabled = !value;
                this.btnSaveScript.IsEnabled = !value;
                this.btnOpenScript.Style = (Style)Application.Current.Resources[fileButtonStyle];
                this.btnSaveScript.Style = (Style)Application.Current.Resources[fileButtonStyle];
                if (!value)
                {
                    // A stop confirmation still open when the run ends is closed.
                    this.popupStopScript.IsOpen = false;
                }
            }
        }

        private void btnRunScript_Click(object sender, RoutedEventArgs e)
        {
            // During a run the button asks for confirmation in a popup rather than stopping at
            // once.
            if (isRunning)
            {
                this.popupStopScript.IsOpen = true;
            }
            else
            {
                this.RunScriptAsync();
            }
        }

        private void btnPopupStopScript_Click(object sender, RoutedEventArgs e)
        {
            this.StopScript();
            this.popupStopScript.IsOpen = false;
        }

        private void btnPopupCancel_Click(object sender, RoutedEventArgs e)
        {
            this.popupStopScript.IsOpen = false;
        }

        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                this.RunScriptAsync();
            }
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must equal Control alone, so Ctrl+Shift+F does not open the panel. Handled
            // stops the editor from also getting the key.
            if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == Key.F || e.Key == Key.H))
            {
                e.Handled = true;
                ShowFindReplace(e.Key == Key.H);
            }
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            ShowFindReplace(false);
        }

        private void btnReplace_Click(object sender, RoutedEventArgs e)
        {
            ShowFindReplace(true);
        }

        /// <summary>
        /// The editor is handed over each time the hidden panel is shown: it adds the highlight renderer
        /// that closing the panel removes, so there is one while the panel is open.
        /// </summary>
        private void ShowFindReplace(bool replaceMode)
        {
            if (this.findReplacePanel.Visibility != Visibility.Visible)
            {
                this.findReplacePanel.Editor = this.editor;
                this.findReplacePanel.Visibility = Visibility.Visible;
            }
            this.findReplacePanel.ReplaceMode = replaceMode;
            // Show is queued at Loaded priority, so it runs after the newly visible panel has been
            // laid out.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(this.findReplacePanel.Show));
        }

        private void findReplacePanel_CloseClicked(object sender, EventArgs e)
        {
            this.findReplacePanel.Visibility = Visibility.Collapsed;
            // Redraws the editor background so search highlights vanish along with the panel.
            this.editor.TextArea.TextView.InvalidateLayer(KnownLayer.Background);
        }

        private void btnOpenScript_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = SCRIPT_FILTER;
            dlg.Title = "Load Script";
            if (dlg.ShowDialog() == true)
            {
                // Only the editor changes; the engine gets the new text at the next run.
                this.editor.Text = File.ReadAllText(dlg.FileName);
            }
        }

        private void btnSaveScript_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.DefaultExt = ".elua";
            dlg.Filter = SCRIPT_FILTER;
            if (dlg.ShowDialog() == true && !string.IsNullOrEmpty(dlg.FileName))
            {
                File.WriteAllText(dlg.FileName, this.editor.Text);
            }
        }

        /// <summary>
        /// The settings panel is kept, so it shows the last choice when opened again.
        /// </summary>
        private void btnScriptSettings_Click(object sender, RoutedEventArgs e)
        {
            EditorPanelHostWindow window = new EditorPanelHostWindow();
            window.Owner = Window.GetWindow(this);
            window.ActionButtonText = "Update Settings";
            window.ActivateOperationMode();
            window.Panel = this.settingsPanel;
            bool? dialogResult = window.ShowDialog();
            // The panel is detached from the window so it can be hosted by the next dialog.
            window.ClearPanel();
            if (dialogResult == true)
            {
                // log_output is sent only when the dialog is confirmed; a cancel leaves the engine
                // value as it was.
                this.engine.SetSourceParameter(this.source.Key, "log_output", this.settingsPanel.LogOutput);
            }
        }

        private void OgcScriptContext_ExpandRequested(object sender, ExpandRequestedEventArgs e)
        {
            // When the view is expanded the editor column shrinks to zero; otherwise it gets its
            // star share back.
            this.colDefEditor.Width = e.GetExpanded() ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
        }

        /// <summary>
        /// Loaded can fire more than once; the view is announced to the engine once, and a template
        /// script runs then.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A Loaded before an engine is set does nothing and leaves firstLoad set, so a later
            // Loaded still announces the view.
            if (this.engine != null && this.firstLoad)
            {
                // Sizes are truncated to whole pixels, e.g. 812.6 becomes 812.
                this.engine.SetViewAvailable(viewId, (int)(this.ActualWidth), (int)(this.ActualHeight));
                this.firstLoad = false;
                if (this.runScriptOnSetup)
                {
                    this.runScriptOnSetup = false;
                    RunScriptAsync();
                }
            }
        }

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
