/*
 * A movable popup window built on CustomPopup, with a header holding a title and close button
 * above a grid that hosts one user control. A press on the header records the current offsets and
 * raises SelectionChanged with true. Outside code then calls MoveWindow with the total pointer
 * movement, and releasing the button raises SelectionChanged with false. Any press inside the
 * popup activates the owning window if it is inactive. LoadUserControl swaps the hosted control
 * and resizes the popup to match.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace tortario.controls {
	public class PopupWindow : CustomPopup {
		private const double DEFAULT_TITLE_HEIGHT = 32;
		private const double DEFAULT_CONTENT_HEIGHT = 240;
		private const double DEFAULT_WIDTH = 200;
		/// <summary>
		/// Offsets captured when the header is pressed; MoveWindow adds deltas to these, so the
		/// deltas must be totals since the press, not step by step changes.
		/// </summary>
		private double startingOffsetX;
		private double startingOffsetY;
		private string title;
		private TextBlock textTitle;
		private StackPanel panelMain;
		private DockPanel panelHeader;
		private Grid gridContent;
		private Border borderMain;
		private Button btnHeaderClose;
		private UserControl hostedControl;

		public string Title {
			get {
				return title;
			}
			set {
				SetTitle(value);
			}
		}

		public delegate void SelectionChangedHandler(object sender, SelectionChangedEventArgs e);
		public event SelectionChangedHandler SelectionChanged;

		public PopupWindow() {
			LoadDefaults();
			Setup();
		}
		private void LoadDefaults() {
			title = "[Title]";
			StaysOpen = true;
		}

		/// <summary>
		/// Needs textTitle, which Setup creates, so it only works once the constructor has
		/// finished.
		/// </summary>
		public void SetTitle(string value) {
			title = value;
			textTitle.Text = value;
		}

		private void Setup() {
			borderMain = new Border();
			borderMain.BorderThickness = new Thickness(1);
			borderMain.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#21242B"));
			panelMain = new StackPanel();

			panelHeader = new DockPanel();
			panelHeader.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#38324E"));
			panelHeader.PreviewMouseDown += panelHeader_PreviewMouseDown;
			panelHeader.PreviewMouseUp += panelHeader_PreviewMouseUp;
			btnHeaderClose = new Button();
			btnHeaderClose.Content = "X";
			// FindResource throws if the style key is not defined in the application resources.
			btnHeaderClose.Style = (Style)Application.Current.FindResource("ButtonStyleSquareHeader");
			btnHeaderClose.Click += btnHeaderClose_Click;
			// The button is docked right and added first, so the title added later fills the
			// remaining left area.
			DockPanel.SetDock(btnHeaderClose, Dock.Right);
			panelHeader.Children.Add(btnHeaderClose);
			textTitle = new TextBlock();
			textTitle.Text = title;
			textTitle.VerticalAlignment = VerticalAlignment.Center;
			textTitle.Margin = new Thickness(8, 0, 0, 0);
			textTitle.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
			panelHeader.Height = DEFAULT_TITLE_HEIGHT;
			panelHeader.Children.Add(textTitle);

			gridContent = new Grid();
			gridContent.Height = DEFAULT_CONTENT_HEIGHT;

			panelMain.Children.Add(panelHeader);
			panelMain.Children.Add(gridContent);
			borderMain.Child = panelMain;
			Child = borderMain;

			PreviewMouseDown += PopupWindow_PreviewMouseDown;
		}
		private void PopupWindow_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
			ActivateWindow();
		}
		/// <summary>
		/// Reasserts StaysOpen and IsOpen after activation so the popup stays shown with its
		/// window.
		/// </summary>
		private void ActivateWindow() {
			Window thisWindow = Window.GetWindow(this);
			if (!thisWindow.IsActive) {
				thisWindow.Activate();
				StaysOpen = true;
				IsOpen = true;
			}
		}
		private void btnHeaderClose_Click(object sender, RoutedEventArgs e) {
			IsOpen = false;
		}

		/// <summary>
		/// Example: a press at offsets (100, 50) followed by MoveWindow(20, -10) places the popup
		/// at (120, 40).
		/// </summary>
		public void MoveWindow(double offsetX, double offsetY) {
			HorizontalOffset = startingOffsetX + offsetX;
			VerticalOffset = startingOffsetY + offsetY;
		}
		private void panelHeader_PreviewMouseUp(object sender, MouseButtonEventArgs e) {
			RaiseSelectionChanged(false);
		}
		private void panelHeader_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
			// Presses on the close button are skipped so that clicking X does not start a drag.
			if (!btnHeaderClose.IsMouseOver) {
				startingOffsetX = HorizontalOffset;
				startingOffsetY = VerticalOffset;
				RaiseSelectionChanged(true);
			}
		}

		/// <summary>
		/// Height and Width are NaN when the control does not set them, so defaults apply: a
		/// control 300 high gives a 332-high window, and an unset height gives 32 + 240 = 272.
		/// </summary>
		public void LoadUserControl(UserControl control) {
			gridContent.Children.Clear();
			hostedControl = control;
			gridContent.Children.Add(hostedControl);
			double contentHeight = hostedControl.Height;
			if (double.IsNaN(contentHeight)) {
				contentHeight = DEFAULT_CONTENT_HEIGHT;
			}
			gridContent.Height = contentHeight;
			double windowHeight = DEFAULT_TITLE_HEIGHT + contentHeight;
			Height = windowHeight;
			double windowWidth = hostedControl.Width;
			if (double.IsNaN(windowWidth)) {
				Width = DEFAULT_WIDTH;
			} else {
				Width = windowWidth;
			}
		}

		private void RaiseSelectionChanged(bool isSelected) {
			// Does nothing when no handler is attached.
			SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(isSelected));
		}
	}
}
