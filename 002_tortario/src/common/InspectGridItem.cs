/*
 * View-model row for a tree-shaped grid. It carries a key, name, value, an expansion flag and
 * child rows, and derives its visibility and indentation from IsVisible and Indent.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;

namespace tortario.common
{
    public class InspectGridItem
    {
        private const int INDENT_WIDTH = 16;

        public bool IsExpanded { get; set; }
        public bool IsVisible { get; set; }
        public Visibility Visibility => GetVisibility();



        public int Indent { get; set; }
        public string IndentedName => GetIndentedName();

        public string Key { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }

        public double IndentOffset => GetIndentOffset();

        public BitmapImage ExpandImage { get; set; }



        public List<InspectGridItem> Children { get; set; }




        public InspectGridItem()
        {
            // Rows start collapsed and hidden; Value is not initialised and stays null until set.
            IsExpanded = false;
            IsVisible = false;
            Indent = 0;

            Key = "";
            Name = "";

            Children = new List<InspectGridItem>();
        }



        private string GetIndentedName()
        {
            int totalWidth = Indent * 2;
            // PadLeft pads to a total width, not by a count: Indent 3 with Name "ab" gives width
            // 6, so four leading spaces; a name of 6 or more characters gets none.
            return Name.PadLeft(totalWidth, ' ');
        }


        private Visibility GetVisibility()
        {
            if (!IsVisible) return Visibility.Collapsed;

            return Visibility.Visible;
        }


        private double GetIndentOffset()
        {
            // For example, Indent 2 gives an offset of 32.
            return Indent * INDENT_WIDTH;
        }
    }
}
