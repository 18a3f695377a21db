/*
 * Shows a single status line in a footer: one text block and an icon chosen by severity. The
 * constructor loads three PNG icons from an images folder under the application base directory and
 * starts with the info icon. Each AddStatusMessage call replaces both the text and the icon, so
 * only the latest message is visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace tortario.controls {
  /// <summary>
  /// Interaction logic for FooterPanel.xaml
  /// </summary>
  public partial class FooterPanel : UserControl {
    private BitmapImage errorImage, infoImage, warningImage;

    public FooterPanel() {
      InitializeComponent();
      LoadDefaults();
    }

    /// <summary>
    /// Icon paths resolve against the process base directory, so the images folder has to be
    /// deployed beside the executable for these URIs to point at real files.
    /// </summary>
    private void LoadDefaults() {
      string base_ = System.AppDomain.CurrentDomain.BaseDirectory;
      string imageFolder = System.IO.Path.Combine(base_, @"images");
      string errorImagePath = System.IO.Path.Combine(imageFolder, @"ic_warning_red_36dp.png");
      string infoImagePath = System.IO.Path.Combine(imageFolder, @"ic_insert_comment_white_36dp.png");
      string warningImagePath = System.IO.Path.Combine(imageFolder, @"ic_warning_yellow_36dp.png");

      errorImage = new BitmapImage(new Uri(errorImagePath));
      infoImage = new BitmapImage(new Uri(infoImagePath));
      warningImage = new BitmapImage(new Uri(warningImagePath));

      imageStatus.Source = infoImage;
    }

    public void AddStatusMessage(StatusType statusType, string messageText) {
      if (string.IsNullOrEmpty(messageText)) {
        textStatus.Text = "";
      } else {
        //removes the newline character
        textStatus.Text = (messageText.Replace("\n", ""));
      }

      // Any StatusType value other than the three named cases falls back to the info icon.
      switch (statusType) {
        case StatusType.Info:
          imageStatus.Source = infoImage;
          break;
        case StatusType.Warning:
          imageStatus.Source = warningImage;
          break;
        case StatusType.Error:
          imageStatus.Source = errorImage;
          break;

        default:
          imageStatus.Source = infoImage;
          break;
      }
    }
  }
}
