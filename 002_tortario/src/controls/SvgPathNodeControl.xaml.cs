/*
 * Shows one node handle of an editable path as an ellipse and holds the SvgPathNodeItem it stands
 * for. Selection is written onto that shared node item and shown by switching the ellipse between
 * a highlight brush pair and a white fill with a dark grey stroke.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace tortario.controls
{
    /// <summary>SvgPathNodeControl.xaml の相互作用ロジック</summary>
    public partial class SvgPathNodeControl : UserControl
    {
        #region Fields

        /// <summary>
        /// Highlight brushes apply while the node is selected, the plain pair otherwise.
        /// </summary>
        private SolidColorBrush activeFillBrush;
        private SolidColorBrush activeStrokeBrush;
        private SolidColorBrush fillBrush;
        private SolidColorBrush strokeBrush;

        private SvgPathNodeItem node;

        #endregion

        #region "Public Properties"

        /// <summary>
        /// Get or Set Node
        /// </summary>
        public SvgPathNodeItem Node
        {
            get => node;
            set => SetNode(value);
        }

        #endregion

        #region  "Initialise"

        /// <summary>
        /// Initializes a new instance of the <see cref="SvgPathNodeControl"/> class.
        /// </summary>
        public SvgPathNodeControl()
        {
            InitializeComponent();
            LoadDefaults();
        }

        /// <summary>
        /// Set the default values. 
        /// </summary>
        private void LoadDefaults()
        {
            // A placeholder node lets SetIsSelected work before a real node is assigned.
            node = new SvgPathNodeItem();
            activeFillBrush = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#DC3545"));
            activeFillBrush.Opacity = 0.75;
            activeStrokeBrush = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#DC3545"));

            fillBrush = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#FFFFFF"));
            strokeBrush = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#444444"));
        }

        #endregion


        #region "Public Methods"

        /// <summary>
        /// Sets whether the node is selected.
        /// </summary>
        public void SetIsSelected(bool value)
        {
            // The flag is written onto the shared node item, so a path item holding this node sees
            // the same selection.
            node.IsSelected = value;

            ellipseNode.Fill = node.IsSelected ? activeFillBrush : fillBrush;
            ellipseNode.Stroke = node.IsSelected ? activeStrokeBrush : strokeBrush;
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Applies the new node's own selection state to the ellipse colours.
        /// </summary>
        private void SetNode(SvgPathNodeItem value)
        {
            node = value;
            SetIsSelected(node.IsSelected);
        }

        #endregion
    }
}
