/*
 * Runs the map-editing workflow of the main window: entering and cancelling New Map mode, saving
 * the edited map, and exporting the saved map for the video server. A save goes through
 * btnSaveMap_Click. It checks for a name clash in the temp XML file and commits any icon being
 * moved. Then saveMapChanges copies tempEmapFile over the saved file, moves or renames the view
 * image and recomputes which cameras are placed. Last, exportXmlForDVR copies the saved file into
 * videoServerInfoPath, strips layout-only elements, draws every map on cvExportMap to write one
 * view image per map, and restores currentMap and the layout canvas. The methods share window
 * fields such as currentMap, mapNameChanged, isNewView, tempEmapFile and savedEmapFile, and each
 * failing file or XML step passes a message naming that step to
 * Utilities.RestartEmapForXmlFileExceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;

namespace EMapCamCoverage
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        //Remove Matched Camera from Tree
        private void removeAllCamsInOneMapFromCamTree(MapEntity map)
        {
            // Takes every camera of the given map out of CamInfoTree, matching tree items to
            // cameras by channel number. If the tree ends up empty it shows a single
            // NO_CAM_IN_TREE placeholder. A map with no cameras, or an empty tree, leaves the tree
            // as it is.
            int numOfCamsInMap = map.ListOfCamera.Count;
            if (numOfCamsInMap == 0)
            {
                //Nothing to do...
            }
            else
            {
                // The channels are collected first, because tree items carry a channel in their
                // Tag rather than a reference to the camera.
                List<Int32> camChannels = new List<Int32>();
                foreach (CameraEntity cam in map.ListOfCamera)
                {
                    camChannels.Add(cam.CameraBasicInfo.Channel);
                }
                int numCamsInTree = CamInfoTree.Items.Count;
                TreeViewItem noCamTVI;
                if (numCamsInTree > 0)
                {
                    // With exactly one tree item and one camera in the map, the item is removed
                    // without comparing its Tag, and the placeholder takes its place.
                    if ((numCamsInTree == 1) && (numOfCamsInMap == 1))
                    {
                        CamInfoTree.Items.RemoveAt(0);
                        noCamTVI = new TreeViewItem { Header = NO_CAM_IN_TREE };
                        CamInfoTree.Items.Add(noCamTVI);
                    }
                    else
                    {
                        foreach (Int32 camChannel in camChannels)
                        {
                            // The break ends the scan as soon as Items has changed, so the
                            // enumerator is never advanced over a modified collection; each
                            // channel removes at most one item.
                            foreach (TreeViewItem tvi in CamInfoTree.Items)
                            {
                                // Convert.ToInt32 turns a null Tag into 0, so an item without a
                                // Tag, such as the placeholder, can only match channel 0.
                                if (Convert.ToInt32(tvi.Tag) == camChannel)
                                {
                                    CamInfoTree.Items.Remove(tvi);
                                    break;
                                }
                            }
                        }

                        // Both the placeholder and the sort run only after every channel has been
                        // handled, so the tree is rebuilt once rather than per camera.
                        if (CamInfoTree.Items.Count == 0)
                        {
                            noCamTVI = new TreeViewItem { Header = NO_CAM_IN_TREE };
                            CamInfoTree.Items.Add(noCamTVI);
                        }
                        else
                        {
                            sortAddedEntityInfoTree(CamInfoTree, false);
                        }
                    }
                }
            }
        }
        
        //Animation Control
        private void expandInfoPanes()
        {
            // Opens all four info expanders; btnCancelAddNewMap_Click calls this after a cancel to
            // undo collapseInfoPanes.
            MapInfoPane.IsExpanded = true;
            CamInfoPane.IsExpanded = true;
            SwitchInfoPane.IsExpanded = true;
            AntennaInfoPane.IsExpanded = true;
        }
        /// <summary>
        /// Closes the same four expanders; btnAddNewMap_Click calls this on entering New Map mode.
        /// </summary>
        private void collapseInfoPanes()
        {
            MapInfoPane.IsExpanded = false;
            CamInfoPane.IsExpanded = false;
            SwitchInfoPane.IsExpanded = false;
            AntennaInfoPane.IsExpanded = false;
        }

        /// <summary>
        /// Switches the window into New Map mode. It swaps the Add button for Cancel, locks
        /// editing, printing and deleting, and resets every view, crop and scale flag. It prepares
        /// imageImport with fresh transforms, clears the camera selection, strips the current map's
        /// entities from the layout canvas and deselects all trees.
        /// </summary>
        private void btnAddNewMap_Click(object sender, RoutedEventArgs e)
        {
            // Runs before currentMap is set to null further down, so it still runs with the
            // previous map loaded.
            saveCurrentTempMapFile();
            collapseInfoPanes();
            //Map configuration Process
            btnCancelAddNewMap.Visibility = Visibility.Visible;
            btnCancelAddNewMap.IsEnabled = true;
            btnAddNewMap.Visibility = Visibility.Collapsed;
            // The name shown before New Map is kept here; btnCancelAddNewMap_Click writes it back
            // into tbMapName.
            currentMapName = tbMapName.Text;
            btnAddNewMap.IsEnabled = false;
            btnEdit.IsEnabled = false;
            btnPrintMap.IsEnabled = false;
            btnDeleteMap.IsEnabled = false;
            tabGroup.IsEnabled = true;
            tabMap.IsEnabled = true;

            // addingNewMap stays true until a cancel clears it; isViewCaptured starts false
            // because no view of the new map has been captured yet.
            isViewCaptured = false;
            addingNewMap = true;

            //Clean up tbMapName
            tbMapName.IsEnabled = true;

            isNewView = true;

            //Clean up radio buttons for display format
            btnSatelliteView.IsEnabled = true;
            btnFloorPlan.IsEnabled = true;
            // Only satellite view and floor plan are offered as formats for a new map; hand
            // drawing stays disabled.
            btnHandDrawing.IsEnabled = false;

            //Clean up Mapdetail GroupBox
            gbMapConfiguration.Visibility = Visibility.Hidden;
            gbMapDetail.Visibility = Visibility.Hidden;

            //Hide web browser
            svWebBrowser.Navigate("about:blank");
            // The browser is pointed at about:blank before being collapsed, so it holds an empty
            // page while hidden.
            svWebBrowser.Visibility = Visibility.Collapsed;
            cvLayoutPane.Visibility = Visibility.Collapsed;

            // Opaque white: alpha, red, green and blue are all 255.
            cvLayoutPane.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            // Pan and zoom on the layout canvas are turned off while the new view is set up;
            // commitIconsBeingAddedOrEdited turns them back on with enableCanvasTransform.
            disableCanvasTransform();
            
            //Import image
            imageImport.Source = null;
            imageImport.Visibility = Visibility.Visible;

            //Transform image
            TransformGroup tg = new TransformGroup();
            // The group holds the ScaleTransform at index 0 and the TranslateTransform at index 1;
            // WPF applies the children in that order, so the translation is not scaled.
            ScaleTransform st = new ScaleTransform();
            tg.Children.Add(st);
            TranslateTransform tt = new TranslateTransform();
            tg.Children.Add(tt);
            imageImport.RenderTransform = tg;
            // The image takes the pan/zoom pane's laid-out size; ActualWidth and ActualHeight are
            // 0 until that pane has been through layout.
            imageImport.Width = bdPanZoomPane.ActualWidth; ;
            imageImport.Height = bdPanZoomPane.ActualHeight;
            imageImport.Stretch = System.Windows.Media.Stretch.Uniform;
            imageImport.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            imageImport.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            enableImageImportPanning();
            enableImageImportZooming();

            //Zoom Slider Action for usre to zoom
            txtblkZoomTitle.Visibility = Visibility.Collapsed;
            gdZoomSlider.Visibility = Visibility.Collapsed;
            // A slider value of 1 matches the fresh ScaleTransform, whose factors default to 1.
            sliderZoomScale.Value = 1;

            btnCaptureView.IsEnabled = true;
            btnDeleteView.IsEnabled = true;
            btnModifyView.IsEnabled = true;
            gbModifyViewPane.Visibility = Visibility.Collapsed;
            spViewGroup.Visibility = Visibility.Visible;
            spViewGroup.IsEnabled = true;
            bdPanZoomPane.Visibility = Visibility.Hidden;
            gdEmptyView.Visibility = Visibility.Visible;
            // All of these view flags start false, so the new map inherits no oversize, fit, DPI,
            // scale or modify state from the map that was showing.
            modifyOverSizedView = false;
            isViewSaved = false;
            fpIuFits = false;
            lowerThanSystemDpi = false;
            fpPixelDimMatters = false;
            viewSizeChanged = false;
            isScaleApplied = false;
            isViewModified = false;

            //Clean up text boxes for viewing client mouse/cam info
            txtblkMapMoreDetailContent.Text = "";
            // The detail text is emptied as well as collapsed, so nothing from the previous map
            // reappears when it is shown again.
            txtblkMapMoreDetailContent.Visibility = Visibility.Collapsed;

            //Clean the event listener for image manipulations
            imageImport.MouseWheel -= new MouseWheelEventHandler(imageImport_MouseWheel_Zooming);
            // Each -= removes a handler equal by target and method; if that handler is not
            // attached, the line does nothing.
            imageImport.MouseLeftButtonDown -= new MouseButtonEventHandler(imageImport_MouseLeftButtonDown_Panning);
            imageImport.MouseLeftButtonUp -= new MouseButtonEventHandler(imageImport_MouseLeftButtonUp_Centering);
            imageImport.MouseMove -= new MouseEventHandler(imageImport_MouseMove_Panning);
            imageImport.MouseRightButtonDown -= new MouseButtonEventHandler(imageImport_MouseRightButtonDown_Centering);
            sliderZoomScale.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(sliderZoomScale_ValueChanged);
            sliderZoomScale.MouseDoubleClick -= new MouseButtonEventHandler(sliderRestoreScalingFactor);

            //Disable crop button
            btnCropView.Visibility = Visibility.Visible;
            btnResetCrop.Visibility = Visibility.Collapsed;
            // Confirm stays disabled and croppingDone false until a crop has been made on the new
            // view.
            btnConfirmCrop.IsEnabled = false;
            croppingDone = false;

            //Close and clean image importing canvas for user to capture the image
            cvCroppingPane.Visibility = Visibility.Collapsed;
            // A new map starts with its name marked unchanged; btnSaveMap_Click checks for a name
            // clash only once this flag is true.
            mapNameChanged = false;
            imageCropped.Source = null;
            imageCropped.Visibility = Visibility.Collapsed;

            //Reset ChannelSelection for camera management
            resetChannelSelection(true);
            gbCamDetail.Visibility = Visibility.Collapsed;
            // Camera buttons stay off because the new map has no captured view to place cameras on
            // yet.
            tabGroup.SelectedIndex = 0;
            btnAddCam.IsEnabled = false;
            btnEditCam.IsEnabled = false;
            btnDeleteCam.IsEnabled = false;

            //Remove current map
            if (currentMap != null)
            {
                // The canvas is cleared of cameras, network nodes and connection lines before
                // currentMap is set to null.
                removeCameraEntityFromLayoutCanvas();
                removeNetNodeEntityFromLayoutCanvas();
                removeConnectionLinesFromCanvas();
                currentMap = null;
            }
            // The current camera and node go with the map; node Add waits for Capture View.
            releaseCurrentEntities();
            btnAddNetNode.IsEnabled = false;
            // The map tree is deselected with an empty name and the camera tree with channel 0;
            // the switch and antenna node trees are deselected in two separate calls, one per
            // NetNodeType.
            deselectMapTreeViewItems(true, string.Empty);
            deselectCamTreeViewItems(true, 0);
            deselectNetNodeTreeViewItems(true, 0, NetNodeType.SwitchNode);
            deselectNetNodeTreeViewItems(true, 0, NetNodeType.AntennaNode);
        }

        /// <summary>
        /// Leaves New Map mode. If no saved map exists, the user may only quit, and answering No
        /// leaves the window in New Map mode. Otherwise the normal buttons come back, the saved map
        /// is reloaded and the previous name and panes are restored.
        /// </summary>
        private void btnCancelAddNewMap_Click(object sender, RoutedEventArgs e)
        {
            // With a new server, or no saved file written yet, there is no saved map to go back
            // to, so cancelling can only ask whether to quit. Yes ends the application with exit
            // code -1.
            if (isNewServer || !File.Exists(getSavedEmapFile()))
            {
                string promptMessage = EXITING_EMAP_MSG;
                MessageBoxResult dialogResult = MessageBox.Show(promptMessage, EXITING_EMAP_TITLE,
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                switch (dialogResult)
                {
                    case MessageBoxResult.Yes:
                        {
                            Application.Current.Shutdown(-1);
                        }
                        break;
                    // No leaves every control exactly as New Map set it.
                    case MessageBoxResult.No:
                        {
                            //Nothing to do...
                        }
                        break;
                }
            }
            else
            {
                //Map configuration Process
                cancelAddingNewMap = true;
                // cancelAddingNewMap was set just above, before any control changes, and is
                // cleared only at the end of this branch, so it is true for the whole reload.
                btnCancelAddNewMap.Visibility = Visibility.Collapsed;
                btnCancelAddNewMap.IsEnabled = false;
                btnAddNewMap.Visibility = Visibility.Visible;
                btnEdit.Visibility = Visibility.Visible;
                btnDeleteMap.IsEnabled = true;
                btnPrintMap.IsEnabled = true;
                btnPrintMap.Visibility = Visibility.Visible;

                //Reset ChannelSelection for camera management
                resetChannelSelection(true);
                // The first tab is selected again, matching what New Map and a successful save do.
                tabGroup.SelectedIndex = 0;

                // Reloads from the saved file that New Map wrote through saveCurrentTempMapFile,
                // named by the same rule. If the reload fails there is no map left to delete, print
                // or restyle, so only adding a new map stays enabled.
                savedEmapFile = getSavedEmapFile();
                if(!reloadFromSavedMapFile(savedEmapFile))
                {
                    btnDeleteMap.IsEnabled = false;
                    btnPrintMap.IsEnabled = false;
                    btnAddNewMap.IsEnabled = true;
                    btnSatelliteView.IsEnabled = false;
                    btnFloorPlan.IsEnabled = false;
                }
                
                // mapNameChanged is cleared after the old name is written back, so the restored
                // name does not count as a rename at the next save.
                tbMapName.Text = currentMapName;
                mapNameChanged = false;
                addingNewMap = false;
                expandInfoPanes();
                canvasTransform();

                // The cancel is done and raised no tree selection: the user's next one counts. The
                // abandoned view's modify pane goes too.
                cancelAddingNewMap = false;
                gbModifyViewPane.Visibility = Visibility.Collapsed;
            }
        }

        //Restore inital state of ChannelSelection for camera management
        private void resetChannelSelection(bool initial)
        {
            // Both branches collapse the camera detail box and the not-in-map reminder and reset
            // the channel combo to "Select..."; initial also collapses the icon manipulation panel
            // and the in-map message.
            if (initial)
            {
                spCamIconManipulation.Visibility = Visibility.Collapsed;
                spCamInMapMsg.Visibility = Visibility.Collapsed;
                gbCamDetail.Visibility = Visibility.Collapsed;
                txtblkCamNotInMapReminder.Visibility = Visibility.Collapsed;
                // The handler is detached while the text is set, so a selection change caused by
                // setting the text does not reach cbChannelNumber_SelectionChanged. The detach and
                // attach pair leaves exactly one handler attached even if none was attached
                // before.
                cbChannelNumber.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(cbChannelNumber_SelectionChanged);
                cbChannelNumber.Text = "Select...";
                cbChannelNumber.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(cbChannelNumber_SelectionChanged);
            }
            else
            {
                gbCamDetail.Visibility = Visibility.Collapsed;
                // The same detach, set text, attach order as the initial branch, for the same
                // reason.
                cbChannelNumber.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(cbChannelNumber_SelectionChanged);
                cbChannelNumber.Text = "Select...";
                cbChannelNumber.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(cbChannelNumber_SelectionChanged);
                txtblkCamNotInMapReminder.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Saves the map being edited. A rename is first checked against the names in the temp
        /// file; a clash turns the name red and returns without saving. Otherwise pending icon
        /// edits are committed, saveMapChanges writes the files, and on success the edit UI is
        /// reset and the map is exported through exportXmlForDVR.
        /// </summary>
        private void btnSaveMap_Click(object sender, RoutedEventArgs e)
        {
            //Check if map name is in use
            if (mapNameChanged)
            {
                // Names are compared without regard to case, e.g. "Lobby" clashes with "LOBBY".
                bool inUse = checkMapNameInUse(tempEmapFile, tbMapName.Text);
                if (inUse)
                {
                    MessageBoxResult dialogResult = MessageBox.Show(MAP_NAME_EXISTS, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    // The OK case turns the name red; either way the method returns and nothing is
                    // saved.
                    switch (dialogResult)
                    {
                        case MessageBoxResult.OK:
                            {
                                tbMapName.Foreground = System.Windows.Media.Brushes.Red;
                            }
                            break;
                        default:
                            {
                            }
                            break;
                    }
                    return;
                }
            }

            // Runs before saveMapChanges, so any camera or node being added or moved has its drag
            // ended and its save routine run before the temp file is copied.
            commitIconsBeingAddedOrEdited();
            //Update GroupBox
            if (btnCancelEdit.IsEnabled)
            {
                btnCancelEdit.Visibility = Visibility.Collapsed;
                btnEdit.Visibility = Visibility.Visible;
            }
            // The icon configuration grid and its reminder and validation texts are hidden
            // whatever the outcome of the save below.
            gdCamIconConfig.Visibility = Visibility.Collapsed;
            txtblkDropCamIconReminder.Visibility = Visibility.Collapsed;
            txtblkEditCamIconReminder.Visibility = Visibility.Collapsed;
            txtblkNetNodeIdValidRange.Visibility = Visibility.Collapsed;
            txtblkNetNodeIdInUse.Visibility = Visibility.Collapsed;
            // With no channel selected (0) but a camera entity still current, that camera's icon
            // is redrawn with all-false flags before the files are written.
            if (currentSelectedCamChannel == 0)
            {
                if (currentCameraEntity != null)
                {
                    updateCameraIconColor(currentCameraEntity, cvLayoutPane, false);
                    updateCameraNumber(currentCameraEntity, cvLayoutPane, false, currentCameraEntity.Orientation, false);
                    displayCameraEntityInCanvas(currentCameraEntity, cvLayoutPane);
                }
            }

            //Save Map
            isMapSaved = saveMapChanges(false, mapNameChanged);
            // Only a successful save resets the edit state; on failure the map stays in edit mode
            // with Save enabled.
            if (isMapSaved)
            {
                // Once a save succeeds, cancelling a later New Map no longer takes the quit-only
                // branch of btnCancelAddNewMap_Click, which checks isNewServer first.
                isNewServer = false;
                btnSaveMap.IsEnabled = false;
                btnAddNewMap.IsEnabled = true;
                btnEdit.IsEnabled = true;
                btnEdit.Content = "Edit Map";
                btnDeleteMap.IsEnabled = true;
                btnPrintMap.IsEnabled = true;
                tabGroup.SelectedIndex = 0;
                tabGroup.IsEnabled = true;
                isMapBeingEdited = false;
                // Add is offered only while a map is edited.
                btnAddCam.IsEnabled = false;

                //Restore initial state of ChannelSelection for camera management
                currentSelectedCamChannel = 0;
                // The channel reset comes after currentSelectedCamChannel is set to 0, so the
                // combo and the field both show no selection.
                resetChannelSelection(true);
                deselectCamTreeViewItems(true, 0);
                
                isNetNodeEditable = false;

                // The current camera is redrawn with its normal look and then released, so no
                // camera stays selected after the save.
                if (currentCameraEntity != null)
                {
                    updateCameraIconColor(currentCameraEntity, cvLayoutPane, false);
                    updateCameraNumber(currentCameraEntity, cvLayoutPane, false, currentCameraEntity.Orientation, false);
                    displayCameraEntityInCanvas(currentCameraEntity, cvLayoutPane);
                    currentCameraEntity = null;
                }

                // When emapInternal is set the map is also written to originalMapFileName, and no
                // success box is shown.
                if (emapInternal)
                {
                    SaveEMapToXmlFile(originalMapFileName);
                }
                else
                {
                    // MAP_IS_SAVED is a format string whose placeholder gets the map name.
                    string saveSuccessMessage = string.Format(MAP_IS_SAVED, tbMapName.Text);
                    MessageBoxResult dialogResult = MessageBox.Show(saveSuccessMessage, "Success",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }

                btnPrintMap.Visibility = Visibility.Visible;
                btnPrintMap.IsEnabled = true;

                //Copy saved Emap xml file vid server information folder under VMS installation folder
                exportXmlForDVR(savedEmapFile, mapNameChanged);
                // mapNameChanged is cleared only after exportXmlForDVR has used it to remove the
                // view image saved under the old name.
                if (mapNameChanged)
                {
                    mapNameChanged = false;
                }
            }
            else
            {
                // Save stays enabled so the user can try again.
                btnSaveMap.IsEnabled = true;
            }
        }

        /// <summary>
        /// Ends any camera or node icon drag still open and saves it; when both a camera and a node
        /// are open, both blocks run. Each block resets the drag start and offset to (0,0) and
        /// turns canvas panning and zooming back on.
        /// </summary>
        private void commitIconsBeingAddedOrEdited()
        {
            if (isAddingCam || isEditingCam)
            {
                disableCameraIconMoving();

                movingIconStart = new Point(0, 0);
                movingOffset = new Point(0, 0);

                //Restore canvas panning/zooming
                enableCanvasTransform();

                saveChangesForCameras();
            }
            if (isAddingNetNode || isEditingNetNode)
            {
                disableNetNodeIconMoving();

                movingIconStart = new Point(0, 0);
                movingOffset = new Point(0, 0);

                //Restore canvas panning/zooming
                enableCanvasTransform();

                saveChangesForNetNodes();
            }
        }

        /// <summary>
        /// Builds the export copy for the video server from xmlfile. It copies the file to
        /// videoServerInfoPath, drops root-level Cameras, NetNodes and last-location elements, and
        /// strips the placement elements from every AddedCam. It draws each map on cvExportMap,
        /// saves that drawing as the map's view image, and points the map's Background at it.
        /// currentMap is swapped per map and restored at the end, and the layout canvas is redrawn.
        /// </summary>
        private void exportXmlForDVR(string xmlfile, bool nameChanged)
        {
            string exportMapInfo = videoServerInfoPath + Utilities.EXPORT_MAP_INFO_IN_XML;
            // SAVED_VIEW_IN_JPG is used as a format template with the map name as its placeholder;
            // exportMapView is set back to this raw template at the start of each map, because it
            // is formatted in place further down.
            string exportMapView = videoServerInfoPath + Utilities.SAVED_VIEW_IN_JPG;

            //Copy saved Emap xml file vid server information folder under VMS installation folder
            FileInfo exportMapFileInfo = new FileInfo(xmlfile);
            string update = "Copying saved map file for exporting";
            try
            {
                // The copy overwrites any earlier export; every later change goes to this copy,
                // never to xmlfile.
                exportMapFileInfo.CopyTo(exportMapInfo, true);
            }
            catch (Exception)
            {
                update = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, update) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, update, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                                          MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }

            //Store current map temporarily
            MapEntity currentMapStored = currentMap;
            //Fake the process for drawing current map to export png background file for every map
            int x_count = cvLayoutPane.Children.Count;
            // Children are removed from the last index down, so each RemoveAt leaves the indexes
            // still to be removed unchanged.
            if (x_count > 0)
            {
                for (int x = x_count - 1; x > -1; x--)
                {
                    cvLayoutPane.Children.RemoveAt(x);
                }
            }

            update = "Updating export XML file...";
            try
            {
                // The export copy is loaded, not the saved file, so the edits below never touch
                // the saved map file.
                XElement root = XElement.Load(exportMapInfo);
                DateTime date = DateTime.Now;
                date = date.ToLocalTime();
                string time = date.ToString();
                XAttribute vmsExportTime = new XAttribute("CreationTime", time);
                root.Add(vmsExportTime);
                // Root-level Cameras and NetNodes are removed whole; AddedCam entries inside each
                // Map are kept but trimmed below.
                if (root.Element("Cameras") != null)
                {
                    root.Element("Cameras").Remove();
                }
                if (root.Element("NetNodes") != null)
                {
                    root.Element("NetNodes").Remove();
                }
                //Get rid of unnecessary elments
                if (root.Element("LastMapLocation") != null)
                {
                    root.Element("LastMapLocation").Remove();
                }
                if (root.Element("LastFloorplanFile") != null)
                {
                    root.Element("LastFloorplanFile").Remove();
                }
                if (root.Element("Maps") != null)
                {
                    root.Element("Maps").Attribute("CurrentMap").Remove();

                    //Update all maps
                    int x_maps = root.Descendants("Map").Count();
                    // Each Map element gets its placement data stripped, an image rendered and its
                    // Background rewritten; with no Map elements only the root-level edits are
                    // saved.
                    if (x_maps > 0)
                    {
                        foreach (var grand in root.Descendants("Map"))
                        {
                            //Get rid of unnecessary elments
                            if (grand.Descendants("AddedCam").Count() > 0)
                            {
                                foreach (var lb in grand.Descendants("AddedCam"))
                                {
                                    // These elements hold icon geometry and coverage drawing data;
                                    // any other child elements of AddedCam, and all its
                                    // attributes, stay in the export.
                                    if (lb.Element("IconDims") != null)
                                    {
                                        lb.Element("IconDims").Remove();
                                    }
                                    if (lb.Element("Location") != null)
                                    {
                                        lb.Element("Location").Remove();
                                    }
                                    if (lb.Element("Orientation") != null)
                                    {
                                        lb.Element("Orientation").Remove();
                                    }
                                    if (lb.Element("AOV") != null)
                                    {
                                        lb.Element("AOV").Remove();
                                    }
                                    if (lb.Element("Reach") != null)
                                    {
                                        lb.Element("Reach").Remove();
                                    }
                                    if (lb.Element("IconWidth") != null)
                                    {
                                        lb.Element("IconWidth").Remove();
                                    }
                                    if (lb.Element("IconHeight") != null)
                                    {
                                        lb.Element("IconHeight").Remove();
                                    }
                                    if (lb.Element("IconCenter") != null)
                                    {
                                        lb.Element("IconCenter").Remove();
                                    }
                                }
                            }

                            //Save current map view to vms information folder
                            //Source
                            exportMapView = videoServerInfoPath + Utilities.SAVED_VIEW_IN_JPG;
                            string tempId = grand.Attribute("UID").Value;
                            string tempName = grand.Attribute("MapName").Value;
                            // On a rename, only the map whose UID matches the stored current map,
                            // compared as text ignoring case, has its old image under
                            // previousMapName deleted, so no image with the old name stays beside
                            // the new one.
                            if (nameChanged)
                            {
                                if (String.Compare(tempId, currentMapStored.MapUid.ToString(), true) == 0)
                                {
                                    string viewWithOldName = String.Format(exportMapView, previousMapName);
                                    if (File.Exists(viewWithOldName))
                                    {
                                        FileInfo oldView = new FileInfo(viewWithOldName);
                                        update = "Deleting map view file";
                                        try
                                        {
                                            oldView.Delete();
                                        }
                                        catch (Exception)
                                        {
                                            update = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, update) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                                            Utilities.RestartEmapForXmlFileExceptions(this, update, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                                                                      MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
                                        }
                                    }
                                }
                            }
                            // The template becomes this map's image path, and the same path is
                            // written into the map's Background at the end of the loop.
                            exportMapView = String.Format(exportMapView, tempName);
                            //Retore all maps for layout by temp one in memory based on emap xml
                            foreach (MapEntity map in currentListOfMaps)
                            {
                                // Looks up the in-memory map with the same UID, ignoring case; if
                                // none matches, currentMap keeps its previous value and that map
                                // is drawn.
                                if (String.Compare(map.MapUid.ToString(), tempId, true) == 0)
                                {
                                    currentMap = map;
                                    break;
                                }
                            }

                            // A fresh TransformGroup with one zero TranslateTransform means each
                            // map is drawn without any pan offset left from earlier drawing.
                            TransformGroup tg = new TransformGroup();
                            TranslateTransform tt = new TranslateTransform();
                            tg.Children.Add(tt);
                            cvExportMap.RenderTransform = tg;
                            //Target
                            displayCurrentMap(cvExportMap, true);
                            // displayCurrentMap with true draws currentMap onto cvExportMap; the
                            // canvas is then saved to the image file and emptied, so the next map
                            // starts on a clean canvas.
                            SaveCanvasViewToImageFile(cvExportMap, exportMapView);

                            //Fake the process for drawing current map to export png background file for every map
                            x_count = cvExportMap.Children.Count;
                            if (x_count > 0)
                            {
                                for (int x = x_count - 1; x > -1; x--)
                                {
                                    cvExportMap.Children.RemoveAt(x);
                                }
                            }

                            //Update File Path
                            grand.Attribute("Background").Value = exportMapView;
                        }
                    }

                    // The file is saved only inside the Maps branch; when there is no Maps
                    // element, the CreationTime attribute and the removals above are not written.
                    root.Save(exportMapInfo);
                }
            }
            catch (Exception)
            {
                update = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, update) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, update, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                                          MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }

            //Restore Current map in memory
            currentMap = currentMapStored;

            //Recover the layout canvas from cvExportMap
            x_count = cvExportMap.Children.Count;
            // cvExportMap is emptied again here because an exception thrown mid-loop skips the
            // in-loop clearing; after this the layout canvas is drawn again from the restored
            // currentMap.
            if (x_count > 0)
            {
                for (int x = x_count - 1; x > -1; x--)
                {
                    cvExportMap.Children.RemoveAt(x);
                }
            }

            //Recover the link between the eMap data and the current map
            displayCurrentMap(cvLayoutPane, false);
        }

        //Used only when saving map be tempertary file
        private bool checkMapNameInUse(string xmlfile, string mapName)
        {
            // Reads tempEmapFile and compares each Map's MapName with mapName, ignoring case,
            // stopping at the first match. If loading throws, the restart helper is called, and if
            // it returns, false is returned.
            string check = "Checking if map name is in use...";
            bool nameInUse = false;
            try
            {
                XElement root = XElement.Load(tempEmapFile);
                IEnumerable<XElement> temp = root.Descendants("Map");
                foreach(XElement map in temp)
                {
                    if(String.Compare(map.Attribute("MapName").Value, mapName, true) == 0)
                    {
                        nameInUse = true;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                check = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, check) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, check, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                                          MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }

            return nameInUse;
        }

        /// <summary>
        /// Writes the temp map file to the saved location. It first applies a rename when
        /// mapNameIsChanged, then moves or renames the view image and copies the temp file over
        /// savedEmapFile. With cleanUp it deletes the temp file, and it recomputes which cameras
        /// sit in a map. It returns true whenever both paths exist and the steps reach the end; a
        /// failure inside a step goes through the restart helper rather than the return value.
        /// </summary>
        private bool saveMapChanges(bool cleanUp, bool mapNameIsChanged)
        {
            bool saved = false;
            string saveProcess = "Saving map changes to XML file...";
            // If the temp file or the save folder is missing, nothing is copied and the method
            // reports that nothing was saved.
            if (File.Exists(tempEmapFile) && Directory.Exists(savedFilePath))
            {
                // A rename writes the new name into the temp file before anything else, so the map
                // element read further down already carries it.
                if (mapNameIsChanged)
                {
                    updateCurrentMapNameInXmlFile(tempEmapFile, tbMapName.Text);

                    //To reset the holder which prevent selecting same CameraBasicInfo
                    listOfCamBasicInfo = restoreListOfCameraBasicInfo(tempEmapFile);

                    currentMap.MapName = tbMapName.Text;
                    currentMap.Background = savedFilePath + String.Format(Utilities.SAVED_VIEW_IN_JPG, tbMapName.Text);

                    //Save current map name changes to memory 
                    foreach (MapEntity map in currentListOfMaps)
                    {
                        // Remove is followed at once by break, since changing the list and then
                        // advancing the foreach would throw; the renamed map ends up last in
                        // currentListOfMaps.
                        if (map.MapUid == currentMap.MapUid)
                        {
                            currentListOfMaps.Remove(map);
                            currentListOfMaps.Add(currentMap);
                            break;
                        }
                    }
                    updateMapNameInMapTree(tbMapName.Text);
                }

                // The element is read after any rename, so mapName below is the new name when one
                // was given.
                XElement savedMap = XmlFileHandler.GetCurrentMapFromXmlFile(tempEmapFile, this, backupSavedXmlFile);
                string mapName = savedMap.Attribute("MapName").Value;

                //Image File Handling
                //Delete temp saved map view file and copy it to saved location
                if (isNewView && File.Exists(currentViewTempFile))
                {
                    //Copy view file from temp to image saved location
                    FileInfo tempViewFile = new FileInfo(currentViewTempFile);
                    // isNewView is cleared before the copy is tried, so a failed copy is not tried
                    // again at the next save.
                    isNewView = false;
                    // The XML Background attribute stores only the image file name, while
                    // currentMap.Background stores the full path under savedFilePath; both are
                    // updated together.
                    string viewName = string.Format(Utilities.SAVED_VIEW_IN_JPG, mapName);
                    string savedViewPath = savedFilePath + viewName;
                    saveProcess = "Copying/deleting temp view file...";
                    try
                    {
                        tempViewFile.CopyTo(savedViewPath, true);
                        tempViewFile.Delete();

                        //Update map nodes in temp map file
                        savedMap.Attribute("Background").Value = viewName;
                        updateMapElementInXmlFile(tempEmapFile, savedMap);

                        currentMap.Background = savedViewPath;
                    }
                    catch (Exception)
                    {
                        saveProcess = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, saveProcess) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                        Utilities.RestartEmapForXmlFileExceptions(this, saveProcess, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                                                  MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
                    }
                }
                else
                {
                    //Delete temp saved map view file with original name and create a copy with new name if current map name changed
                    if (mapNameIsChanged)
                    {
                        // The Background attribute still holds the old image name here; it is
                        // overwritten only after the copy and the original-file delete below have
                        // used it.
                        string oldSavedViewPath = savedFilePath + savedMap.Attribute("Background").Value;
                        FileInfo tempViewFile = new FileInfo(oldSavedViewPath);
                        string viewName = string.Format(Utilities.SAVED_VIEW_IN_JPG, mapName);
                        string savedViewPath = savedFilePath + viewName;
                        saveProcess = "Copying/deleting temp view file with new map name...";
                        try
                        {
                            tempViewFile.CopyTo(savedViewPath, true);
                            tempViewFile.Delete();
                        }
                        catch (Exception)
                        {
                            saveProcess = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, saveProcess) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                            Utilities.RestartEmapForXmlFileExceptions(this, saveProcess, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                                                      MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
                        }
                        
                        //Delete the saved original saved view file if the view is created from eMap overwritting mode
                        if (emapInternal)
                        {
                            // The copy in originalMapDirectory is deleted only when emapInternal
                            // is set and a map was loaded.
                            if (isMapLoaded)
                            {
                                string orignalViewPath = originalMapDirectory + savedMap.Attribute("Background").Value;
                                FileInfo originalViewFile = new FileInfo(orignalViewPath);
                                saveProcess = "Deleting original saved view file...";
                                try
                                {
                                    originalViewFile.Delete();
                                }
                                catch (Exception)
                                {
                                    saveProcess = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, saveProcess) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                                    Utilities.RestartEmapForXmlFileExceptions(this, saveProcess, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                                                              MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
                                }
                            }
                        }

                        //Update map nodes in temp map file
                        savedMap.Attribute("Background").Value = viewName;
                        updateMapElementInXmlFile(tempEmapFile, savedMap);

                        currentMap.Background = savedViewPath;
                    }
                }

                // The temp file is copied whether or not the image steps above succeeded, so the
                // saved file always follows the temp file.
                FileInfo existedTempMapFile = new FileInfo(tempEmapFile);
                //Copy/Overwrite edited/created map information file to saved folder
                savedEmapFile = getSavedEmapFile();
                saveProcess = "Copying temp file to saved map file path...";
                try
                {
                    existedTempMapFile.CopyTo(savedEmapFile, true);
                }
                catch (Exception)
                {
                    saveProcess = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, saveProcess) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                    Utilities.RestartEmapForXmlFileExceptions(this, saveProcess, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                                              MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
                }
                // btnSaveMap_Click passes false, so the temp file stays in place for further edits
                // after an ordinary save.
                if (cleanUp)
                {
                    saveProcess = "Cleaning up temp map file...";
                    try
                    {
                        existedTempMapFile.Delete();
                    }
                    catch (Exception)
                    {
                        saveProcess = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, saveProcess) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                        Utilities.RestartEmapForXmlFileExceptions(this, saveProcess, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                                                  MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
                    }
                }

                //Compare VMS cam info and added cam info: update those used camera info
                XElement updateCamBasicInfo = null;
                saveProcess = "Updating camera basic info from saved XML...";
                try
                {
                    // The saved file is read back so the camera counts below come from what was
                    // just written.
                    updateCamBasicInfo = XElement.Load(savedEmapFile);
                }
                catch (Exception)
                {
                    saveProcess = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, saveProcess) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                    Utilities.RestartEmapForXmlFileExceptions(this, saveProcess, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                                              MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
                }
                if (updateCamBasicInfo != null)
                {
                    // Camera elements count the server's cameras and AddedCam elements count
                    // placed ones. For example, 8 and 8 gives allCamsInMaps true, and 8 and 7
                    // gives false.
                    currentVidServerCamCount = updateCamBasicInfo.Descendants("Camera").Count();
                    var addedCams = updateCamBasicInfo.Descendants("AddedCam");
                    if (addedCams.Count() == currentVidServerCamCount)
                    {
                        allCamsInMaps = true;
                    }
                    else
                    {
                        allCamsInMaps = false;
                    }
                    if (addedCams.Count() > 0)
                    {
                        // Pairs each placed camera's channel with the MapName of its parent
                        // element, the Map that holds it.
                        var camChannelMap = from addedCam in updateCamBasicInfo.Descendants("AddedCam")
                                            select (new
                                            {
                                                Channel = addedCam.Attribute("Channel").Value,
                                                MapName = addedCam.Parent.Attribute("MapName").Value
                                            });
                        foreach (var camMap in camChannelMap)
                        {
                            // Matching entries are only set to IsInMap true with their map's name;
                            // nothing in this loop ever sets IsInMap back to false.
                            foreach (CameraBasicInfo camInfo in listOfCamBasicInfo)
                            {
                                if (camInfo.Channel == Convert.ToInt32(camMap.Channel))
                                {
                                    camInfo.IsInMap = true;
                                    camInfo.MapName = camMap.MapName;
                                }
                            }
                        }
                    }
                }

                saved = true;
            }

            //Dynamically redisplay saved map legend
            redisplayMapLegend();
            
            // redisplayMapLegend above runs on both outcomes; the caller sets the buttons from
            // this value alone.
            return saved;
        }
    }
}
