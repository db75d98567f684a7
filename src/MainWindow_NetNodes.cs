using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;


using System.ComponentModel;
using System.Xml.Linq;


namespace EMapCamCoverage
{
    public partial class MainWindow : Window
    {
        //------------------
        //
        // Class members
        //
        //------------------

        #region Net Node handling

        #region Add/Edit/Delete methods

        private void btnEditNetNode_Click(object sender, RoutedEventArgs e)
        {
            btnAddNewMap.IsEnabled = false;
            btnEdit.IsEnabled = false;

            isEditingNetNode = true;

            btnEditNetNode.IsEnabled = false;
            btnAddNetNode.IsEnabled = false;
            btnDeleteNetNode.IsEnabled = false;
            gdNetNodeIconConfig.Visibility = Visibility.Visible;
            txtblkEditNetNodeIconReminder.Text = EDITNETNODEICON_REMINDER;
            txtblkEditNetNodeIconReminder.Visibility = Visibility.Visible;
            tabCam.IsEnabled = false;
            spNetworkNodeSelection.IsEnabled = false;

            disableCanvasTransform();

            if (currentNetNodeEntity != null)
            {
                isNetNodeIDChanged = false;
                // A typed ID is compared with the node's own ID, not one from an earlier node.
                previousNetNodeID = currentNetNodeEntity.NetNodeNumber.NetNodeID;

                // The copy keeps the node's ID from before editing; saveChangesForNetNodes uses it
                // to find and replace the entity in the map list.
                originalNetNodeEntity = this.CloneNetNodeEntity(currentNetNodeEntity);
                // updateNetNodeIcon removes the old icon and number from the canvas and only
                // builds replacements, so they must be assigned to the entity and displayed again
                // here.
                updateNetNodeIcon(currentNetNodeEntity, cvLayoutPane, true);

                currentNetNodeEntity.NetNodeIcon = currentNetNodeIcon;
                currentNetNodeEntity.NetNodeNumber = currentNetNodeNumber;
                displayNetNodeEntityInCanvas(currentNetNodeEntity, cvLayoutPane);

                // The handler is detached while the ID box is filled from the entity, so loading
                // the stored ID is not treated as a user change of the ID.
                this.tbNetNodeID.TextChanged -= tbNetNodeID_TextChanged;
                this.tbNetNodeID.Text = currentNetNodeEntity.NetNodeNumber.NetNodeID.ToString();
                this.tbNetNodeID.TextChanged += tbNetNodeID_TextChanged;
                this.sliderNetNodeIconSize.ValueChanged -= sliderNetNodeIconSize_ValueChanged;
                this.sliderNetNodeIconSize.Value = currentNetNodeEntity.NetNodeIcon.ScaleFactor;
                this.sliderNetNodeIconSize.ValueChanged += sliderNetNodeIconSize_ValueChanged;

                switch (currentNetNodeEntity.NetNodeType)
                {
                    case NetNodeType.SwitchNode:
                        chkbxNetNodeGigabit.IsChecked = currentNetNodeEntity.IsGigabit;
                        chkbxNetNodePOECapable.IsChecked = currentNetNodeEntity.IsPOE;
                        tbNetNodePortCount.Text = currentNetNodeEntity.PortCount;
                        break;
                    case NetNodeType.AntennaNode:
                        tbNetNodeIP.Text = currentNetNodeEntity.IP;
                        chkbxNetNodeAP.IsChecked = currentNetNodeEntity.IsAccessPoint;
                        break;
                    default: break;
                }
                tbNetNodeModel.Text = currentNetNodeEntity.ModelName;
                tbNetNodeDescription.Text = currentNetNodeEntity.Description;

                // The move handler is attached only while editing and is detached on save through
                // disableNetNodeIconMoving.
                cvLayoutPane.MouseLeftButtonDown += this.cvLayoutPane_MouseLeftButtonDown_MoveNetNodeIcon;
            }
        }

        private void updateNetNodeIcon(NetNodeEntity ne, Canvas cv, bool current)
        {
            cv.Children.Remove(ne.NetNodeIcon);
            cv.Children.Remove(ne.NetNodeNumber);

            // The replacements reuse the old icon's scale factor, so the old icon must still be on
            // the entity when this is called.
            NetNodeIcon netNodeIcon = new NetNodeIcon(ne.Location, ne.NetNodeIcon.ScaleFactor, current, ne.NetNodeType);
            NetNodeNumber netNodeNumber = new NetNodeNumber(ne.NetNodeNumber.NetNodeID, ne.Location, ne.NetNodeIcon.ScaleFactor, current, ne.NetNodeType);

            currentNetNodeIcon = netNodeIcon;
            currentNetNodeNumber = netNodeNumber;
        }

