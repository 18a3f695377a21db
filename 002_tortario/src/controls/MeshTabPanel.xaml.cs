using hosted_controls;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using tortario.common;
using tortario.generators;

namespace tortario.controls
{
    /// <summary>
    /// Interaction logic for MeshTabPanel.xaml: one tab per open source, keyed by the source key as
    /// it stands after the panel's LoadSource, and the documentation tab (key "").
    /// </summary>
    public partial class MeshTabPanel : UserControl
    {
        private const string SETTING_WORKPLANE_PATH = "workplane_path";

        private EngineWrapper engine;
        private Dictionary<string, TabItem> sourceTabs;
        // The Source each panel was given, whose name the panel reports on its next change.
        private Dictionary<string, Source> sources;
        private TabItem documentationTab;
        private WebBrowser documentationBrowser;
        private TextBox documentationSearchBox;
        private StackPanel documentationEntries;
        private DocumentationFiles documentationFiles;

        public event SourceChangedHandler SourceChanged;
        public event SourceSelectedHandler SourceSelected;

        public delegate void SourceSelectedHandler(object sender, SourceSelectedEventArgs e);

        public EngineWrapper Engine
        {
            get { return engine; }
            set { engine = value; }
        }

        public MeshTabPanel()
        {
            InitializeComponent();
            sourceTabs = new Dictionary<string, TabItem>();
            sources = new Dictionary<string, Source>();
        }

        /// <summary>
        /// The panels need their engine before LoadSource, and the workplane panel reads its file
        /// path only from SourceSettings.
        /// </summary>
        public void AddSource(Source source)
        {
            UserControl panel;
            switch (source.SourceType)
            {
                case MeshSourceType.Model:
                    var modelPanel = new ModelViewerPanel();
                    modelPanel.SourceChanged += Panel_SourceChanged;
                    modelPanel.Engine = engine;
                    modelPanel.LoadSource((ModelSource)source);
                    panel = modelPanel;
                    break;
                case MeshSourceType.ProductSeries:
                    var seriesPanel = new SeriesEditorPanel();
                    seriesPanel.SourceChanged += Panel_SourceChanged;
                    seriesPanel.Engine = engine;
                    seriesPanel.LoadSource((SeriesSource)source);
                    panel = seriesPanel;
                    break;
                case MeshSourceType.Workplane:
                    var workplanePanel = new WorkplanePanel();
                    workplanePanel.SourceChanged += Panel_SourceChanged;
                    workplanePanel.Engine = engine;
                    var settings = new SourceSettings();
                    settings.SourceType = MeshSourceType.Workplane;
                    settings.Values[SETTING_WORKPLANE_PATH] = ((WorkplaneSource)source).WorkplanePath;
                    workplanePanel.SourceSettings = settings;
                    workplanePanel.LoadSource((WorkplaneSource)source);
                    panel = workplanePanel;
                    break;
                case MeshSourceType.Script:
                    var scriptPanel = new ScriptEditorPanel();
                    scriptPanel.SourceChanged += Panel_SourceChanged;
                    scriptPanel.Engine = engine;
                    scriptPanel.LoadSource((ScriptSource)source);
                    panel = scriptPanel;
                    break;
                default:
                    return;
            }

            // SeriesEditorPanel reaches this TabControl through Parent.Parent, so the panel is the
            // TabItem's direct content.
            TabItem tab = new TabItem();
            tab.Header = source.Name;
            tab.Tag = source.Key;
            tab.Content = panel;
            sourceTabs[source.Key] = tab;
            sources[source.Key] = source;

            tabControlSources.Items.Add(tab);
            tabControlSources.SelectedItem = tab;
        }

        /// <summary>
        /// Unknown keys are ignored.
        /// </summary>
        public void CloseSource(string sourceKey)
        {
            if (sourceTabs.ContainsKey(sourceKey))
            {
                tabControlSources.Items.Remove(sourceTabs[sourceKey]);
                sourceTabs.Remove(sourceKey);
                sources.Remove(sourceKey);
            }
        }

        public void SetSourceName(string sourceKey, string name)
        {
            if (sourceTabs.ContainsKey(sourceKey))
            {
                sourceTabs[sourceKey].Header = name;
                sources[sourceKey].Name = name;
            }
        }

