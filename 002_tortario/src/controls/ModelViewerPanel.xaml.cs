/*
 * Lets the user choose a 3D model file through a file dialog, drag-and-drop or a library entry,
 * hands its path to an engine source and runs the engine's load method on a background task. The
 * engine reports the outcome through state events raised off the UI thread; these are marshalled
 * to the dispatcher to reset the load button, stop the progress timer and hide the progress panel,
 * and a successful load raises SourceChanged. Two one-second timers run beside this: one reveals
 * and updates the progress panel, and the other polls the file's write time while watching is on
 * and reloads when it changes. SetEngine and then LoadSource must run before any load, because
 * loading, stopping and progress polling all use the engine and the source key.
 */
using hosted_controls;
using tortario.generators;
using Microsoft.Win32;
using NLog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace tortario.controls
{
    /// <summary>
    /// Interaction logic for ModelViewerPanel.xaml
    /// </summary>
    public partial class ModelViewerPanel : UserControl, ISourcePanelEvents
    {
        /// <summary>
        /// Height restored to the settings row when the script context is collapsed again;
        /// expanding sets it to 0.
        /// </summary>
        private const int MODEL_SETTINGS_HEIGHT = 40;
        /// <summary>
        /// The same key names the model path in SourceSettings and the engine source parameter that
        /// load_model reads.
        /// </summary>
        private const string SETTING_MODEL_PATH = "model_path";

        private bool isWatchActive;
        /// <summary>
        /// Guards LoadModelAsync against overlapping loads; it changes only through SetIsLoading so
        /// the button style and image stay in step with it.
        /// </summary>
        private bool isLoading;
        private bool isProgressVisible;
        /// <summary>
        /// Makes UserControl_Loaded report the view size to the engine only once.
        /// </summary>
        private bool firstLoad;
        /// <summary>
        /// Set on the first progress tick of a load and reset by LoadModelAsync, so the panel is
        /// revealed once per load.
        /// </summary>
        private bool progressPanelStarted;

        private int viewId;
        private string modelPath;
        private string modelName;
        private DateTime startTime;
        /// <summary>
        /// Last write time seen by the watcher; it starts as default(DateTime), so the first poll
        /// after watching starts normally finds a difference and reloads.
        /// </summary>
        private DateTime fileWatchTime;

        private BitmapImage loadImage;
        private BitmapImage stopImage;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so both handlers reach UI
        /// elements only through the Dispatcher.
        /// </summary>
        private System.Timers.Timer progressTimer;
        private System.Timers.Timer fileTimer;

        private tortario.generators.ModelSource source;
        private EngineWrapper engine;

        /// <summary>
        /// Lowercase entries, matched against the lowercased extension of a dropped file.
        /// </summary>
        private HashSet<string> supportedExtensions;

        public event SourceChangedHandler SourceChanged;

        public int ViewId
        {
            get { return viewId; }
        }

        #region Source/View Settings

        /// <summary>
        /// Only the model path round-trips through these settings.
        /// </summary>
        public SourceSettings SourceSettings
        {
            get { return GetSourceSettings(); }
            set { SetSourceSettings(value); }
        }

        public ViewSettings ViewSettings
        {
            get { return ogcScriptContext.ViewSettings; }
            set { ogcScriptContext.ViewSettings = value; }
        }

        #endregion

        public EngineWrapper Engine
        {
            get { return engine; }
            set { SetEngine(value); }
        }

        public ModelViewerPanel()
        {
            InitializeComponent();

            LoadDefaults();
        }

        private void LoadDefaults()
        {
            ogcScriptContext.ExpandRequested += OgcScriptContext_ExpandRequested;

            // Both timers are created stopped: the progress timer starts in LoadModelAsync and the
            // file timer in SetWatchFile.
            progressTimer = new System.Timers.Timer(1000);
            progressTimer.Elapsed += progressTimer_Elapsed;

            fileTimer = new System.Timers.Timer(1000);
            fileTimer.Elapsed += fileTimer_Elapsed;

            isWatchActive = false;
            firstLoad = true;

            // Load images:
            string images_dir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images");
            string load_image_path = System.IO.Path.Combine(images_dir, "ic_vertical_align_top_white_24dp.png");
            string stop_image_path = System.IO.Path.Combine(images_dir, "ic_stop_white_24dp.png");

            // Absolute file URIs, so these images must sit in an images folder beside the
            // executable.
            loadImage = new BitmapImage(new Uri(load_image_path));
            stopImage = new BitmapImage(new Uri(stop_image_path));

            panelProgress.Visibility = Visibility.Hidden;

            supportedExtensions = new HashSet<string>();
            supportedExtensions.Add(".obj");
            supportedExtensions.Add(".ply");
            supportedExtensions.Add(".stl");
        }

        private void fileTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Invoke is skipped once dispatcher shutdown has begun; otherwise it blocks this timer
            // thread until the refresh finishes on the UI thread.
            if (!this.Dispatcher.HasShutdownStarted)
            {
                this.Dispatcher.Invoke(() => 
                {
                    RefreshLoadedModel();
                });
            }
        }

        private void RefreshLoadedModel()
        {
            if (!string.IsNullOrEmpty(modelPath))
            {
                DateTime writeTime = System.IO.File.GetLastWriteTime(modelPath);
                // Any difference triggers a reload, including an older time. fileWatchTime is
                // updated before the call, so a change seen while a load is already running is not
                // retried on later ticks.
                if (writeTime != fileWatchTime)
                {
                    // Reload the scene        
                    fileWatchTime = writeTime;
                    LoadModelAsync();
                }
            }
        }

        private void OgcScriptContext_ExpandRequested(object sender, ExpandRequestedEventArgs e)
        {
            // Expanding the script context hides the model settings row by giving it zero height.
            if (e.GetExpanded())
            {
                gridModelSettings.Height = 0;
            }
            else
            {
                gridModelSettings.Height = MODEL_SETTINGS_HEIGHT;
            }
        }

        #region Setup Stuff

        /// <summary>
        /// Also hands the engine to the script context, which supplies the view this source is
        /// added to.
        /// </summary>
        public void SetEngine(EngineWrapper engine)
        {
            this.engine = engine;
            ogcScriptContext.Engine = engine;

            // Attach to state updated events:
            this.engine.EngineStateUpdated -= engine_EngineStateUpdated;
            this.engine.EngineStateUpdated += engine_EngineStateUpdated;
        }

        private void SetWatchFile(bool watchFile)
        {
            isWatchActive = watchFile;
            if (isWatchActive)
            {
                btnWatchModel.Style = (Style)Application.Current.Resources["ButtonStyleActive"];
                // Polling runs until watching is toggled off; each tick reloads only when the
                // write time changed.
                this.fileTimer.Start();
            }
            else
            {
                btnWatchModel.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
                this.fileTimer.Stop();
            }
        }

        public void LoadSource(ModelSource source)
        {
            this.source = source;

            // The existing key, possibly empty, is passed in and the returned key replaces it; an
            // empty result leaves the panel without a source view and no load is started.
            this.source.Key = engine.CreateSource(MeshSourceType.Model, this.source.Key);
            if (!string.IsNullOrEmpty(this.source.Key))
            {
                // Default Properties:
                viewId = this.ogcScriptContext.ViewId;
                this.source.WorkingPath = engine.GetSourceWorkingPath(this.source.Key);

                // Add to the primary view of the source:
                engine.AddSourceToView(this.source.Key, viewId);

                // Default file name:
                if (!string.IsNullOrEmpty(this.source.ModelPath))
                {
                    if (this.source.IsInLibrary)
                    {
                        // The "library:" prefix is what LoadModel later checks to reload from the
                        // source instead of opening a file dialog.
                        textboxModelPath.Text = "library:" + this.source.Name;
                    }
                    else
                    {
                        textboxModelPath.Text = this.source.ModelPath;
                    }
                    
                    modelPath = this.source.ModelPath;
                    modelName = this.source.Name;

                    this.LoadModelAsync();
                }
            }
        }

        #endregion

        #region Settings Methods

        private SourceSettings GetSourceSettings()
        {
            SourceSettings settings = new SourceSettings();
            // A null modelPath is stored as a null value.
            settings.Values.Add(SETTING_MODEL_PATH, modelPath);

            return settings;
        }

        private void SetSourceSettings(SourceSettings value)
        {
            if (value.Values.ContainsKey(SETTING_MODEL_PATH))
            {
                // Only updates fields and the text box, without loading; e.g. "C:\models\part.stl"
                // gives modelName "part.stl".
                modelPath = value.Values[SETTING_MODEL_PATH];
                modelName = System.IO.Path.GetFileName(modelPath);
                textboxModelPath.Text = modelPath;
            }
        }
        #endregion

        #region Load Model Stuff

        private void SetIsLoading(bool value)
        {
            // Acts only on a real change, so repeated calls leave the button as it is.
            if(value != isLoading)
            {
                isLoading = value;
                if(isLoading)
                {
                    btnLoadModel.Style = (Style)Application.Current.Resources["ButtonStyleActive"];
                    imageLoadModel.Source = stopImage;
                }
                else
                {
                    btnLoadModel.Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
                    imageLoadModel.Source = loadImage;
                    // Closes a pending stop prompt once the load has ended.
                    popupStopLoad.IsOpen = false;
                }
            }
        }

        private void btnPopupCancel_Click(object sender, RoutedEventArgs e)
        {
            popupStopLoad.IsOpen = false;
        }

        private void btnPopupStopScript_Click(object sender, RoutedEventArgs e)
        {
            StopLoadModel();
            popupStopLoad.IsOpen = false;
        }

        private void StopLoadModel()
        {
            // Completion comes back through the SOURCE_MODEL_LOAD_STOPPED event, not from this
            // call.
            engine.RunSourceMethod(source.Key, "stop_load_model");
        }

        /// <summary>
        /// This method is invoked whenever the engine changes state...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void engine_EngineStateUpdated(object sender, EngineEventArgs e)
        {
            string key = e.SenderKey;
            string type = e.SenderType;

            // Reads source.Key, so it relies on LoadSource having run before the engine raises
            // events. Values are lowercased, so "Success" and "SUCCESS" both match.
            if(key == source.Key && type == "SOURCE")
            {
                if(e.EventType == "SOURCE_MODEL_LOADED")
                {
                    if(e.EventValue.ToLower() == "success")
                    {
                        this.Dispatcher.Invoke(() => HandleModelLoaded());
                    }
                }

                if(e.EventType == "SOURCE_MODEL_LOAD_STOPPED")
                {
                    if(e.EventValue.ToLower() == "stopped")
                    {
                        this.Dispatcher.Invoke(() => HandleModelLoadStopped());
                    }
                }
            }

            // An engine error resets this panel whichever source caused it.
            if(type == "ENGINE" && e.EventType == "ENGINE_ERROR")
            {
                this.Dispatcher.Invoke(() => HandleModelLoadStopped());
            }
        }

        #region Load Model State Updaters

        private void HandleModelLoaded()
        {
            SetIsLoading(false);
            this.progressTimer.Stop();
            ShowProgress(false);
            // Raised only on success; a stopped load or an engine error leaves listeners
            // untouched.
            NotifySourceChange();
        }

        private void HandleModelLoadStopped()
        {
            SetIsLoading(false);
            this.progressTimer.Stop();
            ShowProgress(false);
        }

        #endregion

        private void progressTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Reveal Progress
            if(isLoading && !progressPanelStarted)
            {
                progressPanelStarted = true;
                this.Dispatcher.Invoke(() => ShowProgress(true));
            }
            else
            {
                if(progressPanelStarted && !this.Dispatcher.HasShutdownStarted)
                {
                    // E.g. a start at 10:00:00 and a tick at 10:00:03.7 give 3 seconds.
                    TimeSpan ts = DateTime.Now - startTime;
                    int runtimeSeconds = (int)ts.TotalSeconds;

                    // Detach from the view elements... Use invokes for that:
                    string progressMessage = engine.GetSourceParameter(source.Key, "load_progress_message");
                    this.Dispatcher.Invoke(() =>
                    {
                        panelProgress.RuntimeSeconds = runtimeSeconds;
                        // An empty message keeps the previous text, initially the one from
                        // SetLoadingState.
                        if (!string.IsNullOrEmpty(progressMessage))
                        {
                            panelProgress.MessageText = progressMessage;
                        }
                    });
                }
            }
        }

        private void LoadModelAsync()
        {
            if (!this.isLoading)
            {
                // Runs even when modelPath is empty, resetting the panel text and start time
                // without starting a load.
                SetLoadingState();

                if (!string.IsNullOrEmpty(modelPath))
                {
                    progressPanelStarted = false;

                    progressTimer.Start();

                    // Set before load_model runs so the engine loads the new path.
                    engine.SetSourceParameter(source.Key, SETTING_MODEL_PATH, modelPath);

                    // Set before the task starts so a second call in the meantime is rejected by
                    // the isLoading check. The task is not awaited; completion arrives only
                    // through engine events.
                    SetIsLoading(true);
                    Task.Run(()=>
                    {
                        LoadEngineModel();
                    });
                }
            }
        }

        private void SetLoadingState()
        {
            panelProgress.HeaderText = "Loading Model";
            panelProgress.MessageText = "Loading model [" + modelPath + "] and rendering mesh...";
            panelProgress.RuntimeSeconds = 0;
            // The start time that progress ticks subtract from.
            this.startTime = DateTime.Now;
        }


        private void ShowProgress(bool visible)
        {
            if(visible != isProgressVisible)
            {
                isProgressVisible = visible;
                if (isProgressVisible)
                {
                    panelProgress.Visibility = Visibility.Visible;

                    // The panel is shown before the host panel and hidden after it.
                    ogcScriptContext.ShowHostPanel(true);
                }
                else
                {
                    ogcScriptContext.ShowHostPanel(false);
                    panelProgress.Visibility = Visibility.Hidden;
                }
            }
        }

        private void PromptLoadModel()
        {
            OpenFileDialog dialog = new OpenFileDialog();

            dialog.DefaultExt = ".stl";
            dialog.Filter = "Model Files (*.obj;*.ply;*.stl)|*.obj;*.ply;*.stl";

            // Display OpenFileDialog by calling ShowDialog method
            Nullable<bool> result = dialog.ShowDialog();

            // Get the selected file name and display in a TextBox
            if (result == true)
            {
                modelPath = dialog.FileName;
                modelName = System.IO.Path.GetFileName(modelPath);
                textboxModelPath.Text = modelPath;

                if (!string.IsNullOrEmpty(modelPath))
                {
                    LoadModelAsync();
                }
            }
        }

        private void NotifySourceChange()
        {
            SourceEventState state = new SourceEventState();
            // Either the library source name or the chosen file name, depending on how the path
            // was set.
            state.Name = modelName;
            state.SourceKey = source.Key;
            state.ThumbnailPath = source.ThumbnailPath;
            state.WorkingPath = source.WorkingPath;

            RaiseSourceChange(state);
        }

        private void LoadEngineModel()
        {
            engine.RunSourceMethod(source.Key, "load_model");
        }

        private void btnLoadModel_Click(object sender, RoutedEventArgs e)
        {
            LoadModel();
        }

        private void LoadModel()
        {
            // While loading, the button asks to stop through a popup; otherwise a library entry
            // reloads from the source and any other path opens the file dialog.
            if(isLoading)
            {
                PromptStopLoadModel();
            }
            else
            {
                // A library entry reloads without prompting, using the source's own path and name
                // rather than the text box.
                if(textboxModelPath.Text.StartsWith("library:"))
                {
                    modelPath = source.ModelPath;
                    modelName = source.Name;
                    LoadModelAsync();
                }
                else
                {
                    PromptLoadModel();
                }

            }
        }

        private void PromptStopLoadModel()
        {
            popupStopLoad.IsOpen = true;
        }

        public void RaiseSourceChange(SourceEventState state)
        {
            this.SourceChanged?.Invoke(this, new SourceChangedEventArgs(state));
        }

        private void btnPopupStopLoad_Click(object sender, RoutedEventArgs e)
        {
            StopLoadModel();
            popupStopLoad.IsOpen = false;
        }
        #endregion

        #region Drag and Drop Model

        private void gridViewer_Drop(object sender, DragEventArgs e)
        {
            HandleModelDrop(e);
        }


        private void HandleModelDrop(DragEventArgs e)
        {
            // Only the first dropped file is considered; one with an unsupported extension is
            // ignored without feedback.
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);
                if (files.Length > 0)
                {
                    string filePath = files[0];
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        // Lowercasing first lets ".STL" match ".stl".
                        string extension = System.IO.Path.GetExtension(filePath.ToLower());
                        if (supportedExtensions.Contains(extension))
                        {
                            modelPath = filePath;
                            modelName = System.IO.Path.GetFileName(modelPath);
                            textboxModelPath.Text = modelPath;
                            LoadModelAsync();
                        }
                    }
                }
            }
        }

        #endregion
        
        private void btnWatchModel_Click(object sender, RoutedEventArgs e)
        {
            SetWatchFile(!this.isWatchActive);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF can raise Loaded more than once; firstLoad limits the report to the first time
            // an engine is present, using whatever viewId holds then, which LoadSource sets from
            // the script context.
            if(this.engine != null && this.firstLoad)
            {
                this.engine.SetViewAvailable(this.viewId, (int)this.ActualWidth, (int)this.ActualHeight);
                this.firstLoad = false;
            }
        }
    }
}