        /// <summary>
        /// Only the new icon is stored; the removed switch number is not recreated here.
        /// </summary>
        private void updateSwitchIcon(SwitchEntity se, Canvas cv, bool current)
        {
            SwitchIcon switchIcon = new SwitchIcon(se.Location, se.SwitchIcon.ScaleFactor, current);

            cv.Children.Remove(se.SwitchIcon);
            cv.Children.Remove(se.SwitchNumber);

            currentSwitchIcon = switchIcon;
        }

        private void btnDeleteNetNode_Click(object sender, RoutedEventArgs e)
        {
            // The ID is read before the entity is cleared further down, because the tree removal
            // needs it afterwards.
            int netNodeID = currentNetNodeEntity.NetNodeNumber.NetNodeID;
            string warningMessage = "Are you sure to delete this network node?";

            switch (currentNetNodeType)
            {
                case NetNodeType.AntennaNode:
                    warningMessage = string.Format(DELETE_NETNODE_ICON_MESSAGETEXT, "Antenna", netNodeID.ToString());
                    break;
                case NetNodeType.SwitchNode:
                    warningMessage = string.Format(DELETE_NETNODE_ICON_MESSAGETEXT, "Switch", netNodeID.ToString());
                    break;
                default: break;
            }

            switch (MessageBox.Show(warningMessage, "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Warning))
            {
                case MessageBoxResult.No:
                    // Noting needs to be done
                    break;
                case MessageBoxResult.Yes:
                    // Delete network node icon from canvas
                    // Reset net node parameters 
                    // Refresh net node info tree to remove the net node
                    // Remove net node entity from "AddedNetNode" element of xml file
                    // NOTE: Add in/edit/save operation to network node icons will be restricted until next save of map changes

                    btnDeleteNetNode.IsEnabled = false;
                    btnAddNetNode.IsEnabled = true;
                    isAddingNetNode = false;
                    btnEditNetNode.IsEnabled = false;
                    isEditingNetNode = false;
                    // This flag lets tviConnectNode_Click skip its map-being-edited warning once
                    // after a delete.
                    isNetNodeBeingDeleted = true;

                    txtblkDeleteNetNodeDoneReminder.Visibility = Visibility.Visible;     

                    // The entity is removed from the map list, the canvas, the XML file and the
                    // tree, and only then are the references cleared, since each step still reads
                    // currentNetNodeEntity.
                    currentMap.ListOfNetNode.Remove(currentNetNodeEntity);
                    removeNetNodeEntityFromCanvas(currentNetNodeEntity, cvLayoutPane);
                    removeNetNodeEntityFromXmlFile(currentNetNodeEntity.NetNodeNumber.NetNodeID, tempEmapFile, currentNetNodeType);
                    updateEndPointsInXmlFile(netNodeID, getDeviceType(currentNetNodeType), 0, tempEmapFile);
                    removeNetNodeFromNetNodeInfoTree(netNodeID);
                    // The node's connections and the lines ending at it leave the map's list, and
                    // the lines still shown are drawn again without them.
                    if (currentMap.ListOfConnections != null)
                    {
                        currentMap.ListOfConnections.RemoveAll(nc => (nc.OriginalNetNode.NetNodeType == currentNetNodeEntity.NetNodeType && nc.OriginalNetNode.NetNodeNumber.NetNodeID == netNodeID)
                            || nc.EndPoint == currentNetNodeEntity.Location);
                        displayConnectionsInCurrentMap(null, true, false);
                    }

                    currentNetNodeEntity = null;
                    currentNetNodeIcon = null;
                    currentNetNodeNumber = null;
                    currentResetNetNodeConfig = ResetNetNodeConfig.NewNetNode;
                    resetNetNodeConfig();

                    this.isMapSaved = false;
                    this.btnPrintMap.IsEnabled = false;
                    // Outside map edit mode the deletion is written out at once; in edit mode it
                    // waits for the map save.
                    if (!this.isMapBeingEdited)
                    {
                        saveChangesForSingleIcon(TabGroupIndex.NetNodeTab);
                    }
                    break;
                default: break;
            }

        }

        private void removeNetNodeEntityFromCanvas(NetNodeEntity nne, Canvas canvas)
        {
            canvas.Children.Remove(nne.NetNodeIcon);
            canvas.Children.Remove(nne.NetNodeNumber);
        }

        /// <summary>
        /// Returns the removed element's Connections, or null, for a node written again.
        /// </summary>
        private XElement removeNetNodeEntityFromXmlFile(int netNodeId, string xmlfile, NetNodeType nnt)
        {
            string errorMessage = "Removing net node entity from XML";
            XElement connections = null;
            try
            {
                XElement xmlEmap = XElement.Load(xmlfile);
                connections = xmlEmap.Descendants(nnt == NetNodeType.SwitchNode ? "AddedSwitch" : "AddedAntenna")
                    .Where(ne => Convert.ToInt32(ne.Attribute("ID").Value) == netNodeId).Elements("Connections").FirstOrDefault();

                switch (nnt)
                {
                    case NetNodeType.SwitchNode:
                        // Reading the ID throws if the attribute is missing or not numeric; that
                        // case falls into the restart handler below.
                        xmlEmap.Descendants("AddedSwitch").Where(se => Convert.ToInt32(se.Attribute("ID").Value) == netNodeId).Remove();
                        break;

                    case NetNodeType.AntennaNode:
                        xmlEmap.Descendants("AddedAntenna").Where(ne => Convert.ToInt32(ne.Attribute("ID").Value) == netNodeId).Remove();
                        break;
                    default: break;
                }

                xmlEmap.Save(xmlfile);
            }
            catch (Exception ex)
            {
                // Any load, parse or save failure restarts the program with the backup file
                // instead of keeping a half-written map.
                errorMessage = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE,errorMessage) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, errorMessage, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, this.backupSavedXmlFile);
            }
            return connections;
        }

