/*
 * Handles part of the main window's work: printing the map view, starting and cancelling a map
 * edit, deleting a map, mirroring saved files back to the loaded map's folder, closing the window,
 * and starting or cancelling a network-node add. The window works on a temp map file
 * (tempEmapFile); at set points it copies that file over the saved file that getSavedEmapFile
 * names. Starting an edit copies the temp file to the saved file first, and cancelling an edit
 * reloads from that saved file. Deleting a map changes the temp file, copies it over the saved
 * file, and then, for a loaded internal map, mirrors the saved folder into the original map
 * folder. Shared flags such as isMapSaved, isMapBeingEdited, isCameraEditable, isAddingNetNode and
 * isEditingNetNode carry state between these handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Markup;
using System.Printing;

namespace EMapCamCoverage
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Control events

        #region Header buttons events

        #region Print map
        /// <summary>
        /// Asks whether to also save the map to an image file, then renders the canvas to a JPEG in
        /// the temp folder and loads it back as a bitmap. It draws the bitmap into a DrawingVisual,
        /// because PrintVisual takes a visual and not an image. It then scales the visual to fit
        /// the printer's imageable area, keeps the aspect ratio, centres it and prints it under the
        /// map's name.
        /// </summary>
        private void btnPrintMap_Click(object sender, RoutedEventArgs e)
        {
            string msg = String.Format(SAVE_CURRENTVIEW_INFILE_PROMPT, tbMapName.Text);
            string caption = SAVE_CURRENTVIEW_INFILE_CAPTION;
            // The answer only decides whether SaveMapToImageFile runs; printing continues after
            // either Yes or No.
            switch (MessageBox.Show(msg, caption, MessageBoxButton.YesNo, MessageBoxImage.Question))
            {
                case MessageBoxResult.No:
                    break;
                case MessageBoxResult.Yes:
                    SaveMapToImageFile();
                    break;
            }

            // The view goes to a fixed file name under tempFilePath, so each print reuses the same
            // file, and the image that is printed is the one read back from disk.
            string currentViewForPrint = tempFilePath + "currentViewToPrint.jpg";
            SaveCanvasViewToImageFile(cvLayoutPane, currentViewForPrint);
            BitmapImage bmpImage = Utilities.LoadBitmapImageFromUri(currentViewForPrint, this, backupSavedXmlFile);

            // Since printing only works with "visual", we have to convert the image to "visual type" first.
            // The following instances of Drawing Visual etc are also a part of the conversion.
            DrawingVisual drawingVisual = new DrawingVisual();
            // RenderOpen gives the context the bitmap is drawn into. The drawing is stored in the
            // visual only once Close is called below, so the Close must come before the visual is
            // transformed or printed.
            DrawingContext drawingContext = drawingVisual.RenderOpen();

            // The image is drawn at the origin in its own device-independent size; the
            // TranslateTransform added later moves it onto the page.
            drawingContext.DrawImage(bmpImage, new Rect { Width = bmpImage.Width, Height = bmpImage.Height });
            drawingContext.Close();
            
            PrintDialog printDialog = new PrintDialog();
            // ShowDialog returns a nullable bool, so comparing with true skips printing both on
            // Cancel (false) and on no result (null).
            if (printDialog.ShowDialog() == true)
            {
                // printDialog has set the printable area of the printer, which is org and size.
                printDialog.PrintTicket.PageOrientation = PageOrientation.Landscape;
                var printQueue = printDialog.PrintQueue;
                // The ticket is set to landscape before the capabilities are read, so the
                // imageable area describes a landscape page. Its extent is the printable size and
                // its origin is the printable offset, both in 1/96-inch units.
                var pageImageableArea = printDialog.PrintQueue.GetPrintCapabilities(printDialog.PrintTicket).PageImageableArea;

                double printAreaWidth = pageImageableArea.ExtentWidth;      // Size
                double printAreaHeight = pageImageableArea.ExtentHeight;    // Size
                double printAreaOrgX = pageImageableArea.OriginWidth;       // Org
                double printAreaOrgY = pageImageableArea.OriginHeight;      // Org

                // This default is always replaced below, once a print dialog has been confirmed.
                double printingZoomFactor = 1.0;    // 1 is 100.0%.
                // The flag only picks one of two branches whose formulas are the same. Whichever
                // branch runs, the minimum taken below comes out as min(areaWidth / imageWidth,
                // areaHeight / imageHeight).
                bool isToBePrintedSideways = false;

                // A wider-than-tall image is treated as sideways. The visual is not rotated, so
                // in every case the ratios below pair the image width with the page width and the
                // image height with the page height.
                if (bmpImage.Width > bmpImage.Height)       // If the width is greater than height, we print it sideways.
                {
                    isToBePrintedSideways = true;
                }

                // Calculation of zoom factor to determine if resizing of the printing size is necessary.
                // We always want to maintain the aspect ration.
                double zoomFactorFromWidthRatio = 1.0;
                double zoomFactorFromHeightRatio = 1.0;

                // In each branch the two ratios may land in either variable. Only their minimum is
                // used, so this swap does not change the final zoom factor.
                if (isToBePrintedSideways)
                {
                    // Example: an area of 1056 x 816 and an image of 1200 x 600 give a width ratio
                    // of 0.88 and a height ratio of 1.36.
                    if (printAreaWidth > printAreaHeight)
                    {
                        zoomFactorFromWidthRatio = (printAreaWidth / bmpImage.Width);
                        zoomFactorFromHeightRatio = (printAreaHeight / bmpImage.Height);
                    }
                    else
                    {
                        zoomFactorFromWidthRatio = (printAreaHeight / bmpImage.Height);
                        zoomFactorFromHeightRatio = (printAreaWidth / bmpImage.Width);
                    }
                }
                else        // vertical printing
                {
                    // The same formulas as the sideways case, so a portrait image is scaled in
                    // exactly the same way.
                    if (printAreaWidth > printAreaHeight)
                    {
                        zoomFactorFromWidthRatio = (printAreaWidth / bmpImage.Width);
                        zoomFactorFromHeightRatio = (printAreaHeight / bmpImage.Height);
                    }
                    else
                    {
                        zoomFactorFromWidthRatio = (printAreaHeight / bmpImage.Height);
                        zoomFactorFromHeightRatio = (printAreaWidth / bmpImage.Width);
                    }

                }

                // Zoom factor is then set as the smaller one of the set
                printingZoomFactor = (zoomFactorFromWidthRatio <= zoomFactorFromHeightRatio) ? zoomFactorFromWidthRatio : zoomFactorFromHeightRatio;

                // Composing of TransformGroup. Contains scale and translate instances.
                TransformGroup transformGroup = new TransformGroup();

                // TransformGroup applies its children in order, so the scale is applied first and
                // the translate after it. The centring offset is therefore in page units and is
                // not scaled again.
                ScaleTransform scaleTransform = new ScaleTransform();
                scaleTransform.ScaleX = printingZoomFactor;
                scaleTransform.ScaleY = printingZoomFactor;
                transformGroup.Children.Add(scaleTransform);

                // Continuing the example, a zoom of 0.88 turns 1200 x 600 into 1056 x 528, which
                // fits the 1056 x 816 area.
                double resizedWidth = bmpImage.Width * printingZoomFactor;
                double resizedHeight = bmpImage.Height * printingZoomFactor;

                // Align image print-zone to the center
                double left = ((printAreaWidth - resizedWidth) / 2) + printAreaOrgX;
                // Example: left = (1056 - 1056) / 2 + originX = originX, and top = (816 - 528) / 2
                // + originY = 144 + originY, so the image touches both sides and has equal gaps
                // above and below.
                double top = ((printAreaHeight - resizedHeight) / 2) + printAreaOrgY;
                TranslateTransform translateTransform = new TranslateTransform();
                translateTransform.X = left;
                translateTransform.Y = top;
                transformGroup.Children.Add(translateTransform);

                // The transform group is set on the visual itself, so PrintVisual prints it scaled
                // and centred; the map name becomes the print job's description.
                drawingVisual.Transform = transformGroup;
                printDialog.PrintVisual(drawingVisual, tbMapName.Text);



            }
        }

        #endregion

        #region Edit map
        /// <summary>
        /// The saved file of the session: an internal session names it after the loaded file, or
        /// takes the new file's name as it is; otherwise it is named after the server's UID.
        /// </summary>
        private string getSavedEmapFile()
        {
            if (emapInternal)
            {
                // Example: a loaded file "site.xml" gives the base name "site", which goes into
                // the {0} slot of the save-file template.
                if (isMapLoaded)
                {
                    // Strips the last four characters, assumed to be the extension, from the
                    // loaded map file's name, then puts the base name into the save-file template.
                    return string.Format(savedFilePath + Utilities.SAVED_FILE_FOR_EMAP, originalMapFileName.Substring(0, originalMapFileName.Length - 4));
                }
                // A new internal map keeps its own file name, without passing through the
                // template.
                return savedFilePath + originalMapFileName;
            }
            // Outside the internal mode, the server's UID text fills the template, so each video
            // server gets its own saved file.
            return string.Format(savedFilePath + Utilities.SAVED_FILE_FOR_EMAP, currentVideoServer.VServerUid.ToString());
        }

        /// <summary>
        /// Copies the temp map file over the saved file named by getSavedEmapFile and stores that
        /// path in savedEmapFile, which a cancelled edit later reloads from. The phrase follows the
        /// step that was reached, so a failure message names that step before the restart routine
        /// is called with the backup file.
        /// </summary>
        private void saveCurrentTempMapFile()
        {
            string phrase = "Data file is not available to operate on.";
            // The copy needs both the temp file and the save folder. If either is missing, the
            // "not available" phrase goes to the restart routine instead.
            if (File.Exists(tempEmapFile) && Directory.Exists(savedFilePath))
            {
                FileInfo tempFile = new FileInfo(tempEmapFile);

                savedEmapFile = getSavedEmapFile();

                phrase = "Copying temp file to saved version.";
                try
                {
                    // The true argument overwrites any earlier saved file, so the saved file
                    // always matches the temp file at the time the edit starts.
                    tempFile.CopyTo(savedEmapFile, true);
                }
                catch (Exception)
                {
                    phrase = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, phrase) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                    Utilities.RestartEmapForXmlFileExceptions(this as MainWindow, phrase, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
                }
            }
            else
            {
                phrase = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, phrase) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this as MainWindow, phrase, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }
        }

        /// <summary>
        /// Runs saveCurrentTempMapFile first, so the saved file holds the map as it was before
        /// editing and Cancel Edit can reload it. It then turns the UI into edit mode; how it does
        /// so depends on whether a camera channel was already selected.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            #region Producing a copy of the map file for editing

            saveCurrentTempMapFile();

            #endregion

            isMapSaved = false;

            tabGroup.IsEnabled = true;
            cbChannelNumber.IsEnabled = true;
            isNetNodeEditable = true;
            isMapBeingEdited = true;
            btnDeleteMap.IsEnabled = false;
            btnPrintMap.IsEnabled = false;

            btnEdit.Visibility = Visibility.Collapsed;
            btnCancelEdit.Visibility = Visibility.Visible;

            // A channel chosen before editing is shown again in edit mode. Each camera icon and
            // number is redrawn without highlight, the canvas is emptied and the map is redrawn,
            // and then the channel is selected again.
            if (currentSelectedCamChannel != 0)  // if a camera has been selected before edit is clicked
            {
                foreach (CameraEntity ce in currentMap.ListOfCamera)
                {
                    updateCameraIconColor(ce, cvLayoutPane, false);
                    updateCameraNumber(ce, cvLayoutPane, false, ce.Orientation, false);
                }
                int layoutChildrenCount = cvLayoutPane.Children.Count;
                if (layoutChildrenCount > 0)
                {
                    // Removing from the last index down keeps the remaining indexes valid while
                    // children are removed, and it empties the canvas completely.
                    for (int i = layoutChildrenCount - 1; i > -1; i--)
                    {
                        cvLayoutPane.Children.RemoveAt(i);
                    }
                }
                currentCameraEntity = null;
                displayCurrentMap(cvLayoutPane, false);

                // The handler is detached while SelectedItem is set, so restoring the selection
                // does not fire it; it is re-attached and then called once by hand after
                // isCameraEditable is true.
                cbChannelNumber.SelectionChanged -= cbChannelNumber_SelectionChanged;
                cbChannelNumber.SelectedItem = currentSelectedCamChannel;
                cbChannelNumber.SelectionChanged += cbChannelNumber_SelectionChanged;

                isCameraEditable = true;
                // The pick counts as a pick during an edit: a camera of this map gets ready, one on
                // no map can be added.
                cbChannelNumber_SelectionChanged(cbChannelNumber, null);

                btnEditCam.IsEnabled = true;
                btnDeleteCam.IsEnabled = true;
                // Index 1 is the second tab; it is selected so the chosen camera's details are in
                // view.
                tabGroup.SelectedIndex = 1;
            }
            else
            {
                // With no camera chosen, the channel selection is reset and the node Add button is
                // enabled as well.
                isCameraEditable = true;
                resetChannelSelection(true);
                btnAddNetNode.IsEnabled = true;
                btnEditCam.IsEnabled = true;
                btnDeleteCam.IsEnabled = true;
            }

            btnAddNewMap.IsEnabled = false;
            btnSaveMap.IsEnabled = true;
            tbMapName.IsEnabled = true;
            // Keeps the name shown when the edit starts, so Cancel Edit can put it back in the
            // name box.
            originalMapName = tbMapName.Text;
        }

        #region Cancel Edit

        /// <summary>
        /// Undoes edit mode: buttons and flags go back, any pending camera or node add or edit is
        /// cancelled, all tree selections are cleared, and the map is reloaded from savedEmapFile
        /// as it was when the edit began.
        /// </summary>
        private void btnCancelEdit_Click(object sender, RoutedEventArgs e)
        {
            btnEdit.Visibility = Visibility.Visible;

            if ((string)btnEdit.Content == "Edit Map")   // If adding new map was clicked but cam is enclosed with map
            {
                resetChannelSelection(true);
                btnDeleteMap.IsEnabled = true;
                btnPrintMap.IsEnabled = true;
                // Restores the name that btnEdit_Click stored.
                tbMapName.Text = originalMapName;
            }
            // Add New Map is offered only while some camera is not yet placed in a map.
            if (!allCamsInMaps)
            {
                btnAddNewMap.IsEnabled = true;
            }
            // The reload below discards the edit, so no unsaved changes remain and closing the
            // window raises no save prompt for the map.
            isMapSaved = true;
            isCameraEditable = false;
            isNetNodeEditable = false;
            isMapBeingEdited = false;
            // Add is offered only while a map is edited.
            btnAddCam.IsEnabled = false;
            tbMapName.IsEnabled = false;
            btnCancelEdit.Visibility = Visibility.Collapsed;
            btnSaveMap.IsEnabled = false;
            // Adding a camera or node whose icon was never dropped is undone first, then any
            // pending camera or node add or edit is cancelled.
            if (isAddingCam == true && !isCamIconAdded)
            {
                cancelAddCam();
            }
            if (isAddingCam == true || isEditingCam == true)
            {
                cancelSaveCam();
            }
            if (isAddingNetNode && !isNetNodeAdded)
            {
                cancelAddNetNode();
            }
            if (isAddingNetNode || isEditingNetNode)
            {
                btnCancelSaveNetNode_Click(btnCancelSaveNetNode, null);
            }
            mapNameChanged = false;

            tabGroup.SelectedIndex = 0;
            // Passing true with an empty name or zero ID clears the selection in the map, camera
            // and both node trees.
            deselectMapTreeViewItems(true, string.Empty);
            deselectCamTreeViewItems(true, 0);
            deselectNetNodeTreeViewItems(true, 0, NetNodeType.SwitchNode);
            deselectNetNodeTreeViewItems(true, 0, NetNodeType.AntennaNode);

            #region Map from Reload

            // When the reload fails, no map is treated as shown: delete, print and the view
            // buttons are turned off and only Add New Map stays available.
            if (reloadFromSavedMapFile(savedEmapFile) == false)
            {
                btnDeleteMap.IsEnabled = false;
                btnPrintMap.IsEnabled = false;
                btnAddNewMap.IsEnabled = true;
                btnSatelliteView.IsEnabled = false;
                btnFloorPlan.IsEnabled = false;
            }

            #endregion
        }
        #endregion


        #endregion

        /// <summary>
        /// Lets go of the current camera and node, which a reload, a new map or a deleted map
        /// leaves behind, and puts the node tab back with no node chosen, so its Edit and Delete
        /// are gone too.
        /// </summary>
        private void releaseCurrentEntities()
        {
            currentCameraEntity = null;
            currentNetNodeEntity = null;
            currentSelectedNetNodeId = 0;
            currentResetNetNodeConfig = ResetNetNodeConfig.NoNetNode;
            // currentResetNetNodeConfig is set before resetNetNodeConfig is called, in the same
            // order as displayOriginalNetNodeEntity uses.
            resetNetNodeConfig();
        }

        /// <summary>
        /// A camera or node being added or edited is saved or cancelled before a map, camera or
        /// node is picked, or a map replicated or deleted: the reminder is shown and true returned.
        /// </summary>
        private bool remindToSaveCamOrNetNode()
        {
            // With none of the four add or edit flags set, no dialog appears and the caller goes
            // ahead.
            if (!(isAddingCam || isEditingCam || isAddingNetNode || isEditingNetNode))
                return false;
            // When a camera and a node are both pending, the camera reminder is the one shown.
            MessageBox.Show((isAddingCam || isEditingCam) ? SAVE_CAM_REMINDER : SAVE_NETNODE_REMINDER, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            return true;
        }

        #region Delete map
        /// <summary>
        /// After confirmation, removes the current map's background image, its XML entries, tree
        /// items and canvas elements, and its exported copy. It then copies the temp file to the
        /// saved file and rebuilds the UI, either for an empty map list or around the map the temp
        /// file now points to.
        /// </summary>
        private void btnDeleteMap_Click(object sender, RoutedEventArgs e)
        {
            if (remindToSaveCamOrNetNode())
                return;
            if (currentMap != null)
            {
                string currentMapName = currentMap.MapName;
                string msg = String.Format(DELETE_CURRENT_MAP_REMINDER, currentMapName);
                string caption = "Confirmation";
                // Only Yes changes anything; the internal-mode mirroring after the switch runs
                // whatever the answer was.
                switch (MessageBox.Show(msg, caption, MessageBoxButton.YesNo, MessageBoxImage.Exclamation))
                {
                    case MessageBoxResult.No:
                        break;
                    case MessageBoxResult.Yes:
                        // Set for the duration of the removal and cleared again at the end of the
                        // Yes branch.
                        isMapBeingDeleted = true;
                        if (isViewCaptured)
                        {
                            removeTemporaryViewFile();
                        }

                        #region Removing view captured

                        // The background image is named by putting the map name into the
                        // saved-view template inside the save folder.
                        string backgroundFilePath = savedFilePath + string.Format(Utilities.SAVED_VIEW_IN_JPG, currentMap.MapName);
                        string phrase;
                        if (File.Exists(backgroundFilePath))    // Delete background file
                        {
                            phrase = "Deleting map background file";
                            FileInfo backgroundFile = new FileInfo(backgroundFilePath);

                            try
                            {
                                backgroundFile.Delete();
                            }
                            catch (Exception)
                            {
                                phrase = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, phrase) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                                Utilities.RestartEmapForXmlFileExceptions(this as MainWindow, phrase, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
                            }
                        }

                        #endregion

                        #region Removing data from xml and tree view

                        bool removeCurrentMapPiece = false;
                        // Example: when the temp file holds 3 maps, only this map's piece is
                        // removed and another map is shown next. When it holds 1 map,
                        // removeCurrentMapPiece is true and the UI is reset to its empty state.
                        if (checkMapCountInFile(tempEmapFile) > 1)
                        {
                            removeCurrentMapPiece = false;
                        }
                        else
                        {
                            removeCurrentMapPiece = true;
                        }
                        // Order matters: network nodes and the map are removed from the temp file
                        // before the camera info list is rebuilt from that same file, so the list
                        // no longer includes this map's cameras. First the map's cameras and
                        // nodes leave every EndPoint, so no other device stays connected to them.
                        foreach (CameraEntity ce in currentMap.ListOfCamera)
                            updateEndPointsInXmlFile(ce.CameraBasicInfo.Channel, DeviceType.Camera, 0, tempEmapFile);
                        // The device type comes from each node's type, so switches and antennas
                        // are removed from the EndPoints as the correct kind.
                        foreach (NetNodeEntity nne in currentMap.ListOfNetNode)
                            updateEndPointsInXmlFile(nne.NetNodeNumber.NetNodeID, getDeviceType(nne.NetNodeType), 0, tempEmapFile);
                        removeAllNetNodeInCurrentMapFromXmlFile(tempEmapFile);
                        // No camera or node item stays selected, so removing this map's items
                        // selects no item of another map.
                        deselectCamTreeViewItems(true, 0);
                        deselectNetNodeTreeViewItems(true, 0, NetNodeType.SwitchNode);
                        deselectNetNodeTreeViewItems(true, 0, NetNodeType.AntennaNode);
                        removeAllNetNodesInOneMapFromTree(currentMap);
                        removeNetNodeEntityFromLayoutCanvas();
                        removeCurrentMapFromXmlFile(removeCurrentMapPiece, tempEmapFile);

                        // The camera info list is rebuilt only after the map has left the temp
                        // file, following the order described above.
                        listOfCamBasicInfo = restoreListOfCameraBasicInfo(tempEmapFile);

                        removeAllCamsInOneMapFromCamTree(currentMap);
                        removeCameraEntityFromLayoutCanvas();
                        removeConnectionLinesFromCanvas();
                        // The legend is a separate canvas child and is removed on its own.
                        cvLayoutPane.Children.Remove(currentMapLegend);

                        string uid = currentMap.MapUid.ToString();
                        removeOneMapFromTree(uid);

                        // The exported copy is found by the same UID that removed the tree item.
                        removeExportedMap(uid);

                        // The map leaves the in-memory list before the reference is cleared, so
                        // the list no longer holds the deleted map.
                        currentListOfMaps.Remove(currentMap);
                        currentMap = null;
                        // The deleted map's camera and node go with it.
                        releaseCurrentEntities();

                        #region Copying temp data file into saved one

                        // The copy only replaces a saved file that already exists; when there is
                        // none, the temp file is not copied here.
                        savedEmapFile = getSavedEmapFile();

                        if (File.Exists(savedEmapFile))
                        {
                            phrase = "Copying temp file to saved";
                            FileInfo tempFile = new FileInfo(tempEmapFile);

                            try
                            {
                                tempFile.CopyTo(savedEmapFile, true);
                            }
                            catch (Exception)
                            {
                                phrase = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, phrase) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                                Utilities.RestartEmapForXmlFileExceptions(this as MainWindow, phrase, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
                            }

                        }
                        #endregion

                        string msg2 = String.Format(MAP_HAS_BEEN_DELETED, currentMapName);
                        MessageBoxResult result = MessageBox.Show(msg2, "Confirmation", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                        isMapSaved = true;

                        #endregion

                        // Checked again from the temp file, since the deleted map's cameras may
                        // now be outside every map, which brings Add New Map back.
                        allCamsInMaps = checkAllCamsInMaps(tempEmapFile);
                        if (!allCamsInMaps)
                        {
                            btnAddNewMap.Visibility = Visibility.Visible;
                            btnAddNewMap.IsEnabled = true;
                        }
                        // The last map is gone: the view, crop, zoom and camera controls go back
                        // to the state used when no map exists.
                        if (removeCurrentMapPiece)
                        {
                            #region Reconfigure UI

                            btnEdit.IsEnabled = false;
                            btnSaveMap.IsEnabled = false;
                            isCameraEditable = false;
                            isMapBeingEdited = false;
                            btnPrintMap.IsEnabled = false;
                            spViewGroup.IsEnabled = false;
                            btnSatelliteView.IsEnabled = true;
                            btnFloorPlan.IsEnabled = true;
                            btnHandDrawing.IsEnabled = false;

                            gbMapConfiguration.Visibility = Visibility.Hidden;
                            gbMapDetail.Visibility = Visibility.Hidden;
                            txtblkCamInMapMsg.Visibility = System.Windows.Visibility.Collapsed;

                            // Loading a blank page clears whatever the satellite browser was
                            // showing before it is hidden.
                            svWebBrowser.Navigate("about:blank");
                            svWebBrowser.Visibility = Visibility.Hidden;
                            cvLayoutPane.Visibility = Visibility.Collapsed;
                            // Opaque white, with alpha 255 and full red, green and blue.
                            cvLayoutPane.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
                            disableCanvasTransform();
                            imageImport.Source = null;
                            imageImport.Visibility = System.Windows.Visibility.Visible;
                            #region Reconfigure imageImport

                            // A new scale and translate with default values give an identity
                            // transform, so no earlier pan or zoom carries over to the next
                            // import.
                            TransformGroup transformGroup = new TransformGroup();

                            ScaleTransform scaleTransform = new ScaleTransform();
                            transformGroup.Children.Add(scaleTransform);

                            TranslateTransform translateTransform = new TranslateTransform();
                            transformGroup.Children.Add(translateTransform);

                            imageImport.RenderTransform = transformGroup;

                            // The empty image is sized to the pan and zoom pane, and Uniform
                            // stretch keeps an aspect ratio for the next image shown there.
                            imageImport.Width = bdPanZoomPane.ActualWidth;
                            imageImport.Height = bdPanZoomPane.ActualHeight;
                            imageImport.Stretch = System.Windows.Media.Stretch.Uniform;
                            imageImport.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                            imageImport.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                            #endregion
                            txtblkZoomTitle.Visibility = System.Windows.Visibility.Collapsed;
                            gdZoomSlider.Visibility = System.Windows.Visibility.Collapsed;
                            sliderZoomScale.Value = 1;
                            btnModifyView.IsEnabled = true;
                            gbModifyViewPane.Visibility = System.Windows.Visibility.Collapsed;
                            spViewGroup.Visibility = System.Windows.Visibility.Visible;
                            bdPanZoomPane.Visibility = Visibility.Hidden;
                            gdEmptyView.Visibility = Visibility.Visible;

                            // Reset modifyview flags
                            modifyOverSizedView = false;
                            isViewSaved = false;
                            fpIuFits = false;
                            lowerThanSystemDpi = false;
                            fpPixelDimMatters = false;
                            viewSizeChanged = false;
                            isScaleApplied = false;
                            isViewModified = false;

                            txtblkMapMoreDetailContent.Text = "";
                            txtblkMapMoreDetailContent.Visibility = System.Windows.Visibility.Collapsed;
                            // Removing with new delegate instances still works, because delegates
                            // compare equal when they have the same target and method.
                            imageImport.MouseWheel -= new MouseWheelEventHandler(imageImport_MouseWheel_Zooming);
                            imageImport.MouseLeftButtonDown -= new MouseButtonEventHandler(imageImport_MouseLeftButtonDown_Panning);
                            imageImport.MouseLeftButtonUp -= new MouseButtonEventHandler(imageImport_MouseLeftButtonUp_Centering);
                            imageImport.MouseMove -= new MouseEventHandler(imageImport_MouseMove_Panning);
                            imageImport.MouseRightButtonDown -= new MouseButtonEventHandler(imageImport_MouseRightButtonDown_Centering);
                            sliderZoomScale.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(sliderZoomScale_ValueChanged);
                            sliderZoomScale.MouseDoubleClick -= sliderRestoreScalingFactor;

                            btnCropView.Visibility = Visibility.Visible;
                            btnResetCrop.Visibility = Visibility.Collapsed;
                            btnConfirmCrop.IsEnabled = false;
                            btnDoneCrop.Visibility = Visibility.Collapsed;

                            croppingDone = false;
                            cvCroppingPane.Visibility = Visibility.Collapsed;
                            mapNameChanged = false;
                            imageCropped.Source = null;
                            imageCropped.Visibility = System.Windows.Visibility.Collapsed;
                            spRotateCropped.Visibility = System.Windows.Visibility.Collapsed;
                            // Angle 0 puts the cropped view back to no rotation.
                            rotateCroppedView(0);

                            if (isViewCaptured)
                            {
                                isViewCaptured = false;
                                btnCaptureView.IsEnabled = true;
                            }
                            #endregion

                            // No maps are left, so the list is reset and the camera and node
                            // buttons that need a map are turned off.
                            currentListOfMaps = new List<MapEntity>();
                            btnAddCam.IsEnabled = false;
                            btnAddNetNode.IsEnabled = false;
                            btnEditCam.IsEnabled = false;
                            btnDeleteCam.IsEnabled = false;
                            cbChannelNumber.SelectionChanged -= cbChannelNumber_SelectionChanged;
                            cbChannelNumber.Text = "Select...";
                            cbChannelNumber.SelectionChanged += cbChannelNumber_SelectionChanged;
                            gbCamDetail.Visibility = Visibility.Collapsed;
                            txtblkCamNotInMapReminder.Visibility = System.Windows.Visibility.Collapsed;
                            btnDeleteMap.IsEnabled = false;
                            tabGroup.SelectedIndex = 0;
                        }
                        else
                        {
                            // Other maps remain: the header buttons are set for viewing a map, and
                            // the map the temp file marks as current becomes currentMap.
                            btnEdit.IsEnabled = true;
                            btnEdit.Content = "Edit Map";
                            btnSaveMap.IsEnabled = false;
                            btnDeleteMap.IsEnabled = true;
                            btnPrintMap.IsEnabled = true;

                            addingNewMap = false;

                            #region Reconfigure UI
                            expandInfoPanes();
                            isCameraEditable = false;
                            isMapBeingEdited = false;
                            // Add is offered only while a map is edited.
                            btnAddCam.IsEnabled = false;
                            tabGroup.SelectedIndex = 0;
                            isViewCaptured = false;
                            spCamInMapMsg.Visibility = System.Windows.Visibility.Collapsed;
                            txtblkCamNotInMapReminder.Visibility = System.Windows.Visibility.Collapsed;
                            currentSelectedCamChannel = 0;
                            cbChannelNumber.IsEnabled = true;
                            cbChannelNumber.SelectionChanged -= cbChannelNumber_SelectionChanged;
                            cbChannelNumber.Text = "Select...";
                            cbChannelNumber.SelectionChanged += cbChannelNumber_SelectionChanged;
                            gbCamDetail.Visibility = Visibility.Collapsed;
                            // The UID match ignores case and the last match wins. If nothing
                            // matches, currentMap keeps the null set earlier before
                            // displayCurrentMap runs.
                            XElement tempMap = XmlFileHandler.GetCurrentMapFromXmlFile(tempEmapFile, this, backupSavedXmlFile);
                            foreach (MapEntity me in currentListOfMaps)
                            {
                                if (String.Compare(me.MapUid.ToString(), tempMap.Attribute("UID").Value, true) == 0)
                                {
                                    currentMap = me;
                                }
                            }
                            displayCurrentMap(cvLayoutPane, false);
                            #endregion

                            spViewGroup.IsEnabled = false;
                        }
                        allCamsInMaps = false;
                        isMapBeingDeleted = false;
                        break;
                }

                // When an internal map was loaded from a file, the saved folder is mirrored back
                // into the folder it came from.
                if (emapInternal)
                {
                    if (isMapLoaded)
                    {
                        updateOriginalEmapFile();
                    }
                }
            }
        }

        #endregion

        #endregion

        #region Window events


        /// <summary>
        /// First deletes every file in the original map folder that the original map file lists as
        /// a background image, then copies every file from the save folder into the original folder
        /// with overwrite. Because of this order, a background file that is still in use comes back
        /// through the copy, while one that is no longer in use stays deleted.
        /// </summary>
        private void updateOriginalEmapFile()
        {
            // Referring to original map directory
            string originalMapPath = originalMapDirectory + originalMapFileName;
            List<string> imageFilesToBeUpdated = getAllMapBackgroundFiles(originalMapPath);
            DirectoryInfo originalMapDirInfo = new DirectoryInfo(originalMapDirectory);

            foreach (FileInfo originalFile in originalMapDirInfo.GetFiles())
            {
                FileInfo fi = originalFile as FileInfo;
                bool doesFileNameMatch = false;
                // Example: "C:\maps\a.jpg" in folder "C:\maps" (7 characters) gives the text after
                // position 8, "a.jpg".
                string fileName = fi.FullName.Substring(fi.DirectoryName.Length + 1, fi.FullName.Length - fi.DirectoryName.Length - 1);
                foreach (string imageFileName in imageFilesToBeUpdated)
                {
                    // File names are compared without regard to case, as Windows paths are.
                    if (String.Compare(fileName, imageFileName, true) == 0)
                    {
                        doesFileNameMatch = true;
                        break;
                    }
                }
                if (doesFileNameMatch)
                {
                    string phrase = "Deleting background files";

                    try
                    {
                        fi.Delete();
                    }
                    catch (Exception)
                    {
                        phrase = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, phrase) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                        Utilities.RestartEmapForXmlFileExceptions(this as MainWindow, phrase, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
                    }
                }
            }

            // Referring to local saved directory
            DirectoryInfo savedMapDirInfo = new DirectoryInfo(savedFilePath);

            foreach (FileInfo newfile in savedMapDirInfo.GetFiles())
            {
                FileInfo fi = newfile as FileInfo;
                string fileName = fi.FullName.Substring(fi.DirectoryName.Length + 1, fi.FullName.Length - fi.DirectoryName.Length - 1);
                string tempFileLocation = originalMapDirectory + fileName;
                string phrase = "Copying files";

                // A saved map XML file does not keep its own name; it overwrites the original map
                // file itself.
                if (fileName.StartsWith(savedEmapXmlPrefix))
                {
                    tempFileLocation = originalMapPath;
                }
                try
                {
                    fi.CopyTo(tempFileLocation, true);
                }
                catch (Exception)
                {
                    phrase = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, phrase) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                    Utilities.RestartEmapForXmlFileExceptions(this as MainWindow, phrase, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
                }
            }
        }

        /// <summary>
        /// In the normal and minimized states, the window's maximum size is capped at the primary
        /// screen's size; a maximized window leaves the caps as they are.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            Window window = (Window)sender;

            if (window.WindowState == WindowState.Normal || window.WindowState == WindowState.Minimized)
            {
                MaxWidth = SystemParameters.PrimaryScreenWidth;
                MaxHeight = SystemParameters.PrimaryScreenHeight;
            }
        }

        /// <summary>
        /// Yes saves and exports; if saving fails, the user can still close (Yes) or stay (No). No
        /// throws away the temp files; Cancel keeps the window open. A node being added or edited
        /// is asked about too, since node work outside map edit leaves isMapSaved set.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!isMapSaved || isAddingNetNode || isEditingNetNode)
            {
                string msg = SAVE_CHANGES_BEFORE_EXIT;
                MessageBoxResult result = MessageBox.Show(msg, SAVE_CHANGES_DIALOG_TITLE, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        // As on Save Map, a name in use is refused first and the window stays open.
                        if (mapNameChanged && checkMapNameInUse(tempEmapFile, tbMapName.Text))
                        {
                            MessageBox.Show(MAP_NAME_EXISTS, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                            tbMapName.Foreground = System.Windows.Media.Brushes.Red;
                            e.Cancel = true;
                            break;
                        }
                        // As on Save Map, a camera or node being added or edited is committed first.
                        commitIconsBeingAddedOrEdited();
                        // The save result becomes the new isMapSaved value, which decides between
                        // exporting and asking whether to close anyway.
                        isMapSaved = saveMapChanges(true, mapNameChanged);
                        if (isMapSaved)
                        {
                            // An internal map is written either to the file it was loaded from or
                            // to the last name used for saving; exportXmlForDVR then runs for
                            // every successful save.
                            if (emapInternal)
                            {
                                if (isMapLoaded)
                                {
                                    SaveEMapToXmlFile(originalMapFileName);
                                }
                                else
                                {
                                    SaveEMapToXmlFile(lastUsedFileNameToSave);
                                }
                            }
                            exportXmlForDVR(savedEmapFile, mapNameChanged);
                        }
                        else
                        {
                            // Yes here lets the window close, No keeps it open; neither answer
                            // deletes the temp files.
                            MessageBoxResult saveFailedResult = MessageBox.Show(SAVE_CHANGES_FAILURE_MSG, SAVE_CHANGES_FAILURE_TITLE, MessageBoxButton.YesNo, MessageBoxImage.Stop);
                            if (saveFailedResult == MessageBoxResult.No)
                            {
                                e.Cancel = true;
                            }
                        }
                        break;
                    case MessageBoxResult.No:
                        // Choosing not to save deletes the temp files, so the unsaved changes are
                        // lost and the saved file remains as it was.
                        cleanupTempFiles();
                        break;
                    case MessageBoxResult.Cancel:
                        e.Cancel = true;
                        break;
                }
            }
            else
            {
                // With nothing pending, closing only removes the temp files.
                cleanupTempFiles();
            }
        }

        /// <summary>
        /// Deletes the temp map file and the temp current-view image if either exists; the saved
        /// map file is left alone. A failed Delete is not caught here.
        /// </summary>
        private void cleanupTempFiles()
        {
            if (System.IO.File.Exists(tempEmapFile))
            {
                FileInfo tempFile = new FileInfo(tempEmapFile);
                tempFile.Delete();
            }

            if (System.IO.File.Exists(currentViewTempFile))
            {
                FileInfo tempFile = new FileInfo(currentViewTempFile);
                tempFile.Delete();
            }
        }

        #endregion

        #region NetNode buttons events

        /// <summary>
        /// For a switch, the map's switches are shown and the switch drop reminder is set; for an
        /// antenna, only the reminder text changes. Any other node type leaves both as they are.
        /// </summary>
        private void GettingReadyToAddNetNode()
        {
            switch (currentNetNodeType)
            {
                case NetNodeType.SwitchNode:
                    displaySwitchesInCurrentMap(cvLayoutPane);
                    txtblkDropNetNodeIconReminder.Text = DROPSWITCHICON_REMINDER;
                    break;
                case NetNodeType.AntennaNode:
                    txtblkDropNetNodeIconReminder.Text = DROPANTENNAICON_REMINDER;
                    break;
            }
        }

        #region AddSwitch

        /// <summary>
        /// Puts the window into node-add mode. It records which node a cancel should restore, locks
        /// the header buttons, the camera tab and node-type selection, and hooks a canvas click
        /// that drops the new icon. cancelAddNetNode undoes each of these steps.
        /// </summary>
        private void btnAddNetNode_Click(object sender, RoutedEventArgs e)
        {
            btnAddNewMap.IsEnabled = false;
            btnEdit.IsEnabled = false;
            btnPrintMap.IsEnabled = false;
            btnDeleteMap.IsEnabled = false;

            #region Display NetNode form

            // This stores a reference to the current node, not a copy, so later changes to that
            // object also show in originalNetNodeEntity. Only a node of this map's list and of
            // the chosen type is kept for a cancel to restore; a deleted node, one of another map
            // or one of the other type is not.
            originalNetNodeEntity = currentMap.ListOfNetNode.Contains(currentNetNodeEntity) && currentNetNodeEntity.NetNodeType == currentNetNodeType ? currentNetNodeEntity : null;
            gbNetNodeDetail.Visibility = Visibility.Collapsed;
            #endregion
            // isNetNodeAdded stays false until an icon is dropped; Cancel Edit uses this pair to
            // tell whether the add must be undone.
            isAddingNetNode = true;
            isNetNodeAdded = false;

            #region Modify accessibility of buttons
            // The button is disabled and hidden, so the drop handler below cannot be attached
            // twice before a cancel removes it.
            btnAddNetNode.IsEnabled = false;
            btnAddNetNode.Visibility = System.Windows.Visibility.Collapsed;

            btnEditNetNode.IsEnabled = false;
            btnDeleteNetNode.IsEnabled = false;

            btnCancelAddNetNode.Visibility = System.Windows.Visibility.Visible;
            #endregion

            txtblkDeleteNetNodeDoneReminder.Visibility = Visibility.Collapsed;
            deselectCamTreeViewItems(true, 0);
            deselectMapTreeViewItems(true, String.Empty);
            deselectNetNodeTreeViewItems(true, 0, currentNetNodeType);

            // Paired with enableCanvasTransform in cancelAddNetNode.
            disableCanvasTransform();
            txtblkDropNetNodeIconReminder.Visibility = System.Windows.Visibility.Visible;
            txtblkDropNetNodeIconReminder.Foreground = System.Windows.Media.Brushes.Salmon;

            // Each add attaches one handler, and cancelAddNetNode removes one handler in the same
            // form.
            cvLayoutPane.MouseLeftButtonDown += new MouseButtonEventHandler(cvLayoutPane_MouseLeftButtonDown_DropNetNodeIcon);

            tabCam.IsEnabled = false;
            spNetworkNodeSelection.IsEnabled = false;

            // Every node of the map is redrawn without highlight while the new one is placed.
            dehighlightNetNodeInMap(currentMap);
        }

        private void dehighlightNetNodeInMap(MapEntity map)
        {
            foreach (NetNodeEntity nne in map.ListOfNetNode)
            {
                // The icon is updated without highlight and then displayed on the layout canvas
                // again.
                updateNetNodeIcon(nne, cvLayoutPane, false);
                displayNetNodeEntityInCanvas(nne, cvLayoutPane);
            }
        }

        private void btnAddSwitch_Click(object sender, RoutedEventArgs e)
        {

        }

        #endregion

        /// <summary>
        /// A null node means there is nothing to restore, so the form is reset as for a new node.
        /// Otherwise the node is selected and its details are shown with the existing-node
        /// settings. resetNetNodeConfig runs after either choice.
        /// </summary>
        private void displayOriginalNetNodeEntity(NetNodeEntity nne)
        {
            if (nne != null)
            {
                currentResetNetNodeConfig = ResetNetNodeConfig.ExistingNetNode;
                displaySelectedNetNode(nne);
                showNetNodeDetails(nne);
            }
            else
            {
                currentResetNetNodeConfig = ResetNetNodeConfig.NewNetNode;
            }
            resetNetNodeConfig();
        }

        #region Cancel AddSwitch
        private void btnCancelAddNetNode_Click(object sender, RoutedEventArgs e)
        {
            cancelAddNetNode();
        }

        /// <summary>
        /// Restores the node recorded by btnAddNetNode_Click, which is null when there was none to
        /// keep, then brings back selection, the Add button, canvas panning and the header buttons,
        /// and detaches the drop handler.
        /// </summary>
        private void cancelAddNetNode()
        {
            #region Display latest NetNode
            currentNetNodeEntity = originalNetNodeEntity;
            displayOriginalNetNodeEntity(currentNetNodeEntity);
            #endregion

            spNetworkNodeSelection.IsEnabled = true;
            tabCam.IsEnabled = true;

            // Reset button access
            btnAddNetNode.Visibility = System.Windows.Visibility.Visible;
            btnAddNetNode.IsEnabled = true;
            btnCancelAddNetNode.Visibility = System.Windows.Visibility.Collapsed;

            isAddingNetNode = false;
            // A new delegate with the same target and method equals the one attached in
            // btnAddNetNode_Click, so that handler is removed.
            cvLayoutPane.MouseLeftButtonDown -= new MouseButtonEventHandler(cvLayoutPane_MouseLeftButtonDown_DropNetNodeIcon);
            disableNetNodeIconMoving();
            enableCanvasTransform();
            txtblkDropNetNodeIconReminder.Visibility = Visibility.Collapsed;
            // The header buttons come back unless a map edit is still under way.
            enableMapButtonsUnlessMapIsEdited();
        }
        #endregion

        #endregion

        #endregion
    }
}
