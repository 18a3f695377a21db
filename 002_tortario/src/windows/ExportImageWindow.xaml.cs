/*
 * Modal dialog that collects a destination path for a PNG file and a crop-to-square choice. The
 * caller reads ImagePath and CropToSquare after ShowDialog returns true. Both properties are
 * filled in only when Export is clicked, taken from the text box and the checkbox, so a path typed
 * by hand counts the same as one picked through the save dialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace tortario.windows
{
    /// <summary>
    /// Interaction logic for ExportImageWindow.xaml
    /// </summary>
    public partial class ExportImageWindow : Window
    {
        #region Private Members

        private bool cropToSquare;

        private string imagePath;

        #endregion Private Members

        #region Public Properties

        public bool CropToSquare
        {
            get { return cropToSquare; }
        }
        public string ImagePath
        {
            get { return imagePath; }
        }

        #endregion Public Properties

        #region Constructor

        public ExportImageWindow()
        {
            InitializeComponent();
        }

        private void LoadDefaults()
        {
            this.imagePath = "";

            this.cropToSquare = false;

            // CropToSquare checkbox
            this.checkCropToSquare.IsChecked = this.cropToSquare;
        }

        #endregion Constructor

        #region Events: Buttons

        private void btnSelectPath_Click(object sender, RoutedEventArgs e)
        {
            PromptSelectImagePath();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog but throws on one opened
            // with Show, so this dialog must be shown modally.
            this.DialogResult = false;
            Close();
        }

        private void btnExportImage_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.imagePath = this.tboxImagePath.Text;
            this.cropToSquare = this.checkCropToSquare.IsChecked.Value;
            Close();
        }

        #endregion Events: Buttons

        #region Private Methods

        private void PromptSelectImagePath()
        {
            // Configure save file dialog box
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.DefaultExt = ".png";
            // The filter string is the display text, a bar, then the pattern, so only .png files
            // are listed.
            dlg.Filter = "PNG Files (*.png)|*.png";

            // Show save file dialog box
            bool? result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                this.imagePath = dlg.FileName;
                this.tboxImagePath.Text = this.imagePath;
            }
        }

        #endregion Private Methods
    }
}
