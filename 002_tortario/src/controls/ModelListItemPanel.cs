/*
 * Shows one ModelListItem as a WPF list entry in one of three layouts: details, thumbnails or
 * large thumbnails. Each layout has a read-only and an editable copy of the name (and, in the
 * thumbnail layouts, the description), and all copies are kept equal. A single left click on an
 * already selected entry starts a timer set to the system double-click time; if no double click
 * clears the pending flag first, rename mode opens on the UI thread. Return, or deselecting while
 * renaming, copies the active layout's edit boxes into the item and raises ItemChanged only when
 * something differs. Context menu commands save to or remove from the library through Settings, or
 * raise ItemClosed; Item must be set before the setters, rename or library actions run, since they
 * dereference it.
 */
using tortario.common;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using NLog;
using System.Timers;

namespace tortario.controls
{
    /// <summary>
    /// Interaction logic for ModelListItemPanel.xaml
    /// </summary>
    public partial class ModelListItemPanel : UserControl
    {
        /// <summary>
        /// Shared by ItemChanged and ItemClosed; both pass this panel as sender and the item
        /// wrapped in ModelListItemChangedEventArgs.
        /// </summary>
        public delegate void ModelListItemChangedHandler(object sender, ModelListItemChangedEventArgs e);

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Setting it immediately changes the panel height and which layout grid is visible.
        /// </summary>
        public ItemViewType ViewType
        {
            get { return this.itemViewType; }
            set { SetViewType(value); }
        }

        public ModelListItem Item
        {
            get { return this.item; }
            set { SetItem(value); }
        }

        /// <summary>
        /// Setting false while renaming saves the edits and then hides the edit boxes; setting true
        /// only records the flag, which UserControl_MouseDown checks before arming rename.
        /// </summary>
        public bool IsSelected
        {
            get { return this.isSelected; }
            set { SetIsSelected(value); }
        }
        
        /// <summary>
        /// Panel heights per layout; Collapse sets height 0 and Expand restores one of these
        /// through SetViewType.
        /// </summary>
        private const int DETAILS_HEIGHT = 32;
        private const int THUMBNAIL_HEIGHT = 56;
        private const int LARGE_THUMBNAIL_HEIGHT = 104;

        private bool canRename;
        private bool isSelected;
        /// <summary>
        /// renameActive is true only between EnableRenameMode and DisableRenameMode; singleClick is
        /// set by a left press on a selected panel, cleared by any double click, and read when the
        /// click timer elapses.
        /// </summary>
        private bool renameActive;
        private bool singleClick;
        private string defaultImagePath;
        private ModelListItem item;
        private ItemViewType itemViewType;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, which is why its handler
        /// marshals to the dispatcher.
        /// </summary>
        private Timer clickTimer;

        public event ModelListItemChangedHandler ItemChanged;
        public event ModelListItemChangedHandler ItemClosed;

        public ModelListItemPanel()
        {
            InitializeComponent();

            // Runs after InitializeComponent because it touches named XAML elements that exist
            // only after that call.
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            this.canRename = true;
            this.isSelected = false;
            this.renameActive = false;
            this.itemViewType = ItemViewType.Details;
            // Absolute path under the application base directory; SetItem falls back to it when
            // the item has no image or the file is missing.
            this.defaultImagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "content/thumbnails/default-tn.png");

            SetupClickTimer();
            ShowDetailsView();
            DisableRenameMode();
        }

        private void SetupClickTimer()
        {
            this.clickTimer = new Timer();
            // The interval equals the OS double-click time in milliseconds (for example 500), so a
            // second click within that window can stop the timer before it elapses.
            this.clickTimer.Interval = System.Windows.Forms.SystemInformation.DoubleClickTime;
            this.clickTimer.Elapsed += new ElapsedEventHandler(clickTimer_Elapsed);
        }

        private void clickTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopped first so the timer fires once per click instead of repeating at every
            // interval.
            this.clickTimer.Stop();

