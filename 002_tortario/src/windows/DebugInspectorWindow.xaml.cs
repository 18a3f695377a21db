/*
 * Shows the result of a debug expression as an indented, collapsible table. Pressing Return in the
 * text box or clicking Evaluate raises ExpressionEvalRequested with the expression text. The
 * result comes back as JSON through the ExpressionResult setter, which parses it into an
 * InspectItem tree and flattens that tree into the gridItems list bound to dgItems. Clicking an
 * arrow toggles the selected row's IsExpanded, shows or hides its descendants through their
 * IsVisible flags, and then refreshes the grid.
 */
using tortario.common;
using tortario.controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
namespace tortario.windows
{
    public partial class DebugInspectorWindow : Window
    {
        #region Private Members

        /// <summary>
        /// Depth limit for the first layout: rows at indent 0 and 1 start expanded, rows at indent
        /// 2 start visible but collapsed, and deeper rows start hidden.
        /// </summary>
        private static int DEFAULT_VISIBLE_INDENT = 2;

        private InspectItem inspectItem;

        /// <summary>
        /// Flat, depth-first list of rows bound to dgItems: each node row is followed by its value
        /// rows and then its child subtrees, while each row's Children list keeps the tree shape
        /// that expand and collapse walk.
        /// </summary>
        private List<InspectGridItem> gridItems;

        private string expressionResult;

        private string expressionText;

        private BitmapImage collapseImage;

        /// <summary>
        /// Arrow for collapsed rows that can be opened; rows that hold a single value get no image
        /// at all.
        /// </summary>
        private BitmapImage expandImage;

        #endregion Private Members

        #region Events

        public delegate void ExpressionEvalHandler(object sender, ExpressionEvalEventArgs e);

        public event ExpressionEvalHandler ExpressionEvalRequested;

        #endregion Events

        #region Public Properties

        public string ExpressionResult
        {
            get { return expressionResult; }
            set { SetExpressionResult(value); }
        }
        public string ExpressionText
        {
            get { return expressionText; }
            set { SetExpressionText(value); }
        }

        #endregion Public Properties

        #region Constructor

        public  DebugInspectorWindow()
        {
            InitializeComponent();

            LoadDefaults();
        }

        private void LoadDefaults()
        {
            this.headerInspectorName.HeaderText = "Variable Inspector";

            this.inspectItem = new InspectItem();

            this.gridItems = new List<InspectGridItem>();
            // The arrow images are read from an images folder beside the executable; combining
            // with BaseDirectory gives the absolute path that new Uri needs here.
            string imagesDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images");
            string collapsePath = Path.Combine(imagesDirectory, "ic_keyboard_arrow_up_black_24dp.png");
            string expandPath = Path.Combine(imagesDirectory, "ic_keyboard_arrow_down_black_24dp.png");
            this.collapseImage = new BitmapImage(new Uri(collapsePath));
            this.expandImage = new BitmapImage(new Uri(expandPath));
        }

        #endregion Constructor

        #region Private Methods

        private void SetExpressionResult(string value)
        {
            // The JSON is parsed and the grid rebuilt before the text is stored, so a parse
            // exception leaves the previous result string in place.
            LoadInspectItemFromJson(value);

            this.expressionResult = value;
        }

        private void LoadInspectItemFromJson(string jsonText)
        {
            // Null or empty JSON clears the grid instead of being parsed.
            if (string.IsNullOrEmpty(jsonText))
            {
                    ClearItem();
                return;
            }

            this.inspectItem = InspectItem.FromJson(jsonText);

            LoadGridItems();
        }

        private void ClearItem()
        {
            this.inspectItem = new InspectItem();
            this.gridItems = new List<InspectGridItem>();
            // Binding the new empty list is what actually empties the visible grid.
            dgItems.ItemsSource = this.gridItems;
        }

        private void LoadGridItems()
        {
            this.gridItems = new List<InspectGridItem>();

            LoadGridItems(this.inspectItem, null, 0);
            dgItems.ItemsSource = this.gridItems;
        }

