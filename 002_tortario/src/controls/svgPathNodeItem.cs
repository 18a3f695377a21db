/*
 * A single path node with a position, an index and a selection flag. A new node starts unselected
 * at (0, 0), with NodeIndex at -1 until a caller assigns an index.
 */
using System.Windows;

namespace tortario.controls
{
    public class SvgPathNodeItem
    {  
        bool isSelected;
        public bool IsSelected 
        {
            get { return this.isSelected; }
            set { SetIsSelected(value); }
        }
        public int NodeIndex { get; set; }
        public Point Position { get; set; }

        public SvgPathNodeItem()
        {
            this.isSelected = false;
            this.NodeIndex = -1;
            this.Position = new Point(0, 0);
        }

        private void SetIsSelected(bool value)
        {
            this.isSelected = value;
        }
    }
}