        private void btnEditNetNodeInfo_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnSaveNetNodeInfo_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnSaveNetNode_Click(object sender, RoutedEventArgs e)
        {
            // Restore net node icon to unclicked status
            // Save net node info into net node entity and reset net node parameters
            // Add net node entity into xml file
            // Add net node info in net node info tree
            // Reminder: Since the reinitiation of coverage will inevitably lead to the refreshment of net node info tree,
            // both addition/edit and coverage relevant operations may impact on the effect of each other.
            // A warning meassage should be displayed to guard Add-then-Coverage and Coverage-then-Add sequencial operations
            // A node highlighted in the tree by the save, or kept by an edit, sets the mode of an
            // existing node again.
            this.currentResetNetNodeConfig = ResetNetNodeConfig.NewNetNode;
            saveChangesForNetNodes();

            disableNetNodeIconMoving();
            movingIconStart = new Point(0, 0);
            movingOffset = new Point(0, 0);            
            enableCanvasTransform();

            // Add stays available only while the XML file still has free IDs for this node type;
            // the call asks for up to 10 of them.
            availableNetNodeIds = XmlFileHandler.GetAvailableNetNodeIDs(currentNetNodeType, tempEmapFile, 10, this, backupSavedXmlFile);             
            if (availableNetNodeIds.Count > 0)
            { 
                btnAddNetNode.IsEnabled = true;
            }
            else
            {
                btnAddNetNode.IsEnabled = false;
            }

            txtblkEditNetNodeIconReminder.Visibility = Visibility.Hidden;

            this.isNetNodeIDChanged = false;

            if (!this.isMapBeingEdited)
            {
                saveChangesForSingleIcon(TabGroupIndex.NetNodeTab);
            }
        }

