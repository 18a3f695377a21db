/*
 * Shows an SvgItem as a WPF control on a grid canvas. The user can move it by dragging or through
 * the Move methods, and resize it from four corner handles, with grid snapping when enabled.
 * SetItem lays the control out from the item's unit values through Grid, so Grid must be assigned
 * first, along with ImagePool if a bitmap is wanted. A left-button press chooses drag or resize
 * from where it lands. Mouse moves then change only a chain of scale, rotate and translate render
 * transforms and raise ItemChanged. The release turns those transforms back into canvas and unit
 * values through RecordUnitValues and raises ItemChangeCompleted.
 */
using tortario.common;
using hosted_controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace tortario.controls
{
    /// <summary>
    /// Interaction logic for SvgItemControl.xaml
    /// </summary>
    public partial class SvgItemControl : UserControl
    {

        /// <summary>
        /// Names a corner handle. Unknown means a press landed away from all four handles, which
        /// makes that press a drag rather than a resize.
        /// </summary>
        public enum Corner
        {
            Unknown,
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight,

        }
        /// <summary>
        /// ItemChanged fires repeatedly while a gesture is in progress. ItemChangeCompleted fires
        /// once, when a move or resize is committed.
        /// </summary>
        public delegate void SvgItemChangedHandler(Object sender, SvgItemChangedEventArgs e);

        public event SvgItemChangedHandler ItemChanged;
        public event SvgItemChangedHandler ItemChangeCompleted;

        /// <summary>
        /// Edge length, in control pixels, of each corner handle and of the hit area that
        /// CalculateResizeCorner tests. AdjustSelectionBoxSizes keeps the handles at this size on
        /// screen while the control is scaled.
        /// </summary>
        public const double SQUARE_SIZE = 8.0;

        /// <summary>
        /// Only one of these is set by a press. Both are cleared on release or when mouse events
        /// are blocked, and MouseMove checks isDragging first.
        /// </summary>
        private bool isDragging, isResizing;
        bool snapToGrid;
        /// <summary>
        /// Per-axis flip state toggled by FlipDocumentImage. SetItem resets both to false.
        /// </summary>
        private Boolean imageFlipX, imageFlipY;
        /// <summary>
        /// When true, UpdatePosition moves the control without raising ItemChanged.
        /// </summary>
        private Boolean suppressItemChangedEvents;
        /// <summary>
        /// Pointer positions in the parent's coordinates. The start position anchors the total
        /// deltas, and the last position gives the per-move increment that EdgeFromDeltaX and
        /// EdgeFromDeltaY use to choose the snapping edge.
        /// </summary>
        Point mouseStartPosition, mouseLastPosition;
        Point localPosition;
        bool isSelected;
        bool mouseEventsBlocked;
        double initialX;             // center of graphic in cells
        double initialY;
        /// <summary>
        /// Canvas top-left and size of the unscaled control, captured by LayoutFromItem. Moves and
        /// resizes are measured from these and from initialX/initialY, which LayoutFromItem fills
        /// with the canvas value of the item's center.
        /// </summary>
        double initialLeftX;
        double initialTopY;
        double initialWidth;
        double initialHeight;
        /// <summary>
        /// Size of the axis-aligned box around the rotated item, set by RecalculatePlacement. The
        /// half sizes let GetDeltaX and GetDeltaY snap that box's left/right or top/bottom edge
        /// instead of its center.
        /// </summary>
        double placementWidth;
        double placementHeight;
        double placementHalfWidth;
        double placementHalfHeight;
        /// <summary>
        /// Size as requested, which may be negative. SetInitialSize gives the control the absolute
        /// values, and the completion events report these signed values.
        /// </summary>
        double requestedWidth;
        double requestedHeight;
        /// <summary>
        /// Drag distance in pixels at or below which a snapped drag axis is held at its start. At
        /// the default of 0, only an axis with no movement at all is held.
        /// </summary>
        double minimumMoveDistance;
        /// <summary>
        /// Current canvas left and top of the control, set by SetInitialPosition and
        /// UpdatePosition. MoveDelta and the resize snapping offset from these, and the completion
        /// events report them.
        /// </summary>
        double leftX;
        double topY;
        /// <summary>
        /// Control width and height captured when the left button goes down. The resize scale
        /// factors are ratios against these.
        /// </summary>
        double scaleStartWidth;
        double scaleStartHeight;
        /// <summary>
        /// The corner being dragged and its diagonal opposite, which stays in place during a
        /// resize.
        /// </summary>
        Corner resizeCorner;
        Corner fixedCorner;
        /// <summary>
        /// Edge chosen by the last snap calculation, reused when the pointer did not move on that
        /// axis. Both are reset to Left and Top at each press.
        /// </summary>
        ShapeEdge previousEdgeX;
        ShapeEdge previousEdgeY;
        SolidColorBrush activeBrush;          // active corner
        SolidColorBrush highlightBrush;       // inactive corners
        SolidColorBrush selectionBrush;
        SvgItem item;
        Popup popupScaleDisplay;
        TextBlock textScaleHeight;
        TextBlock textScaleWidth;
        PoolImage poolImage;

        /// <summary>
        /// Snap cell sizes cached from the grid by RefreshGridSettings, at each press and in
        /// MoveDelta.
        /// </summary>
        double horizontalSnapCellSize;
        double verticalSnapCellSize;

        /// <summary>
        /// Fraction of a grid cell moved by each MoveUp, MoveDown, MoveLeft or MoveRight call.
        /// </summary>
        double horizontalKeyMoveFactor;
        double verticalKeyMoveFactor;
        
        /// <summary>
        /// Render transform chain of the control, rebuilt by ResetShapeTransforms. ResizeMove and
        /// DragMove write into its scale and translate parts, and the mouse-up handler reads them
        /// back.
        /// </summary>
        TransformGroup resizeTransform;
        RotateTransform resizeRotateTransform;
        ScaleTransform resizeScaleTransform;
        /// <summary>
        /// Each handle gets its own group: the single shared resizeBoxScaleTransform followed by
        /// that handle's own translate. One scale change therefore counter-scales all four handles
        /// at once.
        /// </summary>
        TransformGroup resizeBoxTopLeftTransform;
        TransformGroup resizeBoxTopRightTransform;
        TransformGroup resizeBoxBottomLeftTransform;
        TransformGroup resizeBoxBottomRightTransform;
        ScaleTransform resizeBoxScaleTransform;
        TranslateTransform resizeBoxTranslateTopLeftTransform;
        TranslateTransform resizeBoxTranslateTopRightTransform;
        TranslateTransform resizeBoxTranslateBottomLeftTransform;
        TranslateTransform resizeBoxTranslateBottomRightTransform;
        TranslateTransform resizeTranslateTransform;

        GridLinesPanel grid;
        /// <summary>
        /// Supplies the shared bitmap for an item's XML. When it is null, SetItem keeps the
        /// control's current image.
        /// </summary>
        public SvgImagePool ImagePool { get; set; }

        #region Public Properties

        /// <summary>
        /// Setting this goes through SetMouseEventsBlocked, so blocking also cancels any gesture in
        /// progress.
        /// </summary>
        public bool MouseEventsBlocked
        {
            get { return mouseEventsBlocked; }
            set { SetMouseEventsBlocked(value); }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set { SetIsSelected(value); }
        }
        /// <summary>
        /// Assigning an item rebuilds the whole layout through SetItem.
        /// </summary>
        public SvgItem Item
        {
            get { return item; }
            set { SetItem(value); }
        }

        /// <summary>
        /// The unflipped bitmap of the pooled image, even after FlipDocumentImage has changed what
        /// is displayed.
        /// </summary>
        public BitmapImage ItemImage{ get { return poolImage.Image; } }

        /// <summary>
        /// Replacing this field does not change the transform group already attached to the
        /// control. ResetTransforms also overwrites the field with a new object on every layout.
        /// </summary>
        public RotateTransform ResizeRotateTranform
        {
            get { return resizeRotateTransform; }
            set { resizeRotateTransform = value; }

        }

        /// <summary>
        /// Must be assigned before Item, because LayoutFromItem converts units through it.
        /// </summary>
        public GridLinesPanel Grid
        {
            get { return grid; }
            set { SetGrid(value); }
        }


        /// <summary>
        /// Assigning the popup also looks up its width and height text blocks, which
        /// RecordUnitValues writes to.
        /// </summary>
        public Popup ScalePopup
        {
            get { return popupScaleDisplay; }
            set { SetScalePopup(value); }
        }

        #endregion

        /// <summary>
        /// InitializeComponent must run first because LoadDefaults touches the named handle
        /// rectangles.
        /// </summary>
        public SvgItemControl()
        {
            InitializeComponent();
            LoadDefaults();
        }

        /// <summary>
        /// Selection starts off, so the handles begin collapsed. The transforms are created here so
        /// that gestures and layout always have objects to write into.
        /// </summary>
        private void LoadDefaults()
        {
            // Red: #DC3545
            // Blue: #6789FF
            activeBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DC3545"));
            highlightBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6789FF"));
            selectionBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6789FF"));
            selectionBrush.Opacity = 0.25;
            isSelected = false;
            MouseEventsBlocked = false;
            suppressItemChangedEvents = false;
            resizeCorner = SvgItemControl.Corner.Unknown;
            horizontalKeyMoveFactor = 0.1;              // cells
            verticalKeyMoveFactor = 0.1;                //  cells
            minimumMoveDistance = 0;            // snapped grid
            imageFlipX = false;
            imageFlipY = false;
            poolImage = new PoolImage();

            SetSelectionBoxVisibility(isSelected);
            ResetTransforms();
        }

        /// <summary>
        /// Blocking ends any drag or resize in progress by clearing both flags. Mouse capture and
        /// the scale popup are left as they are.
        /// </summary>
        private void SetMouseEventsBlocked(bool value)
        {
            mouseEventsBlocked = value;
            if (mouseEventsBlocked)
            {
                isDragging = false;
                isResizing = false;
            }
           }

        /// <summary>
        /// Does nothing when the value is unchanged. Otherwise it tints the item panel with the
        /// translucent selection brush and shows or collapses the four handles.
        /// </summary>
        public void SetIsSelected(bool value)
        {
            if (value != isSelected)
            {
                isSelected = value;
                panelItem.Background = isSelected ? selectionBrush : Brushes.Transparent;
                SetSelectionBoxVisibility(isSelected);
            }
        }

        private void SetSelectionBoxVisibility(bool visible)
        {
            rectTopLeft.Visibility = visible? Visibility.Visible: Visibility.Collapsed;
            rectTopRight.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            rectBottomLeft.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            rectBottomRight.Visibility = visible ? Visibility.Visible : Visibility.Collapsed; 
        }

        /// <summary>
        /// Only stores the reference. Snapping settings are read from it at the next press or
        /// MoveDelta call, and layout reads it in SetItem.
        /// </summary>
        private void SetGrid(GridLinesPanel value)
        {
            grid = value;

        }

        /// <summary>
        /// Needs a non-null item and an assigned Grid, since LayoutFromItem reads both. The image
        /// is swapped only when ImagePool is set, and flip state is cleared before the layout is
        /// rebuilt from the item's unit values.
        /// </summary>
        public void SetItem(SvgItem value)
        {
            item = value;
            if (ImagePool != null)
            {
                poolImage = ImagePool.GetImage(item.Xml);
                svgImage.Source = poolImage.Image;
            }
            imageFlipX = false;
            imageFlipY = false;

            LayoutFromItem();
        }

        /// <summary>
        /// Converts the item's unit size and center into canvas pixels and places the control
        /// around that center. Example: Width 2 with HorizontalUnitSize 40 gives ww 80, and cx 200
        /// gives lx 160. Height 1 with VerticalUnitSize 40 and cy 100 gives hh 40 and ty 120,
        /// because the top is taken as cy plus half the height.
        /// </summary>
        private void LayoutFromItem()
        {
            // Fresh transforms discard any scale or translate left over from an earlier gesture
            // before the new position is applied.
            ResetTransforms();
            double ww = item.Width * Grid.HorizontalUnitSize;
            double hh = item.Height * Grid.VerticalUnitSize;
            double cx = Grid.GetHorizontalSizeValue(item.X);
            double cy = Grid.GetVerticalSizeValue(item.Y);
            double lx = cx - (ww * 0.5);        // lx topY --> top left corner of the bitmap
            double ty = cy + (hh * 0.5);

            initialX = cx;               // cell center
            initialY = cy;
            initialLeftX = lx;       // unsnapped bitmap's top left corner
            initialTopY = ty;
            initialWidth = ww;
            initialHeight = hh;


            SetInitialPosition(lx, ty);
            SetInitialSize(ww, hh);
            SetInitialRotation(item.Rotation);
            // Must follow the assignment of initialWidth and initialHeight, which
            // RecalculatePlacement uses to build the rotated bounding box.
            RecalculatePlacement(item.Rotation);

            item.CanvasX = cx;          // cell center
            item.CanvasY = cy;
            item.CanvasWidth = ww;
            item.CanvasHeight = hh;
            item.CanvasWidthAabb = placementWidth;
            item.CanvasHeightAabb = placementHeight;
        }

        /// <summary>
        /// Sets both the stored corner and the Canvas attached properties. Unlike UpdatePosition,
        /// it raises no event.
        /// </summary>
        public void SetInitialPosition(double leftX, double topY)
        {
            this.leftX = leftX;
            this.topY = topY;
            this.SetValue(Canvas.LeftProperty, leftX);
            this.SetValue(Canvas.TopProperty, topY);
        }

        /// <summary>
        /// Width and Height cannot be negative, so a flipped size is kept signed in
        /// requestedWidth/requestedHeight and applied to the control as its magnitude.
        /// </summary>
        public void SetInitialSize(double width, double height)
        {
            requestedWidth = width;
            requestedHeight = height;
            this.Width = Math.Abs(width);
            this.Height = Math.Abs(height);

        }
        /// <summary>
        /// Item rotation is held in radians, while RotateTransform.Angle takes degrees.
        /// </summary>
        public void SetInitialRotation(double rotationRadians)
        {
            resizeRotateTransform.Angle = RadiansToDegrees(rotationRadians);
        }

        /// <summary>
        /// Every ItemChanged overload first writes the values into the item through
        /// RecordUnitValues, so listeners see an item that is already updated.
        /// </summary>
        private void RaiseItemChanged(SvgItemChangedEventArgs eventArgs)
        {
            RecordUnitValues(eventArgs.GetX(), eventArgs.GetY(), eventArgs.GetWidth(), eventArgs.GetHeight());
            ItemChanged?.Invoke(this, eventArgs);
        }

        private void RaiseItemChanged(double x, double y, double width, double height, double widthAabb, double heightAabb)
        {
            RecordUnitValues(x, y, width, height);
            ItemChanged?.Invoke(this, new SvgItemChangedEventArgs(item, x, y, width, height, widthAabb, heightAabb, false, false));
        }

        /// <summary>
        /// Reports the width and height a second time as the bounding-box size.
        /// </summary>
        private void RaiseItemChanged(double x, double y, double width, double height)
        {
            RecordUnitValues(x, y, width, height);
            ItemChanged?.Invoke(this, new SvgItemChangedEventArgs(item, x, y, width, height, width, height, false, false));
        }

        /// <summary>
        /// Completion events carry the stored left, top and requested size, not the values just
        /// recorded. The item itself holds the new center and size.
        /// </summary>
        private void RaiseItemChangeCompleted(bool isDragging)
        {
            SvgItemChangedEventArgs eventArgs = new SvgItemChangedEventArgs(item, leftX, topY, requestedWidth, requestedHeight, requestedWidth, requestedHeight, false, false);
            eventArgs.Dragging = isDragging;
            ItemChangeCompleted?.Invoke(this, eventArgs);
        }
        private void RaiseItemChangeCompleted()
        {
            ItemChangeCompleted?.Invoke(this, new SvgItemChangedEventArgs(item, leftX, topY, requestedWidth, requestedHeight, requestedWidth, requestedHeight, false, false));
        }
        private void RaiseItemChangeCompleted(bool flipX, bool flipY)
        {
            ItemChangeCompleted?.Invoke(this, new SvgItemChangedEventArgs(item, leftX, topY, requestedWidth, requestedHeight, requestedWidth, requestedHeight, flipX, flipY));
        }
        /// <summary>
        /// Caches the grid's snapping switch and cell sizes so that later snapping math uses the
        /// grid's current settings.
        /// </summary>
        private void RefreshGridSettings()
        {
            snapToGrid = grid.SnapToGrid;
            horizontalSnapCellSize = grid.HorizontalSnapCellSize;
            verticalSnapCellSize = grid.VerticalSnapCellSize;
        }

        /// <summary>
        /// Starts a gesture. It captures the mouse, records the start pointer in parent
        /// coordinates, and decides between drag and resize from where the press fell inside the
        /// control.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!MouseEventsBlocked)
            {
                // Resize scale ratios are taken against the size at the press, before any scaling
                // is applied.
                scaleStartWidth = this.Width;
                scaleStartHeight = this.Height;
                RefreshGridSettings();
                UserControl uc = sender as UserControl;
                mouseStartPosition = e.GetPosition(this.Parent as UIElement);
                mouseLastPosition = mouseStartPosition;
                previousEdgeX = ShapeEdge.Left;
                previousEdgeY = ShapeEdge.Top;

                localPosition = e.GetPosition(this);
                // A press with a negative local coordinate starts nothing, and the mouse is not
                // captured.
                if (localPosition.X >= 0 && localPosition.Y >= 0)
                {
                    Corner corner = CalculateResizeCorner(localPosition.X, localPosition.Y);

                    uc.CaptureMouse();

                    if (corner == Corner.Unknown) 
                    { 
                        resizeCorner = Corner.Unknown;
                        isDragging = true;
                    }
                    else
                    {
                        resizeCorner = corner;
                        fixedCorner = GetFixedCorner(resizeCorner);
                        isResizing = true;
                        ShowScalePopup();
                        // Reattaches the handle transform groups so that the counter-scaling in
                        // AdjustSelectionBoxSizes applies to the handles during this resize.
                        rectTopLeft.RenderTransform = resizeBoxTopLeftTransform;
                        rectTopRight.RenderTransform = resizeBoxTopRightTransform;
                        rectBottomLeft.RenderTransform = resizeBoxBottomLeftTransform;
                        rectBottomRight.RenderTransform = resizeBoxBottomRightTransform;

                        switch(resizeCorner)
                        {
                            case Corner.TopLeft:
                                rectTopLeft.Fill = activeBrush;
                                break;
                            case Corner.TopRight:
                                rectTopRight.Fill = activeBrush;
                                break;
                            case Corner.BottomLeft:
                                rectBottomLeft.Fill = activeBrush;
                                break;
                            case Corner.BottomRight:
                                rectBottomRight.Fill = activeBrush;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Relative placement makes the offsets set in ResizeMove count from the parent's top-left,
        /// the same space as the pointer positions.
        /// </summary>
        private void ShowScalePopup()
        {
            popupScaleDisplay.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            popupScaleDisplay.PlacementTarget = (UIElement)this.Parent;
            popupScaleDisplay.IsOpen = true;

        }

        /// <summary>
        /// Scale comes first, then rotation, then translation, all about the control's center.
        /// Scaling before rotating keeps a resize along the item's own axes, and translating last
        /// moves the item in parent space.
        /// </summary>
        private void ResetShapeTransforms()
        {
            resizeTransform = new TransformGroup();
            resizeRotateTransform = new RotateTransform();
            resizeScaleTransform = new ScaleTransform();
            resizeTranslateTransform = new TranslateTransform();
            resizeTransform.Children.Add(resizeScaleTransform);
            resizeTransform.Children.Add(resizeRotateTransform);
            resizeTransform.Children.Add(resizeTranslateTransform);
            this.RenderTransform = resizeTransform;
            this.RenderTransformOrigin = new Point(0.5, 0.5);
        }

        /// <summary>
        /// Replaces every transform object, so references held to earlier ones no longer affect
        /// rendering.
        /// </summary>
        private void ResetTransforms()
        {
            ResetShapeTransforms();
            ResetSelectionBoxTransforms();
            rectTopLeft.RenderTransform = resizeBoxTopLeftTransform;
            rectTopRight.RenderTransform = resizeBoxTopRightTransform;
            rectBottomLeft.RenderTransform = resizeBoxBottomLeftTransform;
            rectBottomRight.RenderTransform = resizeBoxBottomRightTransform;
        }

        private void ResetSelectionBoxTransforms()
        {
            resizeBoxTopLeftTransform = new TransformGroup();
            resizeBoxTopRightTransform = new TransformGroup();
            resizeBoxBottomLeftTransform = new TransformGroup();
            resizeBoxBottomRightTransform = new TransformGroup();
            resizeBoxScaleTransform = new ScaleTransform();
            resizeBoxTranslateTopLeftTransform = new TranslateTransform();
            resizeBoxTranslateTopRightTransform = new TranslateTransform();
            resizeBoxTranslateBottomLeftTransform = new TranslateTransform();
            resizeBoxTranslateBottomRightTransform = new TranslateTransform();
            resizeBoxTopLeftTransform.Children.Add(resizeBoxScaleTransform);
            resizeBoxTopLeftTransform.Children.Add(resizeBoxTranslateTopLeftTransform);

            resizeBoxTopRightTransform.Children.Add(resizeBoxScaleTransform);
            resizeBoxTopRightTransform.Children.Add(resizeBoxTranslateTopRightTransform);

            resizeBoxBottomLeftTransform.Children.Add(resizeBoxScaleTransform);
            resizeBoxBottomLeftTransform.Children.Add(resizeBoxTranslateBottomLeftTransform);

            resizeBoxBottomRightTransform.Children.Add(resizeBoxScaleTransform);
            resizeBoxBottomRightTransform.Children.Add(resizeBoxTranslateBottomRightTransform);
        }

        /// <summary>
        /// Shifts the recorded center from initialX/initialY by the key factor times a cell, then
        /// raises completion without moving the control on screen. Repeated calls without a new
        /// layout record the same value. Example: VerticalCellSize 40 with the default factor 0.1
        /// gives initialY minus 4.
        /// </summary>
        public void MoveUp()
        {
            double newY = initialY - grid.VerticalCellSize * verticalKeyMoveFactor;
            RecordUnitValues(initialX, newY, initialWidth, initialHeight);
            RaiseItemChangeCompleted();
        }
        public void MoveDown()
        {
            double newY = initialY + grid.VerticalCellSize * verticalKeyMoveFactor;
            RecordUnitValues(initialX, newY, initialWidth, initialHeight);
            RaiseItemChangeCompleted();
        }
        public void MoveLeft()
        {
            double newX = initialX - grid.HorizontalCellSize * horizontalKeyMoveFactor;
            RecordUnitValues(newX, initialY, initialWidth, initialHeight);
            RaiseItemChangeCompleted();
        }
        public void MoveRight()
        {
            double newX = initialX + grid.HorizontalCellSize * horizontalKeyMoveFactor;
            RecordUnitValues(newX, initialY, initialWidth, initialHeight);
            RaiseItemChangeCompleted();
        }

        /// <summary>
        /// Snaps the moved center rather than its edges, clamps it at zero, and shifts the control
        /// by the snapped difference. Example: initialX 50, deltaX 17, snap cell 10 gives snappedX
        /// 60, so the control's left lands 10 pixels right of leftX. Because leftX and topY are not
        /// updated, each call measures from the same start.
        /// </summary>
        public void MoveDelta(double deltaX, double deltaY)
        {
            RefreshGridSettings();
            double snappedX = GetPositionX(initialX + deltaX);        // this is the SNAPPED cell center
            double snappedY = GetPositionY(initialY + deltaY);        // this is the SNAPPED cell center
            double xChange = snappedX - initialX;             // this is the difference between snapped and unsnapped = amount by which we must change the position
            double yChange = snappedY - initialY;
            double newLeft = leftX + xChange;                      // this is the new position in pixels - NOT Cell values
            double newTop = topY + yChange;

            this.SetValue(Canvas.LeftProperty, newLeft);        
            this.SetValue(Canvas.TopProperty, newTop);


            RecordUnitValues(snappedX, snappedY, requestedWidth, requestedHeight);          // this records the snapped item position
        }

        /// <summary>
        /// Call after MoveDelta. The event carries leftX and topY, which MoveDelta left unchanged,
        /// while the item already holds the snapped center.
        /// </summary>
        public void CommitMove()
        {
            RaiseItemChangeCompleted();
        }

        /// <summary>
        /// When the grid's horizontal snap mode is set, it fixes the edge. Otherwise positive
        /// movement snaps the right edge and negative movement the left, and zero returns Unknown
        /// so the caller keeps the previous edge.
        /// </summary>
        private ShapeEdge EdgeFromDeltaX(double x)
        {
            ShapeEdge edge = ShapeEdge.Unknown;

            if (grid.HorizontalSnapMode == ShapeEdge.Unknown)
            {
                if (x > 0)
                {
                    edge = ShapeEdge.Right;
                }
                else if (x < 0)
                {
                    edge = ShapeEdge.Left;
                }
                // else unknown
            }
            else
            {
                edge = grid.HorizontalSnapMode;
            }
            return edge;
        }

        /// <summary>
        /// Vertical counterpart of EdgeFromDeltaX. Positive movement means downward and picks the
        /// bottom edge.
        /// </summary>
        private ShapeEdge EdgeFromDeltaY(double y)
        {
            ShapeEdge edge = ShapeEdge.Unknown;

            if (grid.VerticalSnapMode == ShapeEdge.Unknown)
            {
                if (y > 0)
                {
                    edge = ShapeEdge.Bottom;
                }
                else if (y < 0)
                {
                    edge = ShapeEdge.Top;
                }
                // else unknown
            }
            else
            {
                edge = grid.VerticalSnapMode;
            }
            return edge;
        }

        /// <summary>
        /// Hit-tests the handle squares in the control's local pixels, in the order shown. On a
        /// control narrower or shorter than two squares, the earlier test wins. Example: with Width
        /// 100, a press at (95, 3) gives TopRight and a press at (50, 3) gives Unknown.
        /// </summary>
        private Corner CalculateResizeCorner(double x, double y)
        {
            Corner corner = Corner.Unknown;
            
            if (x < SQUARE_SIZE && y < SQUARE_SIZE)
            {
                corner = Corner.TopLeft;
            }

            else if (x > this.Width - SQUARE_SIZE && y < SQUARE_SIZE)
            {
                corner = Corner.TopRight;
            }

            else if (x < SQUARE_SIZE && y > this.Height - SQUARE_SIZE)
            {
                corner = Corner.BottomLeft;
            }

            else if (x > this.Width - SQUARE_SIZE && y > this.Height - SQUARE_SIZE)
            {
                corner = Corner.BottomRight;
            }
            return corner;
        }

        /// <summary>
        /// Returns the diagonally opposite corner. Unknown maps to Unknown.
        /// </summary>
        private Corner GetFixedCorner(Corner resizeCorner)
        {
            Corner fixedCorner = Corner.Unknown;

            if (resizeCorner == Corner.TopLeft)
            {
                fixedCorner = Corner.BottomRight;
            }
            else if (resizeCorner == Corner.TopRight) 
            { 
                fixedCorner = Corner.BottomLeft; 
            }

            else if (resizeCorner == Corner.BottomLeft)
            {
                fixedCorner = Corner.TopRight;
            }

            else if (resizeCorner == Corner.BottomRight)
            {
                fixedCorner = Corner.TopLeft;
            }
            return fixedCorner;
        }

        /// <summary>
        /// Returns the corner's offset from the item's center for the given size, rotated by the
        /// given radians. A negative size flips the side the offset falls on, and Unknown yields
        /// the center.
        /// </summary>
        private Point CalculateRotatedCorner(Corner corner, double width, double height, double rotation)
        {
            double halfWidth = width * 0.5;
            double halfHeight = height * 0.5;
            Point cornerOffset = new Point(0, 0);

            if (corner == Corner.TopLeft)
            {
                cornerOffset = new Point(-halfWidth,-halfHeight );
            }
            else if (corner == Corner.TopRight) 
            { 
                cornerOffset = new Point(halfWidth, -halfHeight); 
            }
            else if (corner == Corner.BottomLeft)
            {
                cornerOffset = new Point(-halfWidth, halfHeight);
            }
            else if (corner == Corner.BottomRight)
            {
                cornerOffset = new Point(halfWidth, halfHeight);
            }

            return RotatePoint(cornerOffset, rotation);
        }

        /// <summary>
        /// Standard 2D rotation about the origin. With WPF's downward y axis, a positive angle
        /// turns clockwise on screen. Example: (1, 0) at π/2 becomes (0, 1), up to rounding.
        /// </summary>
        private Point RotatePoint(Point p, double angle)
        {
            double sin = Math.Sin(angle);
            double cos = Math.Cos(angle);
            double x = p.X * cos - p.Y * sin;
            double y = p.X * sin + p.Y * cos;

            return new Point(x, y);
        }

        /// <summary>
        /// Ends a gesture. It releases capture, turns the translate and scale left on the render
        /// transform into a new center and size, and raises completion only when the translate is
        /// nonzero.
        /// </summary>
        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!MouseEventsBlocked)
            {
                UserControl uc = sender as UserControl;
                uc.ReleaseMouseCapture();

                if (isDragging)
                {
                    TranslateTransform translate = resizeTranslateTransform;
                    if (translate != null)
                    {
                        // The drag translate is in canvas pixels and is added to the starting
                        // center.
                        double newCenterX = initialX + translate.X;
                        double newCenterY = initialY + translate.Y;
                        RecordUnitValues(newCenterX, newCenterY, initialWidth, initialHeight);
                    }

                    isDragging = false;

                    if (translate.X != 0 || translate.Y != 0)
                    {
                        RaiseItemChangeCompleted(true);
                    }
                }
                if (isResizing)
                {
                    // Scale factors times the size at the press give the signed new size. A
                    // negative factor means the handle was dragged past the opposite edge.
                    double newWidth = scaleStartWidth * resizeScaleTransform.ScaleX;
                    double newHeight = scaleStartHeight * resizeScaleTransform.ScaleY;

                    double newX = initialX + resizeTranslateTransform.X;
                    double newY = initialY + resizeTranslateTransform.Y;
                    // A negative size marks a flip on that axis. The center is shifted by that
                    // size, and the flip flags go out with the completion event.
                    bool flipX = newWidth < 0;
                    bool flipY = newHeight < 0;

                    if (flipX)
                    {
                        newX += newWidth;      // they are both negative here
                    }

                    if (flipY)
                    {
                        newY += newHeight;    // therefore we are actually subtracting
                    }

                    RecordUnitValues(newX, newY, newWidth, newHeight);
                    isResizing = false;
                    resizeCorner = Corner.Unknown;
                    popupScaleDisplay.IsOpen = false;
                    // For an unrotated resize the translate is half the corrected delta, so it is
                    // nonzero whenever the dragged corner actually moved.
                    if (resizeTranslateTransform.X != 0 || resizeTranslateTransform.Y != 0)
                    {
                        RaiseItemChangeCompleted(flipX, flipY);
                    }


                }
            }
        }

        /// <summary>
        /// Toggles the requested axes and rebuilds the displayed bitmap from the pool's unflipped
        /// image, so successive flips do not stack on one another.
        /// </summary>
        private void FlipDocumentImage(bool flipX, bool flipY)
        {
            if (flipX) { imageFlipX = !imageFlipX; }
            if (flipY) { imageFlipY = !imageFlipY; }

            ScaleTransform trans = new ScaleTransform();

            trans.CenterX = 0.5;
            trans.CenterY = 0.5;
            trans.ScaleX = imageFlipX ? -1 : 1;
            trans.ScaleY = imageFlipY ? -1 : 1;

            TransformedBitmap bmp = new TransformedBitmap(poolImage.Image, trans);
            this.svgImage.Source = bmp;
        }

        /// <summary>
        /// With snapping on, adjusts the drag delta so that the chosen edge of the rotated bounding
        /// box lands on a snap line; for any other edge value the center is used. Example: initialX
        /// 50, placementHalfWidth 10, cell 10, moving right with delta 23 gives sourceX 60, and (60
        /// + 23) / 10 truncates to 8, so the result is 80 − 60 = 20. The int cast truncates toward
        /// zero, which rounds negative positions upward.
        /// </summary>
        private double GetDeltaX(double delta, double incrementDelta)
        {
            double result = delta;
            
            if(snapToGrid)
            {
                ShapeEdge edge = EdgeFromDeltaX(incrementDelta);
                double sourceX = initialX;
                if(edge == ShapeEdge.Unknown)
                {
                    edge = previousEdgeX;
                }
                if(edge == ShapeEdge.Left)
                {
                    sourceX = initialX - (placementHalfWidth);
                }
                else if(edge == ShapeEdge.Right)
                {
                    sourceX = initialX + (placementHalfWidth);
                }
                previousEdgeX = edge;
                result = ((int)((sourceX + delta) / horizontalSnapCellSize) * horizontalSnapCellSize) - sourceX; 
            }
            return result;
        }

        /// <summary>
        /// Vertical counterpart of GetDeltaX, using the top or bottom edge. Example: initialY 40,
        /// placementHalfHeight 15, cell 10, moving up with delta −12 gives sourceY 25, and (25 −
        /// 12) / 10 truncates to 1, so the result is 10 − 25 = −15.
        /// </summary>
        private double GetDeltaY(double delta, double incrementDelta)
        {
            double result = delta;
            if (snapToGrid)
            {
                ShapeEdge edge = EdgeFromDeltaY(incrementDelta);
                double sourceY = initialY;
                if (edge == ShapeEdge.Unknown)
                {
                    edge = previousEdgeY;
                }

                if (edge == ShapeEdge.Top)
                {
                    sourceY =  initialY - (placementHalfHeight);
                }
                if (edge == ShapeEdge.Bottom)
                {
                    sourceY = initialY + (placementHalfHeight);
                }
                previousEdgeY = edge;
                result = ((int)((sourceY + delta) / verticalSnapCellSize) * verticalSnapCellSize) - sourceY;
            }

            return result;
        }

        /// <summary>
        /// Snaps an absolute canvas X down to a multiple of the snap cell and clamps negatives to
        /// 0. Example: 37 with cell 10 gives 30, and −4 gives 0.
        /// </summary>
        private double GetPositionX(double value)
        {
            double result = value;
            if (snapToGrid)
            {
                result = ((int)(result / horizontalSnapCellSize) * horizontalSnapCellSize);
            }
            if (result < 0)
            {
                result = 0; 
            }
            return result;
        }
        /// <summary>
        /// Vertical counterpart of GetPositionX. Example: 58 with cell 20 gives 40.
        /// </summary>
        private double GetPositionY(double value)
        {
            double result = value;
            if (snapToGrid)
            {
                result = ((int)(result / verticalSnapCellSize) * verticalSnapCellSize);
            }
            if (result < 0) 
            {  
                result = 0; 
            }
            return result;
        }

        /// <summary>
        /// Moves do nothing unless a press on this control started a gesture. Drag is checked
        /// before resize.
        /// </summary>
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (!MouseEventsBlocked)
            {
                if (isDragging)
                {
                    DragMove(sender, e);
                }
                else if (isResizing)
                {
                    ResizeMove(sender, e);
                }
            }
        }

        /// <summary>
        /// Returns the pooled image to ImagePool, which must be set whenever the pool image holds a
        /// bitmap.
        /// </summary>
        public void Cleanup()
        {
            if(poolImage.Image != null)
            {
                this.ImagePool.RemoveImage(poolImage.Key);
            }
        }

        private Point GetSnappedDelta(Rect box, Point start, Point delta)
        {
            return new Point();

        }

        /// <summary>
        /// Handles pointer movement during a resize. Deltas are always measured from the press
        /// point, so each move recomputes scale and translate from scratch instead of adding to
        /// them.
        /// </summary>
        private void ResizeMove(object sender, MouseEventArgs e)
        {
            UserControl uc = sender as UserControl;
            if (isResizing && uc != null)
            {
                Point end = e.GetPosition(this.Parent as UIElement);
                double tmpDeltaX = end.X - mouseStartPosition.X;       // screen delta
                double tmpDeltaY = end.Y - mouseStartPosition.Y;
                // For an unrotated item, the dragged corner's canvas position is snapped. The
                // corrected delta then scales the control about its center while half of it shifts
                // the center, so the opposite corner stays fixed. Example: width 100, leftX 33,
                // delta 20, cell 10: 53 snaps to 50, the corrected delta is 17, ScaleX becomes
                // 0.83 and the translate 8.5. The left edge moves 17 and the right edge stays.
                if (resizeCorner == Corner.TopLeft)
                {
                    double proposedLeftX = leftX + tmpDeltaX;           // proposed updated target
                    double snappedLeftX = GetPositionX(proposedLeftX);

                    double deltaLeftX = snappedLeftX - proposedLeftX;   // correction factor to snap to grid

                    double proposedTopY = topY + tmpDeltaY;
                    double snappedTopY = GetPositionY(proposedTopY);
                    double deltaTopY = snappedTopY - proposedTopY;

 
                    double correctedDeltaX = tmpDeltaX + deltaLeftX;    // correct the delta to snap to grid
                    double correctedDeltaY = tmpDeltaY + deltaTopY;


                    if (item.Rotation == 0)
                    {
                        resizeScaleTransform.ScaleX = (scaleStartWidth - correctedDeltaX) / scaleStartWidth;
                        resizeScaleTransform.ScaleY = (scaleStartHeight - correctedDeltaY) / scaleStartHeight;

                        resizeTranslateTransform.X = correctedDeltaX * 0.5;
                        resizeTranslateTransform.Y = correctedDeltaY * 0.5;
                    }
                    else
                    {
                        // Rotated items skip position snapping here. UpdateRotatedResizePosition
                        // works from the raw delta and snaps the size instead.
                        UpdateRotatedResizePosition(Corner.TopLeft, tmpDeltaX, tmpDeltaY);
                    }
                }
                else if (resizeCorner == Corner.TopRight)
                {

                    // The right edge is leftX plus the width at the press, and dragging right
                    // grows the scale. Example: width 100, delta 20, no snapping gives ScaleX 1.2
                    // and translate 10, so the left edge stays and the right edge moves 20.
                    double proposedRightX = leftX + scaleStartWidth + tmpDeltaX;
                    double snappedRightX = GetPositionX(proposedRightX);
                    double deltaRightX = snappedRightX - proposedRightX;   // correction factor to snap to grid

                    double proposedTopY = topY + tmpDeltaY;
                    double snappedTopY = GetPositionY(proposedTopY);
                    double deltaTopY = snappedTopY - proposedTopY;

                    double correctedDeltaX = tmpDeltaX + deltaRightX;    // correct the delta to snap to grid
                    double correctedDeltaY = tmpDeltaY + deltaTopY;

                    if (item.Rotation == 0)
                    {
                        resizeScaleTransform.ScaleX = (scaleStartWidth + correctedDeltaX) / scaleStartWidth;
                        resizeScaleTransform.ScaleY = (scaleStartHeight - correctedDeltaY) / scaleStartHeight;

                        resizeTranslateTransform.X = correctedDeltaX * 0.5;
                        resizeTranslateTransform.Y = correctedDeltaY * 0.5;
                    }
                    else
                    {
                        UpdateRotatedResizePosition(Corner.TopRight, tmpDeltaX, tmpDeltaY);
                    }
                }
                else if (resizeCorner == Corner.BottomLeft)
                {

                    double proposedLeftX = leftX + tmpDeltaX;
                    double snappedLeftX = GetPositionX(proposedLeftX);
                    double deltaLeftX = snappedLeftX - proposedLeftX;   // correction factor to snap to grid

                    // The bottom edge is topY plus the height at the press, and downward movement
                    // grows ScaleY.
                    double proposedBottomY = topY + scaleStartHeight + tmpDeltaY;
                    double snappedBottomY = GetPositionY(proposedBottomY);
                    double deltaBottomY = snappedBottomY - proposedBottomY;

                    double correctedDeltaX = tmpDeltaX + deltaLeftX;    // correct the delta to snap to grid
                    double correctedDeltaY = tmpDeltaY + deltaBottomY;

                    if (item.Rotation == 0)
                    {

                        resizeScaleTransform.ScaleX = (scaleStartWidth - correctedDeltaX) / scaleStartWidth;
                        resizeScaleTransform.ScaleY = (scaleStartHeight + correctedDeltaY) / scaleStartHeight;

                        resizeTranslateTransform.X = correctedDeltaX * 0.5;
                        resizeTranslateTransform.Y = correctedDeltaY * 0.5;
                    }
                    else
                    {
                        UpdateRotatedResizePosition(Corner.BottomLeft, tmpDeltaX, tmpDeltaY);
                    }
                }
                else if (resizeCorner == Corner.BottomRight)
                {
                    // Both dragged edges are snapped, so dragging right and down adds the
                    // corrected delta to the size.
                    double proposedRightX = leftX + scaleStartWidth + tmpDeltaX;
                    double snappedRightX = GetPositionX(proposedRightX);
                    double deltaRightX = snappedRightX - proposedRightX;   // correction factor to snap to grid

                    double proposedBottomY = topY + scaleStartHeight + tmpDeltaY;
                    double snappedBottomY = GetPositionY(proposedBottomY);
                    double deltaBottomY = snappedBottomY - proposedBottomY;

                    double correctedDeltaX = tmpDeltaX + deltaRightX;    // correct the delta to snap to grid
                    double correctedDeltaY = tmpDeltaY + deltaBottomY;
                    if (item.Rotation == 0)
                    {
                        resizeScaleTransform.ScaleX = (scaleStartWidth + correctedDeltaX) / scaleStartWidth;
                        resizeScaleTransform.ScaleY = (scaleStartHeight + correctedDeltaY) / scaleStartHeight;

                        resizeTranslateTransform.X = correctedDeltaX * 0.5;
                        resizeTranslateTransform.Y = correctedDeltaY * 0.5;
                    }
                    else
                    {
                        UpdateRotatedResizePosition(Corner.BottomRight, tmpDeltaX, tmpDeltaY);
                    }
                }

                // Counter-scales the handles after the new scale is set so they stay square on
                // screen.
                AdjustSelectionBoxSizes();

                double widthHeightDisplayXOffset = 16;        // offset to add to mouse X so user can see the dimensions
                popupScaleDisplay.HorizontalOffset = end.X + widthHeightDisplayXOffset;
                popupScaleDisplay.VerticalOffset = end.Y;

                // The reported center and size are taken from the layout values, and the bounding
                // box is recomputed for the scaled size at the item's rotation.
                double newItemX = initialX + resizeTranslateTransform.X;
                double newItemY = initialY + resizeTranslateTransform.Y;
                double newItemWidth = initialWidth * resizeScaleTransform.ScaleX;
                double newItemHeight = initialHeight * resizeScaleTransform.ScaleY;

                BoundingBoxState aabb = CalculateAabb(newItemWidth, newItemHeight, item.Rotation);
                RaiseItemChanged(newItemX, newItemY, newItemWidth, newItemHeight, aabb.Width, aabb.Height);
            }
        }

        /// <summary>
        /// Resizes a rotated item. The screen delta is projected onto the item's own axes and
        /// turned into scale factors, and the translate is chosen so the fixed corner keeps its
        /// rotated position. Example at rotation 0, TopRight, 100 by 50, delta (20, 0): a = 20 and
        /// r = 1.2. The fixed BottomLeft offset moves from (−50, 25) to (−60, 25), so the translate
        /// X is +10.
        /// </summary>
        private void UpdateRotatedResizePosition(Corner corner, double deltaX, double deltaY)
        {
            Corner fixedCorner = GetFixedCorner(corner);

            // These signs make an outward drag positive along each item axis. TopLeft flips x,
            // BottomRight flips y, BottomLeft flips both and TopRight keeps both. Because s
            // subtracts b, an upward drag grows the height for the top corners.
            double xFactor = 1;
            double yFactor = 1;

            if(corner == Corner.TopLeft)
            {
                xFactor = -1;
            }
            else if (corner == Corner.BottomRight)
            {
                yFactor = -1;
            }
            else if (corner == Corner.BottomLeft)
            {
                xFactor = -1;
                yFactor = -1;
            }

            double rot = item.Rotation;
            Point fixedCornerPosition = CalculateRotatedCorner(fixedCorner, scaleStartWidth, scaleStartHeight, rot);     // position of corner we not changing

            // we need to transform our screen delta X and delta Y values to run along the horixontal and vertical axis of the item rotation
            // so that screenDeltaX will be positive as we move along the X axis of the rotation angle, and negative as we move away from positive X
            // similarly for screenDeltaY and the Y axis of rotation

            double a = xFactor * (deltaX * Math.Cos(rot) + deltaY * Math.Sin(rot));        // x axis rotated
            // Together with the line above, this rotates the screen delta by minus the item's
            // rotation, giving its components along the item's x and y axes.
            double b = yFactor * (deltaY * Math.Cos(rot) - deltaX * Math.Sin(rot));       // y axis rotated

            double r = (scaleStartWidth + a) / scaleStartWidth;
            double s = (scaleStartHeight - b) / scaleStartHeight;

            if (snapToGrid)
            {
                // Snaps the resulting size, not the position, to whole snap cells (truncated). A
                // size smaller than one cell is kept at one cell.
                double tempWidth = (int)((scaleStartWidth * r) / horizontalSnapCellSize) * horizontalSnapCellSize; ;
                double tempHeight = (int)((scaleStartHeight * s) / verticalSnapCellSize) * verticalSnapCellSize;
                if (tempWidth == 0) { tempWidth = horizontalSnapCellSize; }
                if (tempHeight == 0) { tempHeight = verticalSnapCellSize; }

                // Example: start width 100, r 1.27, cell 10: 127 truncates to 120, so r becomes
                // 1.2.
                r = tempWidth / scaleStartWidth;
                s = tempHeight / scaleStartHeight;

            }

            resizeScaleTransform.ScaleX = r;
            resizeScaleTransform.ScaleY = s;

            // Comparing the fixed corner's offset before and after the scale, then translating by
            // the opposite of the difference, pins that corner in place.
            Point newFixedPosition = CalculateRotatedCorner(fixedCorner, scaleStartWidth * r, scaleStartHeight * s, rot); ;

            double correctionX = newFixedPosition.X - fixedCornerPosition.X;
            double correctionY = newFixedPosition.Y - fixedCornerPosition.Y;

            resizeTranslateTransform.X = -correctionX;
            resizeTranslateTransform.Y = -correctionY;
            
        }

        /// <summary>
        /// Scales the handles by the reciprocal of the control's scale, then offsets each one by
        /// the translations computed below. Example: ScaleX 2 gives a handle scale of 0.5, a scaled
        /// square of 4, and an x offset of (2 − 1) × 4 = 4 for the right-hand handles.
        /// </summary>
        private void AdjustSelectionBoxSizes()
        {
            resizeBoxScaleTransform.ScaleX = 1.0 / resizeScaleTransform.ScaleX;
            resizeBoxScaleTransform.ScaleY = 1.0 / resizeScaleTransform.ScaleY;

            double scaledSquareSizeX = SQUARE_SIZE * resizeBoxScaleTransform.ScaleX;
            double scaledSquareSizeY = SQUARE_SIZE * resizeBoxScaleTransform.ScaleY;

            double deltaSizeX = (resizeScaleTransform.ScaleX - 1.0) * scaledSquareSizeX;
            double deltaSizeY = (resizeScaleTransform.ScaleY - 1.0) * scaledSquareSizeY;

            double tlX = 0;
            double tlY = 0;

            double trX = deltaSizeX;
            double trY = 0;

            double blX = 0;
            double blY = deltaSizeY;

            double brX = deltaSizeX;
            double brY = deltaSizeY;

            // A negative scale mirrors the control on that axis. Each handle is then shifted by
            // one scaled square on that axis, in the directions below.
            bool isNegativeX = resizeScaleTransform.ScaleX < 0;
            bool isNegativeY = resizeScaleTransform.ScaleY < 0;

            if (isNegativeX)
            {
                tlX -= scaledSquareSizeX;
                trX += scaledSquareSizeX;

                blX -= scaledSquareSizeX;
                brX += scaledSquareSizeX;
            }

            if (isNegativeY)
            {
                tlY -= scaledSquareSizeY;
                trY -= scaledSquareSizeY;

                blY += scaledSquareSizeY;
                brY += scaledSquareSizeY;
            }
            resizeBoxTranslateTopLeftTransform.X = tlX;
            resizeBoxTranslateTopLeftTransform.Y = tlY;

            resizeBoxTranslateTopRightTransform.X = trX;
            resizeBoxTranslateTopRightTransform.Y = trY;

            resizeBoxTranslateBottomLeftTransform.X = blX;
            resizeBoxTranslateBottomLeftTransform.Y = blY;

            resizeBoxTranslateBottomRightTransform.X = brX;
            resizeBoxTranslateBottomRightTransform.Y = brY;
        }

        /// <summary>
        /// Handles pointer movement during a drag. The total delta from the press sets the
        /// translate, and the per-move increment picks which edge GetDeltaX/GetDeltaY snaps.
        /// ItemChanged fires whenever the snapped total is nonzero, even when it repeats the
        /// previous value.
        /// </summary>
        private void DragMove(object sender, MouseEventArgs e)
        {
            UserControl uc = sender as UserControl;
            if (isDragging)
            {
                if (uc != null)
                {
                    Point end = e.GetPosition(this.Parent as UIElement);
                    TranslateTransform transform = resizeTranslateTransform;
                    double deltaX = end.X - mouseStartPosition.X;
                    double deltaY = end.Y - mouseStartPosition.Y;

                    double deltaDeltaX = end.X - mouseLastPosition.X;
                    double deltaDeltaY = end.Y - mouseLastPosition.Y;
                    mouseLastPosition = end;

                    double snappedDeltaX = GetDeltaX(deltaX, deltaDeltaX);
                    double snappedDeltaY = GetDeltaY(deltaY, deltaDeltaY);

                    double newX = initialX + snappedDeltaX;
                    double newY = initialY + snappedDeltaY;

                    if (snapToGrid)
                    {
                        // At the default minimumMoveDistance of 0, only an axis whose total
                        // movement is exactly zero is reset to its start.
                        if (Math.Abs(deltaX) <= minimumMoveDistance)
                        {
                            snappedDeltaX = 0;
                            newX = initialX;
                        }

                        if (Math.Abs(deltaY) <= minimumMoveDistance)
                        {
                            snappedDeltaY = 0;
                            newY = initialY;
                        }
                    }
                    
                    double updatedDeltaX = newX - initialX;
                    double updatedDeltaY = newY - initialY;

                    transform.X = updatedDeltaX;
                    transform.Y = updatedDeltaY;

                    if (snappedDeltaX != 0 || snappedDeltaY != 0)
                    {
                        // Reports the new center, the unscaled size and the rotated bounding box,
                        // with the snapped deltas attached.
                        SvgItemChangedEventArgs eventArgs = new SvgItemChangedEventArgs(item, newX, newY, initialWidth, initialHeight, placementWidth, placementHeight, false, false);
                        eventArgs.Dragging = true;
                        eventArgs.DragDeltaX = snappedDeltaX;
                        eventArgs.DragDeltaY = snappedDeltaY;
                        RaiseItemChanged(eventArgs);
                    }
                }
            }
        }

        /// <summary>
        /// Converts a canvas center and size into grid units through the grid and its rulers,
        /// stores both forms in the item, and refreshes the popup text to three decimals. Height is
        /// stored as a magnitude while Width keeps its sign; the popup shows both as magnitudes.
        /// Requires grid and the popup text blocks to be set. Example: 1.5 units prints as "1.500".
        /// </summary>
        private void RecordUnitValues(double x, double y, double width, double height)
        {
            // these evaluate the center of the object in unit rows and columns
            double unitX = grid.GetHorizontalUnitValue(x);
            double unitY = grid.GetVerticalUnitValue(y);
            double unitWidth = grid.HorizontalRuler.GetUnitDelta(width);
            double unitHeight = Math.Abs(grid.VerticalRuler.GetUnitDelta(height));

            item.X = unitX;
            item.Y = unitY;
            item.Width = unitWidth;
            item.Height = unitHeight;
            item.CanvasX = x;
            item.CanvasY = y;
            item.CanvasWidth = width;
            item.CanvasHeight = height;

            string format = "0.000";
            textScaleWidth.Text = Math.Abs(unitWidth).ToString(format);
            textScaleHeight.Text = item.Height.ToString(format);

        }

        /// <summary>
        /// FindName returns null when the popup has no element with that name. RecordUnitValues
        /// would then fail when it writes Text.
        /// </summary>
        private void SetScalePopup(Popup value)
        {
            popupScaleDisplay = value;
            textScaleWidth = (TextBlock)popupScaleDisplay.FindName("textScaleWidth");
            textScaleHeight = (TextBlock)popupScaleDisplay.FindName("textScaleHeight");
        }

        /// <summary>
        /// Moves the control and reports the item's current canvas values unless change events are
        /// suppressed. The reported values come from the item, not from the new position.
        /// </summary>
        public void UpdatePosition(double leftX, double topY)
        {
            this.leftX = leftX;
            this.topY = topY;
            this.SetValue(Canvas.LeftProperty, leftX);
            this.SetValue(Canvas.TopProperty, topY);

            if (!suppressItemChangedEvents)
            {
                RaiseItemChanged();
            }
        }

        /// <summary>
        /// Rotates the four corners of a box centered at the origin and takes their extents.
        /// Example: 100 by 50 at π/2 gives a width of 50 and a height span of 100. Height is
        /// computed as minY minus maxY, so it is zero or negative, and RecalculatePlacement takes
        /// its magnitude. X and Y come out as the box center, 0, up to rounding.
        /// </summary>
        private BoundingBoxState CalculateAabb(double width, double height, double rotation)
        {
            double rot = rotation;
            BoundingBoxState bbox = new BoundingBoxState();

            double sin = Math.Sin(rot);
            double cos = Math.Cos(rot);
            double cx = 0;     // object center
            double cy = 0;
            double hw = width * 0.5;
            double hh = height * 0.5;
            List<Point> corners = new List<Point>();

            corners.Add(new Point(cx - hw, cy - hh));
            corners.Add(new Point(cx + hw, cy - hh));
            corners.Add(new Point(cx - hw, cy + hh));
            corners.Add(new Point(cx + hw, cy + hh));
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;
            foreach (Point corner in corners)
            {
                double a = corner.X - cx;       // transform to the coordinate space where the object's center is the origin
                double b = corner.Y - cy;
                double newX = a * cos - b * sin;      // rotate the point about the object origin by our angle
                double newY = a * sin + b * cos;
                double resX = newX + cx;
                double resY = newY + cy;
                minX = Math.Min(resX, minX);
                minY = Math.Min(resY, minY);
                maxX = Math.Max(resX, maxX);
                maxY = Math.Max(resY, maxY);
            }

            bbox.Width = (float)(maxX - minX);
            bbox.Height = (float)(minY - maxY);
            bbox.X = (float)(maxX + minX) * 0.5f;
            bbox.Y = (float)(minY + maxY) * 0.5f;

            return bbox;
        }

        /// <summary>
        /// Rebuilds the placement box from the layout size at the given rotation in radians. Drag
        /// snapping reads its half sizes, so it must be rerun after the size or rotation changes.
        /// </summary>
        public void RecalculatePlacement(double rotation)
        {
            BoundingBoxState aabb = CalculateAabb(initialWidth, initialHeight, rotation);
            UpdatePlacementSize(aabb.Width, Math.Abs(aabb.Height));
        }

        /// <summary>
        /// Caches the half sizes used by GetDeltaX and GetDeltaY.
        /// </summary>
        private void UpdatePlacementSize(double width, double height)
        {
            placementWidth = width;
            placementHeight = height;
            placementHalfWidth = placementWidth * 0.5;
            placementHalfHeight = placementHeight * 0.5;
        }

        private double RadiansToDegrees(double radians)
        {
            return radians * 180.0 / Math.PI;
        }

        /// <summary>
        /// Records the item's own canvas values back into units before raising ItemChanged.
        /// </summary>
        private void RaiseItemChanged()
        {
            RaiseItemChanged(item.CanvasX, item.CanvasY, item.CanvasWidth, item.CanvasHeight);
        }
    }
}
