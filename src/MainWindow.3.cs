/*
 * Switches the map and camera shown on a WPF canvas, draws everything on it, and manages the timed
 * map legend. Selecting a map or camera item in the tree first passes a series of checks: a
 * pending new-map cancel, an unfinished new map, an unsaved camera or net node, an unsaved map, or
 * a map being edited. A refused pick only deselects the item. An accepted pick clears the canvas,
 * resets the previous map's camera icons to unhighlighted, sets currentMap, records it through
 * updateCurrentMapInXmlFile and calls displayCurrentMap. displayCurrentMap sets the map image as
 * the canvas background and resets the buttons. It then draws cameras, net nodes and shown
 * connections, adds a new legend, and starts a one-second DispatcherTimer once; each tick counts
 * displayTimerCounter down and collapses the legend at zero. The rest captures the browser view as
 * a bitmap, resets the screen when an added view is deleted, and deletes the temporary view file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace EMapCamCoverage
{
    public partial class MainWindow : Window
    {
        #region Map Tree Events

        /// <summary>
        /// When legend displaying timer's tick counter has reach zero, the map legend control will hide away.
        /// Any left clickings on the map legend tab control will restart the timer.
        /// This is to achieve displaying the map legend control with a clean and nice surrounding.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void displayTimer_Tick(object sender, EventArgs e)
        {
            // The counter drops by one on each tick and stops at zero, so it never goes negative.
            // The timer fires once a second (see displayCurrentMap), so a count of 6 keeps the
            // legend open for about six seconds.
            if (displayTimerCounter > 0)
            {
                displayTimerCounter--;
            }

            // When the map legend tabcontrol has been clicked, this "if" statement will restart the counter.
            if ((displayTimerCounter == 0) && (currentMapLegend.IsClicked == true))
            {
                // A click is acted on only once the count has reached zero. Refilling the counter
                // to 6 makes the collapse check below fail on this same tick. Clearing IsClicked
                // means one click buys exactly one more period.
                displayTimerCounter = 6;

                currentMapLegend.IsClicked = false;
            }

            // Legend map will be hidden and its tab control will also be collapsed.
            if ((displayTimerCounter == 0) && (currentMapLegend.IsCollapsed == false))
            {
                // Collapsing removes the legend content and moves the control to the hidden
                // offsets. Setting IsCollapsed stops this block from running again on later
                // zero-count ticks until redisplayMapLegend sets the flag back to false.
                currentMapLegend.tabItemLegend.Content = null;
                Canvas.SetRight(currentMapLegend, MAPLEGEND_DIMS_WIDTH_HIDDEN);
                Canvas.SetBottom(currentMapLegend, MAPLEGEND_DIMS_HEIGHT_HIDDEN);

                // Half opacity marks the collapsed legend; redisplayMapLegend restores it to 1.
                currentMapLegend.Opacity = 0.5;

                currentMapLegend.IsCollapsed = true;
            }
        }

        private void redisplayMapLegend()
        {
            // The counter is refilled before the null check, so a legend created later by
            // displayCurrentMap still gets a full six-tick period.
            displayTimerCounter = 6;

            if (currentMapLegend != null)
            {
                // Putting StackPanelMapLegend back as the tab content and clearing IsCollapsed
                // lets displayTimer_Tick collapse it again when the count next runs out.
                currentMapLegend.tabItemLegend.Content = currentMapLegend.StackPanelMapLegend;
                currentMapLegend.Opacity = 1;
                currentMapLegend.IsCollapsed = false;
            }
        }
        
        /// <summary>
        /// "TreeViewItem" in MapInfoTree is a multi-purpose control, it can be a camera or a map.
        /// Selecting a TreeViewItem denoting a map will display the map on the canvas ("cvLayoutPane").
        /// In the functionality of "Viewing current map", it's used to enable functions on camera icon only.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tviMapEntity_Selected(object sender, RoutedEventArgs e)
        {
            // This handler is attached to map items, whose Tag holds the map's Guid as text.
            TreeViewItem selectedTvi = (TreeViewItem)sender;

            // While this flag is set, one selection is ignored and the flag is cleared, so the
            // next selection is handled normally. The item stays selected in this case.
            if (cancelAddingNewMap)
            {
                cancelAddingNewMap = false;

                return;
            }

            // While a new map is being added, no other map can be opened; the user is warned and
            // the selection is undone.
            if (addingNewMap)
            {
                string messageString = ADD_NEW_MAP_REMINDER;
                MessageBoxResult msgboxResult = MessageBox.Show(messageString, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);

                selectedTvi.IsSelected = false;

                return;
            }

            // When remindToSaveCamOrNetNode returns true, the switch is refused and the item is
            // deselected, as in the other checks.
            if (remindToSaveCamOrNetNode())
            {
                selectedTvi.IsSelected = false;

                return;
            }

            // currentMapTvi is assigned after the refusals below, so a refused pick leaves it at the
            // current map's item, which a rename at Save Map looks in.
            if (!isMapSaved)
            {
                // The reminder is filled in with the name in tbMapName, which holds the current
                // map's name.
                string messageString = string.Format(SAVE_MAP_REMINDER, tbMapName.Text);
                MessageBoxResult msgboxResult = MessageBox.Show(messageString, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);

                selectedTvi.IsSelected = false;

                return;
            }
            else if (isMapBeingEdited || isMapBeingDeleted)
            {
                // If the map is only being deleted, the handler returns without a message and
                // without deselecting the item; only a map being edited shows the warning and
                // deselects.
                string messageString = string.Empty;

                if (isMapBeingEdited)
                {
                    messageString = string.Format(MAP_IS_BEING_EDITED, tbMapName.Text);
                    MessageBoxResult msgboxResult = MessageBox.Show(messageString, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);

                    selectedTvi.IsSelected = false;
                }

                return;
            }

            currentMapTvi = selectedTvi;
            // After every check has passed, the channel and net node id are zeroed, so no camera
            // or net node counts as selected on the new map.
            currentSelectedCamChannel = 0;
            currentSelectedNetNodeId = 0; 

            spCamIconManipulation.Visibility = Visibility.Collapsed;

            // Any connections shown for a previously selected net node are hidden, and the reset
            // mode becomes NoNetNode.
            hideNetworkConnectionsForNetNode();

            currentResetNetNodeConfig = ResetNetNodeConfig.NoNetNode;

            // Change the states of buttons
            btnEdit.IsEnabled = true;
            // A map that has just been opened has nothing to save, so Save is off while Edit,
            // Delete and Print are on. Add New Map is enabled only when allCamsInMaps is false.
            btnSaveMap.IsEnabled = false;
            btnDeleteMap.IsEnabled = true;
            btnPrintMap.IsEnabled = true;
            if (!allCamsInMaps)
            {
                btnAddNewMap.IsEnabled = true;
            }
            // isCameraEditable goes false and the edit button's label is reset, so the camera
            // editing state ends.
            addingNewMap = false;
            isCameraEditable = false;
            btnEdit.Content = "Edit Map";

            tabGroup.SelectedItem = tabMap;

            spCamInMapMsg.Visibility = Visibility.Collapsed;

            currentSelectedCamChannel = 0;
            cbChannelNumber.IsEnabled = true;            
            // The handler is detached while "Select..." is written, so
            // cbChannelNumber_SelectionChanged does not run for a change the code made itself; it
            // is attached again right after.
            cbChannelNumber.SelectionChanged -= cbChannelNumber_SelectionChanged;
            cbChannelNumber.Text = "Select...";
            cbChannelNumber.SelectionChanged += cbChannelNumber_SelectionChanged;
            gbCamDetail.Visibility = Visibility.Collapsed;

            txtblkCamNotInMapReminder.Visibility = Visibility.Collapsed;

            // The selected map's Guid text, compared case-insensitively below against each
            // MapUid.ToString().
            string selectedEntityTag = selectedTvi.Tag.ToString();
            // Map items other than this one are deselected, along with all camera items (channel
            // 0) and the net node items of the type selected so far. The net node type then goes
            // back to None.
            deselectMapTreeViewItems(false, selectedEntityTag);            
            deselectCamTreeViewItems(true, 0);
            switch (currentNetNodeType)
            {
                case NetNodeType.AntennaNode:
                    deselectNetNodeTreeViewItems(true, 0, NetNodeType.AntennaNode);
                    break;

                case NetNodeType.SwitchNode:
                    deselectNetNodeTreeViewItems(true, 0, NetNodeType.SwitchNode);
                    break;
            }
            currentNetNodeType = NetNodeType.None;            

            MapEntity temp = null;
            // Linear search; temp stays null if no map's Guid matches the tag.
            foreach (MapEntity map in currentListOfMaps)
            {
                string mapUid = map.MapUid.ToString();
                if (string.Compare(mapUid, selectedEntityTag, true) == 0)
                {
                    temp = map;

                    break;
                }
            }

            // When no map is shown yet, the code skips straight to assigning the new map.
            if (currentMap != null)
            {
                // The map picked is the one already shown. Its cameras are reset to unhighlighted
                // and redrawn, and net nodes are drawn after them to stay on top. The method
                // returns without clearing the canvas or calling updateCurrentMapInXmlFile.
                if (string.Compare(currentMap.MapUid.ToString(), selectedEntityTag, true) == 0)
                {
                    foreach (CameraEntity camEntity in currentMap.ListOfCamera)
                    {
                        updateCameraIconColor(camEntity, cvLayoutPane, false);
                        updateCameraNumber(camEntity, cvLayoutPane, false, camEntity.Orientation, false);
                        displayCameraEntityInCanvas(camEntity, cvLayoutPane);
                    }

                    displayNetNodesInCurrentMap(cvLayoutPane, false);

                    return;
                }
                else
                {
                    // Switching maps: the old map's camera entities are reset to unhighlighted
                    // before their visuals are removed, so a later return to that map draws them
                    // plain.
                    foreach (CameraEntity camEntity in currentMap.ListOfCamera)
                    {
                        updateCameraIconColor(camEntity, cvLayoutPane, false);
                        updateCameraNumber(camEntity, cvLayoutPane, false, camEntity.Orientation, false);
                    }
                    // Children are removed from the last index down, so the indexes still to be
                    // removed stay valid. Every child goes, whatever its type, including the
                    // legend and net node visuals.
                    int numberOfEllipse = cvLayoutPane.Children.Count;
                    if (numberOfEllipse > 0)
                    {
                        for (int i = numberOfEllipse - 1; i >= 0; i--)
                        {
                            cvLayoutPane.Children.RemoveAt(i);
                        }
                    }

                    // Clearing the camera keeps tviCameraEntity_Selected's same-camera shortcut
                    // from matching a camera of the old map.
                    currentCameraEntity = null;
                }
            }

            // The new map is recorded in tempEmapFile before anything of it is drawn.
            currentMap = temp;

            updateCurrentMapInXmlFile(tempEmapFile);

            // Cameras of the new map are reset to unhighlighted, so a camera highlighted the last
            // time this map was shown appears plain.
            foreach (CameraEntity movedCam in currentMap.ListOfCamera)
            {
                updateCameraIconColor(movedCam, cvLayoutPane, false);
                updateCameraNumber(movedCam, cvLayoutPane, false, movedCam.Orientation, false);
            }

            // The lines of the previous map go first; the new map then draws those shown.
            displayConnectionsInCurrentMap(currentNetNodeEntity, false, true);

            // Passing false keeps each entity's icon objects as they are instead of rebuilding
            // them.
            displayCurrentMap(cvLayoutPane, false);
        }

        /// <summary>
        /// This event will influence and enable functions of the "MAP" tab.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tviCameraEntity_Selected(object sender, RoutedEventArgs e)
        {
            // The net node id is cleared before any check can return, so even a refused camera
            // pick leaves no net node selected.
            currentSelectedNetNodeId = 0;                                   // THIS IS CRUCIAL !!!!!

            // Unlike currentMapTvi in the map handler, currentCamTvi is set before the checks, so
            // it also points at an item whose pick is then refused.
            currentCamTvi = (TreeViewItem)sender;

            if (cancelAddingNewMap)
            {
                cancelAddingNewMap = false;

                return;
            }

            if (addingNewMap)
            {
                string messageString = ADD_NEW_MAP_REMINDER;
                MessageBoxResult msgboxResult = MessageBox.Show(messageString, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);

                currentCamTvi.IsSelected = false;
                
                return;
            }

            if (remindToSaveCamOrNetNode())
            {
                currentCamTvi.IsSelected = false;

                return;
            }

            #region Allow TreeViewCamerItem selection ONLY if its location is shown on current map

            // The item's Tag holds the camera's channel number, and every lookup below matches on
            // it. It is stored before the edit check, so a refused pick still changes
            // currentSelectedCamChannel.
            currentSelectedCamChannel = Convert.ToInt32(currentCamTvi.Tag);
            // While a map is being edited, only cameras already placed on currentMap can be
            // picked; any other camera gets the save reminder and is deselected.
            if (isMapBeingEdited)
            {
                bool isCamLocationInCurrentMap = false;
                List<CameraEntity> temp2 = currentMap.ListOfCamera;
                foreach (CameraEntity entityTemp in temp2)
                {
                    CameraEntity camEntity = entityTemp;
                    if (camEntity.CameraBasicInfo.Channel == currentSelectedCamChannel)
                    {
                        isCamLocationInCurrentMap = true;
                        break;
                    }
                }

                if (!isCamLocationInCurrentMap)
                {
                    string messageString = string.Format(SAVE_MAP_REMINDER, tbMapName.Text);
                    MessageBoxResult msgboxResult = MessageBox.Show(messageString, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);

                    currentCamTvi.IsSelected = false;

                    return;
                }
            }

            #endregion            

            hideNetworkConnectionsForNetNode();

            currentResetNetNodeConfig = ResetNetNodeConfig.NoNetNode;

            // Unsaved map: Edit goes off and Delete stays on. Saved map: Print, Delete and Save
            // all go off. Print is turned off in both cases by the line after this block.
            if (!isMapSaved)
            {
                btnEdit.IsEnabled = false;
                btnDeleteMap.IsEnabled = true;
            }
            else
            {
                btnPrintMap.IsEnabled = false;
                btnDeleteMap.IsEnabled = false;
                btnSaveMap.IsEnabled = false;
            }
            btnPrintMap.IsEnabled = false;
            addingNewMap = false;

            // Picking a camera opens the icon tools and locks the map name and channel fields.
            spCamIconManipulation.Visibility = Visibility.Visible;          // Activate "spCamIconManipulation"

            tbMapName.IsEnabled = false;                                    // Disable "tbMapName"
            cbChannelNumber.IsEnabled = false;

            tabGroup.IsEnabled = true;
            tabGroup.SelectedItem = tabCam;

            spCamInMapMsg.Visibility = Visibility.Collapsed;

            // Calling "deselectMapTreeViewItems"" due to possibility of different claim of currently highlighted item.
            txtblkCamNotInMapReminder.Visibility = Visibility.Collapsed;
            // Every map item is deselected, plus camera items other than this channel and the
            // current net node type's items. The type then goes back to None.
            deselectMapTreeViewItems(true, string.Empty);
            deselectCamTreeViewItems(false, currentSelectedCamChannel);
            switch (currentNetNodeType)
            {
                case NetNodeType.AntennaNode:
                    deselectNetNodeTreeViewItems(true, 0, NetNodeType.AntennaNode);
                    break;

                case NetNodeType.SwitchNode:
                    deselectNetNodeTreeViewItems(true, 0, NetNodeType.SwitchNode);
                    break;
            }
            currentNetNodeType = NetNodeType.None;

            // THIS IS CRUCIAL !!!!
            // When the clicked treeview belongs to a camera of current map, there will be no need to re-find the map.
            // Furthermore, the map won't necessarily be re-displayed, either.
            if (currentCameraEntity != null)
            {
                // The camera picked is the one already selected. Its icon and number are
                // highlighted again and redrawn, net nodes are redrawn on top, and the method
                // returns. The map lookup and the "Enable related functions" block are skipped, so
                // button states from the earlier pick remain.
                if (currentCameraEntity.CameraBasicInfo.Channel == currentSelectedCamChannel)
                {
                    updateCameraIconColor(currentCameraEntity, cvLayoutPane, true);
                    updateCameraNumber(currentCameraEntity, cvLayoutPane, true, 
                        currentCameraEntity.Orientation, false);

                    displayCameraEntityInCanvas(currentCameraEntity, cvLayoutPane);

                    displayNetNodesInCurrentMap(cvLayoutPane, false);

                    return;
                }
            }

            Guid mapUid = default(Guid);
            // The camera's owning map comes from listOfCamBasicInfo. If the channel is not listed,
            // mapUid stays Guid.Empty and the search below leaves temp null.
            foreach (CameraBasicInfo basicInfo in listOfCamBasicInfo)
            {
                if (basicInfo.Channel == currentSelectedCamChannel)
                {
                    mapUid = basicInfo.MapUid;
                    break;
                }
            }

            MapEntity temp = null;
            foreach (MapEntity map in currentListOfMaps)
            {
                if (map.MapUid == mapUid)
                {
                    temp = map;
                    break;
                }
            }

            // Maps are compared by reference: a different map object triggers the full clear,
            // reset, record and redraw path of the map handler, but only if a map is shown at all.
            if (currentMap != null)
            {
                // Remove the map drawing on the canvas only when the current map is not the one directed from the map tree.
                if (currentMap != temp)
                {
                    int numberOfEllipse = cvLayoutPane.Children.Count;
                    for (int i = numberOfEllipse - 1; i >= 0; i--)
                    {
                        cvLayoutPane.Children.RemoveAt(i);
                    }

                    foreach (CameraEntity camEntity in currentMap.ListOfCamera)
                    {
                        updateCameraIconColor(camEntity, cvLayoutPane, false);
                        updateCameraNumber(camEntity, cvLayoutPane, false, camEntity.Orientation, false);
                    }

                    currentMap = temp;

                    updateCurrentMapInXmlFile(tempEmapFile);

                    displayConnectionsInCurrentMap(currentNetNodeEntity, false, true);

                    displayCurrentMap(cvLayoutPane, false);
                }
                else
                {
                    // Same map: all its cameras are redrawn unhighlighted with net nodes on top.
                    // The selected camera is highlighted afterwards in the block below.
                    foreach (CameraEntity camEntity in currentMap.ListOfCamera)
                    {
                        updateCameraIconColor(camEntity, cvLayoutPane, false);
                        updateCameraNumber(camEntity, cvLayoutPane, false, camEntity.Orientation, false);
                        displayCameraEntityInCanvas(camEntity, cvLayoutPane);
                    }

                    displayNetNodesInCurrentMap(cvLayoutPane, false);
                }
            }
            else
            {
                // No map shown yet: the owning map is recorded and drawn directly, with no old
                // visuals to clear.
                currentMap = temp;

                updateCurrentMapInXmlFile(tempEmapFile);

                displayCurrentMap(cvLayoutPane, false);
            }

            #region Enable related functions

            // Prepare for the editing of the newly-selected camera icon
            isCameraEditable = true;            

            // The combo shows the picked channel but is disabled, so the channel cannot change
            // while its icon is being edited.
            cbChannelNumber.SelectedItem = currentSelectedCamChannel;  // In the "Camera" tab
            cbChannelNumber.IsEnabled = false;

            // Edit and Delete for the camera are enabled only on this path, after the owning map
            // is on screen.
            btnEditCam.IsEnabled = true;                                // Enable the following buttons in the "Camera" tab.
            btnDeleteCam.IsEnabled = true;

            // Get the camera entity for the selected camera icon.
            foreach (CameraEntity camEntity in currentMap.ListOfCamera)
            {
                // The matching entity becomes currentCameraEntity; the highlighting below and the
                // next pick's same-camera shortcut both read it.
                if (camEntity.CameraBasicInfo.Channel == currentSelectedCamChannel)
                {
                    currentCameraEntity = camEntity;
                    break;
                }
            }

            // Highlight the selected camera icon.
            updateCameraIconColor(currentCameraEntity, cvLayoutPane, true);
            // The number label is highlighted with the icon, using the entity's stored
            // Orientation, and then the entity is drawn on the canvas.
            updateCameraNumber(currentCameraEntity, cvLayoutPane, true,
                        currentCameraEntity.Orientation, false);
            displayCameraEntityInCanvas(currentCameraEntity, cvLayoutPane);

            tabGroup.SelectedIndex = 1;     // Switch to "Camera" tab.

            #endregion
        }

        #endregion

        #region Draw Map Methods

        /// <summary>
        /// Displaying the net node is in the highest order of Z axis -
        /// - this means that connections and icons are drawed before "net node"s.
        /// </summary>
        private void displayNetNodesInCurrentMap(Canvas cv, bool noHighlightedEntity)
        {
            // Nothing is drawn when there is no map, when the map has no net node list, or when
            // the list is empty.
            if ((currentMap != null) && (currentMap.ListOfNetNode != null))
            {
                List<NetNodeEntity> netNodesInMap = currentMap.ListOfNetNode;
                if (netNodesInMap.Count != 0)
                {
                    foreach (NetNodeEntity netNodeEntity in netNodesInMap)
                    {
                        // With noHighlightedEntity set, each node gets a new unhighlighted icon
                        // and number built from its location, scale factor and type, keeping its
                        // id. Otherwise its existing objects are passed on unchanged.
                        if (noHighlightedEntity)
                        {
                            // At this point, the "NetNodeType" of "netNodeEntity" will impact
                            // the final result.

                            NetNodeIcon netNodeIcon = new NetNodeIcon(netNodeEntity.Location,
                                netNodeEntity.NetNodeIcon.ScaleFactor, false, netNodeEntity.NetNodeType);
                            NetNodeNumber netNodeNumber = new NetNodeNumber(netNodeEntity.NetNodeNumber.NetNodeID,
                                netNodeEntity.Location, netNodeEntity.NetNodeIcon.ScaleFactor,
                                false, netNodeEntity.NetNodeType);

                            netNodeEntity.NetNodeIcon = netNodeIcon;
                            netNodeEntity.NetNodeNumber = netNodeNumber;
                        }

                        // After updateNetNodeIcon, the entity takes whatever the window fields
                        // currentNetNodeIcon and currentNetNodeNumber hold, so these two steps
                        // must stay in this order.
                        updateNetNodeIcon(netNodeEntity, cv, false);

                        netNodeEntity.NetNodeIcon = currentNetNodeIcon;
                        netNodeEntity.NetNodeNumber = currentNetNodeNumber;

                        // Drawing net nodes after cameras puts them above the camera icons, as the
                        // summary describes.
                        displayNetNodeEntityInCanvas(netNodeEntity, cv);
                    }
                }
            }
        }

        /// <summary>
        /// listOfSwitchesInCurrentMap is rebuilt from scratch on each call. Switches are kept when
        /// their MapUid text equals currentMap's; both sides come from Guid.ToString, so the
        /// case-sensitive compare matches equal Guids. currentMap must not be null here.
        /// </summary>
        private void displaySwitchesInCurrentMap(Canvas cv)
        {
            listOfSwitchesInCurrentMap = new List<SwitchEntity>();

            string currentMapUid = currentMap.MapUid.ToString();

            foreach (SwitchEntity switchEntity in listOfSwitches)
            {
                if (string.Compare(switchEntity.MapUid.ToString(), currentMapUid) == 0)
                {
                    listOfSwitchesInCurrentMap.Add(switchEntity);

                    // Each switch takes currentSwitchIcon after updateSwitchIcon, the same
                    // shared-field pattern as net nodes, and is then drawn.
                    updateSwitchIcon(switchEntity, cv, false);

                    switchEntity.SwitchIcon = currentSwitchIcon;

                    displaySwitchEntityInCanvas(switchEntity, cv);
                }
            }
        }

        /// <summary>
        /// Draw the currently chosen map on canvas
        /// It also draws the cameras in the map if any.
        /// </summary>
        /// <param name="cv"></param>
        /// <param name="noHighlightedEntity"></param>
        private void displayCurrentMap(Canvas cv, bool noHighlightedEntity)
        {
            #region Display map itself

            // Get the filepath of the map and draw it.
            string mapPath = currentMap.Background;

            // currentMap.Background holds the image path. It is loaded with the window and
            // backupSavedXmlFile passed along to Utilities.LoadBitmapImageFromUri.
            BitmapImage bmp = Utilities.LoadBitmapImageFromUri(mapPath, this, backupSavedXmlFile);

            ImageBrush imageBrush = new ImageBrush(bmp);
            // Setting the local to null drops only this reference; the brush still holds the
            // image.
            bmp = null;

            // Set the map as the background of the selected canvas.
            cv.Background = imageBrush;

            // The canvas takes the size stored with the map, not the bitmap's pixel size. An
            // ImageBrush stretches with Fill by default, so the image is scaled to exactly that
            // size.
            cv.Width = currentMap.MapSize.Width;
            cv.Height = currentMap.MapSize.Height;

            // Hide the group of contorls
            this.WindowState = System.Windows.WindowState.Maximized;
            // Any empty-view placeholder and the web browser are put away once a map is shown.
            gdEmptyView.Visibility = Visibility.Collapsed;
            svWebBrowser.Visibility = Visibility.Collapsed;

            // Visualize the map - the following are very crucial to "SHOW THE MAP !!!!!"
            bdPanZoomPane.Visibility = Visibility.Visible;
            // Every pane is hidden first and cv is shown last. When cv is cvLayoutPane, the hide
            // just before is undone by this final step, so the order matters.
            imageImport.Visibility = Visibility.Hidden;
            imageCropped.Visibility = Visibility.Hidden;
            cvCroppingPane.Visibility = Visibility.Hidden;
            cvLayoutPane.Visibility = Visibility.Hidden;
            cvExportMap.Visibility = Visibility.Hidden;
            cv.Visibility = Visibility.Visible;

            #endregion

            #region Revert to a state of "no further changes made"

            // Add New Map is turned on here only when some camera is still outside a map and the
            // map is saved; in every other case the earlier state is left alone.
            if (!allCamsInMaps)
            {
                if (isMapSaved)
                {
                    btnAddNewMap.IsEnabled = true;
                }
                else
                {
                    // Keep the state set at "tviMapEntity_Selected"
                }
            }
            else
            {
                // Keep the state set at "tviMapEntity_Selected"
            }
            
            // A freshly drawn map counts as unchanged: Edit on, Save off, cameras not editable.
            btnEdit.IsEnabled = true;

            btnSaveMap.IsEnabled = false;

            isCameraEditable = false;

            // Hide 'Map Group Control'
            spViewGroup.Visibility = Visibility.Collapsed;

            // Update the map information'
            gbMapDetail.Visibility = Visibility.Visible;
            gbMapConfiguration.Visibility = Visibility.Collapsed;

            // Index 0 selects the first tab of tabGroup.
            tabGroup.SelectedIndex = 0;

            // TextChanged is detached while the stored name is loaded, so tbMapName_TextChanged
            // does not fire for it. The box is then locked until editing starts.
            tbMapName.TextChanged -= tbMapName_TextChanged;
            tbMapName.Text = currentMap.MapName;
            tbMapName.TextChanged += tbMapName_TextChanged;
            tbMapName.IsEnabled = false;

            // Show "Center Map", on while the map is panned off centre
            btnCenterMap.Visibility = Visibility.Visible;
            // The Center Map button is always shown here but enabled only while mapOffCenter is
            // true.
            btnCenterMap.IsEnabled = mapOffCenter;

            // Display the map type of the loaded map.
            switch (currentMap.MapType)
            {
                // The label reuses the caption of the button for that map type. A MapType value
                // not listed here leaves the previous text in place.
                case MapType.SatelliteView:
                    txtblkMapTypeContent.Text = btnSatelliteView.Content.ToString();
                    break;

                case MapType.FloorplanView:
                    txtblkMapTypeContent.Text = btnFloorPlan.Content.ToString();
                    break;

                case MapType.HandDrawing:
                    txtblkMapTypeContent.Text = btnHandDrawing.Content.ToString();
                    break;
            }

            // Disable modification buttons
            btnCaptureView.IsEnabled = false;
            btnDeleteView.IsEnabled = false;
            btnModifyView.IsEnabled = false;

            #endregion

            #region Draw camera icons, net nodes, and connections on current map

            // Draw cameras on the corresponding location of map.            
            displayAllAddedCamerasInMap(cv, noHighlightedEntity);

            // Highlight the current map in the map tree
            highlightCurrentMapInTree();

            // Draw network nodes on the corresponding location of map
            displayNetNodesInCurrentMap(cv, noHighlightedEntity);

            // Draw the connections that are marked as shown; a new map has none yet
            if (cv == cvLayoutPane && currentMap.ListOfConnections != null)
            {
                // Passing null as the net node draws the connections marked as shown. This step
                // runs only on cvLayoutPane and only when the map has a connection list.
                displayConnectionsInCurrentMap(null, true, false);
            }

            #endregion

            #region Display map legend

            // This local is always true here, so the legend is placed with the NONETNODE offsets.
            bool isAddingNewMap = true;
            
            // A new legend is made on every call and replaces currentMapLegend, so the timer
            // handler always works on the legend most recently drawn.
            currentMapLegend = new MapLegend(isAddingNewMap);

            cv.Children.Add(currentMapLegend);

            if (isAddingNewMap)
            {
                // Let the map legend "hang" on the low right corner.
                Canvas.SetRight(currentMapLegend, MAPLEGEND_DIMS_WIDTH_FULL_NONETNODE);
                Canvas.SetBottom(currentMapLegend, MAPLEGEND_DIMS_HEIGHT_FULL_NONETNODE);
            }
            else
            {
                Canvas.SetRight(currentMapLegend, MAPLEGEND_DIMS_WIDTH_FULL);
                Canvas.SetBottom(currentMapLegend, MAPLEGEND_DIMS_HEIGHT_FULL);
            }

            // After the legend is drawed, the timer starts and the protocol will hide this legend
            // if nothing has been done for given ticks.
            if (!isDisplayTimerStarted && !currentMapLegend.IsCollapsed)
            {
                // The counter is filled and the timer created only on the first call;
                // isDisplayTimerStarted is never cleared here. Later maps reuse the running timer,
                // which reaches the new legend through currentMapLegend.
                displayTimerCounter = 6;
                isDisplayTimerStarted = true;

                // The timer value not to be tampered with!!!!!
                System.Windows.Threading.DispatcherTimer dispTimer 
                    = new System.Windows.Threading.DispatcherTimer();
                // The timer lives only in this local, but DispatcherTimer stays alive while it is
                // running, so ticks keep coming after this method returns.
                dispTimer.Tick += new EventHandler(displayTimer_Tick);
                // One tick per second: with the count at 6, a legend left alone collapses about
                // six seconds after it is drawn.
                dispTimer.Interval = new TimeSpan(0, 0, 1);
                dispTimer.Start();
            }

            // If the count already ran out for an earlier legend, the new one starts collapsed,
            // using the same steps as displayTimer_Tick; redisplayMapLegend opens it again.
            if (displayTimerCounter == 0)
            {
                currentMapLegend.tabItemLegend.Content = null;
                Canvas.SetRight(currentMapLegend, MAPLEGEND_DIMS_WIDTH_HIDDEN);
                Canvas.SetBottom(currentMapLegend, MAPLEGEND_DIMS_HEIGHT_HIDDEN);

                currentMapLegend.Opacity = 0.5;

                currentMapLegend.IsCollapsed = true;
            }

            #endregion
        }

        private void highlightCurrentMapInTree()
        {
            // Only the top-level items of MapInfoTree are searched, and items with a null Tag are
            // left untouched.
            foreach (TreeViewItem item in MapInfoTree.Items)
            {
                if (item.Tag != null)
                {
                    // The matching item gets a blue one-pixel border and becomes currentMapTvi.
                    // Other items lose the border, but their padding stays as it is.
                    if (string.Compare(item.Tag.ToString(), currentMap.MapUid.ToString()) == 0)
                    {
                        item.BorderThickness = new Thickness(1);
                        item.BorderBrush = Brushes.Blue;
                        item.Padding = new Thickness(1, 0, 5, 0);
                        currentMapTvi = item;
                    }
                    else
                    {
                        item.BorderThickness = new Thickness(0);
                    }
                }
            }
        }

        /// <summary>
        /// Draw all added cameras in current map
        /// </summary>
        /// <param name="cv"></param>
        private void displayAllAddedCamerasInMap(Canvas cv, bool noHighlightedEntity)
        {
            // Nothing is drawn for a missing map, a missing camera list or an empty one.
            if ((currentMap != null) && (currentMap.ListOfCamera != null))
            {
                List<CameraEntity> camEntityList = currentMap.ListOfCamera;

                if (camEntityList.Count != 0)
                {
                    foreach (CameraEntity camEntity in camEntityList)
                    {
                        if (noHighlightedEntity)
                        {
                            // With noHighlightedEntity set, each camera gets a new unhighlighted
                            // icon that keeps its mic state. The number label is built afterwards
                            // from the new icon's width and height, so the icon must be assigned
                            // first.
                            CameraIcon camIcon = new CameraIcon(camEntity.Location, camEntity.CamIconSize,
                                false, camEntity.CameraBasicInfo.IsMicOn);
                            camEntity.CameraIcon = camIcon;

                            CameraBasicInfo basicInfo = camEntity.CameraBasicInfo;
                            CameraNumber camNumber = new CameraNumber(basicInfo.Channel, camEntity.Location,
                                camEntity.CameraIcon.CamIconWidth, camEntity.CameraIcon.CamIconHeight,
                                false, camEntity.Orientation);
                            camEntity.CameraNumber = camNumber;
                        }

                        displayCameraEntityInCanvas(camEntity, cv);
                    }
                }
            }
        }

        #endregion

        #region Handling Event from "RadioButton"s

        /// <summary>
        /// "Capture me" will capture the "svWebBrowser" on screen positions of which
        /// the image to be cropped, and let it be the imported image for map construction.
        /// </summary>
        /// <returns></returns>
        private BitmapImage captureWebBrowserView()
        {
            // The visible size of the browser decides how much of the screen is copied below.
            double webBrowserWidth = svWebBrowser.ActualWidth;
            double webBrowserHeight = svWebBrowser.ActualHeight;

            Size pixelSize = new Size(webBrowserWidth, webBrowserHeight);

            // One DPI value, SYSTEMDISPLAY_DPI, is used for both axes of the rendered bitmap.
            double dpi = SYSTEMDISPLAY_DPI;
            double dpiY = dpi;

            Rect svBeforeModified = new Rect(pixelSize);
            Rect svAfterModified = svBeforeModified;

            // The content bounds set the position and size of the output bitmap, while the copy
            // size comes from the ActualWidth and ActualHeight values above.
            svAfterModified = VisualTreeHelper.GetContentBounds(svWebBrowser);

            // The content's top-left is turned into screen coordinates and truncated to whole
            // pixels for CopyFromScreen.
            Point p = svWebBrowser.PointToScreen(svAfterModified.TopLeft);
            Point ptViewScreen = new Point((int)p.X, (int)p.Y);

            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap((int)svAfterModified.Width, (int)svAfterModified.Height);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp);

            // CopyFromScreen copies whatever is on screen at that spot, so any window covering the
            // browser ends up in the image.
            g.CopyFromScreen((int)ptViewScreen.X, (int)ptViewScreen.Y,
                0, 0, new System.Drawing.Size((int)pixelSize.Width, (int)pixelSize.Height));
            g.Dispose();

            RenderTargetBitmap renderBmp = new RenderTargetBitmap(
                (int)svAfterModified.Width, (int)svAfterModified.Height, dpi, dpiY, PixelFormats.Default);
            svWebBrowser.Measure(pixelSize);
            svWebBrowser.Arrange(svAfterModified);
            renderBmp.Render(svWebBrowser);

            JpegBitmapEncoder jpgEncoder = new JpegBitmapEncoder();
            jpgEncoder.Frames.Add(BitmapFrame.Create(renderBmp));

            MemoryStream memStream = new MemoryStream();
            jpgEncoder.Save(memStream);
            memStream.Close();

            // The returned image is built from the screen copy. It is converted before bmp is
            // disposed, so this order must be kept.
            BitmapImage bmpToBeReturned = Utilities.Bitmap2BitmapImage(bmp);
            bmp.Dispose();

            return bmpToBeReturned;
        }


        /// <summary>
        /// Client choses to delete the added view.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDeleteView_Click(object sender, RoutedEventArgs e)
        {
            string msgBoxString = "Do you want to delete current view?";
            string msgBoxCaption = "Confirmation";
            MessageBoxButton msgBoxBtn = MessageBoxButton.YesNo;
            MessageBoxImage msgBoxImage = MessageBoxImage.Warning;

            // Choosing No leaves everything unchanged; only Yes resets the view.
            MessageBoxResult msgBoxResult = MessageBox.Show(msgBoxString, msgBoxCaption, msgBoxBtn, msgBoxImage);

            switch (msgBoxResult)
            {
                case MessageBoxResult.No:
                    break;

                case MessageBoxResult.Yes:
                    // "btnCenterMap" will be in collapsed state
                    btnCenterMap.Visibility = Visibility.Collapsed;                        

                    btnAddNewMap.Visibility = Visibility.Collapsed;

                    // Roll back to a similar state as the one after "btnAddNewMap_Click"
                    btnCancelAddNewMap.Visibility = Visibility.Visible;
                    // Satellite and floor plan choices are enabled and hand drawing is disabled,
                    // matching the state after starting a new map.
                    btnCancelAddNewMap.IsEnabled = true;
                    btnSatelliteView.IsEnabled = true;
                    btnFloorPlan.IsEnabled = true;
                    btnHandDrawing.IsEnabled = false;
                    gbMapConfiguration.Visibility = Visibility.Hidden;
                    gbMapDetail.Visibility = Visibility.Hidden;
                    // Navigating to about:blank unloads the page that the view was captured from.
                    svWebBrowser.Navigate("about:blank");
                    svWebBrowser.Visibility = Visibility.Hidden;

                    // Remove to-be-deleted view, and substitute it with a clean one.
                    cvLayoutPane.Visibility = Visibility.Collapsed;
                    // The layout canvas is given an opaque white background in place of the
                    // deleted map image.
                    cvLayoutPane.Background = new SolidColorBrush(Color.FromArgb(0xff, 0xff, 0xff, 0xff));

                    // Disable any transformation here to make a new instance.
                    disableCanvasTransform();

                    imageImport.Source = null;
                    imageImport.Visibility = Visibility.Visible;
                    // A PDF shown in the browser goes with the view.
                    isPdfLoaded = false;

                    // A new identity transform group is built, scale first and translate second,
                    // so the next imported image starts unzoomed and centered.
                    TransformGroup transformGroup = new TransformGroup();
                    ScaleTransform lastScale = new ScaleTransform();
                    transformGroup.Children.Add(lastScale);
                    TranslateTransform lastTranslate = new TranslateTransform();
                    transformGroup.Children.Add(lastTranslate);

                    imageImport.RenderTransform = transformGroup;

                    // The import image is sized to the pan/zoom pane's current actual size and
                    // shown uniformly scaled and centered.
                    imageImport.Width = bdPanZoomPane.ActualWidth;
                    imageImport.Height = bdPanZoomPane.ActualHeight;
                    imageImport.Stretch = System.Windows.Media.Stretch.Uniform;
                    imageImport.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    imageImport.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                    enableImageImportPanning();
                    enableImageImportZooming();

                    txtblkZoomTitle.Visibility = Visibility.Collapsed;
                    gdZoomSlider.Visibility = Visibility.Collapsed;
                    // The zoom slider goes back to 1, with its title and panel hidden.
                    sliderZoomScale.Value = 1;

                    btnModifyView.IsEnabled = true;
                    gbModifyViewPane.Visibility = Visibility.Collapsed;
                    spViewGroup.Visibility = Visibility.Visible;
                    bdPanZoomPane.Visibility = Visibility.Hidden;
                    gdEmptyView.Visibility = Visibility.Visible;

                    // All view-state flags are cleared, so the next view starts with no crop,
                    // scale, size or DPI decisions carried over.
                    modifyOverSizedView = false;
                    isViewSaved = false;
                    fpIuFits = false;
                    lowerThanSystemDpi = false;
                    fpPixelDimMatters = false;
                    viewSizeChanged = false;
                    isScaleApplied = false;
                    isViewModified = false;

                    txtblkMapMoreDetailContent.Text = "";
                    txtblkMapMoreDetailContent.Visibility = Visibility.Collapsed;

                    // Detach panning and zooming handlers from the imported image and the slider.
                    imageImport.MouseWheel -= imageImport_MouseWheel_Zooming;
                    imageImport.MouseLeftButtonDown -= imageImport_MouseLeftButtonDown_Panning;
                    imageImport.MouseLeftButtonUp -= imageImport_MouseLeftButtonUp_Centering;
                    imageImport.MouseMove -= imageImport_MouseMove_Panning;
                    imageImport.MouseRightButtonDown -= imageImport_MouseRightButtonDown_Centering;
                    sliderZoomScale.ValueChanged -= sliderZoomScale_ValueChanged;
                    sliderZoomScale.MouseDoubleClick -= sliderRestoreScalingFactor;

                    // Reset the cropping controls.
                    btnCropView.Visibility = Visibility.Visible;
                    btnResetCrop.Visibility = Visibility.Collapsed;
                    btnConfirmCrop.IsEnabled = false;
                    btnDoneCrop.Visibility = Visibility.Collapsed;
                    croppingDone = false;
                    cvCroppingPane.Visibility = Visibility.Collapsed;

                    mapNameChanged = false;

                    // Brushing native image (- the one which resulted from WebBrowser capturing).
                    imageCropped.Source = null;
                    imageCropped.Visibility = Visibility.Collapsed;
                    // The cropped image is cleared and its rotation set back to 0, with the
                    // rotation controls disabled and hidden.
                    rotateCroppedView(0);
                    btnCancelRotation.IsEnabled = false;
                    spRotateCropped.Visibility = Visibility.Collapsed;

                    // Disable camera-modifying function group
                    cbChannelNumber.SelectionChanged -= cbChannelNumber_SelectionChanged;
                    cbChannelNumber.Text = "Select...";
                    cbChannelNumber.SelectionChanged += cbChannelNumber_SelectionChanged;
                    gbCamDetail.Visibility = Visibility.Collapsed;

                    txtblkCamNotInMapReminder.Visibility = Visibility.Collapsed;
                    break;
            }
        }        

        #endregion        

        private void removeTemporaryViewFile()
        {
            // Check whether there is any view file that has not been saved.
            string exceptionCaption = "Removing temp view file";
            // A missing directory or file is not an error; the method then does nothing.
            if (Directory.Exists(tempFilePath))
            {
                if (File.Exists(currentViewTempFile))
                {
                    try
                    {
                        // Any exception while deleting ends up in the restart path below, not back
                        // with the caller.
                        File.Delete(currentViewTempFile);
                    }
                    catch (Exception)
                    {
                        // The message is MISSING_VALID_INFO_IN_XMLFILE filled in with this
                        // caption, followed on a new line by the restart message. It is passed
                        // with backupSavedXmlFile to RestartEmapForXmlFileExceptions.
                        exceptionCaption = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, exceptionCaption) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                        Utilities.RestartEmapForXmlFileExceptions(this, exceptionCaption, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                            MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
                    }
                }
            }
        }
    }
}
