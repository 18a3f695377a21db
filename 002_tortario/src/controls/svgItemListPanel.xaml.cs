/*
 * A scrollable list that shows one SvgItemListItemPanel row per SvgEditorItem, indexed by the
 * item's Key. Two dictionaries share that key, one holding the items and one the row controls, and
 * rows are added to panelItemsHost in the order they are created. Row events are raised again from
 * this panel as ItemSelected, ItemChanged and ItemDoubleClicked, so callers subscribe once here
 * rather than to each row. Selection is driven from outside: a row click only reports the item,
 * and the caller marks rows by calling SelectItem or DeselectItem.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using NLog;

namespace tortario.controls
{
    /// <summary>
    /// Interaction logic for SvgItemListPanel.xaml
    /// </summary>
    public partial class SvgItemListPanel : UserControl
    {

        /// <summary>
        /// Fixed height given to each row that AddItemPanel creates.
        /// </summary>
        double SVG_ITEM_PANEL_HEIGHT = 32;

        /// <summary>
        /// items and panels are kept under the same keys; AddItem, ClearItems and RemoveItem change
        /// both of them.
        /// </summary>
        Dictionary<string, SvgEditorItem> items;
        Dictionary<string, SvgItemListItemPanel> panels;

        public delegate void SvgEditorItemSelectedHandler (object sender, SvgEditorItemEventArgs e);
        public event SvgEditorItemSelectedHandler ItemSelected;

        public delegate void SvgEditorItemChangedHandler(object sender, SvgEditorItemEventArgs e);
        public event SvgEditorItemChangedHandler ItemChanged;

        public delegate void SvgEditorItemDoubleClickedHandler(object sender, SvgEditorItemEventArgs e);
        public event SvgEditorItemDoubleClickedHandler ItemDoubleClicked;

        public SvgItemListPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }
        private void LoadDefaults()
        {
            this.items = new Dictionary<string, SvgEditorItem>();
            this.panels = new Dictionary<string, SvgItemListItemPanel>();
        }

        public void AddItem(SvgEditorItem item)
        {
            // An existing key replaces the item and refreshes its row, rather than throwing on the
            // duplicate key or adding a second row.
            if(this.items.ContainsKey(item.Key))
            {     
                // update the item if it exists
                this.items[item.Key] = item;
                this.panels[item.Key].Item = item;
            }
            else
            { 
                // add a new one if not
                this.items.Add(item.Key, item);
                AddItemPanel(item);
            }
        }
        private void AddItemPanel(SvgEditorItem item)
        {
            SvgItemListItemPanel panel = new SvgItemListItemPanel();
            panel.Item = item;
            panel.Height = this.SVG_ITEM_PANEL_HEIGHT;
            // Removing before adding leaves each handler attached once; on a freshly created panel
            // the removals have no effect.
            panel.ItemSelected -= Panel_ItemSelected;
            panel.ItemSelected += Panel_ItemSelected;
            panel.ItemChanged -= Panel_ItemChanged;
            panel.ItemChanged += Panel_ItemChanged;
            panel.MouseDoubleClick -= Panel_MouseDoubleClick;
            panel.MouseDoubleClick += Panel_MouseDoubleClick;
            this.panels.Add(item.Key, panel);
            // Rows appear in the order their keys were first added, and later updates do not move
            // them.
            this.panelItemsHost.Children.Add(panel);
        }

        private void Panel_ItemChanged(object sender, SvgEditorItemEventArgs e)
        {            
            RaiseItemChanged(e.GetItem());
        }

        public void RaiseItemChanged(SvgEditorItem item)
        {
            ItemChanged?.Invoke(this, new SvgEditorItemEventArgs(item));
        }
        public void ClearItems()
        {
            this.items.Clear();
            this.panels.Clear();
            // Both dictionaries and the visual rows are cleared together, so the keys stay in
            // step.
            this.panelItemsHost.Children.Clear();
        }

        private void Panel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Reads the row's current Item, so after an update the double click reports the latest
            // item.
            if(sender is SvgItemListItemPanel)
            {
                SvgItemListItemPanel panel = (SvgItemListItemPanel)sender;
                SvgEditorItem item = panel.Item;
                RaiseItemDoubleClicked(item);
            }            
        }

        private void Panel_ItemSelected(object sender, SvgEditorItemEventArgs e)
        {
            RaiseItemSelected(e.GetItem());
        }

        public void UpdateItem(SvgEditorItem item)
        {
            // Unlike AddItem, an unknown key is ignored here.
            if (this.items.ContainsKey(item.Key))
            {
                // update the item if it exists
                this.items[item.Key] = item;
                this.panels[item.Key].Item = item;
            }
        }

        public void SelectItem(string itemKey)
        {
            if (this.panels.ContainsKey(itemKey))
            {
                // Marks only this row; any other selected row stays selected until DeselectItem is
                // called for it.
                this.panels[itemKey].IsSelected = true;
                // Finds the row's top-left corner relative to the host and scrolls to that
                // vertical offset, bringing the selected row into view.
                Point point = this.panels[itemKey].TransformToVisual(this.panelItemsHost).Transform(new Point(0, 0));
                scrollItems.ScrollToVerticalOffset(point.Y);
            }
        }
        public void DeselectItem(string itemKey)
        {
            if (this.panels.ContainsKey(itemKey))
            {
                this.panels[itemKey].IsSelected = false;
            }
        }
        public void RemoveItem(string key)
        {
            // Each dictionary is checked on its own, so an unknown key does nothing.
            if(this.items.ContainsKey(key))
            {
                this.items.Remove(key);
            }
            if(this.panels.ContainsKey(key))
            {
                this.panelItemsHost.Children.Remove(this.panels[key]);
                this.panels.Remove(key);
            }
        }
        private void RaiseItemSelected(SvgEditorItem item)
        {
            ItemSelected?.Invoke(this, new SvgEditorItemEventArgs(item));
        }
        private void RaiseItemDoubleClicked(SvgEditorItem item)
        {
            ItemDoubleClicked?.Invoke(this, new SvgEditorItemEventArgs(item));
        }
    }
}
