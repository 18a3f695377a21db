using System.Windows.Controls.Primitives;

namespace tortario.controls
{
    /// <summary>
    /// The popup the controls place in XAML and the base of PopupWindow.
    /// </summary>
    public class CustomPopup : Popup
    {
    }
}
