/*
 * Shows a popup centred on a target element, with a title bar, a wrapping message and an OK button
 * that closes it, all built in code. The constructor builds the layout once, and ShowMessage then
 * fills in the text, sets the target and opens the popup. Colours come from application resources
 * looked up by name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace tortario.controls {
	public class MessagePopup : Popup {
		private TextBlock tblkPopupMessageTitle;
		private TextBlock tblkPopupMessageText;
		private Button btnPopupMessageClose;
		private readonly double TITLE_HEIGHT = 28;
		private readonly double FOOTER_HEIGHT = 48;

		public MessagePopup() {
			LoadDefaults();
			SetupLayout();
		}
		private void LoadDefaults() {
			Placement = PlacementMode.Center;
			Width = 200;
			// 176 high leaves 100 pixels for the message between the 28-pixel title and the
			// 48-pixel footer.
			Height = 176;
		}

		/// <summary>
		/// Yields null when the resource is missing or is not a Brush, leaving that element without
		/// the colour.
		/// </summary>
		private Brush GetBrush(string brushName) {
			return Application.Current.TryFindResource(brushName) as Brush;
		}

		private void btnPopupMessageClose_Click(object sender, RoutedEventArgs e) {
			IsOpen = false;
		}

		private void SetupLayout() {
			DockPanel dockPanelMain = new DockPanel();
			tblkPopupMessageTitle = new TextBlock();
			tblkPopupMessageText = new TextBlock();
			btnPopupMessageClose = new Button();

			dockPanelMain.Background = GetBrush("StandardDarkBackgroundBrush");

			Grid titlePanel = new Grid();
			titlePanel.SetValue(DockPanel.DockProperty, Dock.Top);
			titlePanel.Background = GetBrush("StandardMenuBackgroundBrush");
			titlePanel.Height = TITLE_HEIGHT;
			tblkPopupMessageTitle.VerticalAlignment = VerticalAlignment.Center;
			tblkPopupMessageTitle.FontWeight = FontWeights.Bold;
			tblkPopupMessageTitle.Margin = new Thickness(8, 0, 0, 0);
			tblkPopupMessageTitle.Foreground = GetBrush("StandardDarkForegroundBrush");
			titlePanel.Children.Add(tblkPopupMessageTitle);

			Grid footerPanel = new Grid();
			footerPanel.SetValue(DockPanel.DockProperty, Dock.Bottom);
			footerPanel.Height = FOOTER_HEIGHT;
			// Removing before adding keeps at most one handler attached if this code runs more
			// than once.
			btnPopupMessageClose.Click -= btnPopupMessageClose_Click;
			btnPopupMessageClose.Click += btnPopupMessageClose_Click;
			btnPopupMessageClose.HorizontalAlignment = HorizontalAlignment.Center;
			btnPopupMessageClose.VerticalAlignment = VerticalAlignment.Center;
			btnPopupMessageClose.Margin = new Thickness(4, 4, 4, 4);
			btnPopupMessageClose.Width = 60;
			btnPopupMessageClose.Height = 28;
			btnPopupMessageClose.Content = "OK";
			footerPanel.Children.Add(btnPopupMessageClose);

			Grid contentPanel = new Grid();
			contentPanel.Background = GetBrush("StandardDarkEmptyBackgroundBrush");
			tblkPopupMessageText.VerticalAlignment = VerticalAlignment.Center;
			tblkPopupMessageText.TextWrapping = TextWrapping.Wrap;
			tblkPopupMessageText.Margin = new Thickness(8, 4, 8, 4);
			tblkPopupMessageText.Foreground = GetBrush("StandardDarkForegroundBrush");
			contentPanel.Children.Add(tblkPopupMessageText);

			// The DockPanel fills its remaining space with the last child, so the content panel is
			// added after the top and bottom panels to take the middle.
			dockPanelMain.Children.Add(titlePanel);
			dockPanelMain.Children.Add(footerPanel);
			dockPanelMain.Children.Add(contentPanel);

			Child = dockPanelMain;
		}

		/// <summary>
		/// The same popup instance can be reused; each call replaces both texts and the placement
		/// target.
		/// </summary>
		public void ShowMessage(UIElement target, string title, string messageText) {
			tblkPopupMessageTitle.Text = title;
			tblkPopupMessageText.Text = messageText;
			PlacementTarget = target;
			IsOpen = true;
		}
	}
}