        private void saveChangesForNetNodes()
        {
            // Add was clicked but no icon was dropped: there is no new node to save.
            if (isAddingNetNode && !isNetNodeAdded)
            {
                cancelAddNetNode();
            }

            // Add and edit are separate flags and both are checked, so the add branch and then the
            // edit branch run in turn if both flags are set.
            if (isAddingNetNode)
            {
                // Stop add net node operation
                isAddingNetNode = false;

                // Enable editing of a net node
                btnEditNetNode.IsEnabled = true;
                btnDeleteNetNode.IsEnabled = true;

                // Redraw net node icon and net node number labelled in GREEN color
                gdNetNodeIconConfig.Visibility = Visibility.Hidden;

                // Hide relevant reminder message
                txtblkDropNetNodeIconReminder.Visibility = Visibility.Hidden;
                txtblkEditNetNodeIconReminder.Visibility = Visibility.Hidden;

                // Remove existing but unclick net node icons (image and text) and draw the new clicked one
                cvLayoutPane.Children.Remove(currentNetNodeEntity.NetNodeIcon);
                cvLayoutPane.Children.Remove(currentNetNodeEntity.NetNodeNumber);

                //========================================

                // Update net node's parameters in newly-created net node entity
                currentNetNodeEntity.MapUid = currentMap.MapUid;
                // IsChecked is a nullable bool and .Value throws if a check box is in the
                // indeterminate state.
                currentNetNodeEntity.IsGigabit = chkbxNetNodeGigabit.IsChecked.Value;
                currentNetNodeEntity.IsPOE = chkbxNetNodePOECapable.IsChecked.Value;
                currentNetNodeEntity.PortCount = tbNetNodePortCount.Text;
                currentNetNodeEntity.IsAccessPoint = chkbxNetNodeAP.IsChecked.Value;
                currentNetNodeEntity.IP = tbNetNodeIP.Text;
                currentNetNodeEntity.Description = tbNetNodeDescription.Text;
                currentNetNodeEntity.ModelName = tbNetNodeModel.Text;

                // Only the icon is replaced; the number label already on the entity is shown again
                // as it is.
                NetNodeIcon newNetNodeIcon = new NetNodeIcon(currentNetNodeEntity.Location, currentNetNodeEntity.NetNodeIcon.ScaleFactor, false, currentNetNodeEntity.NetNodeType);
                newNetNodeIcon.IsClicked = false;
                currentNetNodeEntity.NetNodeIcon = newNetNodeIcon;

                displayNetNodeEntityInCanvas(currentNetNodeEntity, cvLayoutPane);

                // Note: This is an important step!
                // A LEFT CLICK OPERATION IS NEEDED TO ACTIVATE A TREEVIEWITEM IN NETNODE INFO TREE
                // BUT TURN OFF THE SELECTIVE STATE OF THIS TREEVIEWITEM VIA DISPLAYNETNODEENTITYINCANVAS() BY DEFAULT
                // SO, WE NEED TO RE-SET THE POINTER TO RELATED NETNODE ICON AND NETNODE NUMBER 
                // BECAUSE THE REFERENCE POINTERS POINT TO THE ICON ADDED WITH OUT BEING SELECTED;
                // THIS STEP CAN GUARANTEE TURNING ON THE SELECTIVE STATE WHEN ADDEDNETNODE TREEVIEWITEM
                // IS SET TO DEFAULT SELECTIVE
                currentNetNodeIcon = currentNetNodeEntity.NetNodeIcon;
                currentNetNodeNumber = currentNetNodeEntity.NetNodeNumber;

                // Add current net node entity to ListOfNetNode member of currentMap
                currentMap.ListOfNetNode.Add(currentNetNodeEntity);

                // Save net node entity in xml file
                saveNetNodeEntityInXmlFile(currentNetNodeEntity, tempEmapFile);

                // Add element in Net Node Info treeview
                addNetNodeInNetNodeInfoPane(currentNetNodeEntity, true, false);

                // Reset net node parameters for next input
                tbNetNodeModel.Text = "";
                chkbxNetNodeGigabit.IsChecked = false;
                chkbxNetNodePOECapable.IsChecked = false;
                tbNetNodePortCount.Text = "";
                tbNetNodeDescription.Text = "";
                chkbxNetNodeAP.IsChecked = false;
                tbNetNodeIP.Text = "";
            }

            if (isEditingNetNode)
            {
                btnEditNetNode.IsEnabled = true;
                btnDeleteNetNode.IsEnabled = true;

                // Stop edit operation
                isEditingNetNode = false;
                gdNetNodeIconConfig.Visibility = Visibility.Hidden;

                // The edited entity itself is the one in the map list, whatever its ID now is.
                currentMap.ListOfNetNode.Remove(currentNetNodeEntity);

                // Save all changes for net node entity
                currentNetNodeEntity.ModelName = tbNetNodeModel.Text;
                currentNetNodeEntity.Description = tbNetNodeDescription.Text;

                switch (currentNetNodeEntity.NetNodeType)
                {
                    case NetNodeType.SwitchNode:
                        currentNetNodeEntity.IsGigabit = chkbxNetNodeGigabit.IsChecked.Value;
                        currentNetNodeEntity.IsPOE = chkbxNetNodePOECapable.IsChecked.Value;
                        currentNetNodeEntity.PortCount = tbNetNodePortCount.Text;
                        break;
                    case NetNodeType.AntennaNode:
                        currentNetNodeEntity.IP = tbNetNodeIP.Text;
                        currentNetNodeEntity.IsAccessPoint = chkbxNetNodeAP.IsChecked.Value;
                        break;
                    default: break;
                }

                // Update net node entity in canvas pane and current map
                updateNetNodeIcon(currentNetNodeEntity, cvLayoutPane, true);
                currentNetNodeIcon.IsClicked = false;
                currentNetNodeEntity.NetNodeIcon = currentNetNodeIcon;
                currentNetNodeEntity.NetNodeNumber = currentNetNodeNumber;

                displayNetNodeEntityInCanvas(currentNetNodeEntity, cvLayoutPane);
                // The edited entity is added after the old one was removed, so the map list holds
                // one entry for the node.
                currentMap.ListOfNetNode.Add(currentNetNodeEntity);
                this.currentNetNodeNumber = currentNetNodeEntity.NetNodeNumber;

                // Update net node entity in xml file before the new tree item's menu reads it
                updateNetNodeEntityInXmlFile(currentNetNodeEntity, tempEmapFile);
                if (isNetNodeIDChanged)
                {
                    removeNetNodeFromNetNodeInfoTree(this.previousNetNodeID);
                    addNetNodeInNetNodeInfoPane(currentNetNodeEntity, true, false);
                }
                else 
                {
                    currentResetNetNodeConfig = ResetNetNodeConfig.ExistingNetNode;
                }
                originalNetNodeEntity = null;
                refreshShownConnections();
            }

            // The add or edit is finished, so the camera tab and the node type choice come back.
            tabCam.IsEnabled = true;
            spNetworkNodeSelection.IsEnabled = true;
            // The Detail pane shows the node just saved.
            if (currentNetNodeEntity != null)
            {
                showNetNodeDetails(currentNetNodeEntity);
                gbNetNodeDetail.Visibility = Visibility.Visible;
            }
        }