        private void LoadGridItems(InspectItem inspectItem, InspectGridItem parentItem, int indent)
        {
            InspectGridItem item = new InspectGridItem();
            item.Name = inspectItem.Name;
            // Placeholder for a node whose members appear as child rows; it is replaced below when
            // the node holds a single value.
            item.Value = "{...}";
            item.Indent = indent;
            item.IsExpanded = indent < DEFAULT_VISIBLE_INDENT;
            item.IsVisible = indent <= DEFAULT_VISIBLE_INDENT;
            item.ExpandImage = item.IsExpanded ? this.collapseImage : this.expandImage;
            if (parentItem != null)
            {
                parentItem.Children.Add(item);
            }
            this.gridItems.Add(item);

            // Parent item that has list of name value pairs
            bool singleValueOnly = false;
            // A node whose only value is keyed by its own name is a plain value, shown inline with
            // no arrow; for example, Name "x" with Values {x: "5"} gives the single row x = 5.
            if (inspectItem.Values.Count == 1 && 
                inspectItem.Values.ContainsKey(inspectItem.Name))
            {
                item.Value = inspectItem.Values[inspectItem.Name];
                item.IsExpanded = false;
                item.ExpandImage = null;
                singleValueOnly = true;
            }
            if (!singleValueOnly)
            {
                foreach (string key in inspectItem.Values.Keys)
                {
                    string value = inspectItem.Values[key];
                    InspectGridItem childValueItem = new InspectGridItem();
                    childValueItem.Name = key;
                    childValueItem.Value = value;
                    childValueItem.Indent = indent + 1;
                    childValueItem.IsExpanded = false;
                    // Value rows sit one level below their node and are visible only while that
                    // node starts expanded: with the limit of 2, values of an indent-1 node show
                    // at indent 2, but values of an indent-2 node stay hidden.
                    childValueItem.IsVisible = indent < DEFAULT_VISIBLE_INDENT;
                    this.gridItems.Add(childValueItem);
                    item.Children.Add(childValueItem);
                }
            }

            // Child items
            for (int itemIndex = 0; itemIndex < inspectItem.Items.Count; itemIndex++)
            {
                LoadGridItems(inspectItem.Items[itemIndex], item, indent + 1);
            }
        }

        public void RefreshEval()
        {
            EvaluateExpression();
        }

        private void SetExpressionText(string value)
        {
            this.expressionText = value;
            // Keeps the text box in step with this text, because the next evaluation reads the
            // box.
            tboxExpression.Text = expressionText;
        }

        #endregion Private Methods

        #region Events: Image

        private void btnEvaluate_Click(object sender, RoutedEventArgs e)
        {
            EvaluateExpression();
        }

        private void EvaluateExpression()
        {
            this.expressionText = tboxExpression.Text;
            // Empty input raises no event.
            if (! string.IsNullOrEmpty(this.expressionText))
            {
                RaiseExpressionEvalRequested(this.expressionText);
            }
        }

        private void RaiseExpressionEvalRequested(string expression)
        {
            if (ExpressionEvalRequested != null)
            {
                ExpressionEvalRequested(this, 
                    new ExpressionEvalEventArgs(expression));
            }
        }

        private void tboxExpression_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                EvaluateExpression();
            }
        }

        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Acts on the selected row, so the click must already have selected the row whose
            // arrow was pressed.
            if (dgItems.SelectedItem != null)
            {
                InspectGridItem item = (InspectGridItem)dgItems.SelectedItem;
                if (item.IsExpanded)
                {
                    item.IsExpanded = false;

                    HideAllChildItems(item);
                }
                else
                {
                    item.IsExpanded = true;

                    // Expanding shows only the direct children; grandchildren stay hidden because
                    // collapsing reset every child to collapsed.
                    for (int childIndex = 0; childIndex < item.Children.Count; childIndex++)
                    {
                        item.Children[childIndex].IsVisible = true;
                    }
                }
                item.ExpandImage = item.IsExpanded ? this.collapseImage : this.expandImage;

                // Makes the grid re-read the changed visibility flags and images.
                dgItems.Items.Refresh();
            }

        }

        /// <summary>
        /// Recursively hides and collapses every descendant, so a later expand starts from a closed
        /// state.
        /// </summary>
        private void HideAllChildItems(InspectGridItem item)
        {
            for (int childIndex = 0; childIndex < item.Children.Count; childIndex++)
            {
                item.Children[childIndex].IsVisible = false;
                item.Children[childIndex].IsExpanded = false;
                // Rows without an arrow, such as value rows, stay without one; the other rows get
                // the expand arrow.
                item.Children[childIndex].ExpandImage = item.Children[childIndex].ExpandImage == null ? null : this.expandImage;

                HideAllChildItems(item.Children[childIndex]);
            }
        }

        #endregion Events: Image
    }
}
