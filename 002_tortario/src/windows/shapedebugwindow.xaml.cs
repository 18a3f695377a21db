/*
 * Debug window that shows three named SVG views in tabs, each one a viewer panel fed from points
 * text. Callers push new points into a view by its tab name and step through a process by
 * listening to NextRequested. The user can save the selected view's SVG to a file. Both
 * dictionaries and each tab's Tag use the same name, which is how a selected tab is mapped back to
 * its viewer.
 */
using tortario.controls;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace tortario.windows
{
    public partial class ShapeDebugWindow : Window
    {
        Dictionary<string, TabItem> tabItems;
        Dictionary<string, SvgViewerPanel> svgViewers;

        /// <summary>
        /// Raised with empty EventArgs when the next-step button is clicked; nothing is raised if
        /// no handler is attached.
        /// </summary>
        public event NextRequestedHandler NextRequested;
        public delegate void NextRequestedHandler(object sender, EventArgs e);

        public ShapeDebugWindow()
        {
            InitializeComponent();

            LoadDefaults();
        }

        private void LoadDefaults()
        {
            tabItems = new Dictionary<string, TabItem>();

            svgViewers = new Dictionary<string, SvgViewerPanel>();

            // Each tab starts with empty points text.
            AddSvgTabItem("Scaled Shapes", "");

            AddSvgTabItem("Previous Scaled Shapes", "");

            AddSvgTabItem("XOR Shapes", "");

            // Each AddSvgTabItem call selects its own tab, which leaves the last one selected, so
            // the first tab is reselected here.
            tabShapes.SelectedIndex = 0;
        }

        /// <summary>
        /// Names with no matching view are ignored rather than raising an error.
        /// </summary>
        public void UpdatePointsText(string name, string pointsText)
        {
            if (svgViewers.ContainsKey(name))
            {
                svgViewers[name].LoadFromPointsText(pointsText);
            }
        }

        private void AddSvgTabItem(string name, string pointsText)
        {
            TabItem tab = new TabItem();
            SvgViewerPanel panel = new SvgViewerPanel();

            panel.LoadFromPointsText(pointsText);

            // Dictionary.Add throws on a repeated name, so tab names must be unique.
            svgViewers.Add(name, panel);

            tab.Tag = name;

            tab.Header = CreateTabHeader(name);

            tab.Content = panel;

            tabItems.Add(name, tab);

            tab.IsSelected = true;

            tabShapes.Items.Add(tab);
        }

        private Panel CreateTabHeader(string name)
        {
            StackPanel panelHeader = new StackPanel();

            panelHeader.Orientation = Orientation.Horizontal;

            Image imageIcon = new Image();
            string docName = "ic_description_white_48dp.png";
            // The icon comes from a relative URI resolved against the application and is drawn at
            // 24 by 24 beside the tab name.
            Uri sourceUri = new Uri("/resources/images/" + docName, UriKind.Relative);
            imageIcon.Source = new System.Windows.Media.Imaging.BitmapImage(
                                    sourceUri
                                );
            imageIcon.Height = 24;
            imageIcon.Width = 24;
            imageIcon.Margin = new Thickness(4, 0, 0, 0);

            panelHeader.Children.Add(imageIcon);

            TextBlock textTabName = new TextBlock();
            textTabName.Text = name;
            textTabName.VerticalAlignment = VerticalAlignment.Center;
            textTabName.Margin = new Thickness(0, 0, 4, 0);

            panelHeader.Children.Add(textTabName);

            panelHeader.Height = 32;
            panelHeader.Margin = new Thickness(0, 0, 0, 0);

            return panelHeader;
        }

        private void btnNextStep_Click(object sender, RoutedEventArgs e)
        {
            NextStep();
        }

        private void NextStep()
        {
            RaiseNextRequested();
        }

        private void RaiseNextRequested()
        {
            NextRequested?.Invoke(this, new EventArgs());
        }

        private void btnExportSvg_Click(object sender, RoutedEventArgs e)
        {
            PromptExportSvg();
        }

        private void PromptExportSvg()
        {
            SaveFileDialog saveFile = new SaveFileDialog();

            saveFile.DefaultExt = ".svg";
            saveFile.Filter = "Svg Files (*.svg)|*.svg";

            var fileSaved = saveFile.ShowDialog();

            // ShowDialog returns a nullable bool, so only an explicit true from a confirmed save
            // writes the file.
            if (fileSaved is true)
            {
                SaveSelectedSvg(saveFile.FileName);
            }
        }

        private void SaveSelectedSvg(string savePath)
        {
            if (tabShapes.SelectedItem != null)
            {
                // The Tag holds the view name set in AddSvgTabItem. File.WriteAllText overwrites
                // any existing file at the chosen path.
                string viewName = ((TabItem)tabShapes.SelectedItem).Tag.ToString();

                if (svgViewers.ContainsKey(viewName))
                {
                    string svgText = svgViewers[viewName].SvgText;

                    File.WriteAllText(savePath, svgText);
                }
            }
        }
    }
}
