/*
 * Handles the imported image's wheel zoom and drag pan, cropping a region of it, and editing a
 * camera's name, model and IP. Zoom and pan act on the image's TransformGroup, which holds a
 * ScaleTransform at index 0 and a TranslateTransform. Cropping follows a fixed order:
 * btnEnableCrop_Click paints cvCroppingPane with the bitmap and hides the image, a mouse drag sets
 * croppingFrameRect, mouse-up shades everything outside it, and btnConfirmCrop_Click maps the
 * frame to bitmap pixels and shows the result, which can then be rotated, finished, cancelled or
 * reset. isScaleApplied, scaleFactorInEffect, canvasWidth and canvasHeight carry the zoom state
 * from the wheel handler into the crop handlers.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Xps;

namespace EMapCamCoverage
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // every scaling in UI introduces some imprecision, and errors are compounded exponentially over large number of operations 
        // therefore, a scaling factor that remains consistent is applied at various increments and decrements of values pertaining to 
        // scaling arithmetic 
        #region zooming robust alternative
        // imageImport_MouseWheel_Zooming(object, mousewheel) ---> for zooming
        private void imageImport_MouseWheel_Zooming(object sender, MouseWheelEventArgs e)
        {
            // The casts require RenderTransform to be a TransformGroup whose first child is the
            // ScaleTransform; any other layout throws an InvalidCastException here.
            TransformGroup tg = (TransformGroup)imageImport.RenderTransform;
            ScaleTransform st = (ScaleTransform)tg.Children[0];
            // Set on every wheel event, even one whose step is refused. The crop handlers then
            // read the pane size from canvasWidth/canvasHeight and divide frame coordinates by
            // scaleFactorInEffect.
            isScaleApplied = true;

            // Two zoom modes: normal steps of 0.1 within a fixed range, and an oversized view with
            // steps of 0.5 capped at overSizedScaleUpInitValue.
            if (!modifyOverSizedView)
            {
                // Only the sign of Delta is used, so each wheel notch changes the scale by one
                // step, whatever its size.
                double offset = (e.Delta > 0) ? 0.1 : -0.1;
                double tgtVal = st.ScaleX + offset;
                // The range is open at both ends and padded by 0.1, so the drift from repeated
                // ±0.1 additions cannot block reaching roughly 1 or 4×highDPIAdjustment. Example:
                // with highDPIAdjustment 1 and ScaleX 3.9, a target of 4.0 is accepted, while 4.1
                // is refused. A refused step leaves the scale unchanged.
                if (tgtVal < (4d * highDPIAdjustment) + 0.1 && tgtVal > 0.9) // 1 is considered to permit scaleTransform barely
                {
                    st.ScaleX = st.ScaleX + offset;
                    st.ScaleY = st.ScaleY + offset;
                }
                // Both axes get the same offset, so they normally match. Taking the smaller one
                // gives a single factor, which btnConfirmCrop_Click divides by to get back to
                // unscaled coordinates.
                scaleFactorInEffect = (st.ScaleX > st.ScaleY) ? st.ScaleY : st.ScaleX;
                sliderZoomScale.Value = (st.ScaleX > st.ScaleY) ? st.ScaleY : st.ScaleX;
            }
            else // imgImport.Width >= panzoompane width/height
            {
                // In the oversized view the scale lies between 1 and overSizedScaleUpInitValue. A
                // step that would cross either bound clamps to that bound.
                double offset = (e.Delta < 0) ? -0.5 : 0.5;
                double tgtVal = st.ScaleX + offset;
                // Example with a cap of 3: ScaleX 2.5 plus 0.5 gives 3.0, which reaches the cap
                // and clamps to 3; ScaleX 1.5 minus 0.5 gives 1.0, which snaps to 1.
                if (tgtVal > 1d && tgtVal < overSizedScaleUpInitValue)
                {
                    st.ScaleX = st.ScaleX + offset;
                    st.ScaleY = st.ScaleY + offset;
                }
                else if (tgtVal >= overSizedScaleUpInitValue)
                {
                    st.ScaleX = overSizedScaleUpInitValue;
                    st.ScaleY = overSizedScaleUpInitValue;
                }
                else if (tgtVal <= 1)
                {                    
                    st.ScaleX = 1;
                    st.ScaleY = 1;
                    // Falling to 1 or below snaps back to the uniform fit, so the image fills the
                    // pane again.
                    imageImport.Stretch = Stretch.Uniform;                
                }                
            }

            // set currently scaled values - canvasWidth and canvasHeight - to assign to relevant canvas instances
            canvasWidth = imageImport.ActualWidth * st.ScaleX;
            canvasHeight = imageImport.ActualHeight * st.ScaleY;

            // ActualWidth is the layout size, which a RenderTransform does not change, so the
            // product is the on-screen size. The cropping pane is sized to it, so frame
            // coordinates are in zoomed display units.
            cvCroppingPane.Width = canvasWidth;
            cvCroppingPane.Height = canvasHeight;
        }
        #endregion
        //---------------------------------------------------

        #region panning robust alternative        
        #region imageImport MouseDown, MouseMove and MouseUp
        // imageImport_MouseLeftButtonDown_Panning
        // imageImport_MouseMove_Panning
        private void imageImport_MouseLeftButtonDown_Panning(object sender, MouseButtonEventArgs e)
        {
            // Capture keeps move events coming when the pointer leaves the image during a drag.
            // MouseMove ignores moves without capture, so capture is what marks a drag as active.
            imageImport.CaptureMouse();
            // Looked up by type rather than by index, unlike the ScaleTransform in the zoom
            // handler.
            TranslateTransform tt = (TranslateTransform)((TransformGroup)imageImport.RenderTransform)
                .Children.First(tr => tr is TranslateTransform);
            // Measured against the fixed bdPanZoomPane rather than the image, because the image
            // itself moves while it is dragged.
            start = e.GetPosition(bdPanZoomPane);
            // The translation at drag start is kept so each move sets an absolute offset from it
            // instead of adding up small deltas.
            origin = new Point(tt.X, tt.Y);
        }

        private void imageImport_MouseMove_Panning(object sender, MouseEventArgs e)
        {
            if (!imageImport.IsMouseCaptured) return;
            TranslateTransform tt = (TranslateTransform)((TransformGroup)imageImport.RenderTransform)
                .Children.First(tr => tr is TranslateTransform);
            // Example: start (100,100) and pointer now at (130,90) give v = (-30,10), so tt.X =
            // origin.X + 30 and tt.Y = origin.Y − 10, and the image follows the pointer.
            Vector v = start - e.GetPosition(bdPanZoomPane);
            tt.X = origin.X - v.X;
            tt.Y = origin.Y - v.Y;

            // Any panning move marks the view as off centre; the centring handlers clear the flag
            // and disable the button again.
            btnCenterView.IsEnabled = true;
            viewOffCenter = true;
        }
        #endregion

        //---------------------------------------------------
        // imageImport_MouseLeftButtonUp_Centering
        // imageImport_MouseRightButtonDown_Centering
        #region imageImport Left and Right MouseButton Up and Down
        private void imageImport_MouseLeftButtonUp_Centering(object sender, MouseButtonEventArgs e)
        {
            // Ending capture ends the drag, because MouseMove returns early without it; this
            // handler does no centring.
            imageImport.ReleaseMouseCapture();
        }

        /// <summary>
        /// A right click resets the pan to 0,0, as btnCenterView_Click does; the zoom scale is left
        /// unchanged.
        /// </summary>
        private void imageImport_MouseRightButtonDown_Centering(object sender, MouseButtonEventArgs e)
        {
            TranslateTransform tt = (TranslateTransform)((TransformGroup)imageImport.RenderTransform)
                .Children.First(tr => tr is TranslateTransform);
            tt.X = 0;
            tt.Y = 0;

            btnCenterView.IsEnabled = false;
            viewOffCenter = false;
        }
        #endregion        
        
        private void btnCenterMap_Click(object sender, RoutedEventArgs e)
        {
            // Acts on cvLayoutPane's transform, not on the imported image, and clears the map's
            // own off-centre flag.
            TranslateTransform tt = (TranslateTransform)((TransformGroup)cvLayoutPane.RenderTransform)
                .Children.First(tr => tr is TranslateTransform);
            tt.X = 0;
            tt.Y = 0;
            btnCenterMap.IsEnabled = false;
            mapOffCenter = false;
        }

        private void btnCenterView_Click(object sender, RoutedEventArgs e)
        {
            TranslateTransform tt = (TranslateTransform)((TransformGroup)imageImport.RenderTransform)
                .Children.First(tr => tr is TranslateTransform);
            tt.X = 0;
            tt.Y = 0;
            btnCenterView.IsEnabled = false;
            viewOffCenter = false;
        }
        #endregion

        #region cropping methods - croppingPane_MouseMove, MouseLeftDown, Up, createShadedArea, btnEnableCrop_Click
        /// <summary>
        /// Builds the crop frame from the drag start and the current point, in any of four drag
        /// directions. The top-left corner is normalised and the frame is clamped to the pane's
        /// bounds.
        /// </summary>
        private void croppingPane_MouseMove(object sender, MouseEventArgs e)
        {
            // Only runs during a drag, because the handler is attached on mouse-down and the pane
            // holds capture until mouse-up.
            if (!cvCroppingPane.IsMouseCaptured) return;
            
            endPointCropping = e.GetPosition(cvCroppingPane);
            // The signs of the raw width and height give the drag direction. A zero value matches
            // no branch below, so the raw values go straight to the size check.
            double cropWidth = endPointCropping.X - startingPointCropping.X;
            double cropHeight = endPointCropping.Y - startingPointCropping.Y;

            Point cropPoint = startingPointCropping;

            // Dragging down-right: the start point is the top-left corner, and only the right and
            // bottom edges can be overrun. Example: pane width 500, start X 400, pointer at 560
            // gives a width of 100.
            if (cropWidth > 0 && cropHeight > 0)
            {
                if (endPointCropping.X > cvCroppingPane.ActualWidth)
                {
                    cropWidth = cvCroppingPane.ActualWidth - startingPointCropping.X;
                }
                if (endPointCropping.Y > cvCroppingPane.ActualHeight)
                {
                    cropHeight = cvCroppingPane.ActualHeight - startingPointCropping.Y;
                }
            }
            else if (cropWidth > 0 && cropHeight < 0)
            {
                // Dragging up-right: the top edge moves to the pointer. Example: start Y 50 and
                // pointer Y −20 give a height of 70, which is more than 50, so the height becomes
                // 50 and the top becomes 0.
                cropHeight = Math.Abs(cropHeight);
                cropPoint = new Point(startingPointCropping.X, endPointCropping.Y);

                if (cropHeight > startingPointCropping.Y)
                {
                    cropHeight = startingPointCropping.Y;
                    cropPoint.Y = 0;
                }
                if (cropWidth > (cvCroppingPane.ActualWidth - startingPointCropping.X))
                {
                    cropWidth = cvCroppingPane.ActualWidth - startingPointCropping.X;
                }
            }
            else if (cropWidth < 0 && cropHeight > 0)
            {
                // Dragging down-left mirrors the up-right case on the horizontal axis. The left
                // edge moves to the pointer and is clamped at 0.
                cropWidth = Math.Abs(cropWidth);
                cropPoint = new Point(endPointCropping.X, startingPointCropping.Y);

                if (cropWidth > startingPointCropping.X)
                {
                    cropWidth = startingPointCropping.X;
                    cropPoint.X = 0;
                }
                if (cropHeight > cvCroppingPane.ActualHeight - startingPointCropping.Y)
                {
                    cropHeight = cvCroppingPane.ActualHeight - startingPointCropping.Y;
                }
            }
            else if (cropWidth < 0 && cropHeight < 0)
            {
                // Dragging up-left: the pointer is the top-left corner. Each dimension is limited
                // to the start coordinate, with the corner clamped to 0 on that axis.
                cropWidth = Math.Abs(cropWidth);
                cropHeight = Math.Abs(cropHeight);

                cropPoint = endPointCropping;

                if (cropWidth > startingPointCropping.X)
                {
                    cropWidth = startingPointCropping.X;
                    cropPoint.X = 0;
                }
                if (cropHeight > startingPointCropping.Y)
                {
                    cropHeight = startingPointCropping.Y;
                    cropPoint.Y = 0;
                }
            }
            // A frame not larger than the minimum in both dimensions is ignored. The previous
            // rectangle and croppingFrameRect then stay as they were.
            if (cropWidth > MINIMUM_DIM_CROPPING_FRAME &&
                    cropHeight > MINIMUM_DIM_CROPPING_FRAME)
            {
                Rectangle cropRectangle = new Rectangle
                {
                    Stroke = System.Windows.Media.Brushes.Red,
                    StrokeThickness = 2,
                    Fill = System.Windows.Media.Brushes.Transparent,
                    StrokeDashArray = new DoubleCollection { 2 },
                    StrokeDashCap = PenLineCap.Flat,
                    Width = cropWidth,
                    Height = cropHeight
                };
                cropRectangle.SetValue(Canvas.TopProperty, (double)cropPoint.Y);
                cropRectangle.SetValue(Canvas.LeftProperty, (double)cropPoint.X);

                // Only one frame is on the canvas at a time: a new Rectangle is made on each move,
                // and the old one is removed first.
                if (currentCroppingRect != null)
                {
                    cvCroppingPane.Children.Remove(currentCroppingRect);
                    currentCroppingRect = null;
                }
                currentCroppingRect = cropRectangle;

                // The shade is built only on mouse-up. Removing it as soon as a valid frame
                // appears keeps an old shade from covering a new frame, and lets the coming
                // mouse-up build a new one.
                if (currentCroppingShadedPath != null)
                {
                    cvCroppingPane.Children.Remove(currentCroppingShadedPath);
                    currentCroppingShadedPath = null;
                }

                cvCroppingPane.Children.Add(cropRectangle);

                // The shared result, in canvas display units, read by createShadedArea and
                // btnConfirmCrop_Click.
                croppingFrameRect = new Rect(cropPoint, new Size(cropWidth, cropHeight));
            }
        }

        private void croppingPane_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startingPointCropping = e.GetPosition(cvCroppingPane);
            cvCroppingPane.CaptureMouse();

            // Move and up handlers are attached per press and detached on mouse-up, so a single
            // drag never has them attached twice.
            cvCroppingPane.MouseMove += croppingPane_MouseMove;
            cvCroppingPane.MouseLeftButtonUp += croppingPane_MouseLeftButtonUp;
        }

        private void croppingPane_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Detached first, so no move after the release can change the frame.
            cvCroppingPane.MouseLeftButtonUp -= croppingPane_MouseLeftButtonUp;
            cvCroppingPane.MouseMove -= croppingPane_MouseMove;                        
            // A shade is made only when none exists and a frame has a size. A click without a
            // large enough drag leaves any earlier frame and shade as they are. After
            // btnEnableCrop_Click or a reset zeroes the size, such a click shades nothing.
            if (currentCroppingShadedPath == null && croppingFrameRect.Size != new Size(0, 0))
            {                
                createShadedArea(true);
                btnConfirmCrop.IsEnabled = true;
            }
            
            cvCroppingPane.ReleaseMouseCapture();
        }
        
        /// <summary>
        /// The shade is the whole pane minus the frame, combined with GeometryCombineMode.Exclude,
        /// and filled grey at 0.7 opacity. The path is stored even when not added, so a stored path
        /// still blocks a new shade on mouse-up until it is removed.
        /// </summary>
        private void createShadedArea(bool keepingShadeArea)
        {
            var croppingFrameRectangleGeometry = new RectangleGeometry(croppingFrameRect);
            var cropPaneRectangleGeometry = new RectangleGeometry(new Rect(new Point(0, 0),
                                        new Size(cvCroppingPane.ActualWidth, cvCroppingPane.ActualHeight)));

            var exclusionGroup = new CombinedGeometry(GeometryCombineMode.Exclude, cropPaneRectangleGeometry, croppingFrameRectangleGeometry);
            var exclusionPath = new System.Windows.Shapes.Path();
            exclusionPath.Fill = System.Windows.Media.Brushes.LightGray;
            exclusionPath.Opacity = 0.7;
            exclusionPath.Data = exclusionGroup;
            currentCroppingShadedPath = exclusionPath;
            if (keepingShadeArea)
            {
                cvCroppingPane.Children.Add(currentCroppingShadedPath);
            }
        }

        /// <summary>
        /// Switches from pan/zoom to cropping. The image's handlers are turned off, the bitmap is
        /// painted onto cvCroppingPane, and the pane is sized and shifted to sit where the image is
        /// shown.
        /// </summary>
        private void btnEnableCrop_Click(object sender, RoutedEventArgs e)
        {
            croppingDone = false;
            // A new crop starts with no frame, as after a reset, so a frame of an earlier crop is
            // not shaded again.
            croppingFrameRect.Size = new Size(0, 0);
            btnCropView.Visibility = Visibility.Collapsed;
            btnCenterView.IsEnabled = false;
            btnCaptureView.IsEnabled = false;
            btnDeleteView.IsEnabled = false;

            spCropPane.Visibility = Visibility.Visible;

            disableImageImportPanning();
            disableImageImportZooming();

            // This empty brush is replaced in every branch below.
            ImageBrush ibToUse = new ImageBrush();

            // Without any wheel zoom, the pane takes the bitmap's Width/Height in
            // device-independent units. In the oversized view with bms, canvasWidth/canvasHeight
            // keep their earlier values. After zooming, they keep the scaled size set by the wheel
            // handler.
            if (!isScaleApplied)
            {
                if (!isBmsNotBmi)
                {
                    ibToUse = new ImageBrush(bmi);
                    canvasWidth = bmi.Width;
                    canvasHeight = bmi.Height;
                }
                else
                {
                    ibToUse = new ImageBrush(bms);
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
                    ibToUse = new ImageBrush(bmi);
                }
                else
                {
                    ibToUse = new ImageBrush(bms);
                }
            }

            // Clears any rotation left on the cropped image from an earlier crop.
            imageCropped.RenderTransform = null;
            cvCroppingPane.Background = ibToUse;            

            imageImport.Visibility = Visibility.Hidden;
            cvCroppingPane.Visibility = Visibility.Visible;            

            cvCroppingPane.Width = canvasWidth;
            cvCroppingPane.Height = canvasHeight;
            cvCroppingPane.MouseLeftButtonDown += croppingPane_MouseLeftButtonDown;

            // Half the amount by which the pane is larger than the host. Example: host width 800
            // and canvas 1000 give xpos −100, so x = tt.X − 100. A pane that fits gives a positive
            // value, which is not added.
            double xpos = (bdPanZoomPane.ActualWidth - canvasWidth) / 2;
            double ypos = (bdPanZoomPane.ActualHeight - canvasHeight) / 2;


            TranslateTransform tt = (TranslateTransform)((TransformGroup)imageImport.RenderTransform)
                .Children.First(tr => tr is TranslateTransform);
            double x = tt.X;
            if (xpos < 0)
            {
                x += xpos;
            }
            double y = tt.Y;
            if (ypos < 0)
            {
                y += ypos;
            }

            // The pane gets only a translation, not a scale, because its width and height are
            // already the zoomed size.
            TransformGroup transfGrp = new TransformGroup();
            TranslateTransform translateTrans = new TranslateTransform();
            translateTrans.X = x;
            translateTrans.Y = y;
            transfGrp.Children.Add(translateTrans);
            cvCroppingPane.RenderTransform = transfGrp;            
        }
        #endregion

        #region instances and methods of cropping - btnConfirmCrop_Click and rotations for croppedImage
        /// <summary>
        /// Converts croppingFrameRect from canvas units to pixels of bmi or bms, crops the bitmap,
        /// shows the result unrotated, and removes the frame and shade from the pane.
        /// </summary>
        private void btnConfirmCrop_Click(object sender, RoutedEventArgs e)
        {
            // be careful to reset rotation to 0 when cropping is canceled
            btnConfirmCrop.IsEnabled = false;
            btnDoneCrop.Visibility = Visibility.Visible;
            spRotateCropped.Visibility = Visibility.Visible;

            // Every new crop starts at 0°, with the angle label and Cancel Rotation button
            // matching.
            croppedRotationAngle = 0;
            rotateCroppedView(croppedRotationAngle);
            btnCancelRotation.IsEnabled = false;

            CroppedBitmap cb = null;
            // The (int) casts truncate toward zero, so the pixel rectangle is never larger than
            // the frame. This unmodified rectangle is used only for bmi that is unzoomed and needs
            // no DPI adjustment.
            Int32Rect cropRect = new Int32Rect(((int)croppingFrameRect.X), ((int)croppingFrameRect.Y),
                    ((int)croppingFrameRect.Width), ((int)croppingFrameRect.Height));
            
            // For bmi the DPI ratio applies only when fpPixelDimMatters or lowerThanSystemDpi is
            // set. For bms, bmsSystemDpiRatio is always applied.
            if (!isBmsNotBmi)
            {
                // adjust to the resized dimensions of image
                Int32Rect modifiedCroppingRect;
                // Frame coordinates are in the canvas's display units. For a high- or low-DPI
                // image they are scaled by the DPI ratio to get pixels and, if zoom is on, divided
                // by the zoom factor. Example: x 200, ratio 1.5, zoom 2 gives 200 × 1.5 / 2 = 150 px.
                if (!isScaleApplied)
                {
                    if (fpPixelDimMatters || lowerThanSystemDpi)
                    {
                        modifiedCroppingRect = new Int32Rect((int)(croppingFrameRect.X * bmiSystemDpiRatio), 
                            (int)(croppingFrameRect.Y * bmiSystemDpiRatio),
                            (int)(croppingFrameRect.Width * bmiSystemDpiRatio), 
                            (int)(croppingFrameRect.Height * bmiSystemDpiRatio));
                        cb = new CroppedBitmap(bmi, modifiedCroppingRect);
                    }
                    else
                    {                    
                        cb = new CroppedBitmap(bmi, cropRect);
                    }
                }
                else
                {
                    if (fpPixelDimMatters || lowerThanSystemDpi)
                    {
                        modifiedCroppingRect = new Int32Rect((int)((croppingFrameRect.X * bmiSystemDpiRatio) / scaleFactorInEffect),
                            (int)((croppingFrameRect.Y * bmiSystemDpiRatio) / scaleFactorInEffect),
                            (int)((croppingFrameRect.Width * bmiSystemDpiRatio) / scaleFactorInEffect),
                            (int)((croppingFrameRect.Height * bmiSystemDpiRatio) / scaleFactorInEffect));
                        cb = new CroppedBitmap(bmi, modifiedCroppingRect);
                    }
                    else
                    {
                        // Zoom only, without a DPI ratio. Example: frame x 300 at zoom 1.5 gives
                        // 300 / 1.5 = 200 px.
                        modifiedCroppingRect = new Int32Rect((int)(croppingFrameRect.X / scaleFactorInEffect),
                            (int)(croppingFrameRect.Y / scaleFactorInEffect),
                            (int)(croppingFrameRect.Width / scaleFactorInEffect),
                            (int)(croppingFrameRect.Height / scaleFactorInEffect));
                        cb = new CroppedBitmap(bmi, modifiedCroppingRect);
                    }
                }                                            
            }
            else
            {
                if (!isScaleApplied)
                {
                    Int32Rect cropRectForBmS = new Int32Rect((int)(croppingFrameRect.X * bmsSystemDpiRatio),
                            (int)(croppingFrameRect.Y * bmsSystemDpiRatio),
                            (int)(croppingFrameRect.Width * bmsSystemDpiRatio),
                            (int)(croppingFrameRect.Height * bmsSystemDpiRatio));
                    cb = new CroppedBitmap(bms, cropRectForBmS);
                }
                else
                {
                    // Same mapping as the bmi DPI case but with bmsSystemDpiRatio. Example: x 120,
                    // ratio 1.25, zoom 2 gives 120 × 1.25 / 2 = 75 px.
                    Int32Rect cropRectForBmS = new Int32Rect((int)(croppingFrameRect.X * bmsSystemDpiRatio / scaleFactorInEffect),
                        (int)(croppingFrameRect.Y * bmsSystemDpiRatio / scaleFactorInEffect),
                        (int)(croppingFrameRect.Width * bmsSystemDpiRatio / scaleFactorInEffect),
                        (int)(croppingFrameRect.Height * bmsSystemDpiRatio / scaleFactorInEffect));
                    cb = new CroppedBitmap(bms, cropRectForBmS);
                }                
            }

            imageCropped.Source = cb;
            // Besides the Image source, a brush and the crop's size in device-independent units
            // are kept for later use of the cropped view.
            croppedViewImageBrush = new ImageBrush(cb);

            // for initial zooming of the endproduct              
            sizeOfCroppedView = new Size(cb.Width, cb.Height);

            imageCropped.Visibility = Visibility.Visible;
            // With Stretch.None the crop is shown at its own size rather than fitted.
            imageCropped.Stretch = Stretch.None;

            // The pane is hidden but keeps its background and transform. croppingFrameRect keeps
            // its value until a reset or a new crop zeroes it.
            cvCroppingPane.Visibility = Visibility.Collapsed;

            // erase rectangle and shaded area
            if (currentCroppingShadedPath != null)
            {
                cvCroppingPane.Children.Remove(currentCroppingShadedPath);
                currentCroppingShadedPath = null;
            }
            if (currentCroppingRect != null)
            {
                cvCroppingPane.Children.Remove(currentCroppingRect);
                currentCroppingRect = null;
            }
        }

        private void btnRotateCroppedNegative_Click(object sender, RoutedEventArgs e)
        {
            // The angle stays within −270..270 in steps of 90. A click at the limit does nothing,
            // and the button state is still refreshed.
            if (croppedRotationAngle > -270)
            {
                croppedRotationAngle -= 90;
                rotateCroppedView(croppedRotationAngle);
            }
            if (croppedRotationAngle == 0)
            {
                btnCancelRotation.IsEnabled = false;
            }
            else
            {
                btnCancelRotation.IsEnabled = true;
            }
        }

        private void btnRotateCroppedPositive_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of the negative rotation: at 270 a further positive click is ignored.
            if (croppedRotationAngle < 270)
            {
                croppedRotationAngle += 90;
                rotateCroppedView(croppedRotationAngle);
            }
            if (croppedRotationAngle == 0)
            {
                btnCancelRotation.IsEnabled = false;
            }
            else
            {
                btnCancelRotation.IsEnabled = true;
            }
        }

        private void btnCancelRotation_Click(object sender, RoutedEventArgs e)
        {
            // Resets both the shown rotation and the stored angle, which the rotate buttons step
            // from.
            rotateCroppedView(0);
            croppedRotationAngle = 0;
            btnCancelRotation.IsEnabled = false;
        }

        private void rotateCroppedView(double rotationAngle)
        {
            // A RotateTransform with no centre turns the image about its top-left corner; the
            // label shows the angle as whole degrees.
            RotateTransform rt = new RotateTransform(rotationAngle);          
            imageCropped.RenderTransform = rt;
            txtblkRotationAngle.Text = Convert.ToInt32(rotationAngle).ToString() + "°";
        }

        private void btnDoneCrop_Click(object sender, RoutedEventArgs e)
        {
            // Detaching the mouse-down handler stops new frames from being drawn on the pane; a
            // reset attaches it again.
            cancelCroppingListener();
            croppingDone = true;
            btnResetCrop.Visibility = Visibility.Visible;

            // reactivating View buttons
            btnCaptureView.IsEnabled = true;
            btnDeleteView.IsEnabled = true;

            spCropPane.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region cancel cropping, enable and cancel cropping listener, and reset cropping - btnCancelCrop_Click and helper methods, btnResetCrop_Click
        /// <summary>
        /// Leaves crop mode without keeping a result. The cropped view and its rotation are
        /// cleared, pan and zoom are restored, and the imported image is shown again.
        /// </summary>
        private void btnCancelCrop_Click(object sender, RoutedEventArgs e) //cancel
        {
            // remove cropped view and cropped rectangle
            imageCropped.Visibility = Visibility.Collapsed;
            rotateCroppedView(0);
            btnCancelRotation.IsEnabled = false;
            btnDoneCrop.Visibility = Visibility.Collapsed;
            spRotateCropped.Visibility = Visibility.Collapsed;
            txtblkRotationAngle.Text = "0°";

            cancelCroppingListener();
            btnConfirmCrop.IsEnabled = false;
            btnCropView.Visibility = Visibility.Visible;

            btnCaptureView.IsEnabled = true;
            btnDeleteView.IsEnabled = true;
            // Re-enabled only if the view was panned before cropping, since btnEnableCrop_Click
            // disabled it.
            if (viewOffCenter)
            {
                btnCenterView.IsEnabled = true;
            }

            spCropPane.Visibility = Visibility.Collapsed;
            enableImageImportPanning();
            enableImageImportZooming();

            //delete all rect associated with cropping pane - 
            //shaded area and cropping frame
            if (currentCroppingShadedPath != null)
            {
                cvCroppingPane.Children.Remove(currentCroppingShadedPath);
                currentCroppingShadedPath = null;
            }
            if (currentCroppingRect != null)
            {
                cvCroppingPane.Children.Remove(currentCroppingRect);
                currentCroppingRect = null;
            }
            
            cvCroppingPane.Visibility = Visibility.Collapsed;                        
            imageImport.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Each call removes or adds a single subscription, and btnEnableCrop_Click adds one too,
        /// so these have to stay balanced to avoid the handler running twice per press.
        /// </summary>
        private void cancelCroppingListener()
        {
            cvCroppingPane.MouseLeftButtonDown -= croppingPane_MouseLeftButtonDown;
        }

        private void enableCroppingListener()
        {
            cvCroppingPane.MouseLeftButtonDown += croppingPane_MouseLeftButtonDown;
        }        

        /// <summary>
        /// Goes back to drawing a new frame on the same pane, with the same background and
        /// position. The cropped result is dropped, the mouse-down handler is attached again and
        /// the frame is cleared.
        /// </summary>
        private void btnResetCrop_Click(object sender, RoutedEventArgs e)
        {
            btnDoneCrop.Visibility = Visibility.Collapsed;
            spRotateCropped.Visibility = Visibility.Collapsed;
            txtblkRotationAngle.Text = "0°";
            croppingDone = false;

            spCropPane.Visibility = Visibility.Visible;
            btnResetCrop.Visibility = Visibility.Collapsed;
            btnConfirmCrop.IsEnabled = false;
            btnCenterView.IsEnabled = false;
            btnCaptureView.IsEnabled = false;
            btnDeleteView.IsEnabled = false;

            imageCropped.Source = null;
            imageCropped.Visibility = Visibility.Collapsed;
            cvCroppingPane.Visibility = Visibility.Visible;
            enableCroppingListener();

            if (currentCroppingShadedPath != null)
            {
                cvCroppingPane.Children.Remove(currentCroppingShadedPath);
                currentCroppingShadedPath = null;
            }
            if (currentCroppingRect != null)
            {
                cvCroppingPane.Children.Remove(currentCroppingRect);
                currentCroppingRect = null;
            }

            // A zero size keeps the next plain click from shading the old frame, because mouse-up
            // checks this size.
            croppingFrameRect.Size = new Size(0, 0);
        }
        #endregion

        // clicking on the edit button of cameraInfo - enables textbox for name and model                                
        private void btnEditCamInfo_Click(object sender, RoutedEventArgs e)
        {
            // Each text block is swapped for a text box filled with its current value;
            // btnSaveCamInfo_Click reverses the swap.
            btnEditCamInfo.Visibility = Visibility.Collapsed;
            btnSaveCamInfo.Visibility = Visibility.Visible;
            txtblkCamNameContent.Visibility = Visibility.Collapsed;
            tbCamName.Visibility = Visibility.Visible;
            tbCamName.Text = txtblkCamNameContent.Text;
            txtblkCamModelContent.Visibility = Visibility.Collapsed;
            tbCamModel.Visibility = Visibility.Visible;
            tbCamModel.Text = txtblkCamModelContent.Text;
            txtblkCamIPContent.Visibility = Visibility.Collapsed;
            tbCamIP.Visibility = Visibility.Visible;
            tbCamIP.Text = txtblkCamIPContent.Text;
        }

        // clicking on the save button of cameraInfo - saves and updates the name, model and IP of cam
        // changing the loaded cam info(name, model, ip) in background necessitates changing the .emap file, backup files of emap
        // as well as current path that either camera image or otherfile has been selected from 
        private void btnSaveCamInfo_Click(object sender, RoutedEventArgs e)
        {
            btnEditCamInfo.Visibility = Visibility.Visible;
            btnSaveCamInfo.Visibility = Visibility.Collapsed;
            txtblkCamNameContent.Visibility = Visibility.Visible;
            tbCamName.Visibility = Visibility.Collapsed;
            txtblkCamNameContent.Text = tbCamName.Text;
            txtblkCamModelContent.Visibility = Visibility.Visible;
            tbCamModel.Visibility = Visibility.Collapsed;
            txtblkCamModelContent.Text = tbCamModel.Text;
            txtblkCamIPContent.Visibility = Visibility.Visible;
            tbCamIP.Visibility = Visibility.Collapsed;
            txtblkCamIPContent.Text = tbCamIP.Text;

            bool isUpdatingCamInfoXmlFile = false;
            int currentChannel = (int)cbChannelNumber.SelectedValue;
            // Only the first entry for the selected channel is updated. String.Compare is
            // case-sensitive, so a change of case alone counts as a change. A name change also
            // rewrites that channel's tree header.
            foreach (CameraBasicInfo cbi in listOfCamBasicInfo)
            {
                if (cbi.Channel == currentChannel)
                {
                    if (String.Compare(cbi.Name, tbCamName.Text) != 0)
                    {
                        isUpdatingCamInfoXmlFile = true;
                        cbi.Name = tbCamName.Text;
                        updateCamNameInTree(currentChannel, cbi.Name);
                    }
                    if (String.Compare(cbi.Model, tbCamModel.Text) != 0)
                    {
                        isUpdatingCamInfoXmlFile = true;
                        cbi.Model = tbCamModel.Text;
                    }
                    if (String.Compare(cbi.IP, tbCamIP.Text) != 0)
                    {
                        isUpdatingCamInfoXmlFile = true;
                        cbi.IP = tbCamIP.Text;
                    }
                    break;
                }
            }

            // Files are written only if a field changed: the temporary emap first, then the saved
            // copy, then the last save target or the original file.
            if (isUpdatingCamInfoXmlFile)
            {
                updateCamInfoInXmlFile(tempEmapFile, currentChannel, tbCamName.Text, tbCamModel.Text, tbCamIP.Text);

                // The saved copies are updated only when the map came from a file, shown by a
                // non-empty originalMapFileName. Paths that do not exist are skipped.
                if (!String.IsNullOrEmpty(originalMapFileName))
                {
                    // update in EMap Directory 
                    string savedMapPathName = getSavedEmapFile();
                    if (File.Exists(savedMapPathName))
                    {
                        updateCamInfoInXmlFile(savedMapPathName, currentChannel, tbCamName.Text, tbCamModel.Text, tbCamIP.Text);
                    }

                    // update other places
                    // When nothing has been saved before, the original location is used, so the
                    // source map file gets the update as well; the last save target is left as it
                    // is for the next Save Map. This is plain string joining, so the folder value
                    // has to end with a separator already.
                    string otherPathName = (String.IsNullOrEmpty(lastUsedFolderToSave) ? originalMapDirectory : lastUsedFolderToSave)
                        + (String.IsNullOrEmpty(lastUsedFileNameToSave) ? originalMapFileName : lastUsedFileNameToSave);

                    if (!String.IsNullOrEmpty(otherPathName))
                    {
                        if (File.Exists(otherPathName))
                        {
                            updateCamInfoInXmlFile(otherPathName, currentChannel, tbCamName.Text, tbCamModel.Text, tbCamIP.Text);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches only top-level items, matching the channel against each item's Tag converted to
        /// int. The header is rebuilt with a 22×22 camera icon and text such as "3 - Gate" for
        /// channel 3 named Gate.
        /// </summary>
        private void updateCamNameInTree(int currentChannel, string newName)
        {
            ItemCollection ic = CamInfoTree.Items;
            int count = ic.Count;
            for (int i = 0; i < count; i++)
            {
                TreeViewItem tvi = (TreeViewItem)ic.GetItemAt(i);
                int tagChannel = Convert.ToInt32(tvi.Tag);
                if (tagChannel == currentChannel)
                {
                    StackPanel sp = new StackPanel { Orientation = Orientation.Horizontal };
                    Image im = new Image();
                    im.Source = (ImageSource)camIconInCamTree;
                    im.Width = 22;
                    im.Height = 22;
                    sp.Children.Add(im);
                    TextBlock tb = new TextBlock { Text = tagChannel + " - " + newName };
                    tb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    sp.Children.Add(tb);
                    tvi.Header = sp;
                    break;
                }
            }
        }
    }
}
