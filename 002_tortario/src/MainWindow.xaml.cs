/*
 * Hosts the main window that ties the native trial library, the engine, the model list panel, the
 * source tabs and the helper windows together. The constructor runs LoadDefaults, which loads
 * settings, wires panel and tab events and creates the key lookups. Window_Loaded then runs the
 * trial check, builds and starts the engine, and opens an empty workplane. Each opened source gets
 * a model-list item, and the two dictionaries map item keys to source keys and back so events on
 * either side can reach the other. Engine events are routed by sender and event type to status
 * messages, item updates, file prompts and cached metrics.
 */
using tortario.common;
using tortario.controls;
using tortario.controls.editor;
using tortario.generators;
using tortario.windows;
using hosted_controls;
using Microsoft.Win32;
using System;
using System.Threading.Tasks;
using NLog;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using Cursors = System.Windows.Input.Cursors;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Rectangle = System.Drawing.Rectangle;
using SourceChangedEventArgs = tortario.controls.SourceChangedEventArgs;
using ToolTip = System.Windows.Controls.ToolTip;
using UserControl = System.Windows.Controls.UserControl;

namespace tortario
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // static
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
            
        // trial dll
        [DllImport("trial_printer_kit.dll", EntryPoint = "ReadSettingsRetStr", CharSet = CharSet.Ansi)]
        private static extern uint InitTrial(string aKeyCode, IntPtr aHWnd);

        /// <summary>
        /// Shows the native registration UI for the given key, parented to the window handle.
        /// DoRegister treats a 0 result as the cue to verify the license.
        /// </summary>
        [DllImport("trial_printer_kit.dll", EntryPoint = "DisplayRegistrationStr", CharSet = CharSet.Ansi)]
        private static extern uint DisplayRegistration(string aKeyCode, IntPtr aHWnd);

        /// <summary>
        /// The first argument is marshalled as an ANSI string by its explicit attribute and the
        /// second as a wide string from the Unicode CharSet. VerifyLicenseKey calls this with a
        /// fixed marker text when activation fails.
        /// </summary>
        [DllImport("trial_printer_kit.dll", EntryPoint = "RegisterStr", CharSet = CharSet.Unicode)]
        private static extern uint RegisterLicense([MarshalAs(UnmanagedType.LPStr)] string aKeyCode, string aLicense);

        /// <summary>
        /// Copies the named property into the caller's buffer. aResultLen goes in as the buffer
        /// capacity and is read back afterwards; VerifyLicenseKey relies on that for its retry with
        /// a larger buffer.
        /// </summary>
        [DllImport("trial_printer_kit.dll", EntryPoint = "GetPropertyValue", CharSet = CharSet.Unicode)]
        private static extern uint GetPropertyValue([MarshalAs(UnmanagedType.LPWStr)] string aPropName, StringBuilder aResult, ref uint aResultLen);

        /// <summary>
        /// Return codes of GetPropertyValue as VerifyLicenseKey reads them: "more data" means the
        /// buffer was too small and the length argument now holds the size needed.
        /// </summary>
        private const int LICENSE_PROP_MORE_DATA = 234;
        private const int LICENSE_PROP_SUCCESS = 0;


        // Commands
        public static RoutedCommand CreateNewScriptCommand = new RoutedCommand("Create New Script Command", typeof(MainWindow));

        // consts
        private const string GLOBAL_SERIES_SOURCE_KEY = "GLOBAL_SERIES";
        /// <summary>
        /// Size applied each time LoadModelsWindow creates the examples window; the templates
        /// window gets no explicit size.
        /// </summary>
        private const double MODELS_WINDOW_DEFAULT_WIDTH = 360.0;
        private const double MODELS_WINDOW_DEFAULT_HEIGHT = 800.0;

        // fields
        private bool modelsWindowOpen;
        /// <summary>
        /// True from Load*Window until the window's Closed handler runs. A closed WPF Window can't
        /// be shown again, so ShowScripts and ShowTemplates create a new one when this is false.
        /// </summary>
        private bool templatesWindowOpen;
        /// <summary>
        /// State of the last file prompt: source key, binding or parameter name, and the filter
        /// index picked. A new prompt for the same source and name starts on that filter.
        /// LoadDefaults sets -1 and empty strings, so no prompt matches at first.
        /// </summary>
        private int previousSourcePromptIndex;
        private string previousSourcePromptName;
        private string previousSourcePromptKey;
        private MessagePopup messagePopup;
        /// <summary>
        /// Both windows are created lazily and reused while open; CloseApp closes whichever is
        /// non-null.
        /// </summary>
        private ModelListWindow modelsWindow;
        private ModelListWindow templatesWindow;

        // engine
        private const string LibraryKey = "YOUR_TRIAL_LIBRARY_KEY";
        /// <summary>
        /// Created in SetupEngine during Window_Loaded and null before that. Anything using it must
        /// run after the window has loaded.
        /// </summary>
        private EngineWrapper engine;
        /// <summary>
        /// Last plane state read for the global series source. RefreshEditorPlane keeps the
        /// previous value when the engine returns no states, so it stays null until one is
        /// returned.
        /// </summary>
        private PlaneState editorPlane;
        /// <summary>
        /// sourceKeyLookup maps model-list item key to source key, and itemKeyLookup is its
        /// inverse. Both are filled together when a source opens, and RefreshSourceKeyLookup
        /// rebuilds the inverse from the forward map.
        /// </summary>
        private Dictionary<string, string> sourceKeyLookup;
        private Dictionary<string, string> itemKeyLookup;
        /// <summary>
        /// Latest metrics per source key. Each SOURCE_METRICS_CHANGED event replaces the entry, and
        /// tab selection or change reads it back.
        /// </summary>
        private Dictionary<string, SourceMetrics> sourceMetricsLookup;

        public MainWindow()
        {
            InitializeComponent();
            // Must follow InitializeComponent because it uses named XAML elements such as
            // modelListPanel, tabSources and the metrics text blocks.
            LoadDefaults();
        }

        private void miClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.CloseApp();
        }

        /// <summary>
        /// Shared by the Close menu item and Window_Closing. It closes the companion windows, stops
        /// and then shuts down the engine, and ends the application.
        /// </summary>
        public void CloseApp()
        {
            if(modelsWindow != null)
                modelsWindow.Close();

            if (templatesWindow != null)
                templatesWindow.Close();

            engine.Stop();
            engine.Shutdown();
            Application.Current.Shutdown();            
        }

        /// <summary>
        /// Order matters: paths, the SVG library folder, fonts, the registration flag and the
        /// import path are all given to the engine before Setup. Start runs last, after the event
        /// handler is attached and tabSources holds the engine. Settings.IsRegistered must already
        /// be set by OnInit, which is why Window_Loaded runs OnInit first.
        /// </summary>
        private void SetupEngine()
        {
            engine = new EngineWrapper();
            engine.SetAppPaths(GetAppPathsState(Settings.AppPaths));
            engine.LoadSvgLibraryFolder(Settings.AppPaths.BaseSvg);
            
            foreach(var fontPath in Settings.FontFolderPaths)
            {
                engine.AddFontFolder(fontPath);
                
            }
            engine.SetIsRegistered(Settings.IsRegistered);
            engine.SetParameter("script_import_path", Settings.UserSettings.ScriptImportPath);
            engine.Setup();
            
            // Removing the handler before adding it keeps a single subscription even if
            // SetupEngine runs more than once.
            engine.EngineStateUpdated -= engine_EngineStateUpdated;
            engine.EngineStateUpdated += engine_EngineStateUpdated;

            

            tabSources.Engine = engine;

            engine.Start();
        }

        /// <summary>
        /// Copies the paths field by field into the engine's state type. BaseSvg is not copied;
        /// SetupEngine passes it on its own to LoadSvgLibraryFolder.
        /// </summary>
        private AppPathsState GetAppPathsState(AppPaths paths)
        {
            return new AppPathsState
            {
                ContentPath = paths.Content,
                GeneratorsPath = paths.Generators,
                ModelsPath = paths.Models,
                RootPath = paths.Root,
                ScriptsPath = paths.Scripts,
                SvgPath = paths.Svg,
                TempPath = paths.Temp,
                ThumbnailsPath = paths.Thumbnails,
                WorkingPath = paths.Working
            };

        }

        /// <summary>
        /// Switches on SenderType ("SOURCE" or "ENGINE") and then on EventType; any other
        /// combination is ignored. EventValue holds a message text, hex colour, path, metrics JSON
        /// or a packed value set, depending on the event type. SenderKey is a source key, and
        /// LookupItemKey turns it into the model-list item key, or "" when the source isn't mapped.
        /// </summary>
        private void engine_EngineStateUpdated(object sender, EngineEventArgs e)
        {
            string senderKey = e.SenderKey;
            string senderType = e.SenderType;
            switch (senderType)
            {
                case "SOURCE":
                    switch(e.EventType)
                    {
                        case "SOURCE_ENGINE_ERROR":
                            string errorMessage = e.EventValue;
                            this.AddStatusMessageAsync(StatusType.Error, errorMessage);

                            break;
                        case "NEW_BACKGROUND_COLOR":
                            string backgroundColorHex = e.EventValue;
                            // For an unmapped source the panel receives "" as the item key.
                            UpdateItemThumbnailBackground(LookupItemKey(senderKey), backgroundColorHex);

                            break;
                        case "NEW_THUMBNAIL":
                            string thumbnailPath = e.EventValue;
                            UpdateItemThumbnail(LookupItemKey(senderKey), thumbnailPath);

                            break;
                        case "NEW_WORKING_PATH":
                            string workingPath = e.EventValue;
                            UpdateItemWorkingPath(LookupItemKey(senderKey), workingPath);

                            break;
                        case "SOURCE_METHOD_FILE_REQUESTED":
                            // The unpacked values are expected to hold parameter_name, method_name
                            // and filter. The user's file choice then runs that engine method on
                            // the sender source.
                            var methodFileArgs = EventValues.Unpack(e.EventValue);
                            PromptSourceMethodFilePath(e.SenderKey, methodFileArgs["parameter_name"], methodFileArgs["method_name"], 
                                methodFileArgs["filter"]);

                            break;
                        case "SOURCE_ERROR_MESSAGE":
                            var errorMsg = e.EventValue;
                            AddStatusMessageAsync(StatusType.Error, errorMsg);

                            break;
                        case "SOURCE_FILE_REQUESTED":
                            var fileArgs = EventValues.Unpack(e.EventValue);
                            // The unpacked values are expected to hold binding_name and filter.
                            // The chosen file becomes that binding's value on the sender source.
                            PromptSourceFilePath(e.SenderKey, fileArgs["binding_name"], fileArgs["filter"]);

                            break;
                        case "SOURCE_WARNING_MESSAGE":
                            var warningMsg = e.EventValue;
                            AddStatusMessageAsync(StatusType.Warning, warningMsg);

                            break;
                        case "SOURCE_INFO_MESSAGE":
                            var infoMsg = e.EventValue;
                            AddStatusMessageAsync(StatusType.Info, infoMsg);

                            break;
                        case "SOURCE_METRICS_CHANGED":
                            var jsonText = e.EventValue;
                            // Caches the metrics and shows them at once, whichever tab is
                            // selected.
                            UpdateSourceMetricsAsync(senderKey, jsonText);

                            break;

                        default:
                            break;

                    }
                    break;
                case "ENGINE":
                    switch(e.EventType)
                    {
                        case "ENGINE_ERROR":
                            string errorMessage = e.EventValue;
                            this.AddStatusMessageAsync(StatusType.Error, errorMessage);

                            break;
                        default:
                            break;
                    }
                    break;

                default:
                    break;
                    
            }
        }

        /// <summary>
        /// Runs synchronously despite its name. It parses the JSON, stores or replaces the entry
        /// for the source key, then updates the text blocks through the dispatcher.
        /// </summary>
        private void UpdateSourceMetricsAsync(string sourceKey, string metricsJsonText)
        {
            SourceMetrics metrics = SourceMetrics.FromJson(metricsJsonText);
            if(sourceMetricsLookup.ContainsKey(sourceKey))
            {
                sourceMetricsLookup[sourceKey] = metrics;
            }
            else
            {
                sourceMetricsLookup.Add(sourceKey, metrics);
            }

            // Dispatcher.Invoke runs the update on the window's UI thread and blocks the caller
            // until it finishes. This lets the handler be called from a thread other than the UI
            // thread.
            this.Dispatcher.Invoke(() => UpdateSourceMetrics(metrics));
        }

        private void ClearMetrics()
        {
            tbMetricsRuntimeSeconds.Text = "";
            tbMetricsMeshCount.Text = "";
            tbMetricsTriangleCount.Text = "";
        }

        /// <summary>
        /// For example, RuntimeMilliseconds 1234 gives 1.234, shown as "Runtime Seconds: 1.234".
        /// The triangle count is the vertex count divided by three, so 300 vertices show
        /// "Triangles: 100".
        /// </summary>
        private void UpdateSourceMetrics(SourceMetrics metrics)
        {
            double runSeconds = metrics.RuntimeMilliseconds / 1000.0;
            tbMetricsRuntimeSeconds.Text = "Runtime Seconds: " + runSeconds.ToString("0.000");
            tbMetricsMeshCount.Text = "Meshes: " + metrics.MeshCount.ToString();
            tbMetricsTriangleCount.Text = "Triangles: " + (metrics.VertexCount / 3).ToString();
        }

        /// <summary>
        /// The remembered filter index is reused only when both the source key and the binding name
        /// match the previous prompt. The prompt state is recorded whether the dialog is accepted
        /// or cancelled. Only an OK result sends the chosen path to the engine as the binding
        /// value.
        /// </summary>
        private void PromptSourceFilePath(string sourceKey, string bindingName, string filter)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            if(sourceKey == previousSourcePromptKey && bindingName == previousSourcePromptName)
                dlg.FilterIndex = previousSourcePromptIndex;

            dlg.Filter = ProcessFilter(filter);
            dlg.Title = "Set " + bindingName;
            Nullable<bool> result = dlg.ShowDialog();
            previousSourcePromptName = bindingName;
            previousSourcePromptKey = sourceKey;
            previousSourcePromptIndex = dlg.FilterIndex;

            if (result == true)
            {
                engine.SetSourceBinding(sourceKey, bindingName, dlg.FileName);
            }

        }

        /// <summary>
        /// Same flow as PromptSourceFilePath and the same remembered state, so a method parameter
        /// and a binding with the same name on one source share the last filter index. On OK the
        /// named engine method runs with the chosen path.
        /// </summary>
        private void PromptSourceMethodFilePath(string sourceKey, string parameterName, string methodName, string filter)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            if (sourceKey == previousSourcePromptKey && parameterName == previousSourcePromptName)
                dlg.FilterIndex = previousSourcePromptIndex;

            dlg.Filter = ProcessFilter(filter);

            dlg.Title = "Set " + parameterName;
            Nullable<bool> result = dlg.ShowDialog();
            previousSourcePromptName = parameterName;
            previousSourcePromptKey = sourceKey;
            previousSourcePromptIndex = dlg.FilterIndex;

            if (result == true)
            {
                engine.RunSourceMethod(sourceKey, methodName, dlg.FileName);
            }
        }

        /// <summary>
        /// Turns a "|"-separated list of patterns into dialog filter pairs, each pattern serving as
        /// both label and pattern. For example, "*.obj|*.stl" becomes "*.obj Files|*.obj|*.stl
        /// Files|*.stl". Empty segments are dropped, so "*.obj||" yields one pair, and an empty
        /// input yields "".
        /// </summary>
        private string ProcessFilter(string filter)
        {
            string returnVal = "";
            var splitFilter = filter.Split(new string[] { "|" }, 
                StringSplitOptions.RemoveEmptyEntries);

            foreach(var part in splitFilter)
            {
                if(string.IsNullOrEmpty(returnVal))
                {
                    returnVal = part + " Files|" + part;
                }
                else
                {
                    returnVal = returnVal + "|" + part + " Files|" + part;
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Returns "" when the source key has no mapped item.
        /// </summary>
        private string LookupItemKey(string sourceKey)
        {
            string returnVal = "";
            if(itemKeyLookup.ContainsKey(sourceKey))
            {
                returnVal = itemKeyLookup[sourceKey];
            }
            return returnVal;
        }

        /// <summary>
        /// Public so other code can post status from any thread. Invoke waits until the message has
        /// been logged and added to the footer.
        /// </summary>
        public void AddStatusMessageAsync(StatusType statusType, string statusMessage)
        {
            this.Dispatcher.Invoke(() => AddStatusMessage(statusType, statusMessage));
        }

        /// <summary>
        /// The three item updaters forward to the panel by item key, which may be "" for an
        /// unmapped source.
        /// </summary>
        private void UpdateItemThumbnail(string itemKey, string thumbnailPath)
        {
            modelListPanel.ChangeSourceThumbnail(itemKey, thumbnailPath);
        }

        private void UpdateItemWorkingPath(string itemKey, string workingPath)
        {
            modelListPanel.ChangeSourceWorkingPath(itemKey, workingPath);
        }

        private void UpdateItemThumbnailBackground(string itemKey, string backgroundColorHex)
        {
            modelListPanel.ChangeSourceThumbnailBackground(itemKey, backgroundColorHex);
        }

        /// <summary>
        /// OnInit sets the registration flag that SetupEngine hands to the engine. The default tab
        /// comes after SetupEngine so tabSources already has its engine when the first source is
        /// added.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.OnInit();
            SetupEngine();

            AddDefaultTab();
        }

        /// <summary>
        /// A 0 result from the native trial check marks the app registered and hides the
        /// registration menu item. A missing DLL shows the exception and kills the process at once,
        /// skipping CloseApp. Any other exception is shown and the app keeps running unregistered.
        /// </summary>
        private void OnInit()
        {
            try
            {
                Process currentProcess = Process.GetCurrentProcess();
                uint result = InitTrial(LibraryKey, currentProcess.MainWindowHandle);
                if (result == 0)
                {
                    Settings.IsRegistered = true;
                    this.miRegistration.Visibility = Visibility.Hidden;
                }
            }
            catch (DllNotFoundException dllEx)
            {
                MessageBox.Show(dllEx.ToString());
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Settings.Init must come first because LoadModelList and LoadWindows read
        /// Settings.ModelList. The lookups are created here, before Window_Loaded opens the first
        /// source. LoadWindows builds the examples window without showing it.
        /// </summary>
        private void LoadDefaults()
        {
            modelsWindowOpen = false;
            Settings.Init();
            Shape2dEditorSettings.Init();
            modelListPanel.ItemViewRequested += MainWindow_ItemViewRequested;
            modelListPanel.ItemChanged += MainWindow_ItemChanged;
            modelListPanel.ItemClosed += MainWindow_ItemClosed;

            messagePopup = new MessagePopup();
            LoadModelList();
            LoadWindows();

            tabSources.AddDocumentationTabItem();

            // The Prompt* methods send their commands through Navigator.Navigate, and this window
            // is registered as its MainView.
            Navigator.MainView = this;

            sourceKeyLookup = new Dictionary<string, string>();
            itemKeyLookup = new Dictionary<string, string>();
            sourceMetricsLookup = new Dictionary<string, SourceMetrics>();
            tabSources.SourceChanged += tabSources_SourceChanged;
            tabSources.SourceSelected += tabSources_SourceSelected;


            previousSourcePromptIndex = -1;
            previousSourcePromptKey = "";
            previousSourcePromptName = "";

            // Called directly rather than through the dispatcher because the constructor already
            // runs on the UI thread.
            AddStatusMessage(StatusType.Info, "Application Loaded.");

            ClearMetrics();

        }

        /// <summary>
        /// Shows the cached metrics for the selected source, or blank fields if none have arrived
        /// yet.
        /// </summary>
        private void tabSources_SourceSelected(object sender, SourceSelectedEventArgs e)
        {
            LoadSourceMetrics(e.GetSourceKey());
        }

        private void AddDefaultTab()
        {
            OpenWorkplane("");
        }

        /// <summary>
        /// Closes the tab only when the item maps to a source. The mapping itself stays;
        /// RefreshSourceKeyLookup prunes it later once the tab is gone.
        /// </summary>
        private void MainWindow_ItemClosed(object sender, ModelListItemChangedEventArgs e)
        {
            ModelListItem changedItem = e.GetItem();
            if (changedItem != null)
            {
                if (ItemExists(changedItem))
                {
                    string sourceKey = sourceKeyLookup[changedItem.Key];
                    tabSources.CloseSource(sourceKey);
                }
            }
        }

        /// <summary>
        /// Refreshes first so a mapping to a closed tab isn't used, then copies the item's new name
        /// onto its tab. tabSources_SourceChanged handles the opposite direction.
        /// </summary>
        private void MainWindow_ItemChanged(object sender, ModelListItemChangedEventArgs e)
        {
            ModelListItem changedItem = e.GetItem();
            if (changedItem != null)
            {
                RefreshSourceKeyLookup(changedItem.Key);
                if (ItemExists(changedItem))
                {
                    string sourceKey = sourceKeyLookup[changedItem.Key];
                    tabSources.SetSourceName(sourceKey, changedItem.Name);
                }
            }
        }

        /// <summary>
        /// Copies a tab's name onto its model-list item and redisplays that source's cached
        /// metrics.
        /// </summary>
        private void tabSources_SourceChanged(object sender, SourceChangedEventArgs e)
        {
            string sourceKey = e.GetSourceKey();
            modelListPanel.ChangeSourceName(LookupItemKey(sourceKey), e.GetName());
            LoadSourceMetrics(sourceKey);
            
        }

        private void LoadSourceMetrics(string sourceKey)
        {
            if (sourceMetricsLookup.ContainsKey(sourceKey))
            {
                UpdateSourceMetrics(sourceMetricsLookup[sourceKey]);
            }
            else
            {
                ClearMetrics();
            }
        }

        /// <summary>
        /// command.Value is a path, script text or documentation path, depending on the type. The
        /// New* commands only add a panel item. Run* opens with autoRun true, which ends up as the
        /// source's IsTemplate flag.
        /// </summary>
        public void Navigate(NavigationCommand command)
        {
            switch (command.CommandType)
            {
                case NavigationCommandType.OpenModel:
                    {
                        var modelPath = command.Value;
                        Source modelSource = SourceFactory.CreateModelSource(modelPath);

                        var modelItems = new List<ModelListItem>();
                        // The item takes the source's type, key and name, and the source takes the
                        // item's InstanceKey, so both carry the same instance key.
                        var modelItem = ModelListPanel.CreateItem(modelSource.SourceType, modelSource.Key, modelSource.Name);
                        modelSource.InstanceKey = modelItem.InstanceKey;
                        modelItem.Path = modelPath;
                        modelItems.Add(modelItem);

                        modelListPanel.AddItems(modelItems);
                        tabSources.AddSource(modelSource);

                        // Mapping comes last, after the item and tab exist. Dictionary.Add throws
                        // if either key is already mapped.
                        AddSourceToItemMappings(modelSource.Key, modelItem.Key);
                    }
                    break;
                case NavigationCommandType.OpenScript:
                    OpenScript(command.Value);
                    break;
                case NavigationCommandType.OpenSeries:
                    OpenSeries(command.Value);
                    break;
                case NavigationCommandType.OpenWorkplane:
                    OpenWorkplane(command.Value);
                    break;
                case NavigationCommandType.NewScript:
                    OpenNewMesh(MeshSourceType.Script);
                    break;
                case NavigationCommandType.NewSeries:
                    OpenNewMesh(MeshSourceType.ProductSeries);
                    break;
                case NavigationCommandType.NewWorkplane:
                    OpenNewMesh(MeshSourceType.Workplane);
                    break;
                case NavigationCommandType.RunScript:
                    OpenScript(command.Value, true);
                    break;
                case NavigationCommandType.RunSeries:
                    OpenSeries(command.Value, true);
                    break;

                case NavigationCommandType.ViewDocumentation:
                    ShowDocumentation(command.Value);
                    break;

                default:
                    break;
            }
        }

        private void LoadWindows()
        {
            LoadModelsWindow();
        }

        /// <summary>
        /// The factory result is cast to SeriesSource, so it must return that type or the cast
        /// throws InvalidCastException. The autoRun argument is stored as IsTemplate.
        /// </summary>
        private Source OpenSeries(string seriesPath, bool autoRun = false)
        {
            Source source = SourceFactory.CreateSeriesSource(seriesPath);
            ((SeriesSource)source).IsTemplate = autoRun;

            var newItems = new List<ModelListItem>();
            var newItem = ModelListPanel.CreateItem(source.SourceType, source.Key, source.Name);
            source.InstanceKey = newItem.InstanceKey;
            newItem.Path = seriesPath;
            newItems.Add(newItem);

            modelListPanel.AddItems(newItems);
            tabSources.AddSource(source);

            AddSourceToItemMappings(source.Key, newItem.Key);

            return source;
        }

        /// <summary>
        /// AddDefaultTab passes "", so the first tab is a workplane created from an empty path and
        /// its item has an empty Path.
        /// </summary>
        private Source OpenWorkplane(string workplanePath)
        {
            Source source = SourceFactory.CreateWorkplaneSource(workplanePath);

            var newItems = new List<ModelListItem>();
            var newItem = ModelListPanel.CreateItem(source.SourceType, source.Key, source.Name);
            source.InstanceKey = newItem.InstanceKey;
            newItem.Path = workplanePath;
            newItems.Add(newItem);

            modelListPanel.AddItems(newItems);
            tabSources.AddSource(source);

            AddSourceToItemMappings(source.Key, newItem.Key);

            return source;
        }

        /// <summary>
        /// scriptValue is treated as a file path only if that file exists. Otherwise it is script
        /// text for a new script source; an empty value leaves the default text. For a missing path
        /// the item's Path stays "" and the value becomes script text.
        /// </summary>
        private Source OpenScript(string scriptValue, bool autoRun = false)
        {
            var filepath = "";
            Source source = null;
            if (File.Exists(scriptValue))
            {
                filepath = scriptValue;
                source = SourceFactory.CreateScriptSource(filepath);
                ((ScriptSource)source).IsTemplate = autoRun;
            }
            else
            {
                var customSource = (ScriptSource)SourceFactory.CreateSource(MeshSourceType.Script);
                customSource.IsTemplate = autoRun;
                if (!string.IsNullOrEmpty(scriptValue))
                {
                    customSource.ScriptText = scriptValue;
                }
                source = customSource;
            }


            var newItems = new List<ModelListItem>();
            var newItem = ModelListPanel.CreateItem(source.SourceType, source.Key, source.Name);
            source.InstanceKey = newItem.InstanceKey;
            newItem.Path = filepath;
            newItems.Add(newItem);

            modelListPanel.AddItems(newItems);
            tabSources.AddSource(source);

            AddSourceToItemMappings(source.Key, newItem.Key);

            return source;
        }

        /// <summary>
        /// Each item key and each source key can be mapped once, because Dictionary.Add throws
        /// ArgumentException on a duplicate key.
        /// </summary>
        private void AddSourceToItemMappings(string sourceKey, string itemKey)
        {
            sourceKeyLookup.Add(itemKey, sourceKey);
            itemKeyLookup.Add(sourceKey, itemKey);
        }

        private void LoadModelList()
        {
            modelListPanel.AddDefaultItems(Settings.ModelList.Items);
        }

        /// <summary>
        /// Creates the examples window without showing it and marks it open. ShowScripts sets the
        /// owner and shows it.
        /// </summary>
        private void LoadModelsWindow()
        {
            modelsWindow = new ModelListWindow();
            modelsWindow.Width = MODELS_WINDOW_DEFAULT_WIDTH;
            modelsWindow.Height = MODELS_WINDOW_DEFAULT_HEIGHT;
            modelsWindow.AddItems(Settings.ModelList.Items, "Examples");

            modelsWindow.ItemViewRequested += MainWindow_ItemViewRequested;
            modelsWindow.Closed += ModelsWindow_Closed;
            modelsWindowOpen = true;
        }

        /// <summary>
        /// Lists only script items from the model list. Unlike the examples window, it gets no size
        /// here and no Owner in ShowTemplates.
        /// </summary>
        private void LoadTemplatesWindow()
        {
            templatesWindow = new ModelListWindow();
            templatesWindow.AddItems(Settings.ModelList.GetScriptTemplateItems());

            templatesWindow.ItemViewRequested += MainWindow_ItemViewRequested;
            templatesWindow.Closed += TemplatesWindow_Closed;
            templatesWindowOpen = true;
        }

        private void TemplatesWindow_Closed(object sender, EventArgs e)
        {
            this.templatesWindowOpen = false;
        }

        private void ModelsWindow_Closed(object sender, EventArgs e)
        {
            this.modelsWindowOpen = false;
        }

        /// <summary>
        /// The panel and both list windows share this handler. The lookup refresh runs first, so an
        /// item whose tab was closed gets a new source instead of selecting a missing tab. An
        /// unmapped item gets a source built from its mesh type, path and name. An unknown mesh
        /// type leaves source null, and nothing opens.
        /// </summary>
        private void MainWindow_ItemViewRequested(object sender, ModelListItemViewEventArgs e)
        {
            ModelListItem selectedItem = e.GetItem();
            if (selectedItem != null)
            {
                RefreshSourceKeyLookup(selectedItem.Key);
                if (ItemExists(selectedItem))
                {
                    ViewItem(selectedItem);
                }
                else
                {
                    Source source = null;
                    switch (selectedItem.MeshType)
                    {
                        case MeshSourceType.Model:
                            source = SourceFactory.CreateModelSource(selectedItem.Path, selectedItem.Name);
                            break;
                        case MeshSourceType.Script:
                            source = SourceFactory.CreateScriptSource(selectedItem.Path, selectedItem.Name, selectedItem.IsTemplate);
                            break;
                        case MeshSourceType.ProductSeries:
                            source = SourceFactory.CreateSeriesSource(selectedItem.Path, selectedItem.Name, selectedItem.IsTemplate);
                            break;
                        case MeshSourceType.Workplane:
                            source = SourceFactory.CreateWorkplaneSource(selectedItem.Path, selectedItem.Name);
                            break;
                        default:
                            break;
                    }

                    if(source  != null)
                    {
                        // Any non-empty LibraryKey on the item marks the source as a library
                        // source.
                        if (!string.IsNullOrEmpty(selectedItem.LibraryKey))
                        {
                            source.IsInLibrary = true;
                        }

                        source.InstanceKey = selectedItem.InstanceKey;
                        // The item key is known to be absent, because ItemExists just returned
                        // false.
                        sourceKeyLookup.Add(selectedItem.Key, source.Key);
                        itemKeyLookup.Add(source.Key, selectedItem.Key);

                        var newItems = new List<ModelListItem>();
                        newItems.Add(selectedItem);
                        modelListPanel.AddItems(newItems);

                        tabSources.AddSource(source);
                        AddStatusMessage(StatusType.Info, "Viewing Model: " + selectedItem.Name);
                    }

                }
            }
        }

        /// <summary>
        /// Drops only this item's mapping, and only when its source key is no longer in the tabs.
        /// It then rebuilds the inverse map from the forward one. For example, item A maps to src1
        /// and src1's tab has closed: A's entry goes, and src1 vanishes from itemKeyLookup. Stale
        /// entries for other items remain.
        /// </summary>
        private void RefreshSourceKeyLookup(string itemKey)
        {
            if (sourceKeyLookup.ContainsKey(itemKey))
            {
                string sourceKey = sourceKeyLookup[itemKey];
                if (!tabSources.ContainsSourceKey(sourceKey))
                {
                    sourceKeyLookup.Remove(itemKey);
                }
            }

            itemKeyLookup.Clear();
            foreach (string key in sourceKeyLookup.Keys)
            {
                itemKeyLookup.Add(sourceKeyLookup[key], key);
            }
        }

        /// <summary>
        /// Checks only the mapping, not whether the tab still exists; callers run
        /// RefreshSourceKeyLookup first.
        /// </summary>
        private bool ItemExists(ModelListItem item)
        {
            return sourceKeyLookup.ContainsKey(item.Key);
        }

        private void ViewItem(ModelListItem item)
        {
            if(sourceKeyLookup.ContainsKey(item.Key))
            {
                string sourceKey = sourceKeyLookup[item.Key];
                tabSources.SelectSourceTab(sourceKey);
            }
        }

        /// <summary>
        /// Must run on the UI thread because it writes to footerPanel; other threads use
        /// AddStatusMessageAsync. Info, Warning and Error go to the matching log level, and any
        /// other status type only reaches the footer.
        /// </summary>
        private void AddStatusMessage(StatusType statusType, String messageText)
        {
            if(statusType == StatusType.Info)
            {
                Logger.Info(messageText);
            }
            else if(statusType == StatusType.Warning)
            {
                Logger.Warn(messageText);
            }
            else if(statusType == StatusType.Error)
            {
                Logger.Error(messageText);
            }
            footerPanel.AddStatusMessage(statusType, messageText);
        }

        /// <summary>
        /// Closing the window shuts down the engine and the whole application through CloseApp.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.CloseApp();
        }

        private void miScripts_Click(object sender, RoutedEventArgs e)
        {
            ShowScripts();
        }

        /// <summary>
        /// Recreates the window if it was closed. Title and header are set on every call, and Owner
        /// keeps it tied to the main window. Activate brings an already shown window to the front.
        /// </summary>
        private void ShowScripts()
        {
            if (!modelsWindowOpen)
            {
                LoadModelsWindow();
            }

            modelsWindow.Title = "Model List";
            modelsWindow.HeaderText = "Example Scripts";
            modelsWindow.Owner = this;
            modelsWindow.Show();
            modelsWindow.Activate();
        }

        private void miDocumentation_Click(object sender, RoutedEventArgs e)
        {
            ShowDocumentation("");
        }

        private void ShowDocumentation(string documentationPath)
        {
            tabSources.ShowDocumentation(documentationPath);
        }

        private void miTemplates_Click(object sender, RoutedEventArgs e)
        {
            ShowTemplates();
        }

        /// <summary>
        /// Same pattern as ShowScripts, but with no Owner and no Activate, so an open templates
        /// window isn't raised.
        /// </summary>
        private void ShowTemplates()
        {
            if (!templatesWindowOpen)
            {
                LoadTemplatesWindow();
            }

            templatesWindow.Title = "Template List";
            templatesWindow.HeaderText = "Model Templates";

            templatesWindow.Show();
        }


        private void miShape2dEditor_Click(object sender, RoutedEventArgs e)
        {
            ShowShape2dEditor();
        }

        /// <summary>
        /// Opens a non-modal editor on the global series source. The size is 65% by 70% of the main
        /// window's rectangle, so a 1200 by 800 window gives a 780 by 560 editor. The plane handed
        /// over may be null if the engine has never returned one.
        /// </summary>
        private void ShowShape2dEditor()
        {
            RefreshEditorPlane();

            var rect = Tools.WindowRect(this);

            HostToolWindow window = new HostToolWindow()
            {
                Title = "2D Shape Editor - Global",
                Width = rect.Width * 0.65,
                Height = rect.Height * 0.7
            };

            var panel = new Shape2dEditorPanel();
            panel.HeaderText = "Global";
            panel.Engine = this.engine;
            panel.SourceKey = GLOBAL_SERIES_SOURCE_KEY;
            panel.SetPlaneToLoad(editorPlane);

            window.LoadUserControl(panel);
            window.Show();
        }

        /// <summary>
        /// States.Count is read directly, so the engine must return a list, even an empty one.
        /// </summary>
        private void RefreshEditorPlane()
        {
            List<PlaneState> states = engine.GetSourcePlaneState(GLOBAL_SERIES_SOURCE_KEY);

            if (states.Count > 0)
            {
                editorPlane = states[0];
            }
        }



        private void miNewModel_Click(object sender, RoutedEventArgs e)
        {
            OpenNewMesh(MeshSourceType.Model);
        }

        private void miNewScript_Click(object sender, RoutedEventArgs e)
        {
            OpenNewMesh(MeshSourceType.Script);
        }

        /// <summary>
        /// Only asks the panel to add a blank item of this type; no source or key mapping is
        /// created here.
        /// </summary>
        private void OpenNewMesh(MeshSourceType meshType)
        {
            modelListPanel.AddNewItem(meshType);
        }


        private void ExecutedCreateNewScriptCommand(object sender, ExecutedRoutedEventArgs e)
        {
            OpenNewMesh(MeshSourceType.Script);
        }

        /// <summary>
        /// Enables the command only when it comes from a MenuItem; any other source gets CanExecute
        /// false.
        /// </summary>
        private void CanExecuteMenuItemCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Source is System.Windows.Controls.MenuItem)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }

        }

        private void miOpenScript_Click(object sender, RoutedEventArgs e)
        {
            PromptOpenScript();
        }

        /// <summary>
        /// The chosen file goes through Navigator rather than straight to OpenScript, so menu opens
        /// follow the same Navigate path as other callers.
        /// </summary>
        private void PromptOpenScript()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = ".elua Files|*.elua";
            dlg.Title = "Load Script";
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                var filename = dlg.FileName;
                Navigator.Navigate(new NavigationCommand(NavigationCommandType.OpenScript, filename));

            }
        }

        private void miOpenSeries_Click(object sender, RoutedEventArgs e)
        {
            PromptOpenSeries();
        }

        private void PromptOpenSeries()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = ".ejson Files|*.ejson";
            dlg.Title = "Load Series";
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                var filename = dlg.FileName;
                Navigator.Navigate(new NavigationCommand(NavigationCommandType.OpenSeries, filename));

            }
        }

        private void miOpenModel_Click(object sender, RoutedEventArgs e)
        {
            PromptOpenModel();
        }

        /// <summary>
        /// One filter entry accepts any of the three mesh extensions, separated by semicolons.
        /// </summary>
        private void PromptOpenModel()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Model Files|*.obj;*.ply;*.stl";
            dlg.Title = "Load Model";
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                var filename = dlg.FileName;
                Navigator.Navigate(new NavigationCommand(NavigationCommandType.OpenModel, filename));
            }
        }

        private void miNewSeries_Click(object sender, RoutedEventArgs e)
        {
            OpenNewMesh(MeshSourceType.ProductSeries);
        }

        /// <summary>
        /// The flag may already be true from OnInit or from a successful activation; the menu item
        /// is then hidden again.
        /// </summary>
        private void miRegistration_Click(object sender, RoutedEventArgs e)
        {
            if(Settings.IsRegistered)
            {
                MessageBox.Show("The application is already registered.", "Registered", MessageBoxButton.OK, MessageBoxImage.Information);
                this.miRegistration.Visibility = Visibility.Hidden;
            }
            else
            {
                PromptRegister();
            }
        }

        /// <summary>
        /// RegistrationWindow is modal; the native registration step runs only if the user asked to
        /// register.
        /// </summary>
        private void PromptRegister()
        {
            RegistrationWindow window = new RegistrationWindow
            {
                Owner = this
            };

            window.ShowDialog();

            if(window.RegisterRequested)
            {
                DoRegister();
            }

        }

        /// <summary>
        /// A 0 result from the native UI starts VerifyLicenseKey, whose task isn't awaited.
        /// DoRegister therefore returns at its first await, and the server result is handled later
        /// on the UI thread. An exception from the native call is shown and the application closes.
        /// </summary>
        private void DoRegister()
        {
            try
            {
                Process currentProcess = Process.GetCurrentProcess();
                uint result = DisplayRegistration(LibraryKey, currentProcess.MainWindowHandle);
                if (result == 0)
                {
                    VerifyLicenseKey();
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.ToString());
                this.CloseApp();
            }
        }

        private void miAbout_Click(object sender, RoutedEventArgs e)
        {
            ShowAbout();
        }

        private void ShowAbout()
        {
            AboutWindow window = new AboutWindow()
            {
                Owner = this
            };

            window.ShowDialog();
        }

        private void miTestActivation_Click(object sender, RoutedEventArgs e)
        {
            TestActivation();
        }

        private async Task TestActivation()
        {
            var licenseKey = "YOUR_TEST_LICENSE_KEY";

            LicenseServer server = new LicenseServer("license.vendor.example", 80);
            var response = await server.Register(licenseKey);


            var success = response.Status.ToLower() == "success";

        }

        /// <summary>
        /// Reads the license key from the native library with a size-then-fetch pattern and sends
        /// it to the license server. Only a "success" status marks the engine and settings
        /// registered. Any exception is logged and counts as failure. On failure the native library
        /// gets a fixed marker, and a popup over gridMain tells the user activation failed. Code
        /// after the await resumes on the UI thread, so the menu item and popup can be touched
        /// directly.
        /// </summary>
        private async Task VerifyLicenseKey()
        {
            bool validatedLicense = false;
            try
            {
                Logger.Info("Attempting license activation...");
                StringBuilder stringBuilder = new StringBuilder();
                // A new StringBuilder's capacity is 16 characters, so the first call reports the
                // length it needs.
                uint resultLen = (uint)stringBuilder.Capacity;
                uint result = GetPropertyValue("LicenseKey", stringBuilder, ref resultLen);
                if (result == LICENSE_PROP_MORE_DATA)
                {
                    // resultLen now holds the size from the first call; the buffer grows to at
                    // least that before the second call.
                    stringBuilder.EnsureCapacity((int)resultLen);
                    result = GetPropertyValue("LicenseKey", stringBuilder, ref resultLen);
                    if (result == LICENSE_PROP_SUCCESS)
                    {
                        string licenseKey = stringBuilder.ToString();
                        if (!String.IsNullOrEmpty(licenseKey))
                        {
                            licenseKey = licenseKey.Trim();
                            Logger.Info("License key retrieved.");
                            LicenseServer server = new LicenseServer("license.vendor.example", 80);
                            var response = await server.Register(licenseKey);

                            // The status is lowercased first, so "Success" and "SUCCESS" both
                            // match.
                            if (response.Status.ToLower() == "success")
                            {
                                validatedLicense = true;
                                engine.SetIsRegistered(true);
                            }
                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message + " - " + ex.StackTrace);
                validatedLicense = false;

            }

            if (validatedLicense)
            {
                Settings.IsRegistered = true;
                this.miRegistration.Visibility = Visibility.Hidden;
                Logger.Info("Validated license key, paid mode activated.");
            }
            else
            {
                Settings.IsRegistered = false;
                RegisterLicense(LibraryKey, "LICENSE_ACTIVATION_FAILED");
                Logger.Error("Failed to activate provided license, using trial mode.");
                messagePopup.ShowMessage(gridMain, "App Not Registered", "License activation failed. Internet connectivity required for license activation. If you believe this is in error, please email support@vendor.example");
            }


        }

        private void miUserSettings_Click(object sender, RoutedEventArgs e)
        {
            PromptUserSettings();
        }

        /// <summary>
        /// Opens a modal settings editor. Only an OK result updates the settings. Color.ToString
        /// gives "#AARRGGBB", and the Replace strips an opaque alpha: "#FF336699" is stored as
        /// "#336699", while "#80336699" keeps its alpha. Only the import path is pushed to the
        /// engine before the settings are saved.
        /// </summary>
        private void PromptUserSettings()
        {
            var window = new EditorPanelHostWindow();
            window.Owner = Window.GetWindow(this);
            window.ActionButtonText = "Update Settings";
            window.ActivateOperationMode();

            window.Width = 280;

            var editorPanel = new UserSettingsPanel(Settings.UserSettings);
            window.Panel = editorPanel;
            window.Height = 256;

            Nullable<bool> dialogResult = window.ShowDialog();

            if(dialogResult == true)
            {
                var backgroundColor = editorPanel.BackgroundColor;
                var modelColor = editorPanel.ModelColor;
                Settings.UserSettings.ViewBackgroundColor = backgroundColor.ToString().Replace("#FF", "#");
                Settings.UserSettings.ViewModelColor = modelColor.ToString().Replace("#FF", "#");
                Settings.UserSettings.ScriptImportPath = editorPanel.ScriptImportPath;
                Settings.UserSettings.ScriptFontSize = editorPanel.ScriptFontSize;
                
                engine.SetParameter("script_import_path", Settings.UserSettings.ScriptImportPath);
                Settings.SaveUserSettings();
            }
        }

        private void miWorkplane_Click(object sender, RoutedEventArgs e)
        {
            OpenNewMesh(MeshSourceType.Workplane);
        }

        private void miOpenWorkplane_Click(object sender, RoutedEventArgs e)
        {
            PromptOpenWorkplane();
        }

        /// <summary>
        /// Workplanes are opened from zip archives and routed through Navigator like scripts and
        /// series.
        /// </summary>
        private void PromptOpenWorkplane()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = ".zip Files|*.zip";
            dlg.Title = "Load Workplane";
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                var filename = dlg.FileName;
                Navigator.Navigate(new NavigationCommand(NavigationCommandType.OpenWorkplane, filename));

            }
        }
    }
}
