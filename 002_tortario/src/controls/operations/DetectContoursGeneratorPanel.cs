/*
 * Builds the input form for detecting contours in an image: an image file picker, a target width
 * and height, and smoothing options. The constructor creates and registers every field once. Only
 * the image path is exposed as a property, and it is read from the file field on each access.
 */
using tortario.controls.editor;
using System.IO;

namespace tortario.controls.operations
{
    public class DetectContoursGeneratorPanel : EditorPanel
    {
        private FloatValuePanel widthPanel;
        private FloatValuePanel heightPanel;
        private FileValuePanel imagePathPanel;
        private BoolValuePanel smoothPanel;
        private FloatSliderPanel smoothRatioPanel;
        private IntSliderPanel smoothCountPanel;

        public string ImagePath { get { return GetImagePath(); } }

        public DetectContoursGeneratorPanel()
        {
            LoadPanels();
        }

        protected void LoadPanels()
        {
            imagePathPanel = new FileValuePanel();
            imagePathPanel.DefaultExtension = ".bmp;.jpg;.png";
            // In the filter string, the text before the bar is the label and the patterns after it
            // list the .bmp, .jpg and .png files the picker offers.
            imagePathPanel.FileFilter = "Image Files|*.bmp;*.jpg;*.png";
            AddValuePanel("Image Path", imagePathPanel);
            widthPanel = new FloatValuePanel();
            AddValuePanel("Width", widthPanel);
            heightPanel = new FloatValuePanel();
            AddValuePanel("Height", heightPanel);
            smoothPanel = new BoolValuePanel("Smooth", false);
            AddValuePanel("Smooth", smoothPanel);
            // The smoothing fields match SmoothEditorPanel: a ratio slider with bounds 0.0 to 1.0
            // that starts at 0.5, and a count slider from 1 to 5 that starts at 1.
            smoothRatioPanel = new FloatSliderPanel("Smooth Ratio", 0.5f);
            smoothRatioPanel.MinValue = 0.0f;
            smoothRatioPanel.MaxValue = 1.0f;
            AddValuePanel("Smooth Ratio", smoothRatioPanel);
            smoothCountPanel = new IntSliderPanel("Smooth Count", 1);
            smoothCountPanel.MinValue = 1;
            smoothCountPanel.MaxValue = 5;
            AddValuePanel("Smooth Count", smoothCountPanel);
        }

        private string GetImagePath()
        {
            return imagePathPanel.Value;
        }
    }
}
