/*
 * Runs console text as a script in the workplane's backend script source, showing the result in
 * the workplane's view. Before each run, and when the panel unloads, the text is also saved in the
 * workplane source.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using hosted_controls;
using tortario.common;
using tortario.generators;
using tortario.windows;

namespace tortario.controls.workplane
{
    /// <summary>
    /// The workplane's script console: runs its text in the workplane's backend script source, shown in
    /// the workplane's view, and keeps the text in the workplane source's "backend_script_text".
    /// </summary>
    public partial class ScriptConsolePanel : UserControl
    {
        /// <summary>
        /// Kept for the life of the panel; every run reads its current choices.
        /// </summary>
        private ScriptConsoleEditorPanel optionsPanel;

        /// <summary>
        /// Source, ViewId, BackendScriptSourceKey and Engine must be set before a run or unload.
        /// </summary>
        public WorkplaneSource Source { get; set; }

        public int ViewId { get; set; }

        public string BackendScriptSourceKey { get; set; }

        public EngineWrapper Engine { get; set; }

        public string ScriptText
        {
            get { return editor.Text; }
            set { editor.Text = value; }
        }

        public ScriptConsolePanel()
        {
            InitializeComponent();
            editor.FontSize = Settings.UserSettings.ScriptFontSize;
            optionsPanel = new ScriptConsoleEditorPanel();
        }

        private void StoreScriptText()
        {
            Engine.SetSourceParameter(Source.Key, "backend_script_text", editor.Text);
        }

        private void RunScript()
        {
            // The text is stored in the workplane source first, then passed to the backend source
            // together with the options.
            StoreScriptText();
            string key = BackendScriptSourceKey;
            Engine.SetSourceParameter(key, "drop_shapes", optionsPanel.DropShapes);
            Engine.SetSourceParameter(key, "log_output", optionsPanel.LogOutput);
            Engine.SetSourceParameter(key, "script_text", editor.Text);
            // The view id is passed as a string argument to run_script.
            string view = ViewId.ToString();
            // Key and view are copied to locals so the pool thread uses the values from the start.
            Task.Run(() => Engine.RunSourceMethod(key, "run_script", view));
        }

        private void btnRunScript_Click(object sender, RoutedEventArgs e)
        {
            RunScript();
        }

        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                RunScript();
            }
        }

        /// <summary>
        /// The options panel is kept, so it shows the last choice when opened again.
        /// </summary>
        private void btnOptions_Click(object sender, RoutedEventArgs e)
        {
            EditorPanelHostWindow window = new EditorPanelHostWindow();
            window.Owner = Window.GetWindow(this);
            window.ActionButtonText = "Script Console Options";
            window.ActivateOperationMode();
            window.Panel = optionsPanel;
            // The dialog result is ignored: the options apply at the next run whatever the button.
            window.ShowDialog();
            window.ClearPanel();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            StoreScriptText();
        }
    }
}
