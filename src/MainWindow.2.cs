/*
 * Loads a floor plan into the main window and turns the current view into a new saved map. Picking
 * a floor plan either shows a PDF in the web browser control or loads an image into imageImport,
 * then works out DPI and fit ratios and sets up the zoom slider for the dialog's size option.
 * Capturing reads the flags that loading left in shared fields (isPdfLoaded, isBmsNotBmi,
 * isScaleApplied, fpPixelDimMatters, modifyOverSizedView, croppingDone) to choose the canvas
 * background, so a view must be loaded before it is captured. The capture renders the canvas to a
 * temp image, adds a Map element to the temp XML file, and registers the map in the tree and in
 * currentListOfMaps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml.Linq;
namespace EMapCamCoverage
{
    public partial class MainWindow : Window
    {
        #region btnFloorPlan_Click
        /// <summary>
        /// Opens the floor plan dialog modally and does nothing unless it returns true. It then
        /// switches the panes to floor plan mode and branches on the file extension. A PDF is shown
        /// in svWebBrowser. An image goes into imageImport: its DIP size is compared with the
        /// pan/zoom pane, and the source, stretch, transform and slider parameters are chosen from
        /// the dialog's fit, original or custom size option.
        /// </summary>
        private void btnFloorPlan_Click(object sender, RoutedEventArgs e)
        {
            FloorplanViewDialogBox fpvDlgBox = new FloorplanViewDialogBox(this, backupSavedXmlFile);
            fpvDlgBox.Owner = this;

            fpvDlgBox.ShowDialog();

            // DialogResult is a nullable bool, so a cancelled or closed dialog (false or null)
            // skips everything below.
            if (fpvDlgBox.DialogResult == true)
            {
                // btnCaptureView_Click reads currentMapType to pick the default map name and the
                // floor plan branch that saves the file path.
                currentMapType = MapType.FloorplanView;
                spViewGroup.Visibility = Visibility.Collapsed;
                gdEmptyView.Visibility = Visibility.Hidden;
                svWebBrowser.Visibility = Visibility.Hidden;
                imageImport.Visibility = Visibility.Visible;
                btnDeleteView.Visibility = Visibility.Visible;
                gbMapConfiguration.Visibility = Visibility.Visible;
                txtblkZoomTitle.Visibility = Visibility.Collapsed;
                gdZoomSlider.Visibility = Visibility.Collapsed;
                gbMapDetail.Visibility = Visibility.Visible;

                gdMapLocation.Visibility = Visibility.Collapsed;

                // Capture compares this name, ignoring case, against the existing maps and turns
                // the text red on a clash.
                tbMapName.Text = "New Floorplan View";
                tbMapName.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Salmon);
                isViewJustLoaded = false;
                txtblkMapTypeContent.Text = btnFloorPlan.Content.ToString();

                WindowState = WindowState.Maximized;
                floorplanFileToSave = fpvDlgBox.FloorplanFileName;

                // The extension test ignores case, so a file ending in ".PDF" also takes the
                // browser branch. Every other extension is treated as an image.
                if (floorplanFileToSave.EndsWith(".pdf", true, new System.Globalization.CultureInfo("en")))
                {
                    // With isPdfLoaded set, capture takes the browser screenshot path. Capture
                    // clears it again when it finishes.
                    isPdfLoaded = true;

                    spViewGroup.Visibility = Visibility.Collapsed;
                    btnCaptureView.IsEnabled = true;
                    btnDeleteView.IsEnabled = true;
                    btnDeleteView.Visibility = Visibility.Visible;
                    btnModifyView.IsEnabled = true;
                    imageImport.Visibility = Visibility.Collapsed;
                    svWebBrowser.Visibility = Visibility.Visible;
                    cvLayoutPane.Visibility = Visibility.Collapsed;
                    gdEmptyView.Visibility = Visibility.Hidden;
                    bdPanZoomPane.Visibility = Visibility.Visible;

                    gbMapConfiguration.Visibility = Visibility.Visible;
                    txtblkZoomTitle.Visibility = Visibility.Collapsed;
                    gdZoomSlider.Visibility = Visibility.Collapsed;

                    // The local path is made into a file URI just by prefixing it. Capture later
                    // grabs whatever the browser control is showing.
                    svWebBrowser.Navigate("file:///" + floorplanFileToSave);
                }
                else
                {
                    // An image floor plan is captured from imageImport, whatever was loaded before.
                    isPdfLoaded = false;
                    // bmi stays the image the canvas background is built from, unless the
                    // DPI-adjusted bms replaces it below.
                    bmi = Utilities.LoadBitmapImageFromUri(floorplanFileToSave, this, backupSavedXmlFile);
                    txtblkMapMoreDetailTitle.Text = "Floorplan source file:";
                    txtblkMapMoreDetailContent.Text = floorplanFileToSave;
                    txtblkMapMoreDetailContent.Visibility = Visibility.Visible;
                    string addInfo = "\n width by height: " + bmi.Width + " x "
                        + bmi.Height + "\n imageImport dims (before): "
                        + imageImport.Width + " x " + imageImport.Height;



                    // ActualWidth and ActualHeight are in device-independent units from the last
                    // layout pass. bmi.Width and Height use the same units and come from the pixel
                    // count and DPI: an image 1200 px wide at 300 dpi has a Width of 384.
                    double svCanvasWidth = this.bdPanZoomPane.ActualWidth;
                    double svCanvasHeight = this.bdPanZoomPane.ActualHeight;
                    double bmiWidth = bmi.Width;
                    double bmiHeight = bmi.Height;
                    int bmiPW = bmi.PixelWidth;
                    int bmiPH = bmi.PixelHeight;

                    double bmiWidthBySvCanvasWidth = 0;
                    double bmiHeightBySvCanvasHeight = 0;

                    double resizeRatio = 0;
                    double bmiDpi = 0;
                    // These ratios say how many times the image fits into the pane on each axis.
                    double dimRatioWidth = svCanvasWidth / bmiWidth;
                    double dimRatioHeight = svCanvasHeight / bmiHeight;

                    if (dimRatioWidth >= 1 || dimRatioHeight >= 1)
                    {
                        // The larger ratio is floored. For a 1600 x 900 pane and a 400 x 300 image
                        // the ratios are 4 and 3, so highDPIAdjustment is 4. With ratios of 1.5
                        // and 0.8 it becomes 1. Either way it is at least 1.
                        highDPIAdjustment = dimRatioWidth > dimRatioHeight ? Math.Floor(dimRatioWidth) : Math.Floor(dimRatioHeight);
                    }
                    else
                    {
                        highDPIAdjustment = 1;
                    }

                    // bmiSystemDpiRatio stays 1 unless the image DPI differs from
                    // SYSTEMDISPLAY_DPI as tested below.
                    bmiSystemDpiRatio = 1;

                    if ((bmi.DpiX < SYSTEMDISPLAY_DPI) && (bmi.DpiY < SYSTEMDISPLAY_DPI))
                    {
                        lowerThanSystemDpi = true;
                        // When both DPIs are below the system value, the smaller ratio wins. For
                        // example, DpiX at half the system value and DpiY at three quarters gives
                        // 0.5.
                        bmiSystemDpiRatio = (bmi.DpiX / SYSTEMDISPLAY_DPI) <= (bmi.DpiY / SYSTEMDISPLAY_DPI) ?
                            bmi.DpiX / SYSTEMDISPLAY_DPI : bmi.DpiY / SYSTEMDISPLAY_DPI;
                    }
                    else if (bmi.DpiX > SYSTEMDISPLAY_DPI || bmi.DpiY > SYSTEMDISPLAY_DPI)
                    {
                        // When either DPI is above the system value, the larger of the two ratios
                        // is kept instead.
                        bmiSystemDpiRatio = (bmi.DpiX / SYSTEMDISPLAY_DPI) >= (bmi.DpiY / SYSTEMDISPLAY_DPI) ?
                        bmi.DpiX / SYSTEMDISPLAY_DPI : bmi.DpiY / SYSTEMDISPLAY_DPI;
                    }

                    // The image fits only when both of its DIP dimensions are within the pane.
                    // Stretch.None then shows it at its natural DIP size with no scaling.
                    if ((svCanvasWidth >= bmiWidth) && (svCanvasHeight >= bmiHeight))
                    {
                        fpIuFits = true;
                        imageImport.Stretch = System.Windows.Media.Stretch.None;
                        // Width exceeds PixelWidth only when the DPI is below 96. For example, 720
                        // px at 72 dpi gives a Width of 960. This block only ever sets
                        // lowerThanSystemDpi to true, never back to false.
                        if (bmiWidth > bmiPW || bmiHeight > bmiPH)
                        {
                            lowerThanSystemDpi = true;
                        }
                    }
                    else
                    {
                        // The worse overshoot decides the resize. For a 3000 x 1000 DIP image in a
                        // 1500 x 800 pane the ratios are 2 and 1.25, so resizeRatio is 2. A DpiX
                        // of 96 then gives bmiDpi = 192, and re-tagging at that DPI halves the DIP
                        // width to 1500, which fits. Only DpiX feeds bmiDpi, for both axes.
                        bmiWidthBySvCanvasWidth = bmiWidth / svCanvasWidth;
                        bmiHeightBySvCanvasHeight = bmiHeight / svCanvasHeight;
                        resizeRatio = bmiWidthBySvCanvasWidth > bmiHeightBySvCanvasHeight ?
                            bmiWidthBySvCanvasWidth : bmiHeightBySvCanvasHeight;
                        bmiDpi = bmi.DpiX * resizeRatio;

                        bmsSystemDpiRatio = bmiDpi / SYSTEMDISPLAY_DPI;
                    }

                    // Pixel counts exceed the DIP size on both axes only when both DPIs are above
                    // 96. The flag makes original-size mode and capture size the view by pixels
                    // instead.
                    if (bmiPW > bmiWidth && bmiPH > bmiHeight)
                    {
                        fpPixelDimMatters = true;
                    }

                    #region If OriginalDimensionButton
                    // Fit mode shows the image unchanged if it already fits. Otherwise it shows
                    // bms, whose raised DPI shrinks the DIP size to fit the pane.
                    if (fpvDlgBox.rbFitViewSize.IsChecked == true)
                    {
                        // The second argument scales with highDPIAdjustment, for example 4.0 × 4 =
                        // 16 in the earlier example.
                        sliderParamZoom = new SliderParam(1.0, 4.0 * highDPIAdjustment, 1.0);
                        gdZoomSlider.DataContext = sliderParamZoom;
                        if (fpIuFits)
                        {
                            imageImport.Source = bmi;
                            viewSizeChanged = false;
                            // isBmsNotBmi false tells capture to build the background from bmi.
                            isBmsNotBmi = false;
                        }
                        else
                        {
                            bms = Utilities.ModifyBitmapSourceDpi(bmiDpi, bmi);
                            imageImport.Source = bms;
                            imageImport.Stretch = System.Windows.Media.Stretch.None;
                            viewSizeChanged = true;
                            // isBmsNotBmi true tells capture to use bms and its DIP size.
                            isBmsNotBmi = true;
                            addInfo = "BMS IU Dims: " + bms.Width + " x " + bms.Height;
                            addInfo += "\n pixel dims: " + bms.PixelWidth + " x " + bms.PixelHeight;
                            addInfo += "\n Image IU Dims: " + imageImport.ActualWidth + " x " + imageImport.ActualHeight;
                            addInfo += "\n Dpi: " + bms.DpiX + " by " + bms.DpiY;
                        }
                    }
                    else if (fpvDlgBox.rbOriginalViewSize.IsChecked == true)
                    {
                        // Original mode keeps the image's real size. A fitting image is shown as
                        // is. An oversized one is shown as bms and then scaled back up.
                        if (fpIuFits)
                        {
                            imageImport.Source = bmi;
                            viewSizeChanged = false;
                            isBmsNotBmi = false;
                            if (fpPixelDimMatters)
                            {
                                // For an image above 96 dpi, the control is sized to its pixel
                                // count instead of its smaller DIP size. Capture mirrors this
                                // through fpPixelDimMatters.
                                imageImport.Width = bmiPW;
                                imageImport.Height = bmiPH;
                            }

                            sliderParamZoom = new SliderParam(1.0, 4.0 * highDPIAdjustment, 1.0);
                            gdZoomSlider.DataContext = sliderParamZoom;

                        }
                        else
                        {
                            bms = Utilities.ModifyBitmapSourceDpi(bmiDpi, bmi);
                            imageImport.Source = bms;
                            viewSizeChanged = true;
                            isBmsNotBmi = true;
                            // modifyOverSizedView stops capture from overwriting the canvas size
                            // set below with the bms size.
                            modifyOverSizedView = true;

                            // showOverSizedView must run before the cast below. It installs the
                            // TransformGroup whose first child is the ScaleTransform.
                            showOverSizedView();

                            double initScaleUpX = bmiWidth / svCanvasWidth;
                            double initScaleUpY = bmiHeight / svCanvasHeight;
                            // This equals resizeRatio. In the 3000 x 1000 example the scale is 2,
                            // so the 1500 DIP wide bms is drawn 3000 wide again.
                            overSizedScaleUpInitValue = initScaleUpX > initScaleUpY ? initScaleUpX : initScaleUpY;

                            System.Windows.Media.TransformGroup tg = (System.Windows.Media.TransformGroup)imageImport.RenderTransform;
                            System.Windows.Media.ScaleTransform scaleTransform = (System.Windows.Media.ScaleTransform)tg.Children[0];

                            // isScaleApplied makes capture read this scale factor back from the
                            // transform.
                            isScaleApplied = true;
                            scaleTransform.ScaleX = overSizedScaleUpInitValue;
                            scaleTransform.ScaleY = overSizedScaleUpInitValue;
                            // canvasWidth and canvasHeight keep the scaled-up size, 3000 x 1000 in
                            // the example, for capture.
                            canvasWidth = bms.Width * scaleTransform.ScaleX;
                            canvasHeight = bms.Height * scaleTransform.ScaleY;

                            double minInitScaleDown = 1;
                            double scalingUpLimit = overSizedScaleUpInitValue;

                            sliderParamZoom = new SliderParam(minInitScaleDown, scalingUpLimit, scalingUpLimit, true, true,
                                ORIGINALVIEW_SCALEDOWNLIMIT, ORIGINALVIEW_SCALEUPLIMIT);

                            gdZoomSlider.DataContext = sliderParamZoom;
                            imageImport.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                            imageImport.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                            imageImport.Stretch = System.Windows.Media.Stretch.None;
                        }
                    }
                    else if (fpvDlgBox.rbCustomViewSize.IsChecked == true)
                    {
                        // Custom size only flags the change. No image source is assigned here.
                        viewSizeChanged = true;
                    }

                    #endregion if OriginalDimensionButton

                    // The three view type buttons are locked while this view is pending, and the
                    // capture, delete and modify buttons are enabled.
                    btnSatelliteView.IsEnabled = false;
                    btnFloorPlan.IsEnabled = false;
                    btnHandDrawing.IsEnabled = false;
                    btnCaptureView.IsEnabled = true;
                    btnDeleteView.IsEnabled = true;
                    btnModifyView.IsEnabled = true;

                    // The zoom slider stays collapsed even though its DataContext was set above.
                    txtblkZoomTitle.Visibility = Visibility.Collapsed;
                    gdZoomSlider.Visibility = Visibility.Collapsed;
                    bdPanZoomPane.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Gives imageImport a fresh scale and translate transform with every handler attached. It
        /// then detaches the wheel zoom and right-click centering again, so an oversized original
        /// view keeps left-button panning and the slider but not those two.
        /// </summary>
        private void showOverSizedView()
        {
            imageImportTransformInit();
            // Removing with a new delegate works because delegates compare equal by target and
            // method.
            this.imageImport.MouseWheel -= new System.Windows.Input.MouseWheelEventHandler(this.imageImport_MouseWheel_Zooming);
            this.imageImport.MouseRightButtonDown -= new System.Windows.Input.MouseButtonEventHandler(this.imageImport_MouseRightButtonDown_Centering);
        }

        /// <summary>
        /// Replaces imageImport's render transform with a fresh scale then translate pair, and
        /// hooks up the mouse and slider handlers that drive it, each once: a handler attached by
        /// an earlier call is detached first. Any earlier scale or offset is discarded.
        /// </summary>
        private void imageImportTransformInit()
        {
            // The order of the children matters: other code casts Children[0] to ScaleTransform.
            System.Windows.Media.TransformGroup tg = new System.Windows.Media.TransformGroup();
            System.Windows.Media.ScaleTransform scaleTransform = new System.Windows.Media.ScaleTransform();
            tg.Children.Add(scaleTransform);
            System.Windows.Media.TranslateTransform translateTransform = new System.Windows.Media.TranslateTransform();
            tg.Children.Add(translateTransform);
            imageImport.RenderTransform = tg;

            this.imageImport.MouseWheel -= new System.Windows.Input.MouseWheelEventHandler(this.imageImport_MouseWheel_Zooming);
            disableImageImportPanning();
            this.sliderZoomScale.ValueChanged -= new System.Windows.RoutedPropertyChangedEventHandler<double>(this.sliderZoomScale_ValueChanged);
            this.sliderZoomScale.MouseDoubleClick -= new System.Windows.Input.MouseButtonEventHandler(this.sliderRestoreScalingFactor);
            this.imageImport.MouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.imageImport_MouseWheel_Zooming);
            this.imageImport.MouseLeftButtonDown
                += new System.Windows.Input.MouseButtonEventHandler(this.imageImport_MouseLeftButtonDown_Panning);
            this.imageImport.MouseLeftButtonUp
                += new System.Windows.Input.MouseButtonEventHandler(this.imageImport_MouseLeftButtonUp_Centering);
            this.imageImport.MouseMove
                += new System.Windows.Input.MouseEventHandler(this.imageImport_MouseMove_Panning);
            this.imageImport.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.imageImport_MouseRightButtonDown_Centering);

            this.sliderZoomScale.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.sliderZoomScale_ValueChanged);
            this.sliderZoomScale.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(this.sliderRestoreScalingFactor);
        }


        #endregion btnFloorPlan_Click

        #region btnHandDrawing_Click
        /// <summary>
        /// Switches to hand drawing mode by showing the "not available" text and hiding the layout
        /// canvas. If capture runs in this mode, neither background branch applies, and an empty
        /// name is left empty.
        /// </summary>
        private void btnHandDrawing_Click(object sender, RoutedEventArgs e)
        {
            txtblkNA.Visibility = Visibility.Visible;
            txtblkEmpty.Visibility = Visibility.Hidden;
            cvLayoutPane.Visibility = Visibility.Collapsed;
            currentMapType = MapType.HandDrawing;
        }
        #endregion

        #region btnCaptureView_Click()
        /// <summary>
        /// Captures the current view as a new map. It refuses a name already used by a map and
        /// picks the canvas background from the load, modify and crop flags. It sizes the canvas to
        /// the pan/zoom pane and renders it to currentViewTempFile. It then writes a Map element
        /// with a fresh unique GUID into tempEmapFile and adds the map to the tree and to
        /// currentListOfMaps. Finally it switches the UI to camera editing.
        /// </summary>
        private void btnCaptureView_Click(object sender, RoutedEventArgs e)
        {
            // addMapInMapInfoPane recomputes this flag from the new map's hidden entities.
            isCircleSectorHidden = false;
            string curMapName = tbMapName.Text;

            if (currentListOfMaps.Count > 0)
            {
                foreach (MapEntity me in currentListOfMaps)
                {
                    MapEntity mapEntity = me;
                    // The comparison ignores case, so "Floor A" clashes with "floor a". The method
                    // returns before any state changes, and the user can rename and capture again.
                    if (string.Compare(mapEntity.MapName, curMapName, true) == 0)
                    {
                        MessageBoxResult mapNameExistResult = MessageBox.Show(MAP_NAME_EXISTS,
                            "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);

                        switch (mapNameExistResult)
                        {
                            case MessageBoxResult.OK:
                                tbMapName.Foreground = System.Windows.Media.Brushes.Red;
                                break;
                            default:
                                break;
                        }
                        return;
                    }
                }
            }

            // Past the duplicate check the window switches from view editing to map editing.
            // Capture, delete view and modify view are disabled, and save, delete map and adding
            // network nodes are enabled.
            btnCenterMap.Visibility = Visibility.Visible;

            btnSaveMap.IsEnabled = true;
            btnDeleteMap.IsEnabled = true;
            btnCaptureView.IsEnabled = false;
            btnDeleteView.IsEnabled = false;
            btnModifyView.IsEnabled = false;
            isMapSaved = false;
            btnPrintMap.IsEnabled = false;

            isViewCaptured = true;
            isNewView = true;
            addingNewMap = false;
            mapNameChanged = false;
            btnAddNetNode.IsEnabled = true;
            btnCancelAddNewMap.Visibility = Visibility.Collapsed;
            btnAddNewMap.Visibility = Visibility.Visible;
            btnAddNewMap.IsEnabled = false;
            System.Windows.Media.ImageBrush cvBackgroudnBrush = new System.Windows.Media.ImageBrush();
            System.Windows.Media.Imaging.BitmapImage bi = new System.Windows.Media.Imaging.BitmapImage();
            Size habBrushSize = new Size();
            Size viewActualSize = new Size();
            // A scale factor of 1 is kept when no scale transform was applied.
            double sfOfHostCanvasX = 1;
            double sfOfHostCanvasY = 1;

            // Only the satellite and floor plan types get a default name, so a hand drawing map
            // keeps an empty one.
            if (string.IsNullOrEmpty(curMapName))
            {
                switch (currentMapType)
                {
                    case MapType.SatelliteView:
                        tbMapName.Text = "New Satellite View";
                        break;
                    case MapType.FloorplanView:
                        tbMapName.Text = "New Floorplan View";
                        break;
                    default:
                        break;
                }
                curMapName = tbMapName.Text;
            }

            // A satellite view and a PDF floor plan both come from the web browser control, so
            // they share this branch.
            if (currentMapType == MapType.SatelliteView || isPdfLoaded)
            {
                // Only a satellite view stores its address. A PDF stores its file path further
                // down.
                if (!isPdfLoaded)
                {
                    saveMapLocationInXml(tempEmapFile, svstreet, svcity, svstate,
                                        svstateindex, svzip);
                }

                if (!isViewModified)
                {
                    // An unmodified view is a screenshot of the browser. The canvas takes the
                    // browser's size, and the browser and image are hidden so only the canvas
                    // remains.
                    bmi = captureWebBrowserView();
                    Size wpfWebBrowserActSize = new Size(svWebBrowser.ActualWidth, svWebBrowser.ActualHeight);
                    cvBackgroudnBrush = new System.Windows.Media.ImageBrush(bmi);
                    bi = bmi;
                    canvasWidth = bmi.Width;
                    canvasHeight = bmi.Height;
                    viewActualSize = wpfWebBrowserActSize;
                    cvLayoutPane.Background = cvBackgroudnBrush;
                    cvLayoutPane.Width = svWebBrowser.ActualWidth;
                    cvLayoutPane.Height = svWebBrowser.ActualHeight;
                    habBrushSize = wpfWebBrowserActSize;
                    svWebBrowser.Visibility = Visibility.Collapsed;
                    imageImport.Visibility = Visibility.Collapsed;
                }
                else
                {
                    if (!croppingDone)
                    {
                        // Without a scale, the canvas size is taken from bmi. With a scale,
                        // canvasWidth keeps the value set when the scale was applied.
                        if (!isScaleApplied)
                        {
                            cvBackgroudnBrush = new System.Windows.Media.ImageBrush(bmi);
                            bi = bmi;

                            canvasWidth = bmi.Width;
                            canvasHeight = bmi.Height;
                            viewActualSize = new Size(bmi.Width, bmi.Height);

                        }
                        else
                        {
                            cvBackgroudnBrush = new System.Windows.Media.ImageBrush(bmi);
                            bi = bmi;
                            viewActualSize = new Size(bmi.Width, bmi.Height);
                        }
                    }
                    else
                    {
                        // Brush RelativeTransform coordinates run from 0 to 1, so a centre of 0.5
                        // rotates the cropped image about its middle.
                        if (croppedRotationAngle != 0)
                        {
                            System.Windows.Media.RotateTransform brushRotate
                                = new System.Windows.Media.RotateTransform(croppedRotationAngle);
                            brushRotate.CenterX = 0.5;
                            brushRotate.CenterY = 0.5;
                            croppedViewImageBrush.RelativeTransform = brushRotate;
                        }

                        imageCropped.Visibility = Visibility.Collapsed;
                        // The crop brush is stretched with Fill so the cropped region covers the
                        // whole canvas.
                        croppedViewImageBrush.Stretch = System.Windows.Media.Stretch.Fill;
                        cvBackgroudnBrush = croppedViewImageBrush;
                        spRotateCropped.Visibility = Visibility.Collapsed;
                    }
                }
            }

            if (currentMapType == MapType.FloorplanView && !isPdfLoaded)
            {
                // The floor plan path is written to the temp XML before the background is chosen.
                saveFloorplanFileInXml(tempEmapFile, floorplanFileToSave);
                if (!croppingDone)
                {
                    if (!isScaleApplied)
                    {
                        if (!isBmsNotBmi)
                        {
                            cvBackgroudnBrush = new System.Windows.Media.ImageBrush(bmi);
                            bi = bmi;

                            canvasWidth = bmi.Width;
                            canvasHeight = bmi.Height;
                            viewActualSize = new Size(bmi.Width, bmi.Height);

                            // A high DPI image is measured in pixels here, as it was displayed.
                            // For example, 1200 px at 300 dpi gives a canvas 1200 wide, not 384.
                            if (fpPixelDimMatters)
                            {
                                canvasWidth = bmi.PixelWidth;
                                canvasHeight = bmi.PixelHeight;
                                viewActualSize = new Size(bmi.PixelWidth, bmi.PixelHeight);
                            }
                        }
                        else
                        {
                            cvBackgroudnBrush = new System.Windows.Media.ImageBrush(bms);
                            bi = bms;
                            viewActualSize = new Size(bms.Width, bms.Height);

                            // An oversized original view keeps the scaled-up canvas size set while
                            // loading, instead of the smaller bms size.
                            if (!modifyOverSizedView)
                            {
                                canvasWidth = bms.Width;
                                canvasHeight = bms.Height;
                            }
                        }
                    }
                    else
                    {
                        if (!isBmsNotBmi)
                        {
                            cvBackgroudnBrush = new System.Windows.Media.ImageBrush(bmi);
                            bi = bmi;
                            viewActualSize = new Size(bmi.Width, bmi.Height);
                        }
                        else
                        {
                            cvBackgroudnBrush = new System.Windows.Media.ImageBrush(bms);
                            bi = bms;
                            viewActualSize = new Size(bms.Width, bms.Height);
                        }
                    }
                }
                else
                {
                    if (croppedRotationAngle != 0)
                    {
                        System.Windows.Media.RotateTransform brushRotate
                            = new System.Windows.Media.RotateTransform(croppedRotationAngle);
                        brushRotate.CenterX = 0.5;
                        brushRotate.CenterY = 0.5;
                        croppedViewImageBrush.RelativeTransform = brushRotate;
                    }

                    imageCropped.Visibility = Visibility.Collapsed;
                    croppedViewImageBrush.Stretch = System.Windows.Media.Stretch.Fill;
                    cvBackgroudnBrush = croppedViewImageBrush;
                    spRotateCropped.Visibility = Visibility.Collapsed;
                }
            }

            // The PDF path is saved here because the floor plan branch above excludes PDFs.
            if (isPdfLoaded)
            {
                saveFloorplanFileInXml(tempEmapFile, floorplanFileToSave);
            }

            #region cvLayoutPane dimension..
            cvLayoutPane.Visibility = Visibility.Visible;

            habBrushSize = new Size(canvasWidth, canvasHeight);
            imageImport.Visibility = Visibility.Collapsed;

            // Children[0] is the ScaleTransform, per the order that imageImportTransformInit
            // builds.
            if (isScaleApplied)
            {
                System.Windows.Media.TransformGroup tg = (System.Windows.Media.TransformGroup)imageImport.RenderTransform;
                System.Windows.Media.ScaleTransform scaleTransform = (System.Windows.Media.ScaleTransform)tg.Children[0];
                sfOfHostCanvasX = scaleTransform.ScaleX;
                sfOfHostCanvasY = scaleTransform.ScaleY;
            }

            Size cvActualSize = new Size();

            // The canvas always takes the pane's size. An ImageBrush stretches with Fill unless
            // set otherwise, so the background is scaled onto that size.
            if (!croppingDone)
            {
                cvLayoutPane.Width = bdPanZoomPane.ActualWidth;
                cvLayoutPane.Height = bdPanZoomPane.ActualHeight;
            }
            else
            {
                cvLayoutPane.Width = bdPanZoomPane.ActualWidth;
                cvLayoutPane.Height = bdPanZoomPane.ActualHeight;
            }

            cvLayoutPane.Background = cvBackgroudnBrush;
            // This size is written to the XML and stored in the MapEntity.
            cvActualSize = new Size(cvLayoutPane.Width, cvLayoutPane.Height);
            #endregion

            canvasTransform();

            // The directory is created before the canvas image is written into it.
            if (!Directory.Exists(tempFilePath))
            {
                Directory.CreateDirectory(tempFilePath);
            }
            // The legend is taken off the canvas so it does not appear in the saved background
            // image.
            cvLayoutPane.Children.Remove(currentMapLegend);
            SaveCanvasViewToImageFile(cvLayoutPane, currentViewTempFile);

            string addInfo = "\n Layout Canvas dims: " + cvLayoutPane.Width + " x " + cvLayoutPane.Height;
            addInfo += "\n bdPanZoomPane dims: " + bdPanZoomPane.Width + " x " + bdPanZoomPane.Height;

            #region Generate a guid for new map and make sure that no such guid has been used by any other maps in the map list...
            Guid newMapUid = Guid.Empty;
            bool mapUidUnique = true;

            // A GUID is drawn, and with an empty map list it is accepted at once. Otherwise every
            // map's UID is compared against it.
            do
            {
                newMapUid = Guid.NewGuid();
                if (currentListOfMaps.Count == 0)
                {
                    break;
                }
                else
                {
                    foreach (MapEntity me in currentListOfMaps)
                    {
                        MapEntity mapEntity = me;
                        if (mapEntity.MapUid == newMapUid)
                            mapUidUnique = false;
                    }
                }

            } while (mapUidUnique == false);
            #endregion

            // This text is wrapped into the error message if the XML update fails.
            string operation = "Saving camera basic info in temp file...";
            try
            {
                XElement xmlDoc = XElement.Load(tempEmapFile);

                // The first map creates the Maps element with CurrentMap pointing at it. Later
                // maps are appended, and CurrentMap is moved to the newest one.
                if (xmlDoc.Element("Maps") == null)
                {
                    XElement mapsInfo = new XElement("Maps",
                        new XAttribute("CurrentMap", newMapUid.ToString()),
                        new XElement("Map",
                            new XAttribute("UID", newMapUid.ToString()),
                            new XAttribute("MapName", tbMapName.Text),
                            new XAttribute("Background", currentViewTempFile),
                            new XAttribute("Width", cvActualSize.Width),
                            new XAttribute("Height", cvActualSize.Height),
                            new XAttribute("MapType", currentMapType.ToString())
                            )
                        );
                    xmlDoc.Add(mapsInfo);
                }
                else
                {
                    XElement mapInfo = new XElement("Map",
                        new XAttribute("UID", newMapUid.ToString()),
                        new XAttribute("MapName", tbMapName.Text),
                        new XAttribute("Background", currentViewTempFile),
                        new XAttribute("Width", cvActualSize.Width),
                        new XAttribute("Height", cvActualSize.Height),
                        new XAttribute("MapType", currentMapType.ToString()));
                    xmlDoc.Element("Maps").Add(mapInfo);
                    xmlDoc.Element("Maps").Attribute("CurrentMap").Value = newMapUid.ToString();
                }
                xmlDoc.Save(tempEmapFile);
            }
            catch (Exception)
            {
                // Any failure to load, edit or save the temp file is reported through
                // RestartEmapForXmlFileExceptions, which is given the backup file path.
                operation = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, operation) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;

                Utilities.RestartEmapForXmlFileExceptions(this, operation, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                    MessageBoxButton.OK, MessageBoxImage.Hand, backupSavedXmlFile);
            }

            // curMapName equals tbMapName.Text at this point, so the entity and the XML carry the
            // same name.
            currentMap = new MapEntity(newMapUid, curMapName, currentViewTempFile, cvActualSize, currentMapType);
            currentMap.MapType = currentMapType;

            addMapInMapInfoPane(currentMap);
            deselectMapTreeViewItems(false, newMapUid.ToString());
            highlightCurrentMapInTree();

            // The map joins the list after the tree is updated. The next capture's name and GUID
            // checks then include it.
            currentListOfMaps.Add(currentMap);

            gbCamDetail.Visibility = Visibility.Collapsed;
            // The handler is detached while the prompt text is set, so resetting the combo box
            // does not run cbChannelNumber_SelectionChanged.
            cbChannelNumber.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(cbChannelNumber_SelectionChanged);
            cbChannelNumber.Text = "Select...";
            cbChannelNumber.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(cbChannelNumber_SelectionChanged);
            cbChannelNumber.IsEnabled = true;
            txtblkCamNotInMapReminder.Visibility = Visibility.Collapsed;
            btnEditCam.IsEnabled = false;
            btnDeleteCam.IsEnabled = false;
            btnDeleteMap.IsEnabled = true;

            isCameraEditable = true;
            tabGroup.SelectedIndex = 1;

            btnEditCam.IsEnabled = true;
            btnDeleteCam.IsEnabled = true;
            isMapBeingEdited = true;
            WindowState = WindowState.Maximized;

            if (isViewModified)
            {
                gbModifyViewPane.Visibility = Visibility.Collapsed;
            }
            // Clearing isPdfLoaded keeps the next image floor plan from taking the browser path.
            isPdfLoaded = false;

        }

        /// <summary>
        /// Adds a tree item for the map, shown as an icon and its name, with a context menu for
        /// replicate, hide coverage and move. The "no map" placeholder is removed first. The item
        /// becomes currentMapTvi and is appended at the end of MapInfoTree.
        /// </summary>
        private void addMapInMapInfoPane(MapEntity me)
        {

            MapType mapType = me.MapType;

            System.Windows.Controls.TreeViewItem noMapTvi = null;
            // The placeholder is found by comparing the header text with NO_MAP_IN_TREE,
            // case-sensitively. It is removed after the loop, so the collection is not changed
            // while it is being enumerated.
            foreach (System.Windows.Controls.TreeViewItem tvi in MapInfoTree.Items)
            {
                if (string.Compare(tvi.Header.ToString(), NO_MAP_IN_TREE) == 0)
                {
                    noMapTvi = tvi;
                }
            }

            if (noMapTvi != null)
            {
                MapInfoTree.Items.Remove(noMapTvi);
            }

            System.Windows.Controls.StackPanel sPanel = new System.Windows.Controls.StackPanel();
            sPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;

            System.Windows.Controls.Image img = new System.Windows.Controls.Image();
            img.Source = mapIconInMapTree;
            img.Width = 22;
            img.Height = 22;
            sPanel.Children.Add(img);

            System.Windows.Controls.TextBlock mapName = new System.Windows.Controls.TextBlock();
            mapName.Text = me.MapName;
            mapName.TextWrapping = TextWrapping.WrapWithOverflow;
            mapName.FontWeight = System.Windows.FontWeights.Normal;
            // The text block's Tag holds the Guid itself, while the item and menu Tags hold its
            // string form.
            mapName.Tag = me.MapUid;
            mapName.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            sPanel.Children.Add(mapName);

            currentMapTvi = new System.Windows.Controls.TreeViewItem()
            {
                Header = sPanel,
                Tag = me.MapUid.ToString(),
                ToolTip = me.MapName
            };
            currentMapTvi.Selected += new RoutedEventHandler(tviMapEntity_Selected);

            #region contextual menu
            // Each menu item carries the map UID string in its Tag, so the shared click handlers
            // can tell which map was chosen.
            System.Windows.Controls.MenuItem miReplicate = new System.Windows.Controls.MenuItem();
            miReplicate.Header = "Replicate...";
            miReplicate.Tag = me.MapUid.ToString();
            miReplicate.Click += new RoutedEventHandler(tviReplicateMap_Click);

            System.Windows.Controls.MenuItem miHide = new System.Windows.Controls.MenuItem();
            miHide.Header = "Hide";

            System.Windows.Controls.MenuItem miHideCoverage = new System.Windows.Controls.MenuItem();
            miHideCoverage.Header = "Hide Coverage";
            miHideCoverage.Tag = me.MapUid.ToString();
            miHideCoverage.IsCheckable = true;
            miHide.Items.Add(miHideCoverage);

            isCircleSectorHidden = false;
            // Any hidden entity whose ToString equals "CircleSector", ignoring case, marks the
            // map's coverage as hidden. This also overwrites the shared isCircleSectorHidden
            // field.
            foreach (HiddenEntity he in me.ListOfHiddenEntity)
            {
                if (string.Compare("CircleSector", he.ToString(), true) == 0)
                {
                    isCircleSectorHidden = true;
                }
            }

            // IsChecked is set before the Checked and Unchecked handlers are attached, so
            // restoring the saved state does not fire them.
            if (isCircleSectorHidden == true)
            {
                miHideCoverage.IsChecked = true;
            }
            else
            {
                miHideCoverage.IsChecked = false;
            }

            miHideCoverage.Checked += new RoutedEventHandler(hideCoverageInMap_Checked);
            miHideCoverage.Unchecked += new RoutedEventHandler(hideCoverage_Unchecked);



            System.Windows.Controls.MenuItem miMove = new System.Windows.Controls.MenuItem();
            miMove.Header = "Move Map";
            System.Windows.Controls.MenuItem miMoveUp = new System.Windows.Controls.MenuItem();
            miMoveUp.Header = "Move Up";
            miMoveUp.Tag = me.MapUid.ToString();
            miMoveUp.Click += new RoutedEventHandler(miMoveMapUp_Click);

            System.Windows.Controls.MenuItem miMoveDown = new System.Windows.Controls.MenuItem();
            miMoveDown.Header = "Move Down";
            miMoveDown.Tag = me.MapUid.ToString();
            miMoveDown.Click += new RoutedEventHandler(miMoveMapDown_Click);

            System.Windows.Controls.MenuItem miMoveTop = new System.Windows.Controls.MenuItem();
            miMoveTop.Header = "Move to Top";
            miMoveTop.Tag = me.MapUid.ToString();
            miMoveTop.Click += new RoutedEventHandler(miMoveMapTop_Click);

            System.Windows.Controls.MenuItem miMoveBottom = new System.Windows.Controls.MenuItem();
            miMoveBottom.Header = "Move to Bottom";
            miMoveBottom.Tag = me.MapUid.ToString();
            miMoveBottom.Click += new RoutedEventHandler(miMoveMapBottom_Click);

            miMove.Items.Add(miMoveTop);
            miMove.Items.Add(miMoveUp);
            miMove.Items.Add(miMoveDown);
            miMove.Items.Add(miMoveBottom);

            System.Windows.Controls.ContextMenu tCtxtMenu = new System.Windows.Controls.ContextMenu();
            // StaysOpen keeps the menu open until it is closed explicitly.
            tCtxtMenu.StaysOpen = true;
            tCtxtMenu.Items.Add(miReplicate);
            System.Windows.Controls.Separator tseparator1 = new System.Windows.Controls.Separator();
            tCtxtMenu.Items.Add(tseparator1);
            tCtxtMenu.Items.Add(miHide);
            System.Windows.Controls.Separator tseparator2 = new System.Windows.Controls.Separator();
            tCtxtMenu.Items.Add(tseparator2);
            tCtxtMenu.Items.Add(miMove);

            currentMapTvi.ContextMenu = tCtxtMenu;
            #endregion contextual menu

            // The new item goes at the bottom of the tree, and the pane is expanded so it is
            // visible.
            MapInfoTree.Items.Add(currentMapTvi);
            MapInfoPane.IsExpanded = true;

        }
        #endregion btnCaptureView_Click()
    }

}
