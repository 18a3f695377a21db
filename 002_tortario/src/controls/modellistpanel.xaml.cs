/*
 * Shows a searchable, grouped list of mesh-source items (models, scripts, series, workplanes) and
 * passes user actions to its host. Items live in four dictionaries that must stay in step: items
 * and panels keyed by item key, group header panels keyed by category, and group assignments
 * mapping each category to the item keys listed beneath it. Adding an item creates its category
 * header if needed and inserts the item panel directly below that header in panelSourceHost.
 * Closing or re-categorising an item undoes or moves that placement, then RefreshVisibleGroups
 * hides headers that hold no items. Searches remove nothing; they collapse or expand item panels
 * and hide or show headers, matching either item names or group names.
 */
using tortario.common;
using tortario.generators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace tortario.controls
{
    /// <summary>
    /// Interaction logic for ModelListPanel.xaml
    /// </summary>
    public partial class ModelListPanel : UserControl
    {
        private bool addMeshVisible;
        private bool headerVisible;
        private string searchText;
        /// <summary>
        /// Key of the item panel currently marked selected; LoadDefaults and CloseItemPanel set it
        /// to "", which is not a key in items, so no panel is selected.
        /// </summary>
        private string selectedItemKey;
        private ItemViewType itemViewType;
        private SearchType searchType;
        /// <summary>
        /// Every item shown, keyed by ModelListItem.Key; AddItem skips an item whose key is already
        /// here.
        /// </summary>
        private Dictionary<string, ModelListItem> items;
        /// <summary>
        /// Item panels under the same keys as items; entries are added and removed together with
        /// items.
        /// </summary>
        private Dictionary<string, ModelListItemPanel> panels;
        /// <summary>
        /// Group header panels keyed by category name, the same string as ModelListItem.Category.
        /// </summary>
        private Dictionary<string, ModelListGroupPanel> groupPanels;
        /// <summary>
        /// Category name to the set of item keys placed under that header; the collapse handler and
        /// the group search walk these sets.
        /// </summary>
        private Dictionary<string, HashSet<string>> groupAssignments;

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Raised when an item is double-clicked and when AddNewItem creates an item.
        /// </summary>
        public event ModelListItemViewHandler ItemViewRequested;

        /// <summary>
        /// Forwarded from an item panel after this control has moved the panel to its new group, if
        /// needed.
        /// </summary>
        public event ModelListItemChangedHandler ItemChanged;

        /// <summary>
        /// Forwarded from an item panel after its panel and entries have been removed.
        /// </summary>
        public event ModelListItemChangedHandler ItemClosed;

        public delegate void ModelListItemViewHandler(object sender, ModelListItemViewEventArgs e);

        public delegate void ModelListItemChangedHandler(object sender, ModelListItemChangedEventArgs e);

        public bool AddMeshVisible
        {
            get
            {
                return addMeshVisible;
            }
            set
            {
                SetAddMeshVisible(value);
            }
        }

        public bool HeaderVisible
        {
            get
            {
                return headerVisible;
            }
            set
            {
                SetHeaderVisibile(value);
            }
        }

        string completedActions = "";

        /// <summary>
        /// Any exception from InitializeComponent or LoadDefaults is logged rather than thrown, so
        /// the control is still constructed even if setup stopped partway.
        /// </summary>
        public ModelListPanel()
        {
            try
            {
                InitializeComponent();
                LoadDefaults();
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
        }

        /// <summary>
        /// Walks the InnerException chain recursively, writing one error entry per level, outermost
        /// first.
        /// </summary>
        private void LogException(Exception ex)
        {
            Logger.Error("Exception in ModelList Setup - " + ex.Source + " - " + ex.Message + " - " + ex.StackTrace);
            if (ex.InnerException != null)
            {
                LogException(ex.InnerException);
            }
        }

        /// <summary>
        /// The dictionaries must exist before SetSearchType and AddGroupIfNotExists run at the end,
        /// since AddGroupIfNotExists writes to groupPanels and groupAssignments.
        /// </summary>
        private void LoadDefaults()
        {
            this.selectedItemKey = "";
            this.itemViewType = ItemViewType.Thumbnails;
            this.searchType = SearchType.Item;
            this.completedActions += "Initialized First\n";
            this.items = new Dictionary<string, ModelListItem>();
            this.completedActions += "Model List\n";
            this.panels = new Dictionary<string, ModelListItemPanel>();
            this.completedActions += "Initialized Item Panel\n";
            this.groupPanels = new Dictionary<string, ModelListGroupPanel>();
            this.completedActions += "Initialized Model List group\n";
            this.groupAssignments = new Dictionary<string, HashSet<string>>();
            this.completedActions += "Initialized Vars\n";
            // The add-item combo box offers every MeshSourceType except Unknown; index 0 is then
            // selected, so the add button reads a valid value without the user picking one.
            var enumData = Enum.GetValues(typeof(MeshSourceType))
                     .Cast<MeshSourceType>()
                     .Where(t => t != MeshSourceType.Unknown)
                     .ToList();
            this.completedActions += "Mesh Types\n";
            this.cboSourceTypes.ItemsSource = enumData;
            this.completedActions += "Set Items Source\n";
            cboSourceTypes.SelectedIndex = 0;
            this.completedActions += "Set Index\n";
            this.SetSearchType(SearchType.Item);

            this.completedActions += "Set Search Type\n";
            // Each new group header is inserted at index 0, so after these two calls
            // Scripts/Templates sits above Scripts/Examples.
            this.AddGroupIfNotExists("Scripts/Examples");
            this.AddGroupIfNotExists("Scripts/Templates");
        }

        /// <summary>
        /// Showing gives the header row a fixed height of 48; hiding sets both height 0 and
        /// Collapsed so the row takes no space.
        /// </summary>
        private void SetHeaderVisibile(bool value)
        {
            this.headerVisible = value;

            if (this.headerVisible)
            {
                this.gridHeader.Height = 48;
                this.gridHeader.Visibility = Visibility.Visible;
            }
            else
            {
                this.gridHeader.Height = 0;
                this.gridHeader.Visibility = Visibility.Collapsed;
            }
        }

        private void SetAddMeshVisible(bool value)
        {
            this.addMeshVisible = value;

            // Hidden, unlike Collapsed, keeps the button's layout space, so the header does not
            // shift when the button is toggled.
            this.btnAddModelItem.Visibility = this.addMeshVisible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        }

        private void ToggleAddModelItem()
        {
            this.popupAddModelItem.IsOpen = !this.popupAddModelItem.IsOpen;
        }

        private void RaiseItemViewRequested(ModelListItem item)
        {
            if (ItemViewRequested != null)
                ItemViewRequested(this, new ModelListItemViewEventArgs(item));
        }

        /// <summary>
        /// Creates the header and its empty key set only for a new category name; repeated calls
        /// with a known name do nothing. New headers go to the top of panelSourceHost.
        /// </summary>
        private void AddGroupIfNotExists(string groupName)
        {
            if (!this.groupPanels.ContainsKey(groupName))
            {
                ModelListGroupPanel groupPanel = new ModelListGroupPanel();
                groupPanel.GroupName = groupName;
                groupPanel.GroupCollapsed += GroupPanel_GroupCollapsed;
                this.groupPanels.Add(groupName, groupPanel);
                this.panelSourceHost.Children.Insert(0, groupPanel);
                this.groupAssignments.Add(groupName, new HashSet<string>());
            }
        }

        /// <summary>
        /// Collapses or expands every item panel assigned to the header that raised the event;
        /// headers with no assignment set are ignored.
        /// </summary>
        private void GroupPanel_GroupCollapsed(object sender, ModelListGroupCollapsedEventArgs e)
        {
            if (sender is ModelListGroupPanel)
            {
                string gname = ((ModelListGroupPanel)sender).GroupName;

                if (this.groupAssignments.ContainsKey(gname))
                {
                    foreach (var item in this.groupAssignments[gname])
                    {
                        if (e.GetCollapsed())
                        {
                            this.panels[item].Collapse();
                        }
                        else
                        {
                            this.panels[item].Expand();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The panel takes the current view type so it matches panels that already exist. Example:
        /// host holds [Templates header 0, Examples header 1, item x 2]; an item in
        /// Scripts/Examples gets group index 1 and is inserted at 2, above x, so the newest item of
        /// a group shows first.
        /// </summary>
        private void AddItemPanel(ModelListItem item)
        {
            ModelListItemPanel panel = new ModelListItemPanel();
            panel.Item = item;
            panel.ViewType = this.itemViewType;
            panel.MouseUp += ItemPanel_MouseUp;
            panel.MouseDoubleClick += ItemPanel_MouseDoubleClick;
            panel.ItemChanged += ItemPanel_ItemChanged;
            panel.ItemClosed += ItemPanel_ItemClosed;

            // Must run before GetGroupIndex so the category's header and key set exist when the
            // panel is placed.
            AddGroupIfNotExists(item.Category);

            this.panels.Add(item.Key, panel);

            int groupIndex = GetGroupIndex(item.Category);
            if (groupIndex > -1)
            {
                this.groupAssignments[item.Category].Add(item.Key);
                this.panelSourceHost.Children.Insert(groupIndex + 1, panel);
            }
            else
            {
                this.panelSourceHost.Children.Add(panel);
            }

            RefreshVisibleGroups();
        }

        /// <summary>
        /// Internal cleanup runs before the event is raised, so a host handler sees the panel
        /// already gone.
        /// </summary>
        private void ItemPanel_ItemClosed(object sender, ModelListItemChangedEventArgs e)
        {
            this.HandleItemClosed(e.GetItem());

            RaiseItemClosed(e.GetItem());
        }

        /// <summary>
        /// A null item is skipped here, though ItemPanel_ItemClosed still raises ItemClosed with
        /// it.
        /// </summary>
        private void HandleItemClosed(ModelListItem item)
        {
            if (item != null)
            {
                //REMOVE item from UI
                CloseItemPanel(item);
            }
        }

        /// <summary>
        /// Detaches the four handlers that AddItemPanel attached, then removes the panel from the
        /// host, its group set, panels and items. The selection is cleared whether or not the
        /// closed item was the selected one.
        /// </summary>
        private void CloseItemPanel(ModelListItem item)
        {
            // Makes sure the category's header and key set exist before the group lookup below.
            AddGroupIfNotExists(item.Category);

            if (this.panels.ContainsKey(item.Key))
            {
                ModelListItemPanel panel = this.panels[item.Key];
                panel.MouseUp -= ItemPanel_MouseUp;
                panel.MouseDoubleClick -= ItemPanel_MouseDoubleClick;
                panel.ItemChanged -= ItemPanel_ItemChanged;
                panel.ItemClosed -= ItemPanel_ItemClosed;
                this.panelSourceHost.Children.Remove(panel);

                if (GetGroupIndex(item.Category) > -1)
                {
                    this.groupAssignments[item.Category].Remove(item.Key);
                }

                this.panels.Remove(item.Key);
                this.items.Remove(item.Key);

                this.selectedItemKey = "";

                // Hides the header if this was the last item in its category.
                RefreshVisibleGroups();
            }
        }

        private void ItemPanel_ItemChanged(object sender, ModelListItemChangedEventArgs e)
        {
            HandleItemChanged(e.GetItem());

            RaiseItemChanged(e.GetItem());
        }

        /// <summary>
        /// Does nothing when the item's key is already in the set of its current category.
        /// Otherwise it finds the set that still holds the key and moves the panel. Example: item
        /// m1 changes from Models/User to Models/Imported; the new set lacks m1, the scan finds
        /// Models/User, and ChangeGroupAssignment moves m1 under a new Models/Imported header.
        /// </summary>
        private void HandleItemChanged(ModelListItem item)
        {
            //determine if panel is in different group
            bool changeGroupAssignment = true;
            if (this.groupAssignments.ContainsKey(item.Category))
            {
                if (this.groupAssignments[item.Category].Contains(item.Key))
                {
                    changeGroupAssignment = false;
                }
            }

            if (changeGroupAssignment)
            {
                // Stays empty if no set holds the key; break leaves only the inner loop, and the
                // outer loop keeps scanning the remaining groups.
                string previousCategory = "";
                foreach (var key in this.groupAssignments.Keys)
                {
                    foreach (var ikey in this.groupAssignments[key])
                    {
                        if (item.Key == ikey)
                        {
                            previousCategory = key;
                            break;
                        }
                    }
                }

                ChangeGroupAssignment(item, previousCategory, item.Category);
            }
        }

        /// <summary>
        /// The panel is removed from the host before the header index is read, because removing a
        /// panel that sat above the header shifts the header's index down by one.
        /// </summary>
        private void ChangeGroupAssignment(ModelListItem item, string previousCategory, string newCategory)
        {
            AddGroupIfNotExists(newCategory);

            // Throws if the key has no panel; callers pass items whose panels exist.
            ModelListItemPanel panel = this.panels[item.Key];

            this.panelSourceHost.Children.Remove(panel);

            if (this.groupAssignments.ContainsKey(previousCategory))
            {
                this.groupAssignments[previousCategory].Remove(item.Key);
            }

            var groupIndex = GetGroupIndex(newCategory);
            if (groupIndex > -1)
            {
                this.groupAssignments[newCategory].Add(item.Key);
                this.panelSourceHost.Children.Insert(groupIndex + 1, panel);
            }
            else
            {
                this.panelSourceHost.Children.Add(panel);
            }

            RefreshVisibleGroups();
        }

        /// <summary>
        /// Selection changes only on a key different from the current one. The previous panel is
        /// deselected only if its key is still in items, which also covers the initial empty key.
        /// </summary>
        private void ItemPanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is ModelListItemPanel)
            {
                ModelListItemPanel panel = (ModelListItemPanel)sender;
                string key = panel.Item.Key;

                if (key != this.selectedItemKey)
                {
                    if (this.items.ContainsKey(this.selectedItemKey))
                    {
                        this.panels[this.selectedItemKey].IsSelected = false;
                    }

                    this.selectedItemKey = key;
                    panel.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Returns the header's position in panelSourceHost.Children, or -1 when the category has
        /// no header or the header is not in the host.
        /// </summary>
        private int GetGroupIndex(string groupName)
        {
            int retVal = -1;

            if (this.groupPanels.ContainsKey(groupName))
            {
                ModelListGroupPanel grpPanel = this.groupPanels[groupName];

                retVal = this.panelSourceHost.Children.IndexOf(grpPanel);
            }

            return retVal;
        }

        /// <summary>
        /// Only double-clicks on item panels ask the host to open the item.
        /// </summary>
        private void ItemPanel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is ModelListItemPanel)
            {
                ModelListItemPanel panel = (ModelListItemPanel)sender;

                this.RaiseItemViewRequested(panel.Item);
            }
        }

        public void RaiseItemChanged(ModelListItem item)
        {
            if (this.ItemChanged != null)
            {
                this.ItemChanged(this, new ModelListItemChangedEventArgs(item));
            }
        }

        public void RaiseItemClosed(ModelListItem item)
        {
            if (this.ItemClosed != null)
            {
                this.ItemClosed(this, new ModelListItemChangedEventArgs(item));
            }
        }

        /// <summary>
        /// Ignores null items and keys already present, so adding the same list twice creates no
        /// duplicate panels.
        /// </summary>
        private void AddItem(ModelListItem item)
        {
            if (item != null)
            {
                if (!this.items.ContainsKey(item.Key))
                {
                    this.items.Add(item.Key, item);

                    AddItemPanel(item);
                }
            }
        }

        /// <summary>
        /// The cast reads the combo box value that LoadDefaults filled with MeshSourceType values
        /// and set to index 0.
        /// </summary>
        private void btnPopupAddModelItem_Click(object sender, RoutedEventArgs e)
        {
            MeshSourceType meshType = MeshSourceType.Model;
            meshType = (MeshSourceType)this.cboSourceTypes.SelectedValue;

            AddNewItem(meshType);
        }

        /// <summary>
        /// The view request is raised even if AddItem skipped the item because its key already
        /// existed; the add popup is closed last.
        /// </summary>
        public void AddNewItem(MeshSourceType meshType)
        {
            var item = CreateItem(meshType);

            this.AddItem(item);

            RaiseItemViewRequested(item);

            this.popupAddModelItem.IsOpen = false;
        }

        /// <summary>
        /// Builds an item with the caller's key and name, a default thumbnail under
        /// content/thumbnails in the application base directory, and a "User" category for each of
        /// the four handled types. Other types keep ModelListItem's default Category.
        /// </summary>
        public static ModelListItem CreateItem(MeshSourceType meshType, string key, string name)
        {
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var imagePath = System.IO.Path.Combine(baseDirectory, "content/thumbnails/default-tn.png");

            ModelListItem item = new ModelListItem();
            item.MeshType = meshType;
            item.ImagePath = imagePath;
            item.Key = key;
            item.Name = name;

            switch (meshType)
            {
                case MeshSourceType.Model:
                    item.Category = "Models/User";
                    break;
                case MeshSourceType.Script:
                    item.Category = "Scripts/User";
                    break;
                case MeshSourceType.ProductSeries:
                    item.Category = "Series/User";
                    break;
                case MeshSourceType.Workplane:
                    item.Category = "Workplanes/User";
                    break;
            }

            return item;
        }

        /// <summary>
        /// Asks SourceFactory for a new key, then reads SourceFactory.NextSourceId for the display
        /// name, such as "Script " followed by that id. Types not handled by the switch keep
        /// ModelListItem's default Key, Name and Category.
        /// </summary>
        private ModelListItem CreateItem(MeshSourceType meshType)
        {
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var imagePath = System.IO.Path.Combine(baseDirectory, "scripts/default-tn.png");

            ModelListItem item = new ModelListItem();
            item.MeshType = meshType;
            item.ImagePath = imagePath;
            switch (meshType)
            {
                case MeshSourceType.Model:
                    item.Key = SourceFactory.GetNextSourceKey(meshType);
                    item.Name = "Model " + SourceFactory.NextSourceId.ToString();
                    item.Category = "Models/User";
                    break;
                case MeshSourceType.Script:
                    item.Key = SourceFactory.GetNextSourceKey(meshType);
                    item.Name = "Script " + SourceFactory.NextSourceId.ToString();
                    item.Category = "Scripts/User";
                    break;
                case MeshSourceType.ProductSeries:
                    item.Key = SourceFactory.GetNextSourceKey(meshType);
                    item.Name = "Series " + SourceFactory.NextSourceId.ToString();
                    item.Category = "Series/User";
                    break;
                case MeshSourceType.Workplane:
                    item.Key = SourceFactory.GetNextSourceKey(meshType);
                    item.Name = "Workplane " + SourceFactory.NextSourceId.ToString();
                    item.Category = "Workplanes/User";
                    break;
            }

            return item;
        }

        private void btnPopupCancel_Click(object sender, RoutedEventArgs e)
        {
            this.popupAddModelItem.IsOpen = false;
        }

        private void btnToggleSort_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The ChangeSource methods forward to the panel for itemKey and silently ignore unknown
        /// keys.
        /// </summary>
        public void ChangeSourceName(string itemKey, string name)
        {
            if (this.panels.ContainsKey(itemKey))
            {
                this.panels[itemKey].SetName(name);
            }
        }

        public void ChangeSourceThumbnail(string itemKey, string thumbnailPath)
        {
            if (this.panels.ContainsKey(itemKey))
            {
                this.panels[itemKey].SetThumbnailPathAsync(thumbnailPath);
            }
        }

        public void ChangeSourceWorkingPath(string itemKey, string workingPath)
        {
            if (this.panels.ContainsKey(itemKey))
            {
                this.panels[itemKey].SetWorkingPathAsync(workingPath);
            }
        }

        public void ChangeSourceThumbnailBackground(string itemKey, string backgroundColorHex)
        {
            if (this.panels.ContainsKey(itemKey))
            {
                this.panels[itemKey].SetThumbnailBackgroundAsync(backgroundColorHex);
            }
        }

        /// <summary>
        /// The filter is a case-insensitive substring of the category; null or empty keeps every
        /// item. Example: "scripts" keeps Scripts/User and Scripts/Examples but not Models/User.
        /// </summary>
        public void AddItems(List<ModelListItem> items, string categoryFilter = "")
        {
            string cFilterLower = "";
            if (categoryFilter != null)
            {
                cFilterLower = categoryFilter.ToLower();
            }

            AddItemsByName(items.FindAll(item => string.IsNullOrEmpty(cFilterLower) || item.Category.ToLower().Contains(cFilterLower)));
        }

        public void AddDefaultItems(List<ModelListItem> items)
        {
            // Only items flagged IsDefault are added, with the same name ordering as AddItems.
            AddItemsByName(items.FindAll(item => item.IsDefault));
        }

        /// <summary>
        /// Each AddItem inserts just under the group header, which pushes earlier items down.
        /// Adding in descending name order gives ascending display order: names A, B, C are added
        /// as C, B, A and shown as A, B, C. Items of the same name (library items saved under one
        /// name) are all listed.
        /// </summary>
        private void AddItemsByName(List<ModelListItem> items)
        {
            // string.Compare(b, a) gives a descending, culture-aware order. FindAll in both
            // callers builds a new list, so this in-place sort leaves the callers' lists
            // untouched.
            items.Sort((a, b) => string.Compare(b.Name, a.Name));

            foreach (var item in items)
            {
                this.AddItem(item);
            }
        }

        private void btnAddModelItem_Click(object sender, RoutedEventArgs e)
        {
            ToggleAddModelItem();
        }

        /// <summary>
        /// The three view methods do nothing when the type is already current; otherwise they
        /// update the field, which AddItemPanel also uses for new panels, and every existing panel.
        /// </summary>
        private void ShowDetailsView()
        {
            if (itemViewType != ItemViewType.Details)
            {
                itemViewType = ItemViewType.Details;

                foreach (string key in this.panels.Keys)
                {
                    this.panels[key].ViewType = itemViewType;
                }
            }
        }

        private void ShowThumbnailsView()
        {
            if (itemViewType != ItemViewType.Thumbnails)
            {
                itemViewType = ItemViewType.Thumbnails;
                foreach (string key in this.panels.Keys)
                {
                    this.panels[key].ViewType = itemViewType;
                }
            }
        }

        private void ShowLargeThumbnailsView()
        {
            if (itemViewType != ItemViewType.LargeThumbnails)
            {
                itemViewType = ItemViewType.LargeThumbnails;

                foreach (string key in this.panels.Keys)
                {
                    this.panels[key].ViewType = itemViewType;
                }
            }
        }

        private void btnViewThumbnails_Click(object sender, RoutedEventArgs e)
        {
            ShowThumbnailsView();
        }

        private void btnViewDetails_Click(object sender, RoutedEventArgs e)
        {
            ShowDetailsView();
        }

        private void btnViewLargeThumbnails_Click(object sender, RoutedEventArgs e)
        {
            ShowLargeThumbnailsView();
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            RunSearch();
        }

        /// <summary>
        /// Empty text restores the full list. A "group:" prefix switches to group mode, but text
        /// without the prefix never switches back, so group mode stays until Item is chosen from
        /// the context menu. In group mode a plain "models" is then used directly as the group
        /// pattern.
        /// </summary>
        private void RunSearch()
        {
            searchText = this.tboxSearch.Text;

            if (string.IsNullOrEmpty(searchText))
            {
                ClearSearch();
                return;
            }

            SearchType searchType = FindSearchType(searchText);

            if ((searchType != this.searchType) && (searchType != SearchType.Item))
            {
                SetSearchType(searchType);
            }

            if (this.searchType == SearchType.Item)
            {
                SearchItems(searchText);
            }
            else if (this.searchType == SearchType.Group)
            {
                SearchGroups(searchText);
            }
        }

        /// <summary>
        /// Item mode hides the search-type row (height 0) and uses the 8-high bottom spacer
        /// instead; group mode shows the 22-high row and drops the spacer. The label text is
        /// rebuilt as "(Search Type = Item)" or "(Search Type = Group)".
        /// </summary>
        private void SetSearchType(SearchType value)
        {
            this.searchType = value;

            string st = "(Search Type = ";

            if (this.searchType == SearchType.Item)
            {
                st += "Item";
                this.gridSearchType.Height = 0;
                this.gridSearchSpacerBottom.Height = 8;
            }
            else if (this.searchType == SearchType.Group)
            {
                st += "Group";
                this.gridSearchType.Height = 22;
                this.gridSearchSpacerBottom.Height = 0;
            }

            st += ")";

            this.textSearchType.Text = st;
        }

        private SearchType FindSearchType(string searchText)
        {
            SearchType retVal = SearchType.Item;

            if (!string.IsNullOrEmpty(searchText))
            {
                // The text is trimmed for this prefix test. SearchGroups trims its pattern after
                // removing the prefix.
                if (searchText.ToLower().Trim().StartsWith("group:"))
                {
                    retVal = SearchType.Group;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Shows every group header and expands every item panel, whatever RefreshVisibleGroups had
        /// hidden, until the next add, close or move refreshes the headers.
        /// </summary>
        private void ClearSearch()
        {
            foreach (var key in this.groupPanels.Keys)
            {
                this.groupPanels[key].ShowPanel();
            }

            foreach (var key in this.panels.Keys)
            {
                this.panels[key].Expand();
            }
        }

        /// <summary>
        /// The pattern is the lowercased text with every "group:" removed and then trimmed, matched
        /// case-insensitively against category names. Example: "Group: scripts" gives "scripts",
        /// which shows the three Scripts/ headers and their items and hides Models/User with its
        /// items collapsed.
        /// </summary>
        private void SearchGroups(string searchText)
        {
            // The literal fallback pattern matches only names containing that text, so an invalid
            // user pattern in practice hides every group.
            Regex regex = new Regex("DEFAULT-NO-MATCH");

            try
            {
                regex = new Regex(searchText.ToLower().Replace("group:", "").Trim(), RegexOptions.IgnoreCase);
            }
            catch (ArgumentException)
            {
                //invalid pattern - keep the default regex
            }

            foreach (var key in this.groupPanels.Keys)
            {
                var isMatch = regex.IsMatch(key);

                if (isMatch)
                {
                    this.groupPanels[key].ShowPanel();
                }
                else
                {
                    this.groupPanels[key].HidePanel();
                }

                if (this.groupAssignments.ContainsKey(key))
                {
                    foreach (var ikey in this.groupAssignments[key])
                    {
                        if (isMatch)
                        {
                            this.panels[ikey].Expand();
                        }
                        else
                        {
                            this.panels[ikey].Collapse();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The raw search text, untrimmed, is a case-insensitive pattern for item names. Each item
        /// panel is expanded or collapsed, and a header stays visible only if at least one of its
        /// items matched. Example: "^model" shows "Model 3" and hides Scripts/User if none of its
        /// names match.
        /// </summary>
        private void SearchItems(string searchText)
        {
            Regex regex = new Regex("DEFAULT-NO-MATCH");

            try
            {
                regex = new Regex(pattern: searchText, options: RegexOptions.IgnoreCase);
            }
            catch(ArgumentException)
            {
                //invalid pattern - keep the default regex
            }

            HashSet<string> matches = new HashSet<string>();
            // Every header starts at zero matches, so headers with no items at all are hidden by
            // the loop below.
            var groupMatchCounts = new Dictionary<string, int>();
            foreach (var gkey in this.groupPanels.Keys)
            {
                groupMatchCounts.Add(gkey, 0);
            }

            foreach (var key in this.items.Keys)
            {
                var item = this.items[key];
                bool isMatch = regex.IsMatch(item.Name); ;

                if (isMatch)
                {
                    matches.Add(key);

                    this.panels[key].Expand();
                    // Indexing by item.Category expects a header entry for that category;
                    // AddItemPanel and ChangeGroupAssignment create one for every item they place.
                    groupMatchCounts[item.Category]++;
                }
                else
                {
                    this.panels[key].Collapse();
                }
            }

            foreach (var key in groupMatchCounts.Keys)
            {
                if (groupMatchCounts[key] == 0)
                {
                    this.groupPanels[key].HidePanel();
                }
                else
                {
                    this.groupPanels[key].ShowPanel();
                }
            }
        }

        /// <summary>
        /// Counts items per category and shows only headers that have at least one item; a header
        /// with no entry in the counts is hidden. It does not look at the current search, so adding
        /// or closing an item during a search resets header visibility by count alone.
        /// </summary>
        private void RefreshVisibleGroups()
        {
            Dictionary<string, int> groupCounts = new Dictionary<string, int>();
            foreach (var key in this.items.Keys)
            {
                var category = this.items[key].Category;
                if (groupCounts.ContainsKey(category))
                {
                    groupCounts[category]++;
                }
                else
                {
                    groupCounts.Add(category, 1);
                }
            }

            foreach (var key in this.groupPanels.Keys)
            {
                if (groupCounts.ContainsKey(key))
                {
                    if (groupCounts[key] > 0)
                    {
                        this.groupPanels[key].ShowPanel();
                    }
                    else
                    {
                        this.groupPanels[key].HidePanel();
                    }
                }
                else
                {
                    this.groupPanels[key].HidePanel();
                }
            }
        }

        /// <summary>
        /// Pressing Return in the search box runs the same search as the search button.
        /// </summary>
        private void tboxSearch_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                RunSearch();
            }
        }

        /// <summary>
        /// Opens the search-type menu directly below its button; its two entries set Item or Group
        /// mode without running a search.
        /// </summary>
        private void btnSelectSearchType_Click(object sender, RoutedEventArgs e)
        {
            this.contextMenuSearchType.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            this.contextMenuSearchType.PlacementTarget = this.btnSelectSearchType;
            this.contextMenuSearchType.IsOpen = true;
        }

        private void cmiSearchTypeItem_Click(object sender, RoutedEventArgs e)
        {
            SetSearchType(SearchType.Item);
        }

        private void cmiSearchTypeGroup_Click(object sender, RoutedEventArgs e)
        {
            SetSearchType(SearchType.Group);
        }
    }
}
