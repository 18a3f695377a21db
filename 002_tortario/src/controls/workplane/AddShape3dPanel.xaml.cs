/*
 * Adds fourteen image buttons, one per shape key, to panelShapesHost and turns clicks and drags on
 * them into ShapeAdded and ShapeDragEnded events. Each event carries a Shape3dType parsed from the
 * button's Tag. The constructor loads each image from an images folder under the application base
 * directory, then sizes the control from the button and column counts. Dragging runs through three
 * preview handlers that share the mouse-down, dragging and start-point fields. A press records
 * where it started; a move beyond 15 pixels opens a popup with the shape's image that follows the
 * pointer; the release raises the drag event and resets every flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace tortario.controls.workplane {
  public partial class AddShape3dPanel : UserControl {
    // adding shapes
    public delegate void ShapeAddedHandler(object sender, Shape3dAddedEventArgs e);
    public event ShapeAddedHandler ShapeAdded;
    public delegate void ShapeDragEndedHandler(object sender, Shape3dDragEndedEventArgs e);
    public event ShapeDragEndedHandler ShapeDragEnded;
    private const double DEFAULT_BUTTON_HEIGHT = 40;
    private const double DEFAULT_BUTTON_WIDTH = 40;
    private const double DEFAULT_IMAGE_SIZE = 32;

    // dragging
    private bool shapeButtonDragging = false;
    private bool shapeButtonMouseDown = false;
    /// <summary>
    /// Tag of the pressed button; a drag starts only while the pointer moves over that same button.
    /// </summary>
    private string shapeButtonMouseDownName = "";
    private Point shapeButtonMouseStart;

    /// <summary>
    /// Only used to work out the control's size; the buttons themselves are laid out by
    /// panelShapesHost.
    /// </summary>
    private int columnNumber;
    private int buttonCount;
    public UIElement ParentView { get; set; }
    private Dictionary<string, string> shapeImagePaths;
    private Dictionary<string, BitmapImage> shapeTypeImages;

    public AddShape3dPanel() {
      InitializeComponent();
      LoadDefaults();
    }

    void LoadDefaults() {
      buttonCount = 0;
      columnNumber = 2;
      shapeImagePaths = new Dictionary<string, string>();
      shapeTypeImages = new Dictionary<string, BitmapImage>();

      AddShapeImage("Box", "button_3d/box-t-48x48.png");
      AddShapeImage("Cone", "button_3d/cone-t-48x48.png");
      AddShapeImage("Cube", "button_3d/cube-t-48x48.png");
      AddShapeImage("Cylinder", "button_3d/cylinder-t-48x48.png");
      AddShapeImage("Prism", "button_3d/prism-t-48x48.png");
      AddShapeImage("Pyramid", "button_3d/pyramid-t-48x48.png");
      AddShapeImage("Sphere", "button_3d/sphere-t-48x48.png");
      AddShapeImage("Tube", "button_3d/tube-t-48x48.png");
      AddShapeImage("MeshFile", "button_3d/mesh-t-48x48.png");
      AddShapeImage("Svg", "button_3d/svg-t-48x48.png");
      AddShapeImage("Text", "button_3d/text-t-48x48.png");
      AddShapeImage("Torus", "button_3d/torus-t-48x48.png");
      AddShapeImage("Trace", "button_3d/trace-t-48x48.png");
      AddShapeImage("CuttingSurface", "button_3d/cutting-surface-t-48x48.png");

      CalculateHeight();
      CalculateWidth();
    }

    private void AddShapeImage(string shapeKey, string imageName) {
      string imagesFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images");
      string fullImagePath = Path.Combine(imagesFolder, imageName);
      // Dictionary.Add throws on a repeated key, so each shape key can be registered only once,
      // and the throw happens before any button is created for it.
      shapeImagePaths.Add(shapeKey, imageName);

      Button button = new Button();
      Image image = new Image();
      BitmapImage bitmapImage = new BitmapImage(new Uri(fullImagePath));

      image.Width = DEFAULT_IMAGE_SIZE;
      image.Height = DEFAULT_IMAGE_SIZE;
      image.Source = bitmapImage;

      shapeTypeImages.Add(shapeKey, bitmapImage);

      button.Width = DEFAULT_BUTTON_WIDTH;
      button.Height = DEFAULT_BUTTON_HEIGHT;
      button.Content = image;
      button.Padding = new Thickness(0);
      button.Margin = new Thickness(2);
      // The key must match a Shape3dType member name exactly, because Enum.Parse in the click and
      // drag handlers throws otherwise.
      button.Tag = shapeKey;
      button.ToolTip = shapeKey;
      button.Click += btnShape_Click;

      button.PreviewMouseDown -= btnShape_PreviewMouseDown;
      button.PreviewMouseDown += btnShape_PreviewMouseDown;
      button.PreviewMouseMove -= btnShape_PreviewMouseMove;
      button.PreviewMouseMove += btnShape_PreviewMouseMove;
      button.PreviewMouseUp -= btnShape_PreviewMouseUp;
      button.PreviewMouseUp += btnShape_PreviewMouseUp;

      panelShapesHost.Children.Add(button);
      buttonCount++;
    }

    private void btnShape_Click(object sender, RoutedEventArgs e) {
      if(sender is Button) {
        Button button = (Button) sender;
        string shape3dKey = button.Tag.ToString();
        Shape3dType shape3d = (Shape3dType) (Enum.Parse(typeof(Shape3dType), shape3dKey));
        RaiseShapeAdded(shape3d);
      }
    }

    private void RaiseShapeAdded(Shape3dType shapeType) {
      Shape3dAddedEventArgs shape3dAdded = new Shape3dAddedEventArgs(shapeType, "");
      if (ShapeAdded != null) {
        ShapeAdded(this, shape3dAdded);
      }
    }

    private void RaiseShapeDragEnded(Shape3dType shapeType, Point position) {
      Shape3dDragEndedEventArgs shape3dDragEnded = new Shape3dDragEndedEventArgs(shapeType, position);
      if (ShapeDragEnded != null) {
        ShapeDragEnded(this, shape3dDragEnded);
      }
    }

    private void CalculateHeight() {
      // With 14 buttons and 2 columns, Math.Ceiling(7.0) gives 7 rows, so the height is 7 * (40 +
      // 4) + 8 = 316.
      int rowCount = (int) Math.Ceiling(buttonCount * 1.0 / columnNumber);
      int panelPadding = 8;
      // The margin counts twice because Thickness(2) puts 2 on each side of a button.
      int buttonMargin = 2 * 2;
      this.Height = rowCount * (DEFAULT_BUTTON_HEIGHT + buttonMargin) + panelPadding;
    }

    private void CalculateWidth() {
      int panelPadding = 6;
      int buttonMargin = 2 * 2;
      // With 2 columns the width is 2 * (40 + 4) + 6 = 94.
      this.Width = columnNumber * (DEFAULT_BUTTON_WIDTH + buttonMargin) + panelPadding;
    }

    #region Shape buttons behaviors
    private void btnShape_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
      if (sender is Button) {
        shapeButtonMouseDown = true;
        Button button = (Button) sender;
        shapeButtonMouseDownName = button.Tag.ToString();
        // The start point is relative to the button, so later positions taken against the same
        // button give the pointer's movement as deltas.
        shapeButtonMouseStart = e.GetPosition(button);
      }
    }

    private void btnShape_PreviewMouseMove(object sender, MouseEventArgs e) {
      if (shapeButtonMouseDown) {
        if (sender is Button) {
          Button button = (Button) sender;
          string name = button.Tag.ToString();

          Point pos = e.GetPosition(button);
          double dragThreshold = 15.0;

          double deltaX = pos.X - shapeButtonMouseStart.X;
          double deltaY = pos.Y - shapeButtonMouseStart.Y;

          if (!shapeButtonDragging && name == shapeButtonMouseDownName) {
            // A drag begins once the pointer leaves a 15-pixel band on either axis; for example, a
            // move of (16, 0) starts it, but (10, 10) does not.
            if (Math.Abs(deltaX) > dragThreshold || Math.Abs(deltaY) > dragThreshold) {
              shapeButtonDragging = true;

              imagePopupShapeButton.Source = shapeTypeImages[name];
              popupShapeButton.PlacementTarget = button;
              popupShapeButton.Placement = PlacementMode.Center;
              popupShapeButton.IsOpen = true;
            }
          }

          if (shapeButtonDragging) {
            // The popup is centred on the button, so using the raw deltas as offsets keeps the
            // image under the pointer.
            popupShapeButton.HorizontalOffset = deltaX;
            popupShapeButton.VerticalOffset = deltaY;
          }
        }
      }
    }

    private void btnShape_PreviewMouseUp(object sender, MouseButtonEventArgs e) {
      if (shapeButtonMouseDown) {
        if (shapeButtonDragging) {
          if (sender is Button) {
            Button button = (Button) sender;
            // The drop point is measured against ParentView, so listeners get coordinates in that
            // element's space, not the panel's.
            Point pos = e.GetPosition(ParentView);

            string shape3dKey = button.Tag.ToString();
            Shape3dType shape3d = (Shape3dType) (Enum.Parse(typeof(Shape3dType), shape3dKey));
            RaiseShapeDragEnded(shape3d, pos);
          }
        }
      }
      // This reset runs on every release, dragged or not, so the popup closes and the next press
      // starts with no leftover state.
      popupShapeButton.IsOpen = false;
      shapeButtonMouseDown = false;
      shapeButtonMouseDownName = "";
      shapeButtonDragging = false;
    }
    #endregion
  }
}
