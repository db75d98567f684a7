using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Microsoft.Win32;

namespace EMapCamCoverage {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>

    public partial class MainWindow : Window {
        // ****************************************START saving and modifying image view methods***************************************************
        private void btnSaveViewInImage_Click(object sender, RoutedEventArgs e) {
            // Assumes imageImport.RenderTransform is a TransformGroup whose first child is the
            // ScaleTransform; any other layout makes this cast throw.
            System.Windows.Media.TransformGroup trGrp = (System.Windows.Media.TransformGroup)imageImport.RenderTransform;
            System.Windows.Media.ScaleTransform sclTransform = (System.Windows.Media.ScaleTransform)trGrp.Children[0];
            double scaleX = sclTransform.ScaleX;
            double scaleY = sclTransform.ScaleY;
            double viewWidth = bmi.Width;
            double viewHeight = bmi.Height;
            // The translate is looked up by type rather than index, so it may sit anywhere after
            // the scale in the group; First throws if the group holds none.
            System.Windows.Media.TranslateTransform trlTransform = (System.Windows.Media.TranslateTransform)trGrp.Children.First(tr => tr is System.Windows.Media.TranslateTransform);
            // The user's pan is remembered in shiftXByUser/shiftYByUser here, before the translate
            // is zeroed for the capture below.
            shiftXByUser = trlTransform.X;
            shiftYByUser = trlTransform.Y;
            System.Windows.Size renderSize = new System.Windows.Size();


            // Both DPI values are the system display DPI, so one output pixel per
            // device-independent unit; the render size below is therefore also the JPEG pixel
            // size.
            double dpi = SYSTEMDISPLAY_DPI;//do not need to use highDPIAdjustment
            double imgDPI = SYSTEMDISPLAY_DPI;
            SaveFileDialog picDialog = new SaveFileDialog();
            picDialog.FileName = tbMapName.Text;
            picDialog.DefaultExt = ".jpg";
            picDialog.Filter = "JPEG Image (*.jpg)|*.jpg";
            Nullable<Boolean> result = picDialog.ShowDialog();
            // Nothing is changed when the dialog is cancelled; the pan is only reset once a file
            // name is chosen.
            if (result == true) {
                // The translate is cleared so the render starts at the image's own origin; with
                // the pan left in place the captured bitmap would be shifted and partly empty.
                trlTransform.X = 0;
                trlTransform.Y = 0;
                // bmi is the uncropped capture and bms the saved cropped view; viewSizeChanged
                // picks which one sets the output size.
                if (!viewSizeChanged) {//original unchanged image view is captured
                    // When pixel dimensions matter, the bitmap's pixel size replaces its DIP size,
                    // which differs whenever the source DPI is not 96.
                    if (fpPixelDimMatters) {
                        viewWidth = bmi.PixelWidth;
                        viewHeight = bmi.PixelHeight;
                    }
                    // take capture image's actual size
                    if (scaleX == 1.0 && scaleY == 1.0) {
                        viewWidth = Math.Ceiling(viewWidth);
                        viewHeight = Math.Ceiling(viewHeight);
                        renderSize = new System.Windows.Size(viewWidth, viewHeight);
                    }
                    else {
                        // At a zoom other than 1 the output grows with the scale, e.g. a 800.4 x
                        // 600 view at scale 1.5 becomes 1200.6 x 900, rounded to 1201 x 900.
                        viewWidth *= scaleX;
                        viewHeight *= scaleY;
                        // use rounded-up integers for .jpg output file's dimension 
                        viewWidth = Math.Ceiling(viewWidth);
                        viewHeight = Math.Ceiling(viewHeight);
                        renderSize = new System.Windows.Size(viewWidth, viewHeight);
                    }
                }
                else {//new saved cropped image view is captured
                    viewWidth = bms.Width;
                    viewHeight = bms.Height;
                    // take capture image's actual size
                    if (scaleX == 1.0 && scaleY == 1.0) {
                        viewWidth = Math.Ceiling(viewWidth);
                        viewHeight = Math.Ceiling(viewHeight);
                        renderSize = new System.Windows.Size(viewWidth, viewHeight);
                    }
                    else {
                        viewWidth *= scaleX;
                        viewHeight *= scaleY;
                        // use rounded-up integers for .jpg output file's dimension 
                        viewWidth = Math.Ceiling(viewWidth);
                        viewHeight = Math.Ceiling(viewHeight);
                        renderSize = new System.Windows.Size(viewWidth, viewHeight);
                    }//end else
                }//end else

                // This string is built but not used further in this method.
                string debugInfo = "\n imageTestW: " + imageImport.Width + "\n imageTestH: " + imageImport.Height;

                // After a crop the view shown is imageCropped, which is saved at its cropped size.
                System.Windows.Controls.Image viewShown = imageImport;
                if (imageCropped.Visibility == Visibility.Visible) {
                    viewShown = imageCropped;
                    viewWidth = Math.Ceiling(sizeOfCroppedView.Width);
                    viewHeight = Math.Ceiling(sizeOfCroppedView.Height);
                    renderSize = new System.Windows.Size(viewWidth, viewHeight);
                }

                //necessary steps to resize panned and zoomed view in order to save it into a jpg file
                Rect boundsA = new Rect(renderSize);//must use actual rendering size here
                // The int casts are exact because renderSize was already rounded up with
                // Math.Ceiling.
                RenderTargetBitmap rtb = new RenderTargetBitmap((int)boundsA.Width, (int)boundsA.Height, dpi, imgDPI, PixelFormats.Default);
                // Measure and Arrange at the capture size lay the image out at the origin so
                // Render draws the whole view into the bitmap.
                viewShown.Measure(renderSize);
                viewShown.Arrange(boundsA);
                rtb.Render(viewShown);

                // Offsets that center the view in bdPanZoomPane, e.g. pane width 1000 and view
                // width 800 give X = 100; a view larger than the pane gives a negative offset.
                double imageImportClippedTempX = (bdPanZoomPane.ActualWidth - viewWidth) / 2; //the desired image width
                double imageImportClippedTempY = (bdPanZoomPane.ActualHeight - viewHeight) / 2; //the desired image height

                Rect rect = new Rect(new System.Windows.Point(imageImportClippedTempX, imageImportClippedTempY), renderSize); //the desired image Width & Height
                // Re-arranging puts the image back centered in the pane after it was arranged at
                // the origin for the capture.
                viewShown.Arrange(rect);//restore to the original desired Width&Height

                //write into .jpg output file
                string jpgOutputFileName = picDialog.FileName;
                JpegBitmapEncoder jpgEncoder = new JpegBitmapEncoder();
                jpgEncoder.Frames.Add(BitmapFrame.Create(rtb));
                string errTemp = "Writing to file";
                // Any failure while encoding, writing or reloading goes to the restart handler,
                // which receives backupSavedXmlFile.
                try {
                    MemoryStream jpgVwStream = new MemoryStream();
                    jpgEncoder.Save(jpgVwStream);
                    // ToArray still works after a MemoryStream is closed, so the buffer can be
                    // read after Close.
                    jpgVwStream.Close();
                    // The encoded bytes are written at once, replacing any existing file at that
                    // path.
                    File.WriteAllBytes(jpgOutputFileName, jpgVwStream.ToArray());
                    // isViewSaved is set as soon as the file is written, before savedView is
                    // built.
                    isViewSaved = true;
                    savedView = new BitmapImage();
                    savedView.BeginInit();
                    // OnLoad decodes the whole image during EndInit, so the view does not rely on
                    // the source stream staying readable later.
                    savedView.CacheOption = BitmapCacheOption.OnLoad;//All properties can be set, and image data will be loaded as soon as Image.EndInit.
                    // A fresh stream over a copy of the JPEG bytes is used because the first
                    // stream is already closed.
                    savedView.StreamSource = new MemoryStream(jpgVwStream.ToArray());

                    savedView.EndInit();
                }
                catch (Exception exc) {
                    // The error text reuses the XML-file message template with "Writing to file"
                    // filled in, followed by the restart notice.
                    errTemp = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, errTemp) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                    Utilities.RestartEmapForXmlFileExceptions(this, errTemp, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error,
                                                                backupSavedXmlFile);
                }//end catch
                //END of writing into .jpg output file
                gbModifyViewPane.Visibility = Visibility.Hidden;
                // Re-enabling btnModifyView reverses the disabling done in ModifyView, so the view
                // can be modified again.
                btnModifyView.IsEnabled = true;
            }
        }//end of btnSaveViewInImage_Click

