/*
 * Hosts a grid of image buttons, one per ToolsMode, and tracks which mode is active. LoadDefaults
 * creates the buttons, sizes the panel from the button and column counts, then selects Select. A
 * click parses the button's Tag back to a ToolsMode, restyles the buttons and raises
 * ToolsModeSelected. Setting Mode from outside restyles the buttons without raising the event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace tortario.controls.workplane
{
    /// <summary>
    /// 工具类按钮Panel
    /// </summary>
    public partial class Tools3dPanel : UserControl
    {
        private const double DEFAULT_BUTTON_HEIGHT = 32;
        private const double DEFAULT_BUTTON_WIDTH = 32;
        private const double DEFAULT_IMAGE_SIZE = 24;
        private int columnNumber;
        private int buttonCount;

        private ToolsMode selectedMode;

        //工具类按鈕資料
        private Dictionary<string, string> buttonImagePaths;
        /// <summary>
        /// Keyed by the ToolsMode parsed from each button key; adding a mode a second time throws
        /// from Dictionary.Add.
        /// </summary>
        private Dictionary<ToolsMode, Button> buttons;

        //依Select Mode, 指定目前瀏覽mode, 外部取用時使用
        public ToolsMode Mode
        {
            get { return selectedMode; }
            set
            {
                // Goes through the same restyling as a click but does not raise ToolsModeSelected.
                SetSelectedMode(value);
            }
        }

        public delegate void ToolsModeSelectedHandler(object sender, ToolsModeEventArgs e);

        //工具按鈕Click事件
        public event ToolsModeSelectedHandler ToolsModeSelected;

        public Tools3dPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        //預設值讀取
        private void LoadDefaults()
        {
            buttonCount = 0;
            columnNumber = 2;    //預設為雙欄

            buttonImagePaths = new Dictionary<string, string>();
            buttons = new Dictionary<ToolsMode, Button>();

            //工具按鈕
            AddButtonImage(ToolsMode.Select.ToString(), "cursor-24x24.png");
            AddButtonImage(ToolsMode.Color.ToString(), "ic_palette_white_24dp.png");

            // Sizing must follow the AddButtonImage calls because CalculateHeight reads
            // buttonCount; 2 buttons in 2 columns give 1 row, so the height is 1*(32+4)+8=44.
            CalculateHeight();
            CalculateWidth();

            // This runs after the buttons exist so that the Select button actually receives the
            // active style.
            SetSelectedMode(ToolsMode.Select);
        }

        //工具按鈕樣式設定
        private void SetSelectedMode(ToolsMode mode)
        {
            // Every button is reset to the standard style first, so at most one button ends up
            // with the active style.
            foreach (ToolsMode key in buttons.Keys)
            {
                buttons[key].Style = (Style)Application.Current.Resources["ButtonStyleStandard"];
            }

            // A mode with no button leaves all buttons standard but is still stored as
            // selectedMode.
            if (buttons.ContainsKey(mode))
            {
                buttons[mode].Style = (Style)Application.Current.Resources["ButtonStyleActive"];
            }

            selectedMode = mode;
        }

        //加入工具按钮
        private void AddButtonImage(string buttonKey, string imageName)
        {
            // Images load from an images folder under the application base directory, for example
            // BaseDirectory\images\cursor-24x24.png.
            String buttonImagePath = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images"), imageName);

            //工具按鈕資料
            buttonImagePaths.Add(buttonKey, imageName);

            //工具按鈕
            Button button = new Button();

            //按鼠顯示圖片
            Image image = new Image();
            BitmapImage bitimage = new BitmapImage(new Uri(buttonImagePath));
            image.Width = DEFAULT_IMAGE_SIZE;
            image.Height = DEFAULT_IMAGE_SIZE;
            image.Source = bitimage;

            // A key that names no ToolsMode throws here, before the button is stored in buttons or
            // shown in the host panel.
            var toolsModeValue = GetToolsModeFromText(buttonKey);

            button.Width = DEFAULT_BUTTON_WIDTH;
            button.Height = DEFAULT_BUTTON_HEIGHT;
            button.Content = image;
            button.Padding = new Thickness(0);
            button.Margin = new Thickness(2, 2, 2, 2);
            button.Tag = buttonKey;
            button.ToolTip = buttonKey;
            button.Click += new RoutedEventHandler(btnToolsMode_Click);

            buttons.Add(toolsModeValue, button);
            panelButtonsHost.Children.Add(button);

            buttonCount++;
        }

        //工具分类按钮事件
        private void btnToolsMode_Click(object sender, RoutedEventArgs e)
        {
            //觸發ToolsModeSelected事件
            if (sender is Button)
            {

                // Tag holds the key given to AddButtonImage, so parsing it yields the same mode
                // used as the buttons key.
                string buttonTag = ((Button)sender).Tag.ToString();
                ToolsMode toolsMode = GetToolsModeFromText(buttonTag);
                // The buttons are restyled before the event is raised, so handlers that read Mode
                // already see the new value.
                SetSelectedMode(toolsMode);

                RaiseToolsModeSelected(toolsMode);
            }
        }

        //文字轉換為ToolsMode
        private ToolsMode GetToolsModeFromText(string toolsModeText)
        {
            // Spaces are removed before Enum.Parse, which here is case-sensitive and throws
            // ArgumentException for text that names no ToolsMode.
            toolsModeText = toolsModeText.Replace(" ", "");
            return (ToolsMode)Enum.Parse(typeof(ToolsMode), toolsModeText);
        }

        //發生ToolsModeSelected事件
        private void RaiseToolsModeSelected(ToolsMode toolsMode)
        {
            ToolsModeEventArgs args = new ToolsModeEventArgs(toolsMode);
            ToolsModeSelected?.Invoke(this, args);
        }

        //計算Panel高度
        private void CalculateHeight()
        {
            // Rows are rounded up so that a partly filled row still counts; 3 buttons in 2 columns
            // give ceil(1.5)=2 rows.
            int buttonLevelCount = (int)Math.Ceiling(1.0 * buttonCount / columnNumber);
            int heightForGridSpace = 8;
            int heightForGridLine = 4;
            this.Height = buttonLevelCount * (DEFAULT_BUTTON_HEIGHT + heightForGridLine) + heightForGridSpace;
        }

        //計算Panel寛度
        private void CalculateWidth()
        {
            int widthForGridSpace = 6;
            int widthForGridLine = 4;
            // Each column takes a button width plus 4, plus 6 added once, so 2 columns give
            // 2*(32+4)+6=78.
            this.Width = columnNumber * (DEFAULT_BUTTON_WIDTH + widthForGridLine) + widthForGridSpace;
        }

    }
}
