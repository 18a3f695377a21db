/*
 * A user control that shows a header string in labelHeader and passes font family, weight and
 * foreground straight through to that label.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace tortario.controls {
  public partial class TextHeader : UserControl {
    private string headerText = "";
    public string HeaderText {
      get { return headerText; }
      set { SetHeaderText(value); }
    }

    public FontFamily HeaderFontFamily {
      get { return labelHeader.FontFamily; }
      set { labelHeader.FontFamily = value; }
    }

    public FontWeight HeaderFontWeight {
      get { return labelHeader.FontWeight; }
      set { labelHeader.FontWeight = value; }
    }

    public Brush HeaderForeground {
      get { return labelHeader.Foreground; }
      set { labelHeader.Foreground = value; }
    }

    public TextHeader() {
      InitializeComponent();
    }

    // Functions

    private void SetHeaderText(string value) {
      // The text is kept in a field so the getter returns the string exactly as it was set, while
      // the label receives it as its content.
      headerText = value;
      labelHeader.Content = headerText;
    }
  }
}