        private void btnModifyView_Click(object sender, RoutedEventArgs e) {
            // Only a satellite view or a loaded PDF is captured from the web browser; other map
            // types go straight to ModifyView with the current image.
            if (currentMapType == MapType.SatelliteView || isPdfLoaded) {
                //If satellite image or pdf file is loaded, then can save and modify the view 
                bmi = captureWebBrowserView();// save web browser display image to bmi 
                svWebBrowser.Visibility = Visibility.Hidden;
                // With highDPIAdjustment at 1.0 the zoom slider below runs from 1.0 to 4.0.
                highDPIAdjustment = 1.0;//for 1920*1080 and alike is 1.0 -> same as paper print
                sliderParamZoom = new SliderParam(1.0, 4.0 * highDPIAdjustment, 1.0);
                gdZoomSlider.DataContext = sliderParamZoom;
                // The browser is hidden and the captured bitmap shown in its place, so later pans
                // and zooms act on this static image.
                imageImport.Source = bmi;//use saved image view
                viewSizeChanged = false;
                // After this capture the view is always taken from bmi, not bms.
                isBmsNotBmi = false;//use "bmi" all the time no need to use "bms" after btnModifyView_Click
                txtblkZoomTitle.Visibility = Visibility.Hidden;
                gdZoomSlider.Visibility = Visibility.Hidden;
                bdPanZoomPane.Visibility = Visibility.Visible;
                imageImport.Visibility = Visibility.Visible;
                // Stretch.None shows the image at its own size, so zoom comes only from the
                // ScaleTransform and the size math in the save handler holds.
                imageImport.Stretch = Stretch.None;//display view image without changing its original size
            }//end if isSatelliteView() || isPdfLoaded
            ModifyView();
        }//end of btnModifyView_Click

