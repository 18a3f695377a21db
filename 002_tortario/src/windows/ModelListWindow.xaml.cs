/*
 * Hosts a model list panel in its own window and passes the panel's view requests on to this
 * window's subscribers. Items reach the panel through AddItems, which also hooks the panel's
 * ItemViewRequested event. A request then passes through modelListPanel_ItemViewRequested and
 * RaiseItemViewRequested to ItemViewRequested, carrying the same item. Panel requests are not
 * passed on until AddItems has been called at least once.
 */
using tortario.common;
using tortario.controls;
using System.Collections.Generic;
using System.Windows;

namespace tortario.windows
{
    public partial class ModelListWindow : Window
    {
        #region Private Members

        private string headerText;

        #endregion Private Members

        #region Events

        public delegate void ModelListItemViewHandler(object sender, ModelListItemViewEventArgs e);

        public event ModelListItemViewHandler ItemViewRequested;

        #endregion Events

        #region Public Properties

        public string HeaderText
        {
            get { return headerText; }
            set { SetHeaderText(value); }
        }

        private void SetHeaderText(string value)
        {
            headerText = value;
            // Keeps the header control showing the stored text.
            headerListName.HeaderText = value;
        }

        #endregion Public Properties

        #region Constructor

        public ModelListWindow()
        {
            InitializeComponent();

            LoadDefaults();
        }

        private void LoadDefaults()
        {
            this.headerText = "";
            this.modelListPanel.HeaderVisible = true;
            this.modelListPanel.AddMeshVisible = false;
        }

        #endregion Constructor

        #region Private Methods

        private void RaiseItemViewRequested(ModelListItem item)
        {
            // With no subscribers, the request is dropped.
            if (ItemViewRequested != null)
            {
                ItemViewRequested(this,
                    new ModelListItemViewEventArgs(item));
            }
        }

        #endregion Private Methods

        #region Public Methods

        public void AddItems(List<ModelListItem> items, string categoryFilter = "")
        {
            this.modelListPanel.AddItems(items, categoryFilter);

            // Removing the handler before adding it keeps exactly one subscription however many
            // times AddItems is called, so each request is passed on once.
            this.modelListPanel.ItemViewRequested -= modelListPanel_ItemViewRequested;
            this.modelListPanel.ItemViewRequested += modelListPanel_ItemViewRequested;
        }

        #endregion Public Methods

        #region Events

        private void modelListPanel_ItemViewRequested(object sender, ModelListItemViewEventArgs e)
        {
            RaiseItemViewRequested(e.GetItem());
        }

        #endregion Events
    }
}
