/*
 * One row of an item list that shows an SvgEditorItem's name and can turn into an editable text
 * box to rename it. A left click on a row that is already selected starts a timer set to the
 * system double-click time. If no double click clears singleClick before the timer fires, the
 * timer thread passes EnableRenameMode to the UI thread. While renaming, Return saves the edited
 * name and raises ItemChanged only when the name differs, and Escape leaves rename mode. Every
 * mouse down raises ItemSelected, but the row paints itself selected only when its owner sets
 * IsSelected.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;
using System.Threading;
using System.Windows.Threading;
using NLog;
using System.Timers;
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;

namespace tortario.controls
{
    /// <summary>
    /// Interaction logic for SvgItemListItemPanel.xaml
    /// </summary>
    public partial class SvgItemListItemPanel : UserControl
    {
        bool canRename;
        bool isSelected;        
        bool renameActive;        
        /// <summary>
        /// Set on a single left click of a selected row and cleared by either double-click handler.
        /// The timer reads it to decide whether the click stood alone.
        /// </summary>
        bool singleClick;
        SvgEditorItem item;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not on the UI thread.
        /// </summary>
        System.Timers.Timer clickTimer;
        SolidColorBrush backgroundBrush;
        SolidColorBrush highlightBrush;

        public delegate void SvgEditorItemSelectedHandler(object sender, SvgEditorItemEventArgs e);
        public event SvgEditorItemSelectedHandler ItemSelected;

        public delegate void SvgEditorItemChangedHandler(object sender, SvgEditorItemEventArgs e);
        public event SvgEditorItemChangedHandler ItemChanged;

        public bool IsSelected
        {
            get { return this.isSelected; }
            set { SetIsSelected(value); }
        }
        public SvgEditorItem Item
        {
            get { return this.item; }
            set { SetItem(value); }
        }
        public SvgItemListItemPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }
        private void LoadDefaults()
        {
            this.canRename = true;
            this.isSelected = false;
            this.renameActive = false;
            this.highlightBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1997C6"));
            this.backgroundBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#33363F"));

            SetupClickTimer();
            // A new row starts with the name label shown and the edit box hidden.
            DisableRenameMode();
        }
        private void SetupClickTimer()
        {
            this.clickTimer = new System.Timers.Timer();
            // Uses the OS double-click interval, so the timer fires only once a second click can
            // no longer count as a double click.
            this.clickTimer.Interval = System.Windows.Forms.SystemInformation.DoubleClickTime;
            this.clickTimer.Elapsed += clickTimer_Elapsed;
        }
        private void clickTimer_Elapsed(Object sender, ElapsedEventArgs e)
        {
            // Stopping here makes the timer fire once per click rather than repeating every
            // interval.
            this.clickTimer.Stop();
            if (this.singleClick)
            {
                Console.WriteLine("Timer elapsed");
                // Invoke is required because Elapsed runs off the UI thread, and WPF elements may
                // only be touched from their dispatcher thread.
                this.Dispatcher.Invoke(new Action(() => { EnableRenameMode(); }));                
            }
        }
        private void EnableRenameMode()
        {
            // Stops any pending click timer so it cannot call this method again after rename mode
            // is entered some other way.
            this.clickTimer.Stop();
            if(this.canRename)
            {
                this.renameActive = true;
                textEditName.Visibility = Visibility.Visible;
                textName.Visibility = Visibility.Hidden;
                // Focus moves keystrokes into the edit box straight away.
                textEditName.Focus();
            }
            
        }
        private void DisableRenameMode()
        {
            textEditName.Visibility = Visibility.Hidden;
            textName.Visibility = Visibility.Visible;
            this.renameActive = false;
        }
        private void SetItem(SvgEditorItem value)
        {
            this.item = value;
            // The name is copied into both the label and the edit box, so a later rename starts
            // from the item's current name.
            this.textName.Text = item.Name;
            textEditName.Text = item.Name;
        }
        private void SetIsSelected(bool value)
        {
            this.isSelected = value;
            SolidColorBrush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.isSelected ? "#1997C6" : "#33363F"));
            this.gridDetailsView.Background = brush;
        }
        private void TextEditName_KeyDown(object sender, KeyEventArgs e)
        {
            // Return saves only while renaming, so the key does nothing when the edit box is
            // hidden.
            if (e.Key == Key.Return && this.renameActive)
            {
                SaveRename();
                DisableRenameMode();
            }
        }
        private void SaveRename()
        {
            string currentName = this.textEditName.Text;
            bool hasChanges = false;
            // Compares against the item's stored name, so pressing Return without editing raises
            // no ItemChanged.
            if (currentName != this.item.Name)
            {
                SetName(currentName);
                hasChanges = true;
            }                        
            if(hasChanges)
            {
                RaiseItemChanged(this.item);
            }            
        }        
        /// <summary>
        /// Listeners receive the item wrapped in SvgEditorItemEventArgs; a null handler list is
        /// skipped.
        /// </summary>
        public void RaiseItemChanged(SvgEditorItem item)
        {
            ItemChanged?.Invoke(this, new SvgEditorItemEventArgs(item));
        }
        
        private void TextEditName_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.singleClick = false;
        }
        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click anywhere on the row cancels a pending rename. The owning list also
            // sees this double click through MouseDoubleClick.
            this.singleClick = false;
        }
        private void RaiseItemSelected(SvgEditorItem item)
        {
            ItemSelected?.Invoke(this, new SvgEditorItemEventArgs(item));
        }

        private void SetName(string name)
        {
            // Keeps the model and both text elements in step, so hiding the edit box later shows
            // the new name.
            this.item.Name = name;
            this.textName.Text = name;
            this.textEditName.Text = name;
        }
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a click on a row that is already selected can lead to renaming; a first click
            // on a row just reports the selection.
            if(this.IsSelected == true)
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    // For example, a first click arrives with ClickCount 1 and starts the timer. A
                    // second click within the double-click time arrives with ClickCount 2, which
                    // stops the timer and clears singleClick, so no rename follows.
                    if (e.ClickCount < 2)
                    {
                        this.singleClick = true;
                        this.clickTimer.Start();
                    }
                    else if(e.ClickCount >= 2)
                    {
                        this.singleClick = false;
                        this.clickTimer.Stop();
                    }
                }
            }                                              
            
            // Raised for every mouse button and click count, whether or not the row was already
            // selected.
            RaiseItemSelected(this.item);
        }

        /// <summary>
        /// This tunnelling handler saves on Return and marks the key handled. That keeps ordinary
        /// KeyDown handlers, such as TextEditName_KeyDown, from acting on the same press a second
        /// time.
        /// </summary>
        private void TextEditName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(this.renameActive == true)
            {
                if (e.Key == Key.Return)
                {
                    SaveRename();
                    DisableRenameMode();
                    e.Handled = true;
                }
            }                
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Escape)
            {
                // Leaves rename mode without calling SaveRename, so the item's name stays as it
                // was.
                DisableRenameMode();
            }
        }
    }
}