            // singleClick is false when a double click arrived during the wait, in which case
            // rename is skipped.
            if (this.singleClick)
            {
                // Invoke moves the call onto the UI thread, since EnableRenameMode changes
                // controls.
                Dispatcher.Invoke(new Action(() =>
                {
                    EnableRenameMode();
                }));
            }
        }

        private void SetViewType(ItemViewType value)
        {
            this.itemViewType = value;

            // A value outside the three cases is stored but leaves the visible layout unchanged.
            switch (itemViewType)
            {
                case ItemViewType.Details:
                    ShowDetailsView();
                    break;

                case ItemViewType.Thumbnails:
                    ShowThumbnailsView();
                    break;

                case ItemViewType.LargeThumbnails:
                    ShowLargeThumbnailsView();
                    break;
            }
        }

        private void SetIsSelected(bool value)
        {
            this.isSelected = value;

            if (!this.isSelected)
            {
                // Saving must come before DisableRenameMode, which clears renameActive and hides
                // the edit boxes without copying their text.
                if (this.renameActive)
                    SaveRename();

                DisableRenameMode();
            }
        }

        /// <summary>
        /// Each Show method sets the height and makes exactly one of the three grids visible.
        /// </summary>
        private void ShowDetailsView()
        {
            Height = DETAILS_HEIGHT;
            gridDetailsView.Visibility = Visibility.Visible;
            gridThumbnailsView.Visibility = Visibility.Collapsed;
            gridLargeThumbnailsView.Visibility = Visibility.Collapsed;
        }

        private void ShowThumbnailsView()
        {
            Height = THUMBNAIL_HEIGHT;
            gridDetailsView.Visibility = Visibility.Collapsed;
            gridThumbnailsView.Visibility = Visibility.Visible;
            gridLargeThumbnailsView.Visibility = Visibility.Collapsed;
        }

        private void ShowLargeThumbnailsView()
        {
            Height = LARGE_THUMBNAIL_HEIGHT;
            gridDetailsView.Visibility = Visibility.Collapsed;
            gridThumbnailsView.Visibility = Visibility.Collapsed;
            gridLargeThumbnailsView.Visibility = Visibility.Visible;
        }
       
        /// <summary>
        /// Updates the item and all six name controls without raising ItemChanged; SaveRename
        /// raises it after calling this.
        /// </summary>
        public void SetName(string name)
        {
            this.item.Name = name;
            this.textName.Text = name;
            this.textEditName.Text = name;
            this.thumbnailTextName.Text = name;
            this.thumbnailTextEditName.Text = name;
            this.thumbnailLargeTextName.Text = name;
            this.thumbnailLargeTextEditName.Text = name;
        }

        /// <summary>
        /// The description appears only in the two thumbnail layouts, so only four controls are
        /// updated.
        /// </summary>
        public void SetDescription(string description)
        {
            this.item.Description = description;
            this.thumbnailTextDescription.Text = description;
            this.thumbnailTextEditDescription.Text = description;
            this.thumbnailLargeTextDescription.Text = description;
            this.thumbnailLargeTextEditDescription.Text = description;
        }

        /// <summary>
        /// Dispatcher.Invoke blocks the caller until the UI thread has run the lambda, so this can
        /// be called from a worker thread. ImagePath is stored before loading, so it keeps the new
        /// path even if the load fails.
        /// </summary>
        public void SetThumbnailPathAsync(string thumbnailPath)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                this.item.ImagePath = thumbnailPath;

                try
                {
                    // FileShare.ReadWrite lets the file be read while another handle has it open
                    // for writing.
                    FileStream stream = new FileStream(thumbnailPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    BitmapImage bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.StreamSource = stream;
                    // OnLoad decodes the whole image during EndInit, so the stream can be closed
                    // afterwards and the bitmap still displays.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.EndInit();

                    thumbnailImage.Source = bitmap;
                    thumbnailLargeImage.Source = bitmap;

                    stream.Close();
                    stream.Dispose();
                }
                catch (Exception ex)
                {
                    // A failed load is only logged; both image controls keep their previous
                    // source.
                    Logger.Error(ex.Message + " - " + ex.StackTrace);
                }
            }));
        }

        public void SetThumbnailBackgroundAsync(string colorHex)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // One brush serves both layouts; there is no try/catch here, so an unparseable
                // colour string throws out of Invoke to the caller.
                SolidColorBrush scb = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorHex));
                gridThumbnailImage.Background = scb;
                gridLargeThumbnailImage.Background = scb;
            }));
        }

        public void SetWorkingPathAsync(string workingPath)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                this.item.WorkingPath = workingPath;
            }));
        }

        private void SetItem(ModelListItem value)
        {
            // Refreshes every layout's text and image from the new item; the view type and rename
            // state are left as they are.
            this.item = value;

            this.textName.Text = this.item.Name;
            this.textEditName.Text = this.item.Name;

            this.thumbnailTextName.Text = this.item.Name;
            this.thumbnailTextEditName.Text = this.item.Name;

            this.thumbnailLargeTextName.Text = this.item.Name;
            this.thumbnailLargeTextEditName.Text = this.item.Name;

            // A null or empty description is shown as an empty string in all four description
            // controls.
            if (string.IsNullOrEmpty(this.item.Description))
            {
                this.thumbnailTextDescription.Text = "";
                this.thumbnailTextEditDescription.Text = "";

                this.thumbnailLargeTextDescription.Text = "";
                this.thumbnailLargeTextEditDescription.Text = "";
            }
            else
            {
                this.thumbnailTextDescription.Text = this.item.Description;
                this.thumbnailTextEditDescription.Text = this.item.Description;

                this.thumbnailLargeTextDescription.Text = this.item.Description;
                this.thumbnailLargeTextEditDescription.Text = this.item.Description;
            }

            // The default path is written onto the item itself, so after this step item.ImagePath
            // is non-empty.
            if (string.IsNullOrEmpty(this.item.ImagePath) ||
                !File.Exists(this.item.ImagePath))
            {
                this.item.ImagePath = this.defaultImagePath;
            }

            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            // OnLoad with IgnoreImageCache rereads the file from disk even if the same path was
            // loaded before, so a rewritten thumbnail shows its new content.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            bitmap.UriSource = new Uri(this.item.ImagePath);
            bitmap.EndInit();

            this.thumbnailImage.Source = bitmap;
            this.thumbnailLargeImage.Source = bitmap;
        }
        
        /// <summary>
        /// Height is zeroed as well as collapsed; Expand reapplies the layout height from the
        /// stored view type.
        /// </summary>
        public void Collapse()
        {
            Height = 0;
            Visibility = Visibility.Collapsed;
        }

        public void Expand()
        {
            Visibility = Visibility.Visible;
            SetViewType(this.itemViewType);
        }
        
        private void EnableRenameMode()
        {
            // Stopped here too because the Rename menu command can open rename mode while a click
            // timer is still pending.
            this.clickTimer.Stop();

            if (this.canRename)
            {
                this.renameActive = true;

                this.textEditName.Visibility = Visibility.Visible;
                this.textName.Visibility = Visibility.Hidden;

                this.thumbnailTextEditName.Visibility = Visibility.Visible;
                this.thumbnailTextName.Visibility = Visibility.Hidden;

                this.thumbnailTextEditDescription.Visibility = Visibility.Visible;
                this.thumbnailTextDescription.Visibility = Visibility.Hidden;

                this.thumbnailLargeTextEditName.Visibility = Visibility.Visible;
                this.thumbnailLargeTextName.Visibility = Visibility.Hidden;

                this.thumbnailLargeTextEditDescription.Visibility = Visibility.Visible;
                this.thumbnailLargeTextDescription.Visibility = Visibility.Hidden;

                // Only the edit box of the visible layout receives focus.
                switch (this.itemViewType)
                {
                    case ItemViewType.Details:
                        this.textEditName.Focus();
                        break;

                    case ItemViewType.Thumbnails:
                        this.thumbnailTextEditName.Focus();
                        break;

                    case ItemViewType.LargeThumbnails:
                        this.thumbnailLargeTextEditName.Focus();
                        break;
                }
            }
        }
        
        /// <summary>
        /// Does not copy edited text back to the item; callers that need a save call SaveRename
        /// first.
        /// </summary>
        private void DisableRenameMode()
        {
            this.textEditName.Visibility = Visibility.Hidden;
            this.textName.Visibility = Visibility.Visible;

            this.thumbnailTextEditName.Visibility = Visibility.Hidden;
            this.thumbnailTextName.Visibility = Visibility.Visible;

            this.thumbnailTextEditDescription.Visibility = Visibility.Hidden;
            this.thumbnailTextDescription.Visibility = Visibility.Visible;

            this.thumbnailLargeTextEditName.Visibility = Visibility.Hidden;
            this.thumbnailLargeTextName.Visibility = Visibility.Visible;

            this.thumbnailLargeTextEditDescription.Visibility = Visibility.Hidden;
            this.thumbnailLargeTextDescription.Visibility = Visibility.Visible;

            this.renameActive = false;
        }

        private void cmiRename_Click(object sender, RoutedEventArgs e)
        {
            EnableRenameMode();
        }

        private void TextEdit_KeyDown(object sender, KeyEventArgs e)
        {
            // Return while not renaming is ignored.
            if (e.Key == Key.Return && this.renameActive)
            {
                SaveRename();
                DisableRenameMode();
            }
        }

        private void SaveRename()
        {
            // Starting from the current values means the Details layout, which has no description
            // box, leaves the description untouched.
            string name = this.item.Name;
            string description = this.item.Description;

            switch (this.itemViewType)
            {
                case ItemViewType.Details:
                    name = this.textEditName.Text;
                    break;

                case ItemViewType.Thumbnails:
                    name = this.thumbnailTextEditName.Text;
                    description = this.thumbnailTextEditDescription.Text;
                    break;

                case ItemViewType.LargeThumbnails:
                    name = this.thumbnailLargeTextEditName.Text;
                    description = this.thumbnailLargeTextEditDescription.Text;
                    break;
            }

            bool itemChanged = false;

            // Compared by string value: renaming "Box" to "Box" changes nothing and raises no
            // event.
            if (name != item.Name)
            {
                SetName(name);
                itemChanged = true;
            }

            // If the item's description is null, the edit box holds "" after SetItem, so ""
            // differs from null here and SetDescription("") runs and ItemChanged fires even when
            // only the name was left alone.
            if (description != item.Description)
            {
                SetDescription(description);
                itemChanged = true;
            }

            if (itemChanged) RaiseItemChanged(this.item);
        }

        public void RaiseItemChanged(ModelListItem item)
        {
            // Skips raising the event when nobody has subscribed.
            if (ItemChanged != null) ItemChanged(this, new ModelListItemChangedEventArgs(item));
        }

        public void RaiseItemClosed(ModelListItem item)
        {
            if (ItemClosed != null) ItemClosed(this, new ModelListItemChangedEventArgs(item));
        }

        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }
        
        private void cmiSaveToLibrary_Click(object sender, RoutedEventArgs e)
        {
            SaveToLibrary();
        }

        private void SaveToLibrary()
        {
            // Category becomes the mesh type's folder plus "Library", for example
            // "Models/Library"; the key returned by Settings is stored for RemoveFromLibrary.
            this.item.Category = CreateItemCategory(item.MeshType, "Library");
            this.item.LibraryKey = Settings.SaveItemToLibrary(item);

            RaiseItemChanged(this.item);
        }

        /// <summary>
        /// Maps the item's mesh type to a folder prefix followed by name, for example Script with
        /// "User" gives "Scripts/User"; any other mesh type yields an empty string.
        /// </summary>
        private string CreateItemCategory(MeshSourceType sourceType, string name)
        {
            string category = "";
            switch (item.MeshType)
            {
                case MeshSourceType.Model:
                    category = "Models/" + name;
                    break;

                case MeshSourceType.Script:
                    category = "Scripts/" + name;
                    break;

                case MeshSourceType.ProductSeries:
                    category = "Series/" + name;
                    break;

                case MeshSourceType.Workplane:
                    category = "Workplanes/" + name;
                    break;
            }
            return category;
        }

        /// <summary>
        /// Escape hides the edit boxes without saving, so the item keeps its previous name and
        /// description.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                DisableRenameMode();
        }

        /// <summary>
        /// Both double-click handlers clear singleClick so a timer that elapses afterwards does not
        /// open rename mode.
        /// </summary>
        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.singleClick = false;
        }
        
        private void TextEdit_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.singleClick = false;
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left press on an already selected panel arms rename; presses while unselected
            // do nothing here.
            if (IsSelected && e.ChangedButton == MouseButton.Left)
            {
                // A ClickCount of 1 starts the wait; 2 or more cancels it at once.
                if (e.ClickCount < 2)
                {
                    this.singleClick = true;
                    this.clickTimer.Start();
                }
                else if (e.ClickCount >= 2)
                {
                    this.singleClick = false;
                    this.clickTimer.Stop();
                }
            }
        }

        private void cmiRemoveFromLibrary_Click(object sender, RoutedEventArgs e)
        {
            RemoveFromLibrary();
        }

        private void RemoveFromLibrary()
        {
            // Items without a library key are left unchanged and raise no event.
            if (!string.IsNullOrEmpty(item.LibraryKey))
            {
                Settings.RemoveItemFromLibrary(item);
                // Category reverts to the mesh type's folder plus "User", for example
                // "Models/User", and the empty key marks the item as not in the library.
                this.item.Category = CreateItemCategory(item.MeshType, "User");
                this.item.LibraryKey = "";

                RaiseItemChanged(this.item);
            }
        }

        /// <summary>
        /// Only raises ItemClosed; the panel does not remove itself.
        /// </summary>
        private void cmiClose_Click(object sender, RoutedEventArgs e)
        {
            RaiseItemClosed(this.item);
        }
    }
}
