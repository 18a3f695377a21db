/*
 * Hosts one engine-rendered 3D view inside a WPF panel and relays the panel's toolbar choices to
 * the engine under this panel's view id. The constructor loads color defaults and wires the picker
 * events. SetEngine must run before any picker or toolbar handler, because it hands the engine to
 * the hosted control, obtains the view id and subscribes to engine state events. Most picker
 * handlers record the choice in viewSettings and send the same value to the engine. A VIEW_SETUP
 * event for this view triggers a resize and then ViewSetup, while the expand and export buttons
 * only swap icons, notify listeners or pass chosen paths to the engine.
 */
using tortario.windows;
using hosted_controls;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace tortario.controls
{
    /// <summary>
    /// Interaction logic for OpenGlContextPanel.xaml
    /// </summary>
    public partial class OpenGlContextPanel : UserControl
    {
        /// <summary>
        /// Carries the new expanded state from ExpandView or CollapseView to subscribers.
        /// </summary>
        public delegate void ExpandRequestedHandler(object sender, ExpandRequestedEventArgs e);
        /// <summary>
        /// Raised after the engine reports that this view is set up and the view has been resized
        /// to the panel.
        /// </summary>
        public delegate void ViewSetupHandler(object sender, EventArgs e);
        
        /// <summary>
        /// Engine-side id of the hosted view, taken from ogcHost in SetEngine; it stays 0 until
        /// then, which RefreshView relies on to skip resizing.
        /// </summary>
        private int viewId;
        private bool viewExpanded;

        /// <summary>
        /// Last paths chosen in the save dialogs, set by the Prompt methods just before the export
        /// call.
        /// </summary>
        private string modelPath;
        private string imagePath;

        /// <summary>
        /// Loaded once in LoadDefaults; collapseImage is shown while expanded and expandImage while
        /// collapsed.
        /// </summary>
        private BitmapImage expandImage, collapseImage;
        private EngineWrapper engine;
        private ViewSettings viewSettings;

        public event OpenGlContextPanel.ExpandRequestedHandler ExpandRequested;
        public event OpenGlContextPanel.ViewSetupHandler ViewSetup;

        /// <summary>
        /// Setting this only swaps the icon and flag through SetViewExpanded; unlike Expand and
        /// Collapse it raises no ExpandRequested.
        /// </summary>
        public bool ViewExpanded
        {
            get { return viewExpanded; }
            set { SetViewExpanded(value); }
        }

        public int ViewId
        {
            get { return viewId; }
        }

        public int ViewWidth
        {
            get { return GetViewWidth(); }
        }

        /// <summary>
        /// Height left for the render surface once the top toolbar border is excluded.
        /// </summary>
        public int ViewHeight
        {
            get { return GetViewHeight(); }
        }

        public ViewSettings ViewSettings
        {
            get { return viewSettings; }
            set { SetViewSettings(value); }
        }

        /// <summary>
        /// Assigning runs SetEngine, so it performs the full binding of host, view id and event
        /// subscription.
        /// </summary>
        public EngineWrapper Engine
        {
            get { return engine; }
            set { SetEngine(value); }
        }

        public OpenGlContextPanel()
        {
            InitializeComponent();
            LoadDefaults();
        }

        /// <summary>
        /// Runs from the constructor after InitializeComponent, because it writes to the named
        /// picker and menu controls.
        /// </summary>
        private void LoadDefaults()
        {
            viewSettings = new ViewSettings();
            // The user settings hold color strings; ColorConverter throws if one cannot be parsed,
            // which would fail construction of the panel.
            viewSettings.BackgroundColor = (Color)ColorConverter.ConvertFromString(tortario.common.Settings.UserSettings.ViewBackgroundColor);
            viewSettings.ModelColor = (Color)ColorConverter.ConvertFromString(tortario.common.Settings.UserSettings.ViewModelColor);

            btnBackgroundColorPicker.SelectedColor = viewSettings.BackgroundColor;
            // ColorSelected stores the color in viewSettings and sends it, while ColorChanged only
            // sends it to the engine, so the view shows intermediate colors without changing the
            // stored setting.
            btnBackgroundColorPicker.ColorSelected += btnBackgroundColorPicker_ColorSelected;
            btnBackgroundColorPicker.ColorChanged += btnBackgroundColorPicker_ColorChanged;

            btnModelColorPicker.SelectedColor = viewSettings.ModelColor;
            btnModelColorPicker.ColorSelected += btnModelColorPicker_ColorSelected;
            btnModelColorPicker.ColorChanged += btnModelColorPicker_ColorChanged;

            // The pickers start from the ViewSettings defaults so their controls match the values
            // later sent to the engine.
            btnDisplayModePicker.Brightness = viewSettings.Brightness;
            btnDisplayModePicker.WireframeScale = viewSettings.WireframeScale;
            btnViewPicker.OrientationSelected += btnViewPicker_OrientationSelected;
            btnDisplayModePicker.DisplayModeSelected += btnDisplayModePicker_DisplayModeSelected;
            btnDisplayModePicker.WireframeScaleChanged += btnDisplayModePicker_WireframeScaleChanged;
            btnDisplayModePicker.BrightnessChanged += btnDisplayModePicker_BrightnessChanged;

            // Icons are read as absolute file URIs from an images folder under the application's
            // base directory.
            string imagesDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images");
            string fullscreenExit = Path.Combine(imagesDir, "ic_fullscreen_exit_white_36dp.png");
            string fullscreen = Path.Combine(imagesDir, "ic_fullscreen_white_36dp.png");
            collapseImage = new BitmapImage(new Uri(fullscreenExit));
            expandImage = new BitmapImage(new Uri(fullscreen));
            viewExpanded = false;

            ApplyTrialLimits();
        }

        private void btnDisplayModePicker_BrightnessChanged(object sender, DisplayModeEventArgs e)
        {
            // Stored as well as forwarded, so whoever reads ViewSettings gets the brightness the
            // engine is using.
            viewSettings.Brightness = e.GetBrightness();
            engine.SetViewShaderBrightness(viewId, e.GetBrightness());
        }

        private void ApplyTrialLimits()
        {
            // Only the menu items are disabled; the Prompt and Save methods themselves perform no
            // registration check.
            if (!tortario.common.Settings.IsRegistered)
            {
                miExportPly.Header = "Export PLY (Inactive - Trial Mode)";
                miExportPly.IsEnabled = false;
                miExportObj.Header = "Export OBJ (Inactive - Trial Mode)";
                miExportObj.IsEnabled = false;
                miExportStl.Header = "Export STL (Inactive - Trial Mode)";
                miExportStl.IsEnabled = false;
                miExportImage.Header = "Export Image (Inactive - Trial Mode)";
                miExportImage.IsEnabled = false;
            }
        }

        private void btnModelColorPicker_ColorChanged(object sender, ColorSelectedEventArgs e)
        {
            engine.SetViewRootModelColor(viewId, GetHexColor(e.GetColor()));
        }

        private void btnBackgroundColorPicker_ColorChanged(object sender, ColorSelectedEventArgs e)
        {
            engine.SetViewBackgroundColor(viewId, GetHexColor(e.GetColor()));
        }

        private void btnDisplayModePicker_WireframeScaleChanged(object sender, DisplayModeEventArgs e)
        {
            viewSettings.WireframeScale = e.GetWireframeScale();
            engine.SetViewWireframeScale(viewId, e.GetWireframeScale());
        }

        private int GetViewWidth()
        {
            // The cast truncates the fractional device-independent width.
            return (int)this.ActualWidth;
        }

        private int GetViewHeight()
        {
            // Each value is truncated separately, e.g. ActualHeight 600.7 and a toolbar of 40.4
            // give 600 - 40 = 560.
            return (int)this.ActualHeight - (int)borderTop.ActualHeight;
        }

        /// <summary>
        /// Replaces the settings object, syncs the pickers to it and pushes each setting to the
        /// engine, so the engine must already be set. Camera roll is sent as 0 rather than the
        /// stored CameraRotation.
        /// </summary>
        private void SetViewSettings(ViewSettings value)
        {
            viewSettings = value;
            btnDisplayModePicker.DisplayMode = viewSettings.DisplayMode;
            btnBackgroundColorPicker.SelectedColor = viewSettings.BackgroundColor;
            btnModelColorPicker.SelectedColor = viewSettings.ModelColor;

            // send model and environment settings to engine
            engine.SetViewDisplayMode(viewId, (int)(viewSettings.DisplayMode));
            engine.SetViewCameraOrientation(viewId, viewSettings.CameraObjectRotationX, viewSettings.CameraObjectRotationY, 0);
            engine.SetViewBackgroundColor(viewId, GetHexColor(viewSettings.BackgroundColor));
            engine.SetViewRootModelColor(viewId, GetHexColor(viewSettings.ModelColor));

            // if present, set grid
            if (!string.IsNullOrEmpty(viewSettings.Grid.JsonText))
                engine.UpdateViewSettings(viewId, "grid", viewSettings.Grid.JsonText);
        }

        private void btnDisplayModePicker_DisplayModeSelected(object sender, DisplayModeEventArgs e)
        {
            viewSettings.DisplayMode = e.GetMode();
            engine.SetViewDisplayMode(viewId, (int)(e.GetMode()));
        }

        private void btnViewPicker_OrientationSelected(object sender, OrientationSelectedEventArgs e)
        {
            viewSettings.CameraObjectRotationX = e.GetRotationX();
            viewSettings.CameraObjectRotationY = e.GetRotationY();
            // Roll is reset to 0 so the stored value matches the 0 sent to the engine.
            viewSettings.CameraRotation = 0;
            engine.SetViewCameraOrientation(viewId, e.GetRotationX(), e.GetRotationY(), 0);
        }

        private void btnBackgroundColorPicker_ColorSelected(object sender, ColorSelectedEventArgs e)
        {
            viewSettings.BackgroundColor = e.GetColor();
            engine.SetViewBackgroundColor(viewId, GetHexColor(e.GetColor()));
        }

        private void btnModelColorPicker_ColorSelected(object sender, ColorSelectedEventArgs e)
        {
            viewSettings.ModelColor = e.GetColor();
            engine.SetViewRootModelColor(viewId, GetHexColor(e.GetColor()));
        }

        private void SetViewExpanded(bool value)
        {
            // Does nothing when the value is unchanged, so repeated assignments do not reload the
            // icon.
            if (value != this.ViewExpanded)
            {
                if (value == true)
                {
                    imageViewExpand.Source = collapseImage;
                    viewExpanded = true;
                }
                else
                {
                    imageViewExpand.Source = expandImage;
                    viewExpanded = false;
                }
            }
        }

        /// <summary>
        /// Alpha is dropped and X2 pads to two uppercase digits, e.g. R=255, G=10, B=0 gives
        /// "#FF0A00".
        /// </summary>
        private string GetHexColor(Color c)
        {
            return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2"); 
        }

        /// <summary>
        /// Binds the engine: the hosted control receives the panel size and the main window's
        /// screen position, and only afterwards is the view id known. The stored colors are pushed
        /// once that id exists.
        /// </summary>
        public void SetEngine(EngineWrapper engine)
        {
            this.engine = engine;

            // The full ActualHeight is passed here, unlike ViewHeight, which subtracts the
            // toolbar; RefreshView later resizes the view to ViewHeight.
            int width   = (int)this.ActualWidth;
            int height  = (int)this.ActualHeight;
            int left    = (int)Application.Current.MainWindow.Left;
            int top     = (int)Application.Current.MainWindow.Top;

            ogcHost.SetEngine(this.engine, width, height, left, top);
            viewId = ogcHost.GetViewId();

            engine.SetViewBackgroundColor(viewId, GetHexColor(viewSettings.BackgroundColor));
            engine.SetViewRootModelColor(viewId, GetHexColor(viewSettings.ModelColor));

            // Removing before adding keeps a single handler on this engine if SetEngine is called
            // again with it.
            this.engine.EngineStateUpdated -= engine_EngineStateUpdated;
            this.engine.EngineStateUpdated += engine_EngineStateUpdated;

            // Shows the id together with whatever error text the engine reports.
            tblkViewId.Text = "View ID: " + viewId + " " + this.engine.GetErrorMessage();
        }

        public void ShowHostPanel(bool value)
        {
            // Passing true hides the host; Hidden keeps its layout space, so the surrounding panel
            // does not reflow.
            formHost.Opacity = value == true ? 0 : 1;
            formHost.Visibility = value == true ? Visibility.Hidden : Visibility.Visible;
        }

        private void engine_EngineStateUpdated(object sender, EngineEventArgs e)
        {
            string viewKey = e.SenderKey;

            // Only view events whose key equals this view id as text are handled, e.g. viewId 3
            // matches SenderKey "3".
            if ((e.SenderType == "VIEW") && (viewId.ToString() == viewKey))
            {
                if (e.EventType == "VIEW_SETUP")
                {
                    // The resize runs first so ViewSetup subscribers see the view at the panel's
                    // size.
                    this.RefreshView();

                    this.RaiseViewSetup();
                }
            }
        }

        public void RefreshView()
        {
            // A viewId of 0 means SetEngine has not produced a view yet, so there is nothing to
            // resize.
            if (viewId > 0)
                engine.ResizeView(viewId, this.ViewWidth, this.ViewHeight);
        }

        private void btnExportObj_Click(object sender, RoutedEventArgs e)
        {
            PromptSaveObj();
        }

        private void btnExportStl_Click(object sender, RoutedEventArgs e)
        {
            PromptSaveStl();
        }

        private void btnExportPly_Click(object sender, RoutedEventArgs e)
        {
            PromptSavePly();
        }

        private void btnExportImage_Click(object sender, RoutedEventArgs e)
        {
            PromptSaveImage();
        }

        private void PromptSaveStl()
        {
            SaveFileDialog dlg      = new SaveFileDialog();
            dlg.DefaultExt          = ".stl";
            dlg.Filter              = "STL Files (*.stl)|*.stl";
            // ShowDialog returns a nullable bool; only true means the user confirmed a file, while
            // false or null skips the export.
            Nullable<bool> result   = dlg.ShowDialog();

            if (result == true)
            {
                modelPath = dlg.FileName;
                if (!string.IsNullOrEmpty(modelPath))
                    SaveModel(modelPath);
            }
        }

        private void PromptSaveObj()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.DefaultExt = ".obj";
            dlg.Filter = "OBJ Files (*.obj)|*.obj";
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                modelPath = dlg.FileName;
                if (!string.IsNullOrEmpty(modelPath))
                    SaveModel(modelPath);
            }
        }

        private void PromptSavePly()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.DefaultExt = ".ply";
            dlg.Filter = "PLY Files (*.ply)|*.ply";
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                modelPath = dlg.FileName;
                if (!string.IsNullOrEmpty(modelPath))
                    SaveModel(modelPath);
            }
        }

        /// <summary>
        /// Only the path reaches the engine, so the file extension is the only format information
        /// the STL, OBJ and PLY prompts pass on.
        /// </summary>
        private void SaveModel(string path)
        {
            engine.ExportViewModel(viewId, path);
        }

        private void SaveImage(string path, ImageExportOptionsState options)
        {
            engine.ExportViewImage(viewId, path, options);
        }

        private void PromptSaveImage()
        {
            // The dialog collects both the target path and the crop option.
            ExportImageWindow window = new ExportImageWindow();
            Nullable<bool> result = window.ShowDialog();

            if (result == true)
            {
                imagePath = window.ImagePath;

                // CropToSquare is the only option copied from the dialog into the export state.
                var imageOptions = new ImageExportOptionsState();
                imageOptions.CropToSquare = window.CropToSquare;

				if (!string.IsNullOrEmpty(imagePath))
					SaveImage(imagePath, imageOptions);
            }
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            // The engine method is selected by the string name "reset_view".
            engine.RunViewMethod(viewId, "reset_view");
        }

		private void btnExport_Click(object sender, RoutedEventArgs e)
		{
            // Shows the export menu directly below the export button instead of at the mouse
            // position.
            contextMenuExport.Placement = PlacementMode.Bottom;
            contextMenuExport.PlacementTarget = btnExport;
            contextMenuExport.IsOpen = true;
        }

        private void btnExpand_Click(object sender, RoutedEventArgs e)
        {
            ToggleViewExpanded();
        }

        public void Expand()
        {
            ExpandView();
        }

        public void Collapse()
        {
            CollapseView();
        }

        /// <summary>
        /// Unlike the ViewExpanded setter, this always raises ExpandRequested, even if the panel is
        /// already expanded.
        /// </summary>
        private void ExpandView()
        {
            imageViewExpand.Source = collapseImage;
            viewExpanded = true;
            RaiseExpandRequested(viewExpanded);
        }

        private void CollapseView()
        {
            imageViewExpand.Source = expandImage;
            viewExpanded = false;
            RaiseExpandRequested(viewExpanded);
        }

        private void ToggleViewExpanded()
        {
            // Chooses from the current flag, so each click alternates and raises ExpandRequested
            // with the new state.
            if (viewExpanded)
                CollapseView();
            else
                ExpandView();
        }

        private void RaiseExpandRequested(bool expanded)
        {
            // With no subscribers the request is dropped, but the icon and flag have already
            // changed.
            if (ExpandRequested != null)
                ExpandRequested(this, new ExpandRequestedEventArgs(expanded));
        }

        private void RaiseViewSetup()
        {
            // Invoke runs the handlers synchronously on the control's dispatcher thread, whichever
            // thread raised the engine event.
            this.Dispatcher.Invoke(() =>
            {
                if (this.ViewSetup != null)
                    this.ViewSetup(this, new EventArgs());
            });
        }

    }
}
