/*
 * Provides a drag handle that rotates a selected SvgItemControl. ShowHandle must run first: it
 * binds the item, converts the item's stored rotation from radians to degrees, and places the
 * handle just right of the item's rotated bounding box. Pressing the handle captures the mouse and
 * takes the item's rotate transform, and vertical movement then turns that transform live,
 * optionally snapping to 15-degree steps. Releasing folds the drag into the base angle, moves the
 * handle, asks the item to recalculate its placement, and raises RotationCompleted with the item
 * key and the final angle in radians.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using hosted_controls;



namespace tortario.controls
{
    public partial class RotationEditControl : UserControl
    {
        public delegate void RotationCompletedHandler(object sender, RotationEventArgs e);

        /// <summary>
        /// Degrees of rotation per pixel of vertical drag.
        /// </summary>
        private const double ROTATION_PER_DISTANCE = 1.0;

        private bool isDragging;
        /// <summary>
        /// Angle in degrees in effect when the drag began; rotationAngle is the offset added by the
        /// current drag.
        /// </summary>
        private double startRotationAngle;
        private double rotationAngle;

        private Point startPosition;


        private Point localPosition;
        private Point centerPosition;

        private SvgItemControl itemControl;

        private RotateTransform rotateTransform;

        public event RotationCompletedHandler RotationCompleted;

        public RotationEditControl()
        {
            InitializeComponent();
            LoadDefaults();
        }

        private void LoadDefaults()
        {
            isDragging = false;
            rotationAngle = 0.0;
            startRotationAngle = 0.0;
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UserControl c = sender as UserControl;
            c.CaptureMouse();

            // Recorded in the parent's coordinates, the same space DragMove reads, so the two
            // positions can be subtracted.
            startPosition = e.GetPosition(this.Parent as UIElement);
            localPosition = e.GetPosition(this);


            rotateTransform = itemControl.ResizeRotateTranform;
            // Reset so that a press and release without movement keeps the current angle.
            rotationAngle = 0.0;
            isDragging = true;
            e.Handled = true;
        }

        public void ShowHandle(SvgItemControl control)
        {
            this.Visibility = Visibility.Visible;

            itemControl = control;
            SvgItem item = itemControl.Item;

            double x = item.CanvasX;
            double y = item.CanvasY;
            centerPosition = new Point(x, y);

            startRotationAngle = RadiansToDegrees(itemControl.Item.Rotation);

            itemControl.ResizeRotateTranform.Angle = startRotationAngle;

            RefreshHandlePlacement();
        }
        /// <summary>
        /// Puts the handle 8 pixels right of the bounding box's right edge and 12 pixels above the
        /// item's centre, with a z-index of 10000 so it draws over lower-ordered siblings.
        /// </summary>
        private void RefreshHandlePlacement()
        {
            SvgItem item = itemControl.Item;
            double margin = 8;
            double topMargin = -12;

            BoundingBoxState aabbBox = CalculateAabb(item);

            double left = aabbBox.X + (aabbBox.Width * 0.5) + margin;
            double top = aabbBox.Y + topMargin;

            Canvas.SetLeft(this, left);
            Canvas.SetTop(this, top);
            Canvas.SetZIndex(this, 10000);
        }
        /// <summary>
        /// Rotates the four corners about the item's centre, taken as (CanvasX, CanvasY), by
        /// startRotationAngle and returns the enclosing box, with X and Y as the box centre. A 100
        /// by 50 item at 90 degrees gives width 50 and height 100.
        /// </summary>
        private BoundingBoxState CalculateAabb(SvgItem item)
        {
            // Converted to radians from the stored start angle in degrees.
            double radians = (Math.PI * startRotationAngle) / 180.0;
            BoundingBoxState result = new BoundingBoxState();

            double sineTheta = Math.Sin(radians);
            double cosineTheta = Math.Cos(radians);

            double x = item.CanvasX;
            double y = item.CanvasY;
            double halfWidth = item.CanvasWidth * 0.5;
            double halfHeight = item.CanvasHeight * 0.5;



            List<Point> points = new List<Point>();

            points.Add(new Point(x - halfWidth, y - halfHeight));
            points.Add(new Point(x + halfWidth, y - halfHeight));
            points.Add(new Point(x - halfWidth, y + halfHeight));
            points.Add(new Point(x + halfWidth, y + halfHeight));

            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;

            foreach (Point point in points)
            {
                double diffX = (point.X- x);
                double diffY = (point.Y - y);

                double newX = diffX * cosineTheta - diffY * sineTheta;
                double newY = diffX * sineTheta + diffY * cosineTheta;

                minX = Math.Min(newX + x, minX);
                minY = Math.Min(newY + y, minY);
                maxX = Math.Max(newX + x, maxX);
                maxY = Math.Max(newY + y, maxY);
            }

            result.Width = (float)(maxX - minX);
            result.Height = (float)(maxY - minY);

            // These are the box centre, not its corner; RefreshHandlePlacement depends on that.
            result.X = (float)(maxX + minX) * 0.5f;
            result.Y = (float)(maxY + minY) * 0.5f;


            return result;
        }

        private double RadiansToDegrees(double radians)
        {
            return radians * (180.0 / Math.PI);
        }
        public void HideHandle()
        {
            this.Visibility = Visibility.Collapsed;
        }

        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UserControl s = sender as UserControl;
            s.ReleaseMouseCapture();

            // Runs only after a press on this control; the mouse capture is released either way.
            if (isDragging)
            {
                // Computed from the angle before startRotationAngle is advanced: a base of 10 and
                // a drag of 20 give 30 degrees, about 0.524 radians.
                double rotation = Math.PI * (startRotationAngle + rotationAngle) / 180.0;

                // Must come before RefreshHandlePlacement, which builds the bounding box from
                // startRotationAngle.
                startRotationAngle += rotationAngle;

                RefreshHandlePlacement();

                itemControl.RecalculatePlacement(rotation);

                RaiseRotationCompleted(itemControl.Item.Key, rotation);
                isDragging = false;
            }
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging)
            {
                DragMove(sender, e);
            }
        }
        private void RaiseRotationCompleted(string svgItemKey, double rotation)
        {
            if (RotationCompleted != null)
            {
                RotationCompleted(this, new RotationEventArgs(svgItemKey, rotation));
            }
        }
        private void DragMove(object sender, MouseEventArgs e)
        {
            UserControl c = sender as UserControl;
            if (isDragging && c != null)
            {
                Point position = e.GetPosition(this.Parent as UIElement);


                // Moving up makes deltaY positive and the angle offset negative, so dragging down
                // raises the angle by one degree per pixel.
                double deltaY = startPosition.Y - position.Y;



                bool snapRotation = Shape2dEditorSettings.SnapToGrid;

                // Holding either Shift key inverts the editor-wide snap setting while it is held.
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    snapRotation = (snapRotation ? false : true);
                }



                if (snapRotation)
                {
                    int snapStepDegrees = 15;

                    double newRotationAngle = (-deltaY * ROTATION_PER_DISTANCE);
                    double mixedRotation = startRotationAngle + newRotationAngle;
                    // The (int) cast truncates toward zero, so 38 snaps to 30 and -20 snaps to
                    // -15.
                    double roundedRotation = ((int)(startRotationAngle + newRotationAngle) / snapStepDegrees) * snapStepDegrees;
                    double blendAngle = (mixedRotation - roundedRotation);


                    // This equals roundedRotation minus startRotationAngle, so MouseUp lands
                    // exactly on the snapped angle. A base of 10 with a 28-pixel drag down gives
                    // mixed 38, rounded 30, blend 8 and rotationAngle 20.
                    rotationAngle = (newRotationAngle - blendAngle);

                    rotateTransform.Angle = roundedRotation;

                }
                else
                {
                    rotationAngle = (-deltaY * ROTATION_PER_DISTANCE);
                    rotateTransform.Angle = startRotationAngle + rotationAngle;
                }
            }
        }
    }
}