        public bool ContainsSourceKey(string sourceKey)
        {
            return sourceTabs.ContainsKey(sourceKey);
        }

        public void SelectSourceTab(string sourceKey)
        {
            if (sourceTabs.ContainsKey(sourceKey))
            {
                tabControlSources.SelectedItem = sourceTabs[sourceKey];
            }
        }

        /// <summary>
        /// Runs in the MainWindow constructor, so the documentation files are read only when a page
        /// is first shown. The search box and the entries it finds stand left of the browser.
        /// </summary>
        public void AddDocumentationTabItem()
        {
            documentationBrowser = new WebBrowser();
            documentationSearchBox = new TextBox();
            documentationSearchBox.TextChanged += documentationSearchBox_TextChanged;
            DockPanel.SetDock(documentationSearchBox, Dock.Top);
            documentationEntries = new StackPanel();

            DockPanel searchPanel = new DockPanel();
            searchPanel.Width = 250;
            searchPanel.Children.Add(documentationSearchBox);
            searchPanel.Children.Add(new ScrollViewer() { Content = documentationEntries });
            DockPanel.SetDock(searchPanel, Dock.Left);
            DockPanel documentationPanel = new DockPanel();
            documentationPanel.Children.Add(searchPanel);
            documentationPanel.Children.Add(documentationBrowser);

            documentationTab = new TabItem();
            documentationTab.Header = "Documentation";
            documentationTab.Tag = "";
            documentationTab.Content = documentationPanel;

            tabControlSources.Items.Add(documentationTab);
        }

        /// <summary>
        /// An empty route shows the home page. An unknown route shows an empty page.
        /// </summary>
        public void ShowDocumentation(string route)
        {
            if (documentationFiles == null)
            {
                documentationFiles = new DocumentationFiles();
                ShowDocumentationEntries();
            }

            string documentRoute = string.IsNullOrEmpty(route) ? documentationFiles.HomePageRoute : route;
            string html = Markdig.Markdown.ToHtml(documentationFiles.GetRouteMarkdown(documentRoute));

            // NavigateToString writes UTF-8 and throws on an empty string.
            documentationBrowser.NavigateToString("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"></head><body>"
                + html + "</body></html>");
            tabControlSources.SelectedItem = documentationTab;
        }

        /// <summary>
        /// Lists the index entries whose text holds the search, ignoring case; an empty search
        /// lists every entry.
        /// </summary>
        private void ShowDocumentationEntries()
        {
            documentationEntries.Children.Clear();
            foreach (DocumentationIndexEntry entry in documentationFiles.Index.Entries)
            {
                if (entry.FullText.IndexOf(documentationSearchBox.Text, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    DocumentationIndexEntryControl entryControl = new DocumentationIndexEntryControl();
                    entryControl.Entry = entry;
                    entryControl.EntrySelected += DocumentationIndexEntryControl_EntrySelected;
                    documentationEntries.Children.Add(entryControl);
                }
            }
        }

        private void documentationSearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The entries are read with the first page shown.
            if (documentationFiles != null)
            {
                ShowDocumentationEntries();
            }
        }

        private void DocumentationIndexEntryControl_EntrySelected(object sender, DocumentationIndexEntryEventArgs e)
        {
            ShowDocumentation(e.GetEntry().Document.Route);
        }

        private void Panel_SourceChanged(object sender, SourceChangedEventArgs e)
        {
            SetSourceName(e.GetSourceKey(), e.GetName());
            SourceChanged?.Invoke(this, e);
        }

        /// <summary>
        /// SelectionChanged of lists and combo boxes inside the tabs bubbles up to here; only the
        /// tab control's own changes count.
        /// </summary>
        private void tabControlSources_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.OriginalSource != tabControlSources)
                return;

            TabItem tab = tabControlSources.SelectedItem as TabItem;
            if (tab != null)
            {
                // The documentation tab opens on the home page once the window is up.
                if (tab == documentationTab && documentationFiles == null && IsLoaded)
                {
                    ShowDocumentation("");
                }

                SourceSelected?.Invoke(this, new SourceSelectedEventArgs((string)tab.Tag));
            }
        }
    }
}
