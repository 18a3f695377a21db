/*
 * Displays one plane as a row with a 1-based order number, an editable length box and a bitmap
 * rendered from the plane's SVG text. The panel holds the PlaneState it is given and changes that
 * object in place when the length or order index changes. It reports user actions through events:
 * length edits, the move up and down buttons, drag and drop onto another panel, right-click
 * selection, the Delete key and a double-click on the image. It never calls the engine; the owning
 * list handles those events. A drag carries the dragged plane's key as a string and its order
 * index under "Int32", and the drop target turns these into an order delta.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;
using hosted_controls;
using System.IO;
using System.Drawing;
using Svg;


namespace tortario.controls {
    /// <summary>
    /// Interaction logic for PlanePanel.xaml
    /// </summary>
    public partial class PlanePanel : UserControl
    {
        /// <summary>
        /// Point of the last mouse-down, which MouseMove compares against to decide when a drag
        /// begins.
        /// </summary>
        private System.Windows.Point startPosition;
        /// <summary>
        /// Blank 16 by 16 image shown when the plane has no SVG text or no items.
        /// </summary>
        private BitmapImage emptyImage;
        /// <summary>
        /// Last SVG document parsed in LoadPlaneSvg.
        /// </summary>
        private Svg.SvgDocument document;

        private PlaneState plane;
        /// <summary>
        /// Brushes looked up from application resources in LoadDefaults. The background brush is
        /// for a valid length and the hidden drop bar, the error brush for an unparsable length,
        /// and the highlight brush for the hovered image and the visible drop bar.
        /// </summary>
        private SolidColorBrush backgroundBrush;
        private SolidColorBrush errorBrush;
        private SolidColorBrush highlightBrush;

        public delegate void PlaneDeletedHandler(object sender, PlaneKeyEventArgs e);
        public delegate void PlaneLengthChangedHandler(object sender, PlaneLengthChangedEventArgs e);
        public delegate void PlaneOrderChangedHandler(object sender, PlaneOrderChangedEventArgs e);
        public delegate void PlaneSelectedHandler(object sender, PlaneKeyEventArgs e);
        public delegate void PlaneViewHandler(object sender, PlaneViewEventArgs e);

        public event PlaneLengthChangedHandler PlaneLengthChanged;
        public event PlaneViewHandler PlaneViewRequested;
        public event PlaneOrderChangedHandler PlaneOrderChanged;
        public event PlaneSelectedHandler PlaneSelected;
        public event PlaneDeletedHandler PlaneDeleted;


        public PlaneState Plane 
        {
            get
            {
                return plane;
            }
            set
            {
                SetPlane(value);
            }
        }
        public PlanePanel()
        {
            InitializeComponent();
            LoadDefaults();
        }
        private void LoadDefaults()
        {
            // Placeholder state so that this.plane is not null before Plane is assigned.
            this.plane = new PlaneState();
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(16, 16);
            emptyImage = ToBitmapImage(bitmap);
            this.backgroundBrush = (SolidColorBrush)Application.Current.Resources["StandardDarkEmptyBackgroundBrush"];
            this.errorBrush = (SolidColorBrush)Application.Current.Resources["StandardDarkActiveBackgroundBrush"];
            this.highlightBrush = (SolidColorBrush)Application.Current.Resources["StandardDarkHighlightBrush"];
            this.gridImage.Background = System.Windows.Media.Brushes.White;

        }

        /// <summary>
        /// Stores the given object itself, so later length and order changes made here write into
        /// the caller's PlaneState.
        /// </summary>
        public void SetPlane(PlaneState plane)
        {
            this.plane = plane;
            // Writing the text fires tbLength_TextChanged. Because this.plane is already assigned,
            // text that parses back to the same length raises no event.
            this.tbLength.Text = this.plane.Length.ToString();
            this.RefreshPlaneIndexDisplay();
            this.LoadPlaneSvg(plane);
        }

        private void RefreshPlaneIndexDisplay()
        {
            // Order indexes start at 0, but the label shows them starting from 1.
            int indexDisplay = plane.OrderIndex + 1;
            this.labelPlaneOrder.Content = indexDisplay.ToString();
        }

        public void LoadPlaneSvg(PlaneState plane)
        {
            // An empty SvgText or an empty Items list shows emptyImage. Otherwise the SVG is
            // parsed, drawn to a System.Drawing bitmap by the Svg library and converted for WPF.
            if (string.IsNullOrEmpty(plane.SvgText))
            {
                this.svgImage.Source = emptyImage;
            }
            else
            {

                if (plane.Items.Count > 0)
                {
                    if (!string.IsNullOrEmpty(plane.SvgText))
                    {
                        Stream stream = GenerateStreamFromString(plane.SvgText);
                        document = Svg.SvgDocument.Open<SvgDocument>(stream);
                        Bitmap bitmap = document.Draw();
                        BitmapImage bitmapImage = ToBitmapImage(bitmap);
                        this.svgImage.Source = bitmapImage;
                    }
                }
                else
                {
                    this.svgImage.Source = emptyImage;
                }
            }
        }

        /// <summary>
        /// Writes the string with StreamWriter's default UTF-8 encoding and flushes so the bytes
        /// reach the MemoryStream. It then rewinds to 0 so the SVG parser reads from the start.
        /// </summary>
        private Stream GenerateStreamFromString(string s)
        {
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }


        /// <summary>
        /// Converts a GDI+ bitmap for WPF by saving it as PNG into memory and decoding that stream.
        /// </summary>
        private BitmapImage ToBitmapImage(Bitmap bitmap)
        {
            using (var memory = new MemoryStream())
            {
                bitmap.Save(memory, ImageFormat.Png);
                memory.Position = 0;

                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                // OnLoad decodes the whole stream during EndInit, so the image stays valid after
                // the using block disposes the stream. Freeze makes it read-only and usable from
                // other threads.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                bitmapImage.Freeze();

                return bitmapImage;
            }
        }

        private void tbLength_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TryParse leaves value at 0 on failure, so bad text only turns the box to the error
            // brush.
            float value = -1;
            bool success = float.TryParse(this.tbLength.Text, out value);
            this.tbLength.Background = success ? this.backgroundBrush : this.errorBrush;
            // Zero, negative and unchanged values update nothing and raise no event. For example,
            // typing 2.5 over a stored 2 sets Length to 2.5 and raises PlaneLengthChanged with
            // 2.5.
            if (value > 0)
            {
                if (value != this.plane.Length)
                {
                    this.plane.Length = value;
                    this.RaiseLengthChanged(value);
                }
            }
        }


        private void RaiseLengthChanged(float value)
        {
            this.PlaneLengthChanged?.Invoke(this, new PlaneLengthChangedEventArgs(value));
        }

        private void RaisePlaneSelected()
        {
            this.PlaneSelected?.Invoke(this, new PlaneKeyEventArgs(this.plane.Key));
        }

        private void RaisePlaneDeleted()
        {
            this.PlaneDeleted?.Invoke(this, new PlaneKeyEventArgs(this.plane.Key));
        }

        private void RaisePlaneViewRequested(PlaneState plane)
        {
            this.PlaneViewRequested?.Invoke(this, new PlaneViewEventArgs(plane));
        }

        private void RaisePlaneOrderChanged(string planeKey, int orderDelta)
        {
            this.PlaneOrderChanged?.Invoke(this, new PlaneOrderChangedEventArgs(planeKey, orderDelta));
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click over the image asks for the editor; a double-click elsewhere on
            // the row is ignored.
            if (gridImage.IsMouseOver)
            {
                this.RaisePlaneViewRequested(this.plane);
            }
        }

        private void btnMoveUp_Click(object sender, RoutedEventArgs e)
        {
            // Adding 1 raises the order index, and the list shows higher indexes nearer the top.
            this.RaisePlaneOrderChanged(this.plane.Key, 1);
        }

        private void btnMoveDown_Click(object sender, RoutedEventArgs e)
        {
            this.RaisePlaneOrderChanged(this.plane.Key, -1);
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            // Only drags that offer Move show the hand cursor and the 4-pixel drop bar.
            if (e.Effects.HasFlag(DragDropEffects.Move))
            {
                Mouse.SetCursor(Cursors.Hand);
                this.ShowDragOverBar();
            }
            else
            {
                Mouse.SetCursor(Cursors.No);
                this.HideDragOverBar();
            }
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);
            this.HideDragOverBar();
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            // Drops that lack either the plane key or the order index are ignored, but the bar is
            // still hidden.
            if (e.Data.GetDataPresent(DataFormats.StringFormat) && e.Data.GetDataPresent("Int32"))
            {
                string draggedPlaneKey = (string)e.Data.GetData(DataFormats.StringFormat);
                // Both the string format and the "Int32" entry are checked before they are read.
                int draggedOrderIndex = (int)e.Data.GetData("Int32");
                // A negative dragged index is skipped.
                if (draggedOrderIndex > -1)
                {
                    // The delta moves the dragged plane onto this panel's index: dragging order 1
                    // onto order 4 gives 3, and dropping order 4 onto order 1 gives -3. The event
                    // names the dragged plane, not this one.
                    int orderDelta = this.plane.OrderIndex - draggedOrderIndex;
                    this.RaisePlaneOrderChanged(draggedPlaneKey, orderDelta);
                }
            }
            e.Effects = DragDropEffects.None;
            this.HideDragOverBar();

        }

        private void ShowDragOverBar()
        {
            this.panelDragOverBar.Background = this.highlightBrush;
            this.panelDragOverBar.Height = 4;
        }
        private void HideDragOverBar()
        {
            this.panelDragOverBar.Background = this.backgroundBrush;
            this.panelDragOverBar.Height = 0;
        }

        private void HandleDragStart(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DataObject dragObject = new DataObject();
                dragObject.SetData(DataFormats.StringFormat, this.plane.Key);
                // Key and order index travel together so the drop target can compute the delta
                // without looking up the dragged plane.
                dragObject.SetData("Int32", this.plane.OrderIndex);

                // DoDragDrop does not return until the drop completes or is cancelled.
                DragDrop.DoDragDrop(this, dragObject, DragDropEffects.Move);
            }
        }

        private void BtnImageHighlight_PreviewMouseMove(object sender, MouseEventArgs e)
        {

        }

        private void BtnImageHighlight_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void GridImage_MouseEnter(object sender, MouseEventArgs e)
        {
            gridImage.Background = this.highlightBrush;
        }

        private void GridImage_MouseLeave(object sender, MouseEventArgs e)
        {
            gridImage.Background = System.Windows.Media.Brushes.White;
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Stored for every button, but only the left-button drag check in MouseMove uses it.
            startPosition = e.GetPosition(this);
            if (e.RightButton == MouseButtonState.Pressed)
            {
                // Right-click selects the plane, so the list knows which one its context menu
                // commands act on.
                this.RaisePlaneSelected();
            }
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                System.Windows.Point currentPosition = e.GetPosition(this);

                // A drag starts only after the pointer moves beyond the system's minimum drag
                // distance on either axis, so a plain click does not start one.
                if (Math.Abs(currentPosition.X - startPosition.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(currentPosition.Y - startPosition.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // Pressing in the length box and then moving is left to the box, for example
                    // to select text, instead of dragging the row.
                    if (!e.OriginalSource.Equals(this.tbLength))
                    {
                        this.HandleDragStart(e);
                    }
                }
            }

        }

        public void UpdatePlaneOrderIndex(int newOrderIndex)
        {
            // Writes the index into the shared PlaneState and updates the label. The list calls
            // this after each reorder or removal, using the engine's order.
            this.Plane.OrderIndex = newOrderIndex;
            this.RefreshPlaneIndexDisplay();
        }

        private void DeletePlane()
        {
            this.RaisePlaneDeleted();
        }

        private void GridContent_KeyUp(object sender, KeyEventArgs e)
        {
            // Delete raises PlaneDeleted, and the list then removes the plane from the engine and
            // from the stack.
            if (e.Key == Key.Delete)
            {
                this.DeletePlane();
            }
        }
    }
}