        // enable modification controls for captured map image view (in real estate map geometry)
        private void ModifyView() {
            tbMapName.Focus();
            gbModifyViewPane.Visibility = Visibility.Visible;
            //next, disable button btnModifyView to keep cropping pane in-tact whilst editting the image 
            btnModifyView.IsEnabled = false;
            // Centering is disabled while the view is edited so the cropping frame and the image
            // stay lined up.
            btnCenterView.IsEnabled = false;//disable centering map view button for safety!
            isViewModified = true;
            if (!isViewSaved) {//the modified view has not been saved yet
                // The transforms are reinitialised before the canvas size is read from
                // imageImport.ActualWidth/ActualHeight.
                imageImportTransformInit();
                canvasWidth = imageImport.ActualWidth;
                canvasHeight = imageImport.ActualHeight;
                // An oversized view starts scaled by overSizedScaleUpInitValue; this writes the
                // transform directly, so sliderZoomScale_ValueChanged does not run and the
                // cropping pane size is not updated here.
                if (modifyOverSizedView) {
                    System.Windows.Media.TransformGroup trGrp = (System.Windows.Media.TransformGroup)imageImport.RenderTransform;
                    System.Windows.Media.ScaleTransform sclTransform = (System.Windows.Media.ScaleTransform)trGrp.Children[0];
                    sclTransform.ScaleX = overSizedScaleUpInitValue;
                    sclTransform.ScaleY = overSizedScaleUpInitValue;
                }
            }//end if(!isViewSaved)
        }//end of ModifyView
        #region image import helper methods
        /// <summary>
        /// Removing a handler with a new delegate works because delegates to the same method on the
        /// same target compare equal; each add needs one matching remove, or the handler runs more
        /// than once.
        /// </summary>
        private void disableImageImportPanning() {
            imageImport.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(imageImport_MouseLeftButtonDown_Panning);
            imageImport.MouseLeftButtonUp -= new System.Windows.Input.MouseButtonEventHandler(imageImport_MouseLeftButtonUp_Centering);
            imageImport.MouseMove -= new System.Windows.Input.MouseEventHandler(imageImport_MouseMove_Panning);
            imageImport.MouseRightButtonDown -= new System.Windows.Input.MouseButtonEventHandler(imageImport_MouseRightButtonDown_Centering);
        }//end of disableImageImportPanning

        private void enableImageImportPanning() {
            imageImport.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(imageImport_MouseLeftButtonDown_Panning);
            imageImport.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(imageImport_MouseLeftButtonUp_Centering);
            imageImport.MouseMove += new System.Windows.Input.MouseEventHandler(imageImport_MouseMove_Panning);
            imageImport.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(imageImport_MouseRightButtonDown_Centering);
        }//end of enableImageImportPanning

        private void disableImageImportZooming() {
            sliderZoomScale.IsEnabled = false;
            sliderZoomScale.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(sliderZoomScale_ValueChanged);
            sliderZoomScale.MouseDoubleClick -= new System.Windows.Input.MouseButtonEventHandler(sliderRestoreScalingFactor);
        }//end of disableImageImportZooming

        private void enableImageImportZooming() {
            // Handlers here are added with no check, so calling this twice without
            // disableImageImportZooming attaches them twice.
            sliderZoomScale.IsEnabled = true;//one time enough!
            //use one time assignment statement is safer than MouseUp
            sliderZoomScale.ValueChanged += new RoutedPropertyChangedEventHandler<double>(sliderZoomScale_ValueChanged);
            sliderZoomScale.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(sliderRestoreScalingFactor);
        }//end of enableImageImportZooming

        #endregion image import helper methods
        #region Set up & Modify&Update Captured Map Image View Parameters  
        /// <summary>
        /// Builds a TransformGroup with only a translate, so the canvas can be panned but not
        /// scaled, and attaches the pan handlers without detaching them first, so they are
        /// attached twice only if they already were; enableCanvasTransform detaches them first.
        /// </summary>
        private void canvasTransform() { //perform View transformation and reverse calculation later
            // Add TransformGroup
            System.Windows.Media.TransformGroup trGrp = new System.Windows.Media.TransformGroup();
            System.Windows.Media.TranslateTransform trlTransform = new System.Windows.Media.TranslateTransform();
            trGrp.Children.Add(trlTransform);
            cvLayoutPane.RenderTransform = trGrp;
            cvLayoutPane.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(cvLayoutPane_MouseLeftButtonDown);
            cvLayoutPane.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(cvLayoutPane_MouseLeftButtonUp);
            cvLayoutPane.MouseMove += new System.Windows.Input.MouseEventHandler(cvLayoutPane_MouseMove);
            cvLayoutPane.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(cvLayoutPane_MouseRightButtonDown);
        }//end of canvasTransform

        private void disableCanvasTransform() {
            cvLayoutPane.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(cvLayoutPane_MouseLeftButtonDown);
            cvLayoutPane.MouseLeftButtonUp -= new System.Windows.Input.MouseButtonEventHandler(cvLayoutPane_MouseLeftButtonUp);
            cvLayoutPane.MouseMove -= new System.Windows.Input.MouseEventHandler(cvLayoutPane_MouseMove);
            cvLayoutPane.MouseRightButtonDown -= new System.Windows.Input.MouseButtonEventHandler(cvLayoutPane_MouseRightButtonDown);
        }//end of disableCanvasTransform