        private void saveChangesForSwitches()
        { }

        #endregion

        #region Treeview handling

        private void removeNetNodeFromNetNodeInfoTree(int netNodeId)
        {
            switch (currentNetNodeType)
            {
                case NetNodeType.SwitchNode:
                    removeEntityFromEntityInfoTree(netNodeId, SwitchInfoTree, NO_SWITCH_IN_TREE, true);
                    break;
                case NetNodeType.AntennaNode:
                    removeEntityFromEntityInfoTree(netNodeId, AntennaInfoTree, NO_ANTENNA_IN_TREE, true);
                    break;
                default: break;
            }
        }

        private void removeEntityFromEntityInfoTree(int entityId, TreeView entityTreeView, string noEntityHeader, bool isNetNodeTree)
        {
            // Get matched treeviewitem and remove it from treeview
            int tempId = 0;
            TreeViewItem tviToRemove = null;
            // Selected handlers are detached from every item so that removing items and sorting
            // the tree do not fire selection logic.
            foreach (TreeViewItem tvi in entityTreeView.Items)
            {
                if (isNetNodeTree)
                { 
                    // The tag cast assumes the tree has no placeholder item, because a placeholder
                    // has no AddedNetNodeTag tag.
                    AddedNetNodeTag ntag = (AddedNetNodeTag)(tvi.Tag);
                    tempId = ntag.NnId;
                }
                else
                {
                    tempId = Convert.ToInt32(tvi.Tag);
                }

                if (tempId == entityId)
                {
                    tviToRemove = tvi;
                }

                // To enable the on-the-fly manipulations of state of treeviewitem each time it is removed or added
                if (isNetNodeTree)
                {
                    tvi.Selected -= tviNetNodeEntity_Selected;
                }
                else
                {
                    tvi.Selected -= tviCameraEntity_Selected;
                }
            }

            if (tviToRemove != null)
            { entityTreeView.Items.Remove(tviToRemove); }

            // An empty tree gets a placeholder item with the no-entity header, which
            // addNetNodeInNetNodeInfoPane looks for and removes before adding.
            if (entityTreeView.Items.Count == 0)
            {
                TreeViewItem tviNoelement = new TreeViewItem();
                tviNoelement.Header = noEntityHeader;
                entityTreeView.Items.Add(tviNoelement);
            }
            else
            {
                this.sortAddedEntityInfoTree(entityTreeView, isNetNodeTree);
            }

            // Every item is deselected before its handler is attached again, so the deselection
            // does not fire the handler.
            foreach (TreeViewItem tvi in entityTreeView.Items)
            {
                tvi.IsSelected = false;

                // The placeholder left in an emptied tree has no Tag: it is no entity and gets no handler.
                if (tvi.Tag == null)
                {
                    continue;
                }
                if (isNetNodeTree)
                {
                    tvi.Selected += tviNetNodeEntity_Selected;
                }
                else
                {
                    tvi.Selected += tviCameraEntity_Selected;
                }
            }

        }

