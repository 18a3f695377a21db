/*
 * A TabControl whose content and look are loaded from its XAML markup at construction.
 */
using System.Windows;
using System.Windows.Controls;


namespace tortario.controls.editor
{
    public partial class EditorTabControl : TabControl
    {
        public EditorTabControl() : base()
        {
            InitializeComponent();
        }
    }
}