        private void enableCanvasTransform() {
            // Detached first, so that two calls in a row still attach each handler once.
            disableCanvasTransform();
            cvLayoutPane.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(cvLayoutPane_MouseLeftButtonDown);
            cvLayoutPane.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(cvLayoutPane_MouseLeftButtonUp);
            cvLayoutPane.MouseMove += new System.Windows.Input.MouseEventHandler(cvLayoutPane_MouseMove);
            cvLayoutPane.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(cvLayoutPane_MouseRightButtonDown);
        }//end of enableCanvasTransform
        private void cvLayoutPane_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            bool isCanvasPanning = false;
            // An empty canvas always pans, since there is nothing to hit.
            if (cvLayoutPane.Children.Count == 0) {
                isCanvasPanning = true;
            }
            else {
                System.Windows.Point pt = e.GetPosition((UIElement)sender);//must use UIElement for GetPosition, can not use Canvas type
                hitResultsList.Clear();
                // HitTest fills hitResultsList through MyHitTestResult, so the list has to be
                // cleared first or hits from earlier clicks would add up.
                VisualTreeHelper.HitTest(cvLayoutPane, null, new HitTestResultCallback(MyHitTestResult), new PointHitTestParameters(pt));
                // More than one hit means the click landed on something on the canvas as well as
                // the canvas, so it is not treated as a pan.
                if (hitResultsList.Count > 1) { //cursor is inside the back-ground image view area, one level up top is enough
                    isCanvasPanning = false;
                }
                else {
                    isCanvasPanning = true;
                }
            }
            if (isCanvasPanning) {
                // Capture keeps MouseMove coming to the canvas while the pointer leaves it, and
                // cvLayoutPane_MouseMove only pans while capture is held.
                cvLayoutPane.CaptureMouse();
                System.Windows.Media.TransformGroup trGrp = (System.Windows.Media.TransformGroup)cvLayoutPane.RenderTransform;
                System.Windows.Media.TranslateTransform trlTransform = (System.Windows.Media.TranslateTransform)trGrp.Children.First(tr => tr is System.Windows.Media.TranslateTransform);
                // The start point is taken relative to bdPanZoomPane, which does not move with the
                // canvas translate; relative to the moving canvas the delta would feed back on
                // itself.
                start = e.GetPosition(bdPanZoomPane);
                origin = new System.Windows.Point(trlTransform.X, trlTransform.Y);
            } //end if isCanvasPanning
        }//end of cvLayoutPane_MouseLeftButtonDown

        /// <summary>
        /// Collects every visual under the point; returning Continue keeps the walk going instead
        /// of stopping at the topmost hit.
        /// </summary>
        public System.Windows.Media.HitTestResultBehavior MyHitTestResult(System.Windows.Media.HitTestResult result) {
            hitResultsList.Add(result.VisualHit);
            return System.Windows.Media.HitTestResultBehavior.Continue; //keep enumerating hit test results
        }//end of MyHitTestResult

        private void cvLayoutPane_MouseLeftButtonDown_DropCameraIcon(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            btnAddCam.Visibility = Visibility.Visible;
            btnCancelAddCam.Visibility = Visibility.Hidden;
            double AOV = this.sliderAovRange.Value;
            double Reach = this.sliderReachRange.Value;
            // Only the first click while adding places a camera; isCamIconAdded blocks any further
            // drop.
            if (isAddingCam) {
                if (!isCamIconAdded) {
                    isCamIconAdded = true;
                    gdCamIconConfig.Visibility = Visibility.Visible;
                    currentLocationClicked = e.GetPosition(cvLayoutPane); //return (x,y) relative to cvLayoutPane
                    currentCameraEntity = new CameraEntity(currentCamBasicInfo);
                    currentCameraIcon = new CameraIcon(currentLocationClicked, currentCamIconSize, true, currentCamBasicInfo.IsMicOn);
                    currentCircleSector = new CircleSector(AOV, Reach, currentLocationClicked);
                    currentCircleSector.IsHidden = currentMap.ListOfHiddenEntity.Contains(HiddenEntity.CircleSector);
                    // The number label starts at orientation 0.0; the drag handler later passes
                    // the entity's orientation.
                    currentCamereNumber = new CameraNumber(currentCamBasicInfo.Channel, currentLocationClicked, currentCameraIcon.CamIconWidth, currentCameraIcon.CamIconHeight, true, 0.0);
                    currentCameraEntity.Location = currentLocationClicked;
                    currentCameraEntity.CamIconSize = currentCamIconSize;
                    currentCameraEntity.CameraIcon = currentCameraIcon;
                    currentCameraEntity.CircleSector = currentCircleSector;
                    currentCameraEntity.CameraNumber = currentCamereNumber;
                    displayCameraEntityInCanvas(currentCameraEntity, cvLayoutPane);
                    txtblkDropCamIconReminder.Visibility = Visibility.Hidden;
                    txtblkEditCamIconReminder.Visibility = Visibility.Visible;
                    txtblkEditCamIconReminder.Text = EDITCAMICON_REMINDER;
                    txtblkEditCamIconReminder.Foreground = System.Windows.Media.Brushes.Blue;
                    // After one drop this handler is swapped for the move handler, so later clicks
                    // on the canvas drag the icon instead of dropping another.
                    cvLayoutPane.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(cvLayoutPane_MouseLeftButtonDown_DropCameraIcon);
                    cvLayoutPane.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(cvLayoutPane_MouseLeftButtonDown_MoveCameraIcon);
                }//end if(!isCamIconAdded)
            }//end if(isAddingCam)     
        }//end of cvLayoutPane_MouseLeftButtonDown_DropCameraIcon

        /// <summary>
        /// Returns the click position relative to the icon's location, e.g. icon at (100,50)
        /// clicked at (108,55) gives (8,5).
        /// </summary>
        private System.Windows.Point offsetClickOnIcon(System.Windows.Point currentLoc, System.Windows.Point clickLoc) {
            System.Windows.Point ret = new System.Windows.Point(0.0, 0.0);
            double x = 0.0, y = 0.0;
            x = clickLoc.X - currentLoc.X;
            y = clickLoc.Y - currentLoc.Y;
            ret = new System.Windows.Point(x, y);
            return ret;
        }//end of offsetClickOnIcon

        /// <summary>
        /// Subtracts the grab offset so the icon does not jump by the distance between its location
        /// and the click point.
        /// </summary>
        private System.Windows.Point updateIconNewLoc(System.Windows.Point loc, System.Windows.Point offset) {
            System.Windows.Point ret = new System.Windows.Point(0.0, 0.0);
            ret.X = loc.X - offset.X;
            ret.Y = loc.Y - offset.Y;
            return ret;
        }//end of updateIconNewLoc

        private void cvLayoutPane_MouseLeftButtonDown_MoveCameraIcon(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (currentCameraEntity != null) {
                // Only starts a drag when the icon has flagged itself clicked; the flag is cleared
                // below, so each drag needs a fresh click on the icon.
                if (currentCameraIcon.IsClicked) {
                    cvLayoutPane.CaptureMouse();
                    movingIconStart = e.GetPosition(cvLayoutPane);
                    // The grab offset is taken only once per drag; movingStarted is reset on
                    // button up.
                    if (!movingStarted) {
                        movingOffset = offsetClickOnIcon(currentCameraEntity.Location, movingIconStart); //current loc, loc after clicking screen
                        movingStarted = true;
                    }
                    // These handlers are added on every drag start and removed on button up.
                    cvLayoutPane.MouseMove += new System.Windows.Input.MouseEventHandler(cvLayoutPane_MouseMove_MoveCameraIcon);
                    cvLayoutPane.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(cvLayoutPane_MouseLeftButtonUp_MoveCameraIcon);
                    currentCameraIcon.IsClicked = false;
                }//end if(currentCameraIcon.IsClicked)
            }
        }//end of cvLayoutPane_MouseLeftButtonDown_MoveCameraIcon    

        private void cvLayoutPane_MouseMove_MoveCameraIcon(object sender, System.Windows.Input.MouseEventArgs e) {
            if (currentCameraEntity != null) {
                //must hit the icon on its first appearance before moving it. This can be done by only creating the camera icon by default
                if (!cvLayoutPane.IsMouseCaptured) return;
                // The old visuals are removed before new ones are built at the new location;
                // leaving them would draw a trail of copies.
                cvLayoutPane.Children.Remove(currentCameraIcon);
                if (!currentCircleSector.IsHidden) { //AOV
                    cvLayoutPane.Children.Remove(currentCircleSector); //no need to remove again when not showing circle sector
                }
                cvLayoutPane.Children.Remove(currentCamereNumber);
                double AOV = this.sliderAovRange.Value;
                double Reach = this.sliderReachRange.Value;
                System.Windows.Point origLoc = currentCameraEntity.Location;
                movingIconMidPoint = e.GetPosition(cvLayoutPane);
                System.Windows.Vector moveVec = movingIconMidPoint - movingIconStart;
                System.Windows.Point newLoc = new System.Windows.Point(origLoc.X + moveVec.X, origLoc.Y + moveVec.Y);
                newLoc = updateIconNewLoc(newLoc, movingOffset);
                // movingIconStart becomes the new icon location, not the mouse point, so the next
                // delta is measured from the icon.
                movingIconStart = newLoc;
                currentCamIconSize = currentCameraEntity.CamIconSize;
                currentCameraIcon = new CameraIcon(newLoc, currentCamIconSize, true, currentCameraEntity.CameraBasicInfo.IsMicOn);
                currentCircleSector = new CircleSector(AOV, Reach, newLoc);
                currentCircleSector.IsHidden = currentCameraEntity.CircleSector.IsHidden;
                currentCamereNumber = new CameraNumber(currentCamBasicInfo.Channel, newLoc, currentCameraIcon.CamIconWidth, currentCameraIcon.CamIconHeight, true, currentCameraEntity.Orientation);
                currentCameraEntity.Location = newLoc;
                currentCameraEntity.CameraIcon = currentCameraIcon;
                currentCameraEntity.CircleSector = currentCircleSector;
                currentCameraEntity.CameraNumber = currentCamereNumber;
                displayCameraEntityInCanvas(currentCameraEntity, cvLayoutPane);
            }
        }//end of cvLayoutPane_MouseMove_MoveCameraIcon

        /// <summary>
        /// The move handler is detached on release, so mouse moves stop dragging until the icon is
        /// clicked again.
        /// </summary>
        private void cvLayoutPane_MouseLeftButtonUp_MoveCameraIcon(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            cvLayoutPane.ReleaseMouseCapture();
            cvLayoutPane.MouseMove -= new System.Windows.Input.MouseEventHandler(cvLayoutPane_MouseMove_MoveCameraIcon);
            cvLayoutPane.MouseLeftButtonUp -= new System.Windows.Input.MouseButtonEventHandler(cvLayoutPane_MouseLeftButtonUp_MoveCameraIcon);
            movingStarted = false; //-> move ended
        }//end of cvLayoutPane_MouseLeftButtonUp_MoveCameraIcon
        private void cvLayoutPane_MouseLeftButtonDown_DropNetNodeIcon(object sender, MouseButtonEventArgs e) {
            btnAddNetNode.Visibility = Visibility.Visible;
            btnCancelAddNetNode.Visibility = Visibility.Hidden;
            if (isAddingNetNode) {
                if (!isNetNodeAdded) {
                    isNetNodeAdded = true;
                    gdNetNodeIconConfig.Visibility = Visibility.Visible;
                    spNetNodeConfig.Visibility = Visibility.Visible;
                    txtblkDropNetNodeIconReminder.Visibility = Visibility.Hidden;
                    txtblkEditNetNodeIconReminder.Visibility = Visibility.Visible;
                    txtblkEditNetNodeIconReminder.Text = EDITNETNODEICON_REMINDER;
                    txtblkEditNetNodeIconReminder.Foreground = System.Windows.Media.Brushes.Blue;
                    cvLayoutPane.MouseLeftButtonDown -= new MouseButtonEventHandler(cvLayoutPane_MouseLeftButtonDown_DropNetNodeIcon);
                    cvLayoutPane.MouseLeftButtonDown += new MouseButtonEventHandler(cvLayoutPane_MouseLeftButtonDown_MoveNetNodeIcon);

                    // Asks for available ids for this node type; if none come back the default id
                    // stays 0.
                    availableNetNodeIds = XmlFileHandler.GetAvailableNetNodeIDs(this.currentNetNodeType, tempEmapFile, 10, this, backupSavedXmlFile);
                    int netNodeIdDefault = 0;
                    if (availableNetNodeIds.Count > 0) {
                        netNodeIdDefault = availableNetNodeIds.ElementAt(0);
                        // TextChanged is detached while the default id is written so setting it
                        // does not run tbNetNodeID_TextChanged.
                        tbNetNodeID.TextChanged -= new TextChangedEventHandler(tbNetNodeID_TextChanged);
                        tbNetNodeID.Text = netNodeIdDefault.ToString();
                        tbNetNodeID.TextChanged += new TextChangedEventHandler(tbNetNodeID_TextChanged);
                    }
                    // A typed ID is compared with the dropped node's own ID, not one from an
                    // earlier node.
                    previousNetNodeID = netNodeIdDefault;
                    isNetNodeIDChanged = false;
                    // The config fields are cleared so values from the previous node do not carry
                    // over.
                    tbNetNodeModel.Text = "";
                    chkbxNetNodeGigabit.IsChecked = false;
                    chkbxNetNodePOECapable.IsChecked = false;
                    tbNetNodePortCount.Text = "";
                    tbNetNodeDescription.Text = "";
                    chkbxNetNodeAP.IsChecked = false;
                    tbNetNodeIP.Text = "";
                    currentLocationClicked = e.GetPosition(cvLayoutPane); //return (x,y) relative to cvLayoutPane
                    currentNetNodeEntity = new NetNodeEntity(this.currentNetNodeType);
                    currentNetNodeIcon = new NetNodeIcon(currentLocationClicked, 1.0, true, this.currentNetNodeType);
                    currentNetNodeNumber = new NetNodeNumber(netNodeIdDefault, currentLocationClicked, 1.0, true, this.currentNetNodeType);
                    currentNetNodeEntity.Location = currentLocationClicked;
                    currentNetNodeEntity.NetNodeIcon = currentNetNodeIcon;
                    currentNetNodeEntity.NetNodeNumber = currentNetNodeNumber;
                    displayNetNodeEntityInCanvas(currentNetNodeEntity, cvLayoutPane);
                }//end if(!isNetNodeAdded)
            }//end if(isAddingNetNode)       
        }//end of cvLayoutPane_MouseLeftButtonDown_DropNetNodeIcon

        private void cvLayoutPane_MouseLeftButtonDown_DropSwitchIcon(object sender, System.Windows.Input.MouseButtonEventArgs e) {
        }//end of cvLayoutPane_MouseLeftButtonDown_DropSwitchIcon

        private void cvLayoutPane_MouseLeftButtonDown_MoveNetNodeIcon(object sender, MouseButtonEventArgs e) {
            if (currentNetNodeEntity != null) {
                if (currentNetNodeIcon.IsClicked) {
                    cvLayoutPane.CaptureMouse();
                    movingIconStart = e.GetPosition(cvLayoutPane);
                    if (!movingStarted) {
                        movingOffset = offsetClickOnIcon(currentNetNodeEntity.Location, movingIconStart);
                        movingStarted = true;
                    }
                    cvLayoutPane.MouseMove += new MouseEventHandler(cvLayoutPane_MouseMove_MoveNetNodeIcon);
                    cvLayoutPane.MouseLeftButtonUp += new MouseButtonEventHandler(cvLayoutPane_MouseLeftButtonUp_MoveNetNodeIcon);
                    currentNetNodeIcon.IsClicked = false;
                }//end if(currentNetNodeIcon.IsClicked)
            }
        }//end of cvLayoutPane_MouseLeftButtonDown_MoveNetNodeIcon   

        /// <summary>
        /// Unlike the camera and net node drags, no grab offset is used here, so the switch moves
        /// by the raw mouse delta.
        /// </summary>
        private void cvLayoutPane_MouseLeftButtonDown_MoveSwitchIcon(object sender, MouseButtonEventArgs e) {
            if (currentSwitchEntity != null) {
                if (currentSwitchIcon.IsClicked) {
                    cvLayoutPane.CaptureMouse();
                    movingIconStart = e.GetPosition(cvLayoutPane);//get current mouse clicking pos relative to layoutpane
                    cvLayoutPane.MouseMove += new MouseEventHandler(cvLayoutPane_MouseMove_MoveSwitchIcon);
                    cvLayoutPane.MouseLeftButtonUp += new MouseButtonEventHandler(cvLayoutPane_MouseLeftButtonUp_MoveSwitchIcon);
                    currentSwitchIcon.IsClicked = false;
                }//end if
            }
        }//end of cvLayoutPane_MouseLeftButtonDown_MoveSwitchIcon
        private void cvLayoutPane_MouseMove_MoveNetNodeIcon(object sender, MouseEventArgs e) {
            if (currentNetNodeEntity != null) {
                //must hit the icon on its first appearance before moving it. This can be done by only creating the camera icon by default
                if (!cvLayoutPane.IsMouseCaptured) return;
                cvLayoutPane.Children.Remove(currentNetNodeEntity.NetNodeIcon);
                cvLayoutPane.Children.Remove(currentNetNodeEntity.NetNodeNumber);
                System.Windows.Point origLoc = currentNetNodeEntity.Location;
                movingIconMidPoint = e.GetPosition(cvLayoutPane);
                System.Windows.Vector moveVec = movingIconMidPoint - movingIconStart;
                System.Windows.Point newLoc = new System.Windows.Point(origLoc.X + moveVec.X, origLoc.Y + moveVec.Y);
                newLoc = updateIconNewLoc(newLoc, movingOffset);
                movingIconStart = newLoc;
                currentNetNodeIcon = new NetNodeIcon(newLoc, currentNetNodeEntity.NetNodeIcon.ScaleFactor, true, currentNetNodeEntity.NetNodeType);
                currentNetNodeNumber = new NetNodeNumber(currentNetNodeEntity.NetNodeNumber.NetNodeID, newLoc, currentNetNodeEntity.NetNodeIcon.ScaleFactor, true, currentNetNodeEntity.NetNodeType);
                currentNetNodeEntity.Location = newLoc;
                currentNetNodeEntity.NetNodeIcon = currentNetNodeIcon;
                currentNetNodeEntity.NetNodeNumber = currentNetNodeNumber;
                displayNetNodeEntityInCanvas(currentNetNodeEntity, cvLayoutPane);
            }
        }//end of cvLayoutPane_MouseMove_MoveNetNodeIcon   

        private void cvLayoutPane_MouseMove_MoveSwitchIcon(object sender, MouseEventArgs e) {
            if (currentSwitchEntity != null) {
                //must hit the icon on its first appearance before moving it. This can be done by only creating the camera icon by default
                if (!cvLayoutPane.IsMouseCaptured) return;
                cvLayoutPane.Children.Remove(currentSwitchEntity.SwitchIcon);
                cvLayoutPane.Children.Remove(currentSwitchEntity.SwitchNumber);
                System.Windows.Point origLoc = currentSwitchEntity.Location;
                movingIconMidPoint = e.GetPosition(cvLayoutPane);
                System.Windows.Vector moveVec = movingIconMidPoint - movingIconStart;
                System.Windows.Point newLoc = new System.Windows.Point(origLoc.X + moveVec.X, origLoc.Y + moveVec.Y);
                // The next delta is measured from this mouse point, so the grab point stays under
                // the cursor.
                movingIconStart = movingIconMidPoint;
                currentSwitchIcon = new SwitchIcon(newLoc, 1.0, true);
                // The switch id is read from the previous currentSwitchNumber before that field is
                // replaced.
                currentSwitchNumber = new SwitchNumber(currentSwitchNumber.SwitchID, newLoc, 1.0, true);
                currentSwitchEntity.Location = newLoc;
                currentSwitchEntity.SwitchIcon = currentSwitchIcon;
                currentSwitchEntity.SwitchNumber = currentSwitchNumber;
                displaySwitchEntityInCanvas(currentSwitchEntity, cvLayoutPane);
            }
        }//end of cvLayoutPane_MouseMove_MoveSwitchIcon   

        private void cvLayoutPane_MouseLeftButtonUp_MoveNetNodeIcon(object sender, MouseButtonEventArgs e) {
            cvLayoutPane.ReleaseMouseCapture();
            cvLayoutPane.MouseMove -= new MouseEventHandler(cvLayoutPane_MouseMove_MoveNetNodeIcon);
            cvLayoutPane.MouseLeftButtonUp -= new MouseButtonEventHandler(cvLayoutPane_MouseLeftButtonUp_MoveNetNodeIcon);
            movingStarted = false; //-> move ended
        }//end of cvLayoutPane_MouseLeftButtonUp_MoveNetNodeIcon

        /// <summary>
        /// movingStarted is not reset here, unlike the camera and net node release handlers.
        /// </summary>
        private void cvLayoutPane_MouseLeftButtonUp_MoveSwitchIcon(object sender, MouseButtonEventArgs e) {
            cvLayoutPane.ReleaseMouseCapture();
            cvLayoutPane.MouseMove -= new MouseEventHandler(cvLayoutPane_MouseMove_MoveSwitchIcon);
            cvLayoutPane.MouseLeftButtonUp -= new MouseButtonEventHandler(cvLayoutPane_MouseLeftButtonUp_MoveSwitchIcon);
        }//end of cvLayoutPane_MouseLeftButtonUp_MoveSwitchIcon

        private void cvLayoutPane_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            cvLayoutPane.ReleaseMouseCapture();
        }//end of cvLayoutPane_MouseLeftButtonUp

        private void cvLayoutPane_MouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
            if (!cvLayoutPane.IsMouseCaptured) return;
            System.Windows.Media.TransformGroup trGrp = (System.Windows.Media.TransformGroup)cvLayoutPane.RenderTransform;
            System.Windows.Media.TranslateTransform trlTransform = (System.Windows.Media.TranslateTransform)trGrp.Children.First(tr => tr is System.Windows.Media.TranslateTransform);
            // The pan is the mouse delta since button down, measured in bdPanZoomPane, added to
            // the translate saved at that time; e.g. origin (10,0) and a 30-unit drag right gives
            // X = 40.
            System.Windows.Vector v = start - e.GetPosition(bdPanZoomPane);//for map image view pan
            trlTransform.X = origin.X - v.X;
            trlTransform.Y = origin.Y - v.Y;
            // Any pan marks the map off center and enables the center button.
            btnCenterMap.IsEnabled = true;//map-point action buttons still disabled
            mapOffCenter = true;
        }//end of cvLayoutPane_MouseMove

        /// <summary>
        /// Right click undoes any pan by zeroing the translate and marks the map centered again.
        /// </summary>
        private void cvLayoutPane_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            System.Windows.Media.TransformGroup trGrp = (System.Windows.Media.TransformGroup)cvLayoutPane.RenderTransform;
            System.Windows.Media.TranslateTransform trlTransform = (System.Windows.Media.TranslateTransform)trGrp.Children.First(tr => tr is System.Windows.Media.TranslateTransform);
            trlTransform.X = 0;
            trlTransform.Y = 0;
            btnCenterMap.IsEnabled = false; //control acess to map point action buttons
            mapOffCenter = false;
        }//end of cvLayoutPane_MouseRightButtonDown
        #endregion Set up & Modify&Update Captured Map Image View Parameters 

        private void sliderZoomScale_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            System.Windows.Media.TransformGroup trGrp = (System.Windows.Media.TransformGroup)imageImport.RenderTransform;
            System.Windows.Media.ScaleTransform sclTransform = (System.Windows.Media.ScaleTransform)trGrp.Children[0];
            // The slider value is applied to both axes, so zoom always keeps the aspect ratio.
            isScaleApplied = true;
            double scaleFactor = e.NewValue;
            sclTransform.ScaleX = scaleFactor;
            sclTransform.ScaleY = scaleFactor;
            scaleFactorInEffect = scaleFactor;//capture adjusted scale factor value
            // Outside a modified view canvasWidth and canvasHeight keep their last values and the
            // cropping pane is resized to them unchanged.
            if (isViewModified) {
                // ActualWidth is the unscaled layout size, so multiplying by the scale gives the
                // size on screen, e.g. 600 at scale 2 gives 1200.
                canvasWidth = imageImport.ActualWidth * sclTransform.ScaleX;
                canvasHeight = imageImport.ActualHeight * sclTransform.ScaleY;
            }
            cvCroppingPane.Width = canvasWidth;
            cvCroppingPane.Height = canvasHeight;
        }//end of sliderZoomScale_ValueChanged

        /// <summary>
        /// Double-clicking the slider resets it to 1, and ValueChanged then restores the unscaled
        /// view.
        /// </summary>
        private void sliderRestoreScalingFactor(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            ((Slider)sender).Value = 1;
        }//end of sliderRestoreScalingFactor
        // ****************************************END saving and modifying image view methods***************************************************
    }//end of partial class MainWindow
}//end of namespace