        private void addNetNodeInNetNodeInfoPane(NetNodeEntity nne, bool isHighlighted, bool expandAllTrees)
        {
            TreeViewItem noItemAdded = null;
            int netNodeDisplayedId = 0;
            string netNodeDisplayedTitle = "none"; 

            switch (nne.NetNodeType)
            {
                case NetNodeType.SwitchNode:
                    SwitchInfoPane.IsExpanded = true; 
                    if (expandAllTrees)
                    {
                        AntennaInfoPane.IsExpanded = true;
                    }
                    else
                    {
                        CamInfoPane.IsExpanded = false;
                        AntennaInfoPane.IsExpanded = false;
                    }
                    
                    foreach (TreeViewItem tviAntennaNone in SwitchInfoTree.Items)
                    {
                        // The placeholder is found by comparing its header text, so a real item
                        // header must never equal that text.
                        if (string.Compare(tviAntennaNone.Header.ToString(), NO_SWITCH_IN_TREE) == 0)
                        { noItemAdded = tviAntennaNone; }
                    }
                    if (noItemAdded != null)
                    { SwitchInfoTree.Items.Remove(noItemAdded); }
                   
                    netNodeDisplayedId = nne.NetNodeNumber.NetNodeID;
                    netNodeDisplayedTitle = SWITCHID_TITLE + netNodeDisplayedId.ToString();
                    break;
                case NetNodeType.AntennaNode:
                    AntennaInfoPane.IsExpanded = true; 
                    if (expandAllTrees)
                    {
                    SwitchInfoPane.IsExpanded = true;
                    }
                    else
                    {
                        CamInfoPane.IsExpanded = false;
                        SwitchInfoPane.IsExpanded = false;
                    }

                    foreach (TreeViewItem tviSwitchNone in AntennaInfoTree.Items)
                    {
                        if (string.Compare(tviSwitchNone.Header.ToString(), NO_ANTENNA_IN_TREE) == 0)
                        { noItemAdded = tviSwitchNone; }
                    }
                    if (noItemAdded != null)
                    { AntennaInfoTree.Items.Remove(noItemAdded); }

                    netNodeDisplayedId = nne.NetNodeNumber.NetNodeID;
                    netNodeDisplayedTitle = ANTENNAID_TITLE + netNodeDisplayedId.ToString();
                    break;
                default:break;
            }

            StackPanel spEntity = new StackPanel();
            spEntity.Orientation = Orientation.Horizontal;

            Image icon = new Image();

            switch(nne.NetNodeType)
            {
                case NetNodeType.SwitchNode:
                    icon.Source = switchIconInSwTree;
                    break;
                case NetNodeType.AntennaNode:
                   icon.Source = antennaIconInAntTree;
                    break;
                default: break;           
            }

            icon.Width = 18;
            icon.Height = 17;

            spEntity.Children.Add(icon);

            TextBlock title = new TextBlock();
            title.Text = netNodeDisplayedTitle;
            title.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            spEntity.Children.Add(title);

            // The tag stores the ID and the map UID as text; removeEntityFromEntityInfoTree reads
            // the ID back from it.
            AddedNetNodeTag netNodeTag = new AddedNetNodeTag(netNodeDisplayedId, nne.MapUid.ToString());

            currentNetNodeTvi = new TreeViewItem();
            currentNetNodeTvi.Header = spEntity;
            currentNetNodeTvi.Tag = netNodeTag;
            currentNetNodeTvi.Selected += tviNetNodeEntity_Selected;

            MenuItem itemConnect = new MenuItem();
            itemConnect.Header = "Connect...";
            itemConnect.Tag = nne;
            itemConnect.Click += tviConnectNode_Click;

            MenuItem itemShowConnections = new MenuItem();
            itemShowConnections.Header = "Show Connections";
            itemShowConnections.Tag = nne;
            itemShowConnections.IsCheckable = true;
            itemShowConnections.IsChecked = nne.ShowConnections;
            itemShowConnections.Checked += showConnections_Checked;
            itemShowConnections.Unchecked +=showConnections_Unchecked;
            // Show Connections can only be chosen when the XML file already lists connections for
            // this node.
            if (XmlFileHandler.CheckExistingConnectionsForNetNode(nne, tempEmapFile, this, backupSavedXmlFile))
            {
                itemShowConnections.IsEnabled = true;
            }
            else
            {
                itemShowConnections.IsEnabled = false;
            }
            
            ContextMenu cmentity = new ContextMenu();
            cmentity.Items.Add(itemConnect);
            Separator dummy = new Separator();
            cmentity.Items.Add(dummy);
            // The order connect, separator, show connections is fixed; tviConnectNode_Click reads
            // the third item by index.
            cmentity.Items.Add(itemShowConnections);
            cmentity.StaysOpen = true;
            currentNetNodeTvi.ContextMenu = cmentity;


            switch (nne.NetNodeType)
            {
                case NetNodeType.SwitchNode:
                    SwitchInfoTree.Items.Add(this.currentNetNodeTvi);
                    this.sortAddedEntityInfoTree(SwitchInfoTree, true);
                    break;
                case NetNodeType.AntennaNode:
                    AntennaInfoTree.Items.Add(this.currentNetNodeTvi);
                    this.sortAddedEntityInfoTree(AntennaInfoTree, true);
                    break;
                default: break;
            }

            // Highlight current net node entity in info pane
            if (isHighlighted)
            {
                // The item is selected with its handler detached, so highlighting a newly added
                // node does not run the selection logic; the node counts as selected all the same.
                currentNetNodeTvi.Selected -= tviNetNodeEntity_Selected;
                currentNetNodeTvi.IsSelected = true;
                currentNetNodeTvi.Selected += tviNetNodeEntity_Selected;
                currentSelectedNetNodeId = netNodeDisplayedId;
                currentResetNetNodeConfig = ResetNetNodeConfig.ExistingNetNode;
            }
        }

        private void getButtonsReadyToSaveMapChanges()
        { 
            this.isMapSaved = false;
            this.btnPrintMap.IsEnabled = false;
            this.btnSaveMap.IsEnabled = true;
            this.btnEdit.Visibility = Visibility.Visible;
            this.btnEdit.IsEnabled = false;
            this.btnAddNewMap.IsEnabled = false;
            this.btnCancelEdit.Visibility = Visibility.Hidden;
        }

