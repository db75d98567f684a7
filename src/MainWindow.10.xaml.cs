/*
 * Handles switch and antenna nodes in the main window: turning the drawing of a node's connections
 * on and off from tree context menus, picking a node in its tree and moving the canvas to that
 * node's map, filling the details pane, sorting the trees, writing node elements and connection
 * EndPoints to the XML file, cloning, and cancelling an add or edit. A tree pick sets
 * currentSelectedNetNodeId and currentNetNodeType. The show-connections handlers act only on the
 * node that matches both. currentMap, currentNetNodeEntity, currentNetNodeIcon and
 * currentNetNodeNumber are shared: after updateNetNodeIcon, an entity takes the icon and number
 * held in those two fields before it is drawn. Code that sets IsChecked or IsSelected detaches the
 * matching handler first, so the user-facing logic does not run again, and an edit reaches the
 * file as a remove followed by an add.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.ComponentModel;


namespace EMapCamCoverage
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Runs when a node's show-connections item in a tree context menu is checked. It acts only
        /// on the node picked through tviNetNodeEntity_Selected, matched by both ID and type, and
        /// only when the XML file lists at least one connection endpoint for it. Otherwise the item
        /// is turned back off.
        /// </summary>
        private void showConnections_Checked(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            // The menu item's Tag holds the node the item was built for. Below,
            // getNetNodeEntityInCurrentMap swaps it for the map's own entity.
            NetNodeEntity nne = (NetNodeEntity)mi.Tag;

            ContextMenu cm = (ContextMenu)mi.Parent;
            // The third item of the parent menu is the one whose Unchecked event is wired to
            // showConnections_Unchecked. It is the item turned back off when no connection exists.
            MenuItem miDeleteNetNode = (MenuItem)cm.Items.GetItemAt(2);

            // Both ID and type must match because a switch and an antenna can share an ID.
            // Example: with antenna 3 selected, checking switch 3 shows this warning and returns
            // without touching the file or the map.
            if (nne.NetNodeNumber.NetNodeID != currentSelectedNetNodeId || nne.NetNodeType != currentNetNodeType)
            {
                string msg = "Please select the network node first!";
                MessageBoxResult mbrOk = MessageBox.Show(msg, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // As on Connect, a node being added or edited is saved or cancelled first.
            if (remindToSaveCamOrNetNode())
                return;

            nne = getNetNodeEntityInCurrentMap(nne);
            // currentNetNodeEntity is pointed at the map's entity, so the flag set on it below
            // lands on the object the map draws.
            currentNetNodeEntity = nne;

            // The XML file decides whether anything is shown. The node's flag, the file and the
            // map are only updated, and the shown lines built from the file, when it lists at
            // least one endpoint for this node.
            List<Tuple<int, int, bool>> endpoints = XmlFileHandler.
                GetAddedConnectionEndpointsForNetNode(nne, tempEmapFile, this, backupSavedXmlFile);
            if (endpoints.Count > 0)
            {
                // The entity flag, the stored ShowConnections value and the map's connections are
                // brought into step in that order, and then the connections are drawn.
                currentNetNodeEntity.ShowConnections = true;
                XmlFileHandler.
                UpdateShowConnectionsInXmlFile(nne, true, true, tempEmapFile, this, backupSavedXmlFile);

                // The map's connections are updated before the drawing call. The drawing call's
                // third argument is false here and true when connections are hidden.
                updateConnectionsInMap(nne, true, ref currentMap);
                displayConnectionsInCurrentMap(nne, false, false);

                // Only the node being shown keeps its item checked. Every other item in both trees
                // is unchecked, matched by type and ID, so antenna 3 is unchecked when switch 3 is
                // shown. Those unchecks run with showConnections_Unchecked detached.
                uncheckShowConnectionsForOtherNodes(nne, ref AntennaInfoTree, NO_ANTENNA_IN_TREE);
                uncheckShowConnectionsForOtherNodes(nne, ref SwitchInfoTree, NO_SWITCH_IN_TREE);
            }
            else
            {
                string msg = "No connection available!";
                MessageBoxResult mbrOk = MessageBox.Show(msg, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                // showConnections_Unchecked is detached while IsChecked is reset, so the reset
                // does not write a false flag to the file or redraw the map. It is reattached at
                // once, so a later uncheck by the user still runs it.
                miDeleteNetNode.Unchecked -= showConnections_Unchecked;
                miDeleteNetNode.IsChecked = false;
                miDeleteNetNode.Unchecked += showConnections_Unchecked; 
                return;
            }
        }

        /// <summary>
        /// Hides the selected node's connections: writes the false flag to the file, updates the
        /// map's connections and redraws with the third argument true. The same selection and
        /// pending-edit checks apply as when checking. When a check fails the method returns, and
        /// the item stays unchecked.
        /// </summary>
        private void showConnections_Unchecked(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            NetNodeEntity nne = (NetNodeEntity)mi.Tag;

            if (nne.NetNodeNumber.NetNodeID != currentSelectedNetNodeId || nne.NetNodeType != currentNetNodeType)
            {
                string msg = "Please select the network node first!";
                MessageBoxResult mbrOk = MessageBox.Show(msg, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // As on Connect, a node being added or edited is saved or cancelled first.
            if (remindToSaveCamOrNetNode())
                return;
            // The Tag entity is swapped for the map's own entity, so the file, map and flag
            // updates reach the object the map draws.
            nne = getNetNodeEntityInCurrentMap(nne);

            XmlFileHandler.
                UpdateShowConnectionsInXmlFile(nne, false, true, tempEmapFile, this, backupSavedXmlFile);

            updateConnectionsInMap(nne, false, ref currentMap);
            displayConnectionsInCurrentMap(nne, false, true);

            // The flag is cleared on the map's entity after the file and map updates;
            // currentNetNodeEntity is not reassigned here.
            nne.ShowConnections = false;
        }

        /// <summary>
        /// Unchecks the item of the node that matches nne by type and ID, with
        /// showConnections_Unchecked detached so the file and map are left alone. The tree is
        /// chosen by type, so nne is expected to be a switch or antenna node.
        /// </summary>
        private void uncheckShowConnectionForNetNode(NetNodeEntity nne)
        {
            TreeView netNodeInfoTree = null;
            switch (nne.NetNodeType)
            {
                case NetNodeType.SwitchNode:
                    {
                        netNodeInfoTree = SwitchInfoTree;
                        break;
                    }
                case NetNodeType.AntennaNode:
                    {
                        netNodeInfoTree = AntennaInfoTree;
                        break;
                    }
            }            

            // Each tree item is expected to carry a context menu whose third item holds the node
            // in its Tag. The loop continues past a match, so duplicate entries are all unchecked.
            if (netNodeInfoTree.Items.Count > 0)
            {
                ItemCollection items = netNodeInfoTree.Items;
                int count = items.Count;
                for (int i = 0; i < count; i++)
                {
                    TreeViewItem tvi = (TreeViewItem)items.GetItemAt(i);
                    ContextMenu cmTreeViewItem = tvi.ContextMenu;
                    MenuItem miDeleteNetNode = (MenuItem)cmTreeViewItem.Items.GetItemAt(2);

                    NetNodeEntity nodeNetNodeEntity = (NetNodeEntity)miDeleteNetNode.Tag;
                    if (nodeNetNodeEntity.NetNodeType == nne.NetNodeType &&
                        nodeNetNodeEntity.NetNodeNumber.NetNodeID == nne.NetNodeNumber.NetNodeID)
                    {
                        miDeleteNetNode.Unchecked -= showConnections_Unchecked;
                        miDeleteNetNode.IsChecked = false;
                        miDeleteNetNode.Unchecked += showConnections_Unchecked;
                    }
                }
            }
        }

        /// <summary>
        /// Unchecks every item in one tree except the one matching nne by both type and ID. It is
        /// called once per tree, with the placeholder header that tree shows when it holds no
        /// nodes.
        /// </summary>
        private void uncheckShowConnectionsForOtherNodes(NetNodeEntity nne, ref TreeView netNodeInfoTree, string noTviString)
        {
            bool isNoOtherNetNodeAvailableInTree = false;
            if (netNodeInfoTree.Items.Count > 0)
            {
                // A tree whose single item has a header equal to noTviString, compared ignoring
                // case, holds only the placeholder and is skipped without reading a context menu.
                // Any other single item is handled like a full tree.
                if (netNodeInfoTree.Items.Count == 1)
                {
                    TreeViewItem tvi = (TreeViewItem)netNodeInfoTree.Items.GetItemAt(0);
                    if (String.Compare(tvi.Header.ToString(), noTviString, true) == 0)
                    {
                        isNoOtherNetNodeAvailableInTree = true;
                    }
                    else
                    {
                        isNoOtherNetNodeAvailableInTree = false;
                    }
                }

                if (!isNoOtherNetNodeAvailableInTree)
                {
                    ItemCollection items = netNodeInfoTree.Items;
                    int count = items.Count;
                    for (int i = 0; i < count; i++)
                    {
                        TreeViewItem tvi = (TreeViewItem)items.GetItemAt(i);
                        ContextMenu cmTreeViewItem = tvi.ContextMenu;
                        MenuItem miDeleteNetNode = (MenuItem)cmTreeViewItem.Items.GetItemAt(2);

                        NetNodeEntity nodeNetNodeEntity = (NetNodeEntity)miDeleteNetNode.Tag;
                        if (nodeNetNodeEntity.NetNodeType != nne.NetNodeType ||
                            nodeNetNodeEntity.NetNodeNumber.NetNodeID != nne.NetNodeNumber.NetNodeID)
                        {
                            miDeleteNetNode.Unchecked -= showConnections_Unchecked;
                            miDeleteNetNode.IsChecked = false;
                            miDeleteNetNode.Unchecked += showConnections_Unchecked;
                        }
                    }
                }
            }
        }

        private void addSwitchInSwitchInfoPane(SwitchEntity se)
        {
        }

        /// <summary>
        /// Searches listOfNetNodes in order for the first entity with this ID and type. Returns
        /// null when the list is empty or nothing matches.
        /// </summary>
        private NetNodeEntity getCurrentNetNodeEntityFromList(int netNodeId, NetNodeType nnt)
        {
            NetNodeEntity nne = null;

            if (listOfNetNodes.Count > 0)
            {
                foreach (NetNodeEntity entity in listOfNetNodes)
                {
                    if (entity.NetNodeNumber.NetNodeID == netNodeId && entity.NetNodeType == nnt)
                    {
                        nne = entity;
                        break;
                    }
                }
            }

            return nne;
        }

        /// <summary>
        /// A menu's Tag keeps the node object its item was built with, which a cancelled edit or a
        /// replicate replaces: the map's own entity of that type and ID is used, else the Tag's.
        /// </summary>
        private NetNodeEntity getNetNodeEntityInCurrentMap(NetNodeEntity nne)
        {
            return currentMap.ListOfNetNode.Find(entity => entity.NetNodeType == nne.NetNodeType && entity.NetNodeNumber.NetNodeID == nne.NetNodeNumber.NetNodeID) ?? nne;
        }

        /// <summary>
        /// Runs when a node item in the switch or antenna tree is selected. The pick is refused,
        /// and the item deselected, while a new map is being added, while a camera or node edit is
        /// unsaved, or when a different map is being edited. Otherwise the node is recorded as
        /// selected, the buttons are set, the canvas moves to the node's map if needed, and the
        /// node's details are shown.
        /// </summary>
        private void tviNetNodeEntity_Selected(object sender, RoutedEventArgs e)
        {
            currentSelectedCamChannel = 0;
            currentNetNodeTvi = (TreeViewItem)sender;

            // This one-shot flag swallows a single selection event and is cleared as it is used,
            // so the next selection runs normally.
            if (cancelAddingNewMap)
            {
                cancelAddingNewMap = false;
                return;
            }

            if (addingNewMap)
            {
                string caption = ADD_NEW_MAP_REMINDER;
                MessageBoxResult mbrOrder = MessageBox.Show(caption, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                // Deselecting the item keeps the tree in line with the refused pick.
                currentNetNodeTvi.IsSelected = false;
                return;
            }

            if (remindToSaveCamOrNetNode())
            {
                currentNetNodeTvi.IsSelected = false;
                return;
            }

            // The item's Tag carries the node ID and the owning map's UID. The UID is read before
            // the map check so that a node on a different map is refused while the current map is
            // being edited; the node ID is taken only once the pick is accepted.
            AddedNetNodeTag nnTag = (AddedNetNodeTag)currentNetNodeTvi.Tag;
            string mapUidStr = nnTag.MapUidStr;

            if (isMapBeingEdited)
            {
                bool isMapSelected = false;
                // The UIDs are compared as strings, ignoring case.
                if (String.Compare(mapUidStr, currentMap.MapUid.ToString(), true) == 0)
                {
                    isMapSelected = true;
                }

                if (!isMapSelected)
                {
                    string mapName = tbMapName.Text;
                    string caption = String.Format(SAVE_MAP_REMINDER, mapName);
                    MessageBoxResult mbrOrder = MessageBox.Show(caption, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    currentNetNodeTvi.IsSelected = false;
                    return;
                }
            }
            // The show-connections handlers check against currentSelectedNetNodeId, and against
            // currentNetNodeType, which is set below from the tree's Tag.
            currentSelectedNetNodeId = nnTag.NnId;

            btnEdit.Content = "Edit Map";
            // resetNetNodeConfig runs in the ExistingNetNode mode set just before it.
            currentResetNetNodeConfig = ResetNetNodeConfig.ExistingNetNode;
            resetNetNodeConfig();
            // As on the camera pick, Edit Map needs a saved map.
            btnEdit.IsEnabled = isMapSaved;
            // While a node is selected the map cannot be deleted or printed, and any pending
            // new-map state is dropped.
            btnDeleteMap.IsEnabled = false;
            btnPrintMap.IsEnabled = false;
            addingNewMap = false;

            // The previous selection is kept before currentNetNodeType changes so its tree item
            // can be deselected. With the same type, only the previous ID is deselected. With a
            // different type, every item of the other tree is deselected (first argument true, ID
            // 0).
            NetNodeEntity previousNetNodeEntity = null;
            NetNodeType previousNetNodeType = NetNodeType.None;
            if (currentNetNodeEntity != null)
            {
                previousNetNodeEntity = currentNetNodeEntity;
                previousNetNodeType = currentNetNodeEntity.NetNodeType;
            }

            TreeView tvNetNode = (TreeView)currentNetNodeTvi.Parent;
            // The node type comes from the parent tree's Tag, not from the item, so each tree must
            // carry its NetNodeType in Tag.
            currentNetNodeType = (NetNodeType)tvNetNode.Tag;
            switch (currentNetNodeType)
            {
                case NetNodeType.AntennaNode:
                    {
                        antennaEntitySelected();

                        if (previousNetNodeEntity != null)
                        {
                            if (previousNetNodeType == currentNetNodeType)
                            {
                                deselectNetNodeTreeViewItems(false, previousNetNodeEntity.NetNodeNumber.NetNodeID,
                                    NetNodeType.AntennaNode);
                            }
                            else
                            {
                                deselectNetNodeTreeViewItems(true, 0,
                                    NetNodeType.SwitchNode);
                            }
                        }

                        // The radio button is checked with its Checked handler detached, so
                        // showing the selection does not run rbAntennaNode_Checked. The switch
                        // case does the same with rbSwitchNode.
                        rbAntennaNode.Checked -= rbAntennaNode_Checked;
                        rbAntennaNode.IsChecked = true;
                        rbAntennaNode.Checked += rbAntennaNode_Checked;
                        break;
                    }
                case NetNodeType.SwitchNode:
                    {
                        switchEntitySelected();
                        if (previousNetNodeEntity != null)
                        {
                            if (previousNetNodeType == currentNetNodeType)
                            {
                                deselectNetNodeTreeViewItems(false, previousNetNodeEntity.NetNodeNumber.NetNodeID,
                                    NetNodeType.SwitchNode);
                            }
                            else
                            {
                                deselectNetNodeTreeViewItems(true, 0,
                                    NetNodeType.AntennaNode);
                            }
                        }

                        rbSwitchNode.Checked -= rbSwitchNode_Checked;
                        rbSwitchNode.IsChecked = true;
                        rbSwitchNode.Checked += rbSwitchNode_Checked;
                        break;
                    }
            }

            availableNetNodeIds = XmlFileHandler.GetAvailableNetNodeIDs(currentNetNodeType, tempEmapFile, 
                10, this, backupSavedXmlFile);

            // Adding a node is allowed only when GetAvailableNetNodeIDs returns at least one free
            // ID for this type.
            if (availableNetNodeIds.Count > 0)
            {
                btnAddNetNode.IsEnabled = true;
            }
            else
            {
                btnAddNetNode.IsEnabled = false;
            }

            btnEditNetNode.IsEnabled = true;
            btnDeleteNetNode.IsEnabled = true;
            // The map name is locked while a node is selected, and the map and camera trees lose
            // their selection (first argument true), so only the node item stays selected.
            tbMapName.IsEnabled = false;

            deselectMapTreeViewItems(true, String.Empty);
            deselectCamTreeViewItems(true, 0);

            // Switch to the Map of the NetNodeEntity if the map is not the current
            MapEntity me = null;
            // The node's map is looked up by the UID from the item's Tag, ignoring case, and the
            // first match is used.
            foreach (MapEntity entity in currentListOfMaps)
            {
                if (String.Compare(entity.MapUid.ToString(), mapUidStr, true) == 0)
                {
                    me = entity;
                    break;
                }
            }

            // Nothing is redrawn when there is no current map. If the node is on the current map,
            // its icons are redrawn in place. Otherwise the canvas is cleared and rebuilt for the
            // node's map.
            if (currentMap != null)
            {
                if (String.Compare(me.MapUid.ToString(), currentMap.MapUid.ToString(), true) == 0)
                {
                    // Unselect cameras icons
                    foreach (CameraEntity ce1 in currentMap.ListOfCamera)
                    {
                        CameraEntity ce = ce1 as CameraEntity;
                        updateCameraIconColor(ce, cvLayoutPane, false);
                        updateCameraNumber(ce, cvLayoutPane, false, ce.Orientation, false);
                        displayCameraEntityInCanvas(ce, cvLayoutPane);
                    }

                    // Each node is redrawn unselected with the icon and number held after
                    // updateNetNodeIcon. The node matching the selected ID and type becomes
                    // currentNetNodeEntity, which displaySelectedNetNode then draws highlighted.
                    foreach (NetNodeEntity nne1 in currentMap.ListOfNetNode)
                    {
                        NetNodeEntity nne = nne1 as NetNodeEntity;
                        updateNetNodeIcon(nne, cvLayoutPane, false);
                        nne.NetNodeIcon = currentNetNodeIcon;
                        nne.NetNodeNumber = currentNetNodeNumber;
                        displayNetNodeEntityInCanvas(nne, cvLayoutPane);
                        if (nne.NetNodeNumber.NetNodeID == currentSelectedNetNodeId && nne.NetNodeType == currentNetNodeType)
                        {
                            currentNetNodeEntity = nne;
                        }
                    }

                    displaySelectedNetNode(currentNetNodeEntity);
                    showNetNodeDetails(currentNetNodeEntity);
                }
                else
                {
                    // Unselect cameras icons
                    foreach (CameraEntity ce1 in currentMap.ListOfCamera)
                    {
                        CameraEntity ce = ce1 as CameraEntity;
                        updateCameraIconColor(ce, cvLayoutPane, false);
                        updateCameraNumber(ce, cvLayoutPane, false, ce.Orientation, false);
                    }

                    // Unselect net node icons
                    foreach (NetNodeEntity nne1 in currentMap.ListOfNetNode)
                    {
                        NetNodeEntity nne = nne1 as NetNodeEntity;
                        updateNetNodeIcon(nne, cvLayoutPane, false);
                        nne.NetNodeIcon = currentNetNodeIcon;
                        nne.NetNodeNumber = currentNetNodeNumber;
                    }

                    // Clear the canvas
                    int childrenNumber = cvLayoutPane.Children.Count;
                    if (childrenNumber > 0)
                    {
                        // Children are removed from the last index down, so each RemoveAt leaves
                        // the indices still to be visited unchanged. Example: with 3 children,
                        // indices 2, 1 and 0 are removed in turn.
                        for (int i = childrenNumber - 1; i > -1; i--)
                        {
                            cvLayoutPane.Children.RemoveAt(i);
                        }
                    }

                    // The camera selection belonged to the old map and is dropped.
                    currentCameraEntity = null;

                    // Update current map and save it in xml file
                    currentMap = me;
                    // currentMap is switched before the file update, so updateCurrentMapInXmlFile
                    // records the node's map.
                    updateCurrentMapInXmlFile(tempEmapFile);

                    foreach (CameraEntity ce1 in currentMap.ListOfCamera)
                    {
                        CameraEntity ce = ce1 as CameraEntity;
                        updateCameraIconColor(ce, cvLayoutPane, false);
                        updateCameraNumber(ce, cvLayoutPane, false, ce.Orientation, false);
                    }
                    // This call still receives the entity from the previous selection.
                    // currentNetNodeEntity is only re-pointed to the node on the new map by the
                    // loop that follows. The new map then draws the connections shown on it.
                    displayConnectionsInCurrentMap(currentNetNodeEntity, false, true);
                    displayCurrentMap(cvLayoutPane, false);

                    // The selected node is picked out of the new map by ID and type. If none
                    // matches, currentNetNodeEntity keeps the previous selection.
                    foreach (NetNodeEntity nne1 in currentMap.ListOfNetNode)
                    {
                        NetNodeEntity nne = nne1 as NetNodeEntity;
                        if (nne.NetNodeNumber.NetNodeID == currentSelectedNetNodeId && nne.NetNodeType == currentNetNodeType)
                        {
                            currentNetNodeEntity = nne;
                        }
                    }
                                       
                    // Only the selected node is drawn highlighted on the new map, with the icon
                    // and number from updateNetNodeIcon attached before drawing.
                    updateNetNodeIcon(currentNetNodeEntity, cvLayoutPane, true);
                    currentNetNodeEntity.NetNodeIcon = currentNetNodeIcon;
                    currentNetNodeEntity.NetNodeNumber = currentNetNodeNumber;
                    displayNetNodeEntityInCanvas(currentNetNodeEntity, cvLayoutPane);
                    showNetNodeDetails(currentNetNodeEntity);
                }
            }

            // The group tab is enabled and switched to the network node tab on each accepted pick,
            // whichever branch ran above.
            tabGroup.IsEnabled = true;
            tabGroup.SelectedItem = tabNetworkNode;
        }

        /// <summary>
        /// Fills the details pane from the entity. An empty model, port count or IP shows
        /// INFO_NOT_SPECIFIED, an empty description shows "None", and flags show "Yes" or "No".
        /// Only the fields of the node's own type are written; the rest keep what they last showed.
        /// </summary>
        private void showNetNodeDetails(NetNodeEntity nne)
        {
            // For a type other than switch or antenna the header stays INFO_NOT_SPECIFIED.
            string header = INFO_NOT_SPECIFIED;
            if (String.IsNullOrEmpty(nne.ModelName))
            {
                txtblkNetNodeModelContent.Text = INFO_NOT_SPECIFIED;
            }
            else
            {
                txtblkNetNodeModelContent.Text = nne.ModelName;
            }

            if (String.IsNullOrEmpty(nne.Description))
            {
                txtblkNetNodeDescriptionContent.Text = "None";
            }
            else
            {
                txtblkNetNodeDescriptionContent.Text = nne.Description;
            }

            switch (nne.NetNodeType)
            {
                case NetNodeType.SwitchNode:
                    {
                        txtblkNetNodeGigabitDetailContent.Text = nne.IsGigabit ? "Yes" : "No";
                        if (String.IsNullOrEmpty(nne.PortCount))
                        {
                            txtblkNetNodePortDetailContent.Text = INFO_NOT_SPECIFIED;
                        }
                        else
                        {
                            txtblkNetNodePortDetailContent.Text = nne.PortCount;
                        }

                        txtblkNetNodePOEDetailContent.Text = nne.IsPOE ? "Yes" : "No";
                        header = SWITCHID_TITLE;
                        break;
                    }
                case NetNodeType.AntennaNode:
                    {
                        if (String.IsNullOrEmpty(nne.IP))
                        {
                            txtblkNetNodeIPDetailContent.Text = INFO_NOT_SPECIFIED;
                        }
                        else
                        {
                            txtblkNetNodeIPDetailContent.Text = nne.IP;
                        }
                        txtblkNetNodeIsAPDetailContent.Text = nne.IsAccessPoint ? "Yes" : "No";
                        header = ANTENNAID_TITLE;
                        break;
                    }
            }

            // The name is the type's title followed by the ID. For switch 12 it is SWITCHID_TITLE
            // followed by "12".
            txtblkNetNodeName.Text = header + nne.NetNodeNumber.NetNodeID.ToString();
        }

        /// <summary>
        /// Draws the node highlighted with the icon and number held in currentNetNodeIcon and
        /// currentNetNodeNumber, then selects its tree item. The tree is chosen by
        /// currentNetNodeType.
        /// </summary>
        private void displaySelectedNetNode(NetNodeEntity nne)
        {
            updateNetNodeIcon(nne, cvLayoutPane, true);
            nne.NetNodeIcon = currentNetNodeIcon;
            nne.NetNodeNumber = currentNetNodeNumber;
            displayNetNodeEntityInCanvas(nne, cvLayoutPane);

            // Highlight the corresponding net node item in the info pane
            highlightNetNodeInInfoTree(nne.NetNodeNumber.NetNodeID, currentNetNodeType);
        }

        /// <summary>
        /// Selects the first item in the type's tree whose tag ID equals nnId; nothing is selected
        /// when no ID matches. Every item in the tree must have an AddedNetNodeTag as its Tag.
        /// </summary>
        private void highlightNetNodeInInfoTree(int nnId, NetNodeType nnt)
        {
            TreeView netNodeInfoTree = null;
            switch (nnt)
            {
                case NetNodeType.SwitchNode:
                    {
                        netNodeInfoTree = SwitchInfoTree;
                        break;
                    }
                case NetNodeType.AntennaNode:
                    {
                        netNodeInfoTree = AntennaInfoTree;
                        break;
                    }
            }
            ItemCollection items = netNodeInfoTree.Items;
            int count = items.Count;
            for (int i = 0; i < count; i++)
            {
                TreeViewItem tvi = (TreeViewItem)items.GetItemAt(i);
                AddedNetNodeTag nnTag = (AddedNetNodeTag)tvi.Tag;
                if (nnTag.NnId == nnId)
                {
                    // Select the net node information
                    tvi.Selected -= tviNetNodeEntity_Selected;
                    tvi.IsSelected = true;
                    tvi.Selected += tviNetNodeEntity_Selected;
                    break;
                }
            }
        }

        private void displaySelectedSwitchById(int swId)
        {
        }

        /// <summary>
        /// Returns the map UID text of the first switch in listOfSwitches with this ID, or an empty
        /// string when none matches.
        /// </summary>
        private string getMapUIDStringForSelectedSwitch(int swId)
        {
            string mapUidStr = String.Empty;
            foreach (SwitchEntity se in listOfSwitches)
            {
                if (se.SwitchNumber.SwitchID == swId)
                {
                    mapUidStr = se.MapUid.ToString();
                    break;
                }
            }

            return mapUidStr;
        }

        /// <summary>
        /// Sorts a tree's items in place into ascending ID order with a bubble sort. Node trees
        /// take the ID from AddedNetNodeTag.NnId; other trees convert the Tag itself to an int.
        /// </summary>
        private void sortAddedEntityInfoTree(TreeView addedEntityTree, bool isNetNodeTree)
        {
            ItemCollection items = addedEntityTree.Items;
            int count = items.Count;
            // Each pass i moves the largest remaining ID to position i, so the inner loop stops
            // before the settled tail. Example: IDs 3, 1, 2 become 1, 3, 2 and then 1, 2, 3 in the
            // first pass, and the second pass finds nothing to swap.
            for (int i = count - 1; i > 0; i--)
            {
                for (int j = 0; j < i; j++)
                {
                    TreeViewItem tvi1 = (TreeViewItem)items.GetItemAt(j);
                    TreeViewItem tvi2 = (TreeViewItem)items.GetItemAt(j + 1);
                    int id1 = 0;
                    int id2 = 1;
                    if (isNetNodeTree)
                    {
                        AddedNetNodeTag tag1 = (AddedNetNodeTag)tvi1.Tag;
                        AddedNetNodeTag tag2 = (AddedNetNodeTag)tvi2.Tag;
                        id1 = tag1.NnId;
                        id2 = tag2.NnId;
                    }
                    else
                    {
                        id1 = Convert.ToInt32(tvi1.Tag);
                        id2 = Convert.ToInt32(tvi2.Tag);
                    }

                    // Only a strictly larger ID swaps, so items with equal IDs keep their order.
                    if (id1 > id2)
                    {
                        // Removing at j shifts tvi2 down to j, so inserting tvi1 at j+1 swaps the
                        // two.
                        items.RemoveAt(j);
                        items.Insert(j + 1, tvi1);
                    }
                }
            }
        }

        /// <summary>
        /// An edit is saved as remove plus add. When the ID changed, the element under the old ID
        /// is removed so the file does not keep both, and the EndPoints that named it take the new
        /// ID. The new element keeps the old one's Connections.
        /// </summary>
        private void updateNetNodeEntityInXmlFile(NetNodeEntity nne, string xmlfile)
        {
            XElement connections;
            // A previousNetNodeID of 0 counts as no earlier ID, so the element under the current
            // ID is replaced. Example: switch 4 edited to 7 removes element 4, renames switch
            // EndPoints with ID 4 to 7, then saves element 7 with the Connections taken from
            // element 4.
            if (isNetNodeIDChanged && previousNetNodeID != 0)
            {
                connections = removeNetNodeEntityFromXmlFile(previousNetNodeID, xmlfile, nne.NetNodeType);
                updateEndPointsInXmlFile(previousNetNodeID, getDeviceType(nne.NetNodeType), nne.NetNodeNumber.NetNodeID, xmlfile);
            }
            else
            {
                connections = removeNetNodeEntityFromXmlFile(nne.NetNodeNumber.NetNodeID, xmlfile, nne.NetNodeType);
            }
            // The new element is appended last, carrying whatever the removal returned as
            // connections.
            saveNetNodeEntityInXmlFile(nne, xmlfile, connections);
        }

        /// <summary>
        /// The EndPoints that name a device, in the nodes' Connections and the cameras'
        /// Connection, take its new ID, or go when newId is 0. A Connections or Connection left
        /// with no EndPoint goes as well.
        /// </summary>
        private void updateEndPointsInXmlFile(int deviceId, DeviceType deviceType, int newId, string xmlfile)
        {
            // Any failure while loading the file, reading the ID or Type attributes, or saving
            // leads to the restart path, with this section named in the message.
            string errorMessage = "Updating connection end points in XML";
            try
            {
                XElement xmlEmap = XElement.Load(xmlfile);
                // A match needs both the ID and the Type, with the type compared as the
                // DeviceType's integer value. ToList gathers the matches first, so removing
                // EndPoints does not disturb the enumeration.
                foreach (XElement ep in xmlEmap.Descendants("EndPoint").Where(ep => Convert.ToInt32(ep.Attribute("ID").Value) == deviceId
                    && Convert.ToInt32(ep.Attribute("Type").Value) == Convert.ToInt32(deviceType)).ToList())
                {
                    if (newId != 0)
                        ep.Attribute("ID").Value = newId.ToString();
                    else
                        ep.Remove();
                }
                // Example: a camera Connection whose only EndPoint named switch 5 loses that
                // EndPoint when newId is 0, and the empty Connection is removed too. An element
                // with attributes but no child elements counts as empty.
                xmlEmap.Descendants().Where(c => (c.Name == "Connections" || c.Name == "Connection") && !c.HasElements).Remove();
                // The file is written only when every step before it has succeeded.
                xmlEmap.Save(xmlfile);
            }
            catch (Exception)
            {
                // errorMessage is wrapped in the missing-info text plus the restart notice, and
                // the restart helper is called with the backup file.
                errorMessage = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, errorMessage) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, errorMessage, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, this.backupSavedXmlFile);
            }
        }

        /// <summary>
        /// The DeviceType by which EndPoints name a switch or an antenna.
        /// </summary>
        private static DeviceType getDeviceType(NetNodeType netNodeType)
        {
            // Every type other than SwitchNode maps to Antenna.
            return netNodeType == NetNodeType.SwitchNode ? DeviceType.Switch : DeviceType.Antenna;
        }

        /// <summary>
        /// Appends one AddedSwitch or AddedAntenna element for the node under NetNodes and saves
        /// the file. It does not remove an existing element with the same ID; for an edit,
        /// updateNetNodeEntityInXmlFile removes the old element first.
        /// </summary>
        private void saveNetNodeEntityInXmlFile(NetNodeEntity nne, string xmlfile, XElement connections = null)
        {
            string section = "Saving net node entity in XML";

            // Save net node information in the xml file
            double lx = nne.Location.X;
            double ly = nne.Location.Y;
            double sf = nne.NetNodeIcon.ScaleFactor;

            XElement netNodes = null;

            try
            {
                // Load the existing xml file
                XElement doc = XElement.Load(xmlfile);

                // Check if element NetNodes exists. If not, add one after element Cameras.
                if (doc.Descendants("NetNodes").Count() == 0)   // Element NetNodes does not exist
                {
                    // NetNodes is looked for at any depth. When it is missing, it is created as
                    // the next sibling of the root's Cameras child, so the file is expected to
                    // have Cameras.
                    netNodes = new XElement("NetNodes");
                    XElement cameras = doc.Element("Cameras");
                    cameras.AddAfterSelf(netNodes);
                }
                else
                {
                    // With more than one NetNodes element, the first in document order is used.
                    netNodes = doc.Descendants("NetNodes").FirstOrDefault();
                }

                switch (nne.NetNodeType)
                {
                    case NetNodeType.SwitchNode:
                        {
                            // ID and MapUid are stored as attributes, and flags as "True" or
                            // "False". A null connections adds no child, because XElement ignores
                            // null content, so a node without connections has no Connections
                            // element.
                            XElement s =
                                new XElement("AddedSwitch",
                                    new XAttribute("ID", nne.NetNodeNumber.NetNodeID.ToString()),
                                    new XAttribute("MapUid", nne.MapUid.ToString()),
                                    new XElement("ScaleFactor", sf),
                                    new XElement("Location", new XAttribute("X", lx), new XAttribute("Y", ly)),
                                    new XElement("Model", nne.ModelName),
                                    new XElement("Gigabit", nne.IsGigabit ? "True" : "False"),
                                    new XElement("PortCount", nne.PortCount),
                                    new XElement("POE", nne.IsPOE ? "True" : "False"),
                                    new XElement("Description", nne.Description),
                                    new XElement("ShowConnections", nne.ShowConnections ? "True" : "False"),
                                    connections
                                        );

                            netNodes.Add(s);
                            break;
                        }
                    case NetNodeType.AntennaNode:
                        {
                            XElement a =
                                new XElement("AddedAntenna",
                                    new XAttribute("ID", nne.NetNodeNumber.NetNodeID.ToString()),
                                    new XAttribute("MapUid", nne.MapUid.ToString()),
                                    new XElement("ScaleFactor", sf),
                                    new XElement("Location", new XAttribute("X", lx), new XAttribute("Y", ly)),
                                    new XElement("IP", nne.IP.ToString()),
                                    new XElement("AP", nne.IsAccessPoint ? "True" : "False"),
                                    new XElement("Model", nne.ModelName),
                                    new XElement("Description", nne.Description),
                                    new XElement("ShowConnections", nne.ShowConnections ? "True" : "False"),
                                    connections
                                        );

                            netNodes.Add(a);
                            break;
                        }
                }

                // The whole document is saved back over xmlfile.
                doc.Save(xmlfile);
            }

            catch (Exception)
            {
                // Same restart path as the other XML writers, here with the Hand icon.
                section = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, section) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, section, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                    MessageBoxButton.OK, MessageBoxImage.Hand, backupSavedXmlFile);
            }
        }

        // Create clone for the current net node entity. It is useful when we change Id, model
        // name, description etc, or cancel to edit a certain net node entity

        private NetNodeEntity CloneNetNodeEntity(NetNodeEntity netNodeEntity)
        {
            NetNodeEntity clonedNetNodeEntity = new NetNodeEntity(netNodeEntity.NetNodeType);

            clonedNetNodeEntity.MapUid = netNodeEntity.MapUid;
            clonedNetNodeEntity.IsGigabit = netNodeEntity.IsGigabit;
            clonedNetNodeEntity.IsPOE = netNodeEntity.IsPOE;
            clonedNetNodeEntity.ModelName = netNodeEntity.ModelName;
            clonedNetNodeEntity.PortCount = netNodeEntity.PortCount;
            clonedNetNodeEntity.Description = netNodeEntity.Description;
            clonedNetNodeEntity.IP = netNodeEntity.IP;
            clonedNetNodeEntity.IsAccessPoint = netNodeEntity.IsAccessPoint;
            clonedNetNodeEntity.ShowConnections = netNodeEntity.ShowConnections;
            clonedNetNodeEntity.NetworkConnections = netNodeEntity.NetworkConnections;

            // The copy's icon and number are new objects, built at a new Point with the source's
            // location, scale factor, ID and type, so the copy's drawing is separate from the
            // source's.
            Point p = new Point(netNodeEntity.Location.X, netNodeEntity.Location.Y);
            clonedNetNodeEntity.Location = p;

            NetNodeIcon nnIcon = new NetNodeIcon(p, netNodeEntity.NetNodeIcon.ScaleFactor, true, netNodeEntity.NetNodeType);
            clonedNetNodeEntity.NetNodeIcon = nnIcon;

            NetNodeNumber nnNumber = new NetNodeNumber(netNodeEntity.NetNodeNumber.NetNodeID, p,
                netNodeEntity.NetNodeIcon.ScaleFactor, true, netNodeEntity.NetNodeType);
            clonedNetNodeEntity.NetNodeNumber = nnNumber;

            return clonedNetNodeEntity;
        }

        // Create clone for the current switch entity. It is useful when we change Id, model
        // name, description etc, or cancel to edit a certain switch entity

        private SwitchEntity CloneSwitchEntity(SwitchEntity switchEntity)
        {
            SwitchEntity clonedSwitchEntity = new SwitchEntity();

            clonedSwitchEntity.MapUid = switchEntity.MapUid;
            clonedSwitchEntity.IsGigabit = switchEntity.IsGigabit;
            clonedSwitchEntity.IsPOE = switchEntity.IsPOE;
            clonedSwitchEntity.ModelName = switchEntity.ModelName;
            clonedSwitchEntity.PortCount = switchEntity.PortCount;
            clonedSwitchEntity.Description = switchEntity.Description;

            Point p = new Point(switchEntity.Location.X, switchEntity.Location.Y);
            clonedSwitchEntity.Location = p;

            // The switch copy's icon and number are built at the source location with a scale
            // factor of 1, whatever the source's scale is.
            SwitchIcon nnIcon = new SwitchIcon(p, 1, true);
            clonedSwitchEntity.SwitchIcon = nnIcon;

            SwitchNumber nnNumber = new SwitchNumber(switchEntity.SwitchNumber.SwitchID, p, 1, true);
            clonedSwitchEntity.SwitchNumber = nnNumber;

            return clonedSwitchEntity;            
        }

        /// <summary>
        /// Cancels adding or editing a node. The UI and flags go back, the edited icon and number
        /// leave the canvas, and either the original node is restored and reselected or, when there
        /// is none, the selection is cleared. At the end, icon dragging is turned off, canvas
        /// transforms are turned back on, and the map buttons are restored unless a map is being
        /// edited.
        /// </summary>
        private void btnCancelSaveNetNode_Click(object sender, RoutedEventArgs e)
        {
            // Re-enable share UI elements
            tabCam.IsEnabled = true;
            spNetworkNodeSelection.IsEnabled = true;
            btnAddNetNode.IsEnabled = true;
            btnEditNetNode.IsEnabled = true;
            btnDeleteNetNode.IsEnabled = true;
            // A refused ID turned the saves off; the cancelled ID no longer counts.
            btnSaveNetNode.IsEnabled = true;
            if (isMapBeingEdited)
                btnSaveMap.IsEnabled = true;

            // All three mode flags are cleared together, so no add or edit counts as in progress
            // afterwards.
            isAddingNetNode = false;
            isNetNodeAdded = false;
            isEditingNetNode = false;

            gdNetNodeIconConfig.Visibility = Visibility.Collapsed;
            txtblkDropNetNodeIconReminder.Visibility = Visibility.Collapsed;
            txtblkEditNetNodeIconReminder.Visibility = Visibility.Collapsed;
            txtblkNetNodeIdValidRange.Visibility = Visibility.Collapsed;
            txtblkNetNodeIdInUse.Visibility = Visibility.Collapsed;

            // Remove current net node entity icon and number from the canvas, so that I can use the previous saved 
            // net node entity later, and add the previous saved net node entity icon and number to canvas
            cvLayoutPane.Children.Remove(currentNetNodeIcon);
            // Both fields are nulled after removal; the restored node below takes what they hold
            // after updateNetNodeIcon.
            currentNetNodeIcon = null;
            cvLayoutPane.Children.Remove(currentNetNodeNumber);
            currentNetNodeNumber = null;

            // A non-null original means there is a node to restore.
            if (originalNetNodeEntity != null)
            {
                // Clear and reset the current net node entity before using the original net node entity,
                // which an Add begun with a node selected leaves in the list as well
                currentMap.ListOfNetNode.Remove(currentNetNodeEntity);
                // List.Remove takes out only the first occurrence and does nothing when the item
                // is absent.
                currentMap.ListOfNetNode.Remove(originalNetNodeEntity);

                // The map's connections and the node's tree menus go from the edited object back
                // to the restored one.
                NetNodeEntity editedNetNodeEntity = currentNetNodeEntity;
                // A null ListOfConnections is read as empty. Matching is by reference, so only
                // connections holding the edited object move to the original.
                foreach (NetworkConnection nc in (currentMap.ListOfConnections ?? new List<NetworkConnection>()).Where(nc => nc.OriginalNetNode == editedNetNodeEntity))
                    nc.OriginalNetNode = originalNetNodeEntity;
                // Both trees are searched; items without a context menu are skipped, and menu
                // items are matched by reference.
                foreach (TreeViewItem tvi in SwitchInfoTree.Items.OfType<TreeViewItem>().Concat(AntennaInfoTree.Items.OfType<TreeViewItem>()).Where(tvi => tvi.ContextMenu != null))
                    foreach (MenuItem mi in tvi.ContextMenu.Items.OfType<MenuItem>().Where(mi => ReferenceEquals(mi.Tag, editedNetNodeEntity)))
                        mi.Tag = originalNetNodeEntity;

                // Use original net node entity
                currentNetNodeEntity = originalNetNodeEntity;

                updateNetNodeIcon(currentNetNodeEntity, cvLayoutPane, true);
                currentNetNodeEntity.NetNodeIcon = currentNetNodeIcon;
                currentNetNodeEntity.NetNodeNumber = currentNetNodeNumber;
                displayNetNodeEntityInCanvas(currentNetNodeEntity, cvLayoutPane);
                // The restored node is appended after the removals above.
                currentMap.ListOfNetNode.Add(currentNetNodeEntity);

                currentNetNodeNumber = currentNetNodeEntity.NetNodeNumber;
                // Select the tree view item of the net node with its original id after the cancel
                highlightNetNodeInInfoTree(currentNetNodeNumber.NetNodeID, currentNetNodeEntity.NetNodeType);
                // The mode chosen here is the one resetNetNodeConfig runs in below.
                currentResetNetNodeConfig = ResetNetNodeConfig.ExistingNetNode;
            }
            else
            {
                currentNetNodeEntity = null;
                // With nothing to restore, the selection is dropped.
                currentResetNetNodeConfig = ResetNetNodeConfig.NewNetNode;
            }

            resetNetNodeConfig();
            // originalNetNodeEntity is cleared only after resetNetNodeConfig has run with it still
            // set.
            originalNetNodeEntity = null;

            disableNetNodeIconMoving();
            enableCanvasTransform();

            enableMapButtonsUnlessMapIsEdited();
        }

        /// <summary>
        /// The map buttons that an add or edit turned off come back only when no map edit is still
        /// in progress.
        /// </summary>
        private void enableMapButtonsUnlessMapIsEdited()
        {
            if (!isMapBeingEdited)
            {
                btnAddNewMap.IsEnabled = true;
                btnEdit.IsEnabled = true;
                btnPrintMap.IsEnabled = true;
                btnDeleteMap.IsEnabled = true;
            }
        }

        private void btnCancelSaveSwitch_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Removes the canvas mouse handlers that drag a node icon. Removing a handler that is not
        /// attached does nothing, so this can run whether or not dragging was on.
        /// </summary>
        private void disableNetNodeIconMoving()
        {
            cvLayoutPane.MouseLeftButtonDown -= cvLayoutPane_MouseLeftButtonDown_MoveNetNodeIcon;
            cvLayoutPane.MouseMove -= cvLayoutPane_MouseMove_MoveNetNodeIcon;
            cvLayoutPane.MouseLeftButtonUp -= cvLayoutPane_MouseLeftButtonUp_MoveNetNodeIcon;
        }

        /// <summary>
        /// Removes the switch icon's drag handlers in the same way.
        /// </summary>
        private void disableSwitchIconMoving()
        {
            cvLayoutPane.MouseLeftButtonDown -= cvLayoutPane_MouseLeftButtonDown_MoveSwitchIcon;
            cvLayoutPane.MouseMove -= cvLayoutPane_MouseMove_MoveSwitchIcon;
            cvLayoutPane.MouseLeftButtonUp -= cvLayoutPane_MouseLeftButtonUp_MoveSwitchIcon;
        }

    }//mainwindow
}//eapmmapdvr
