using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EMapCamCoverage
{
    public partial class MainWindow : Window
    {
        #region Camera handling

        #region Channel selection

        private void cbChannelNumber_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Writing "Select..." or emptying the list leaves no channel selected; nothing to show.
            if (cbChannelNumber.SelectedItem == null)
            {
                return;
            }

            currentSelectedCamChannel = (int)cbChannelNumber.SelectedItem;
            foreach (CameraBasicInfo cbi in listOfCamBasicInfo)
            {
                if (cbi.Channel == currentSelectedCamChannel)
                {
                    currentCamBasicInfo = cbi;
                    break;
                }
            }

            txtblkCamNameContent.Text = currentCamBasicInfo.Name;
            txtblkCamModelContent.Text = currentCamBasicInfo.Model;
            txtblkCamIPContent.Text = currentCamBasicInfo.IP;
            // The text boxes that internal mode opens for editing show the picked camera too.
            tbCamName.Text = currentCamBasicInfo.Name;
            tbCamModel.Text = currentCamBasicInfo.Model;
            tbCamIP.Text = currentCamBasicInfo.IP;
            gbCamDetail.Visibility = Visibility.Visible;

            if (currentCamBasicInfo.IsInMap)
            {
                txtblkCamInMapMsg.Text = CAM_IN_MAP_MSG + currentCamBasicInfo.MapName;
                spCamInMapMsg.Visibility = Visibility.Visible;
                txtblkCamNotInMapReminder.Visibility = Visibility.Collapsed;
                btnAddCam.IsEnabled = false;

                // A camera of the current map gets ready for editing when cameras are editable.
                if (isCameraEditable && getCurrentCameraEntity() != null)
                {
                    dehighlightCameraInMap(currentMap);
                    readyCameraIcon();
                    btnEditCam.IsEnabled = true;
                    btnDeleteCam.IsEnabled = true;
                }
            }
            else
            {
                spCamInMapMsg.Visibility = Visibility.Collapsed;
                // A camera is added only while a map is edited.
                if (isCameraEditable && isMapBeingEdited)
                {
                    txtblkCamNotInMapReminder.Visibility = Visibility.Collapsed;
                    btnAddCam.Visibility = Visibility.Visible;
                    btnAddCam.IsEnabled = true;
                }
                else
                {
                    txtblkCamNotInMapReminder.Text = (addingNewMap && !isViewCaptured) ? CAPTURE_VIEW_TO_ADD_CAM : CAM_NOT_IN_MAP_REMINDER;
                    txtblkCamNotInMapReminder.Visibility = Visibility.Visible;
                    btnAddCam.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Highlights the camera of the selected channel on the current map and loads its size,
        /// angle of view, reach and orientation into the controls, since a drag rebuilds the
        /// camera from them.
        /// </summary>
        private void readyCameraIcon()
        {
            currentCameraEntity = getCurrentCameraEntity();
            if (currentCameraEntity == null)
            {
                return;
            }
            // The list's entry for the channel, which Delete resets and a new Add builds on.
            currentCamBasicInfo = listOfCamBasicInfo.Find(cbi => cbi.Channel == currentCameraEntity.CameraBasicInfo.Channel);

            displayCurrentCameraHighlighted();
            currentCircleSector = currentCameraEntity.CircleSector;

            // Sets the slider ranges and attaches the handlers; each value is then loaded with its
            // handler detached, so loading does not redraw the camera.
            InitializeControlsForCameraSetup();
            currentCamIconSize = currentCameraEntity.CamIconSize;

            sliderCamIconSize.ValueChanged -= sliderCamIconSize_ValueChanged;
            sliderCamIconSize.Value = currentCamIconSize.CamBodyWidth / new CamIconSize().CamBodyWidth;
            sliderCamIconSize.ValueChanged += sliderCamIconSize_ValueChanged;
            txtblkCurrentIconSize.Text = "(size " + sliderCamIconSize.Value + ")";

            sliderAovRange.ValueChanged -= sliderAovRange_ValueChanged;
            sliderAovRange.Value = currentCircleSector.Aov;
            sliderAovRange.ValueChanged += sliderAovRange_ValueChanged;
            txtblkCurrentAOV.Text = "(" + Math.Round(sliderAovRange.Value, 1) + "°)";

            sliderReachRange.ValueChanged -= sliderReachRange_ValueChanged;
            sliderReachRange.Value = currentCircleSector.Reach;
            sliderReachRange.ValueChanged += sliderReachRange_ValueChanged;

            tbOrientationInDegree.TextChanged -= tbOrientationInDegree_TextChanged;
            tbOrientationInDegree.Text = currentCameraEntity.Orientation + "°";
            tbOrientationInDegree.TextChanged += tbOrientationInDegree_TextChanged;

            spCamIconManipulation.Visibility = Visibility.Visible;
        }

        private void dehighlightCameraInMap(MapEntity map)
        {
            foreach (CameraEntity ce in map.ListOfCamera)
            {
                updateCameraIconColor(ce, cvLayoutPane, false);
                updateCameraNumber(ce, cvLayoutPane, false, ce.Orientation, false);
                displayCameraEntityInCanvas(ce, cvLayoutPane);
            }
        }

        #endregion

        #region Add/Edit/Delete methods

        private void btnAddCam_Click(object sender, RoutedEventArgs e)
        {
            btnAddNewMap.IsEnabled = false;
            btnEdit.IsEnabled = false;
            btnPrintMap.IsEnabled = false;
            btnDeleteMap.IsEnabled = false;

            isAddingCam = true;
            isCamIconAdded = false;

            btnAddCam.IsEnabled = false;
            btnAddCam.Visibility = Visibility.Collapsed;
            btnEditCam.IsEnabled = false;
            btnDeleteCam.IsEnabled = false;
            btnCancelAddCam.Visibility = Visibility.Visible;

            // Every camera of the map is drawn unselected; the new one becomes current on the drop.
            dehighlightCameraInMap(currentMap);
            currentCameraEntity = null;
            InitializeControlsForCameraSetup();

            deselectCamTreeViewItems(true, 0);
            deselectMapTreeViewItems(true, String.Empty);

            disableCanvasTransform();
            spCamIconManipulation.Visibility = Visibility.Visible;
            txtblkDropCamIconReminder.Text = DROPCAMICON_REMINDER;
            txtblkDropCamIconReminder.Visibility = Visibility.Visible;
            txtblkDropCamIconReminder.Foreground = Brushes.Salmon;

            // The drop handler places the icon on the next canvas click and then removes itself.
            cvLayoutPane.MouseLeftButtonDown += new MouseButtonEventHandler(cvLayoutPane_MouseLeftButtonDown_DropCameraIcon);

            tabNetworkNode.IsEnabled = false;
            cbChannelNumber.IsEnabled = false;
        }

        private void btnCancelAddCam_Click(object sender, RoutedEventArgs e)
        {
            cancelAddCam();
        }

        /// <summary>
        /// Undoes an Add whose icon was not dropped yet.
        /// </summary>
        private void cancelAddCam()
        {
            cbChannelNumber.IsEnabled = true;
            tabNetworkNode.IsEnabled = true;

            btnAddCam.Visibility = Visibility.Visible;
            // Add is offered only while a map is edited.
            btnAddCam.IsEnabled = isMapBeingEdited;
            btnCancelAddCam.Visibility = Visibility.Collapsed;

            isAddingCam = false;
            cvLayoutPane.MouseLeftButtonDown -= new MouseButtonEventHandler(cvLayoutPane_MouseLeftButtonDown_DropCameraIcon);
            disableCameraIconMoving();
            enableCanvasTransform();
            txtblkDropCamIconReminder.Visibility = Visibility.Collapsed;
            enableMapButtonsUnlessMapIsEdited();
        }

        private void btnEditCam_Click(object sender, RoutedEventArgs e)
        {
            // Edit and Delete are also enabled when no camera of the current map is selected.
            if (getCurrentCameraEntity() == null)
            {
                return;
            }

            btnAddNewMap.IsEnabled = false;
            btnEdit.IsEnabled = false;
            // Outside map edit mode the edit is saved with Save Map.
            if (!isMapBeingEdited)
            {
                getButtonsReadyToSaveMapChanges();
            }

            isEditingCam = true;

            btnEditCam.IsEnabled = false;
            btnAddCam.IsEnabled = false;
            btnDeleteCam.IsEnabled = false;
            gdCamIconConfig.Visibility = Visibility.Visible;
            txtblkEditCamIconReminder.Text = EDITCAMICON_REMINDER;
            txtblkEditCamIconReminder.Visibility = Visibility.Visible;
            tabNetworkNode.IsEnabled = false;
            cbChannelNumber.IsEnabled = false;

            disableCanvasTransform();

            readyCameraIcon();
            // The copy keeps the camera as it was, for cancelSaveCam.
            originalCameraEntity = CloneCameraEntity(currentCameraEntity);

            // The move handler is attached only while editing; disableCameraIconMoving detaches it.
            cvLayoutPane.MouseLeftButtonDown += cvLayoutPane_MouseLeftButtonDown_MoveCameraIcon;
        }

        private void btnDeleteCam_Click(object sender, RoutedEventArgs e)
        {
            CameraEntity selectedCamera = getCurrentCameraEntity();
            if (selectedCamera == null)
            {
                return;
            }
            currentCameraEntity = selectedCamera;
            int camChannel = currentCameraEntity.CameraBasicInfo.Channel;

            if (MessageBox.Show(string.Format(DELETE_CAMERA_ICON_MESSAGETEXT, camChannel), "Confirmation",
                MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            {
                return;
            }

            btnDeleteCam.IsEnabled = false;
            btnEditCam.IsEnabled = false;
            btnAddCam.IsEnabled = isMapBeingEdited;
            isAddingCam = false;
            isEditingCam = false;

            // The camera leaves the map list, the canvas, the XML file and the tree, and its
            // channel is free to be added again.
            currentMap.ListOfCamera.Remove(currentCameraEntity);
            removeCameraEntityFromCanvas(currentCameraEntity, cvLayoutPane);
            removeCameraEntityFromXmlFile(currentCameraEntity, tempEmapFile);
            updateEndPointsInXmlFile(camChannel, DeviceType.Camera, 0, tempEmapFile);
            removeEntityFromEntityInfoTree(camChannel, CamInfoTree, NO_CAM_IN_TREE, false);
            // The lines ending at the camera leave the map's list and the canvas.
            if (currentMap.ListOfConnections != null)
            {
                currentMap.ListOfConnections.RemoveAll(nc => nc.EndPoint == currentCameraEntity.Location);
                displayConnectionsInCurrentMap(null, true, false);
            }
            foreach (CameraBasicInfo cbi in listOfCamBasicInfo)
            {
                if (cbi.Channel == camChannel)
                {
                    cbi.IsInMap = false;
                    cbi.MapName = "n/a";
                    cbi.MapUid = Guid.Empty;
                }
            }
            spCamInMapMsg.Visibility = Visibility.Collapsed;

            currentCameraEntity = null;
            currentCameraIcon = null;
            currentCircleSector = null;
            currentCamereNumber = null;
            allCamsInMaps = false;

            isMapSaved = false;
            btnPrintMap.IsEnabled = false;
            // Outside map edit mode the deletion is written out at once; in edit mode it waits for
            // the map save.
            if (!isMapBeingEdited)
            {
                saveChangesForSingleIcon(TabGroupIndex.CamTab);
            }
        }

        #endregion

        #region Save/Cancel methods

        private void saveChangesForCameras()
        {
            // The sector shown while the camera was changed takes the map's hidden coverage back.
            if (currentCameraEntity != null && currentMap.ListOfHiddenEntity.Contains(HiddenEntity.CircleSector))
            {
                cvLayoutPane.Children.Remove(currentCameraEntity.CircleSector);
                currentCameraEntity.CircleSector.IsHidden = true;
            }

            if (isAddingCam)
            {
                // Add was clicked but no icon was dropped: there is no new camera to save.
                if (!isCamIconAdded)
                {
                    cancelAddCam();
                }
                else
                {
                    isAddingCam = false;
                    isCamIconAdded = false;

                    btnEditCam.IsEnabled = true;
                    btnDeleteCam.IsEnabled = true;
                    btnCancelAddCam.Visibility = Visibility.Collapsed;
                    btnAddCam.Visibility = Visibility.Visible;
                    btnAddCam.IsEnabled = false;
                    cbChannelNumber.IsEnabled = true;
                    tabNetworkNode.IsEnabled = true;

                    // The camera tree finds a camera's map through the MapUid of its basic info.
                    currentCameraEntity.MapUid = currentMap.MapUid;
                    currentCameraEntity.CameraBasicInfo.IsInMap = true;
                    currentCameraEntity.CameraBasicInfo.MapName = currentMap.MapName;
                    currentCameraEntity.CameraBasicInfo.MapUid = currentMap.MapUid;

                    currentMap.ListOfCamera.Add(currentCameraEntity);
                    saveCameraEntityInXmlFile(currentCameraEntity, tempEmapFile);
                    addCameraInCamInfoPane(currentCameraEntity);
                }
            }

            if (isEditingCam)
            {
                isEditingCam = false;

                btnEditCam.IsEnabled = true;
                btnDeleteCam.IsEnabled = true;
                cbChannelNumber.IsEnabled = true;
                tabNetworkNode.IsEnabled = true;

                // The edited entity is the one in the map list, so only its drawing and its XML
                // entry are renewed.
                displayCurrentCameraHighlighted();

                updateCameraEntityInXmlFile(currentCameraEntity, tempEmapFile);
                originalCameraEntity = null;
                refreshShownConnections();
            }
        }

        /// <summary>
        /// Ends a camera add or edit without saving; an edited camera gets its state from before
        /// the edit back.
        /// </summary>
        private void cancelSaveCam()
        {
            // The part shared with an add before the drop; the placed or edited channel is not
            // offered for Add again.
            cancelAddCam();
            btnAddCam.IsEnabled = false;

            isCamIconAdded = false;
            isEditingCam = false;

            gdCamIconConfig.Visibility = Visibility.Collapsed;
            txtblkEditCamIconReminder.Visibility = Visibility.Collapsed;

            if (currentCameraEntity != null)
            {
                removeCameraEntityFromCanvas(currentCameraEntity, cvLayoutPane);
            }

            if (originalCameraEntity != null)
            {
                currentMap.ListOfCamera.Remove(currentCameraEntity);
                currentCameraEntity = originalCameraEntity;

                // The copy has no number yet, so it is built before the camera is drawn.
                displayCurrentCameraHighlighted();
                currentMap.ListOfCamera.Add(currentCameraEntity);
                currentCircleSector = currentCameraEntity.CircleSector;
                btnEditCam.IsEnabled = true;
                btnDeleteCam.IsEnabled = true;
            }
            else
            {
                currentCameraEntity = null;
            }
            originalCameraEntity = null;
        }

        /// <summary>
        /// Draws the current camera highlighted with its number rebuilt, and points the current
        /// icon and number at that drawing.
        /// </summary>
        private void displayCurrentCameraHighlighted()
        {
            updateCameraIconColor(currentCameraEntity, cvLayoutPane, true);
            updateCameraNumber(currentCameraEntity, cvLayoutPane, true, currentCameraEntity.Orientation, false);
            displayCameraEntityInCanvas(currentCameraEntity, cvLayoutPane);
            currentCameraIcon = currentCameraEntity.CameraIcon;
            currentCamereNumber = currentCameraEntity.CameraNumber;
        }

        /// <summary>
        /// Saves the map for one added, edited or deleted camera or network node outside map edit
        /// mode, then returns to the given tab, which the map redisplay leaves.
        /// </summary>
        private void saveChangesForSingleIcon(TabGroupIndex tabGroupIndex)
        {
            isMapSaved = saveMapChanges(false, false);
            if (!isMapSaved)
            {
                return;
            }

            btnSaveMap.IsEnabled = false;
            btnEdit.IsEnabled = true;
            btnDeleteMap.IsEnabled = true;
            btnPrintMap.IsEnabled = true;
            if (!allCamsInMaps)
            {
                btnAddNewMap.IsEnabled = true;
            }

            exportXmlForDVR(savedEmapFile, false);

            string saveSuccessMessage = string.Format(MAP_IS_SAVED, tbMapName.Text);
            switch (tabGroupIndex)
            {
                case TabGroupIndex.CamTab:
                    saveSuccessMessage = string.Format(CAM_IS_SAVED, currentSelectedCamChannel);
                    break;
                case TabGroupIndex.NetNodeTab:
                    // After a delete the entity is gone and the selected id names the node.
                    int netNodeId = (currentNetNodeEntity != null) ? currentNetNodeEntity.NetNodeNumber.NetNodeID : currentSelectedNetNodeId;
                    saveSuccessMessage = string.Format((currentNetNodeType == NetNodeType.AntennaNode) ? ANT_IS_SAVED : SW_IS_SAVED, netNodeId);
                    break;
            }
            // As on Save Map, an -internal session also writes the user's file.
            if (emapInternal)
            {
                SaveEMapToXmlFile(originalMapFileName);
            }
            else
            {
                MessageBox.Show(saveSuccessMessage, "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            tabGroup.SelectedIndex = (int)tabGroupIndex;
        }

        #endregion

        #region Camera controls

        /// <summary>
        /// The slider scales the smallest icon from 1 to 4 times.
        /// </summary>
        private void sliderCamIconSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            CamIconSize minIconSize = new CamIconSize();
            double scale = sliderCamIconSize.Value;
            currentCamIconSize = new CamIconSize(minIconSize.CamBodyWidth * scale, minIconSize.CamBodyHeight * scale,
                                                 minIconSize.CamLensWidth * scale, minIconSize.CamLensHeight * scale);

            if (currentCameraEntity != null)
            {
                // The icon is rebuilt before the number, which is placed from the icon's size.
                currentCameraEntity.CamIconSize = currentCamIconSize;
                displayCurrentCameraHighlighted();
            }
            txtblkCurrentIconSize.Text = "(size " + sliderCamIconSize.Value + ")";
        }

        private void sliderAovRange_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (currentCameraEntity != null)
            {
                currentCircleSector = currentCameraEntity.CircleSector;
                if (!currentCircleSector.IsHidden)
                {
                    cvLayoutPane.Children.Remove(currentCircleSector);
                }

                // As for the reach, the sector is rebuilt, shown and turned to the camera's
                // orientation; on a map with hidden coverage the camera save hides it again.
                currentCircleSector = new CircleSector(sliderAovRange.Value, currentCircleSector.Reach, currentCircleSector.PointClickedOnCanvas);
                cvLayoutPane.Children.Add(currentCircleSector);
                Canvas.SetLeft(currentCircleSector, currentCircleSector.LocOnCanvasX);
                Canvas.SetTop(currentCircleSector, currentCircleSector.LocOnCanvasY);
                currentCircleSector.RenderTransform = new RotateTransform(currentCameraEntity.Orientation,
                                                                          currentCircleSector.RotationCenter.X,
                                                                          currentCircleSector.RotationCenter.Y);
                currentCameraEntity.CircleSector = currentCircleSector;
            }
            txtblkCurrentAOV.Text = "(" + Math.Round(sliderAovRange.Value, 1) + "°)";
        }

        /// <summary>
        /// Takes "45°" or "45" between -180 and 180; any other text turns red and changes nothing.
        /// </summary>
        private void tbOrientationInDegree_TextChanged(object sender, TextChangedEventArgs e)
        {
            string orientationStr = tbOrientationInDegree.Text;
            if (orientationStr.EndsWith("°"))
            {
                orientationStr = orientationStr.Substring(0, orientationStr.Length - 1);
            }

            double orientation = 0;
            if (!double.TryParse(orientationStr, out orientation) || orientation < MINROTATION_IN_DEGREE || orientation > MAXROTATION_IN_DEGREE)
            {
                tbOrientationInDegree.Foreground = Brushes.Red;
                return;
            }
            tbOrientationInDegree.Foreground = Brushes.Black;

            if (currentCameraEntity != null)
            {
                // The number's text turns against the orientation, so the number is rebuilt.
                currentCameraEntity.Orientation = orientation;
                removeCameraEntityFromCanvas(currentCameraEntity, cvLayoutPane);
                updateCameraNumber(currentCameraEntity, cvLayoutPane, true, orientation, false);
                displayCameraEntityInCanvas(currentCameraEntity, cvLayoutPane);
                currentCamereNumber = currentCameraEntity.CameraNumber;
            }
        }

        #endregion

        #endregion
    }
}