        private void tviConnectNode_Click(object sender, RoutedEventArgs e)
        { 
            MenuItem mi = (MenuItem)sender;
            NetNodeEntity nne = (NetNodeEntity)(mi.Tag);

            ContextMenu cm = (ContextMenu)(mi.Parent);
            // This relies on the context menu built in addNetNodeInNetNodeInfoPane, where index 0
            // is Connect, 1 is the separator and 2 is Show Connections; reordering those items
            // breaks this cast.
            MenuItem miLastIndex = (MenuItem)cm.Items.GetItemAt(2);

            // As on the tree's picks, a node being added or edited is saved or cancelled first.
            if (isAddingNetNode || isEditingNetNode)
            {
                MessageBox.Show(SAVE_NETNODE_REMINDER, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Connecting is only allowed on the node that is selected in the tree; both the ID and
            // the type must match the current selection.
            if (nne.NetNodeNumber.NetNodeID != Convert.ToInt32(currentSelectedNetNodeId) || nne.NetNodeType != this.currentNetNodeType)
            {
                string warningStr = "Please select the network node first!";
                MessageBoxResult result = MessageBox.Show(warningStr, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                // The dialog works on the saved map file, so the map must be saved and not in edit
                // mode before connections can be changed.
                if (isMapSaved)
                {
                    if (!isMapBeingEdited)
                    {
                        nne = getNetNodeEntityInCurrentMap(nne);
                        currentNetNodeEntity = nne;
                        ConnectNetNodeDialogBox connectNode = new ConnectNetNodeDialogBox(ref nne, this, this.backupSavedXmlFile);
                        connectNode.Owner = this;
                        connectNode.ShowDialog();

                        // Update show-connections state of network node entity in xml file
                        XmlFileHandler.UpdateShowConnectionsInXmlFile(nne, connectNode.ShowConnections, true, tempEmapFile, this, backupSavedXmlFile);
                        nne.ShowConnections = connectNode.ShowConnections;

                        // Update network node entity with no map saved status

                        if (connectNode.DialogResult == true)
                        {
                            getButtonsReadyToSaveMapChanges();

                            if (connectNode.EnableShowConnections)
                            {
                                miLastIndex.IsEnabled = true;
                            }
                            else
                            {
                                miLastIndex.IsEnabled = false;
                            }

                            if (connectNode.ShowConnections)
                            {
                                cvConnections.Visibility = Visibility.Visible;
                                updateConnectionsInMap(nne, true, ref currentMap);
                                // The handler is detached while the check box is set, so it does
                                // not fire and draw or hide the connections a second time.
                                miLastIndex.Checked -= showConnections_Checked;
                                miLastIndex.IsChecked = true;
                                miLastIndex.Checked += showConnections_Checked;
                                // Checking this node unchecks Show Connections on every other node
                                // in both trees, matching updateConnectionsInMap, which hides
                                // every other node's connections.
                                uncheckShowConnectionsForOtherNodes(nne, ref AntennaInfoTree, NO_ANTENNA_IN_TREE);
                                uncheckShowConnectionsForOtherNodes(nne, ref SwitchInfoTree, NO_SWITCH_IN_TREE);

                                displayConnectionsInCurrentMap(nne, false, false);
                            }
                            else
                            {
                                updateConnectionsInMap(nne, false, ref currentMap);
                                displayConnectionsInCurrentMap(null, false, true);
                                miLastIndex.Unchecked -= showConnections_Unchecked;
                                miLastIndex.IsChecked = false;
                                miLastIndex.Unchecked += showConnections_Unchecked;
                            }

                        }
                        else
                        { }
                    }
                    else
                    {
                        // While a delete is in progress the warning is skipped once and the flag
                        // is cleared, so the selection change caused by the delete does not raise
                        // a warning.
                        if (!this.isNetNodeBeingDeleted)
                        {
                            string warningStr = string.Format(MAP_IS_BEING_EDITED, tbMapName.Text);
                            MessageBoxResult result = MessageBox.Show(warningStr, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                            this.currentNetNodeTvi.IsSelected = false;
                        }
                        else
                        {
                            this.isNetNodeBeingDeleted = false;
                        }
                    }
                }
                else
                {
                    string warningStr = string.Format(SAVE_MAP_REMINDER, tbMapName.Text);
                    MessageBoxResult result = MessageBox.Show(warningStr, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    this.currentNetNodeTvi.IsSelected = false;
                }
            }            
        }

        #endregion

        #region Connections handling

        private void updateConnectionsInMap(NetNodeEntity nne, bool isVisible, ref MapEntity map)
        {
            // Both lists are created on first use so the loops below never see null.
            if (nne.NetworkConnections == null)
            {
                nne.NetworkConnections = new List<NetworkConnection>();
            }

            if (map.ListOfConnections == null)
            {
                map.ListOfConnections = new List<NetworkConnection>();
            }

            // Connections of every other node are marked hidden on every map, as the file keeps
            // them, so at most one node's connections stay visible after this call.
            foreach (MapEntity me in currentListOfMaps.Concat(new[] { map }))
            {
                foreach (NetworkConnection nc in me.ListOfConnections ?? new List<NetworkConnection>())
                {
                    if (nc.OriginalNetNode.NetNodeType != nne.NetNodeType || nc.OriginalNetNode.NetNodeNumber.NetNodeID != nne.NetNodeNumber.NetNodeID)
                    {
                        nc.IsVisible = false;
                    }
                }
            }

            if (map.ListOfConnections.Count > 0)
            {
                List<int> listOfConnectionIndex =  new List<int>();
                for (int i = 0; i < map.ListOfConnections.Count; ++i )
                {
                    NetworkConnection nc = map.ListOfConnections[i];
                    // A connection belongs to this node only when both the type and the ID match,
                    // because a switch and an antenna can share the same number.
                    if (nc.OriginalNetNode.NetNodeType == nne.NetNodeType && nc.OriginalNetNode.NetNodeNumber.NetNodeID == nne.NetNodeNumber.NetNodeID)
                    { 
                        listOfConnectionIndex.Add(i);
                    }
                }
                if (listOfConnectionIndex.Count > 0)
                {
                    // Indices are removed from the highest down so each RemoveAt leaves the
                    // positions of the lower recorded entries unchanged.
                    for (int j = listOfConnectionIndex.Count - 1; j >= 0; --j)
                    {
                        map.ListOfConnections.RemoveAt(listOfConnectionIndex[j]);
                    }
                }
            }

            // Connections for this node are rebuilt from the XML file, which replaces the entries
            // removed above instead of adding to them.
            List<Point> listOfEndPointLocations = XmlFileHandler.GetEndPointLocationsInXmlFile(nne, tempEmapFile, this, backupSavedXmlFile);
            foreach (Point p in listOfEndPointLocations)
            {
                NetworkConnection nc = new NetworkConnection();
                nc.OriginalNetNode = nne;
                nc.EndPoint = p;
                nc.StrokeDashValue = 3;
                nc.StrokeThickness = 2;
                nc.StrokeColor = (Color)ColorConverter.ConvertFromString(NC_STROKECOLOR);
                nc.IsVisible = isVisible;

                map.ListOfConnections.Add(nc);
            }
        }

        /// <summary>
        /// The lines of the node whose connections are shown are built again from the file, so
        /// they start and end where its devices now are.
        /// </summary>
        private void refreshShownConnections()
        {
            NetworkConnection shownConnection = (currentMap.ListOfConnections ?? new List<NetworkConnection>()).FirstOrDefault(nc => nc.IsVisible);
            if (shownConnection != null)
            {
                NetNodeEntity nne = getNetNodeEntityInCurrentMap(shownConnection.OriginalNetNode);
                updateConnectionsInMap(nne, true, ref currentMap);
                displayConnectionsInCurrentMap(nne, false, false);
            }
        }

        /// <summary>
        /// The connection lines are the canvas's only Line children, so all that are drawn are taken
        /// off, whatever was redrawn since.
        /// </summary>
        private void removeConnectionLinesFromCanvas()
        {
            foreach (System.Windows.Shapes.Line line in cvLayoutPane.Children.OfType<System.Windows.Shapes.Line>().ToList())
            {
                cvLayoutPane.Children.Remove(line);
            }
        }

        private void displayConnectionsInCurrentMap(NetNodeEntity nne, bool showOtherConnectionsInMap, bool hideAllConnectionsInMap)
        // @param For showOtherConnectionsInMap = true: Show all visible connections in current map
        // @param For showOtherConnectionsInMap = false: Show all connections in current map connected to  net node in caller 
        {
            removeConnectionLinesFromCanvas();

            if (hideAllConnectionsInMap)
            {
                if (nne != null)
                {
                    uncheckShowConnectionForNetNode(nne);

                    // Deselect the net node in treeview of its type 
                    deselectNetNodeTreeViewItems(false, nne.NetNodeNumber.NetNodeID, nne.NetNodeType);
                }
            }

            else if (currentMap.ListOfConnections.Count > 0)
            {
                bool isItemLeft = false;
                foreach (NetworkConnection nc in currentMap.ListOfConnections)
                {
                    NetworkConnection tempNc = nc;
                    if (tempNc.IsVisible)
                    {
                        isItemLeft = true;
                        break;
                    }
                }
                if (isItemLeft)
                {
                    foreach (NetworkConnection nc in currentMap.ListOfConnections)
                    {
                        NetworkConnection tempNc = nc;

                        if (tempNc.IsVisible)
                        {
                            if (!showOtherConnectionsInMap)
                            {
                                // When only the caller's node is shown, other visible connections
                                // are skipped; nne must not be null on this path.
                                if (tempNc.OriginalNetNode.NetNodeType != nne.NetNodeType || tempNc.OriginalNetNode.NetNodeNumber.NetNodeID != nne.NetNodeNumber.NetNodeID)
                                {
                                    continue;
                                }
                            }

                            displayNetworkConnectionInCanvas(tempNc, ref cvLayoutPane);
                        }
                    }
                }
            }
            else
            {

                cvConnections.Visibility = Visibility.Hidden;
            }
        }

        #endregion

        #endregion




    }



}
