/*
 * Drives the network node side of the main window: it validates the ID typed for a switch or
 * antenna, relabels the shared configuration controls for the chosen node type, rescales the
 * selected node's icon, and sets the configuration panel's state. Most handlers work through
 * shared window fields, chiefly currentNetNodeType, currentNetNodeEntity, currentNetNodeNumber,
 * currentNetNodeIcon, previousNetNodeID, isNetNodeIDChanged and currentResetNetNodeConfig. The ID
 * handler checks the typed value against the range 1 to 10 and against IDs read from the XML map
 * file, then updates the warning text, the two save buttons and the node's number on the canvas.
 * The radio button handlers set currentNetNodeType before relabelling and set
 * currentResetNetNodeConfig before calling resetNetNodeConfig, which switches on that value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Linq;
using System.Drawing.Printing;
using System.Printing;
using System.Windows.Xps;

namespace EMapCamCoverage
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        // method to check switch id exception
        private void tbNetNodeID_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty text is handled like an out-of-range ID in the final else branch: the range
            // warning shows and both save buttons are disabled.
            if (!string.IsNullOrEmpty(tbNetNodeID.Text))
            {
                // Starting at 0 matters: a failed parse leaves 0, which is outside 1 to 10, so the
                // range check below also disables the node save button. For example, "abc" throws
                // a FormatException and "99999999999" throws an OverflowException, and both reach
                // that branch with 0.
                int switchID = 0;


                try
                {
                    // is switch id an integer
                    switchID = Convert.ToInt32(tbNetNodeID.Text);
                }
                catch (Exception)
                {
                    // The catch sets only these two; the range else branch below sets the rest of
                    // the invalid-input state.
                    txtblkNetNodeIdValidRange.Visibility = Visibility.Visible;
                    btnSaveMap.IsEnabled = false;
                }


                // Both bounds are inclusive, so 1 and 10 pass and 11 is rejected even when it is
                // not in use.
                if (switchID >= 1 && switchID <= 10)
                {
                    // switch id range is valid
                    txtblkNetNodeIdValidRange.Visibility = Visibility.Hidden;

                    // check if switch id is already in use
                    if (!checkNetNodeIdIsInUse(switchID, currentNetNodeType))
                    {
                        // switch id is not in use
                        txtblkNetNodeIdInUse.Visibility = Visibility.Hidden;
                        // The map save button is enabled only while a map is being edited, but
                        // every rejection path below disables it regardless.
                        btnSaveNetNode.IsEnabled = true;
                        if (isMapBeingEdited)
                            btnSaveMap.IsEnabled = true;

                        // update switch number and save button icon in map
                        if (currentNetNodeEntity != null)
                        {
                            // Caches the entity's current number and icon so the removals below
                            // take the elements that are on the canvas now.
                            currentNetNodeNumber = currentNetNodeEntity.NetNodeNumber;
                            currentNetNodeIcon = currentNetNodeEntity.NetNodeIcon;

                            // The previous ID is read from the entity only while
                            // isNetNodeIDChanged is false. Once a different ID has been typed,
                            // later keystrokes keep the ID held before editing instead of the
                            // number just drawn.
                            if (!isNetNodeIDChanged)
                                // store current id prior to editing
                                switch (currentNetNodeType)
                                {
                                    case NetNodeType.AntennaNode:
                                        previousAntennaID = currentNetNodeEntity.NetNodeNumber.NetNodeID;
                                        previousNetNodeID = previousAntennaID;
                                        break;
                                    case NetNodeType.SwitchNode:
                                        previousSwitchID = currentNetNodeEntity.NetNodeNumber.NetNodeID;
                                        previousNetNodeID = previousSwitchID;
                                        break;
                                }

                            // Typing the node's own stored ID back in counts as unchanged, but
                            // a node that holds another number is drawn again with the typed one.
                            if (previousNetNodeID == switchID)
                            {
                                // not a new id
                                isNetNodeIDChanged = false;
                            }
                            else
                            {
                                // id is new
                                isNetNodeIDChanged = true;
                            }
                            // Worked case: a node stored as 3 and typed as 5 (not in use) records
                            // previousNetNodeID 3, sets isNetNodeIDChanged to true, and because 3
                            // differs from 5, redraws the node numbered 5.
                            if (currentNetNodeEntity.NetNodeNumber.NetNodeID != switchID)
                            {
                                // remove entity from canvas
                                cvLayoutPane.Children.Remove(currentNetNodeNumber);
                                // Clears the old number and icon off the canvas before the entity
                                // is displayed again, so the old label does not remain next to the
                                // new one.
                                cvLayoutPane.Children.Remove(currentNetNodeIcon);

                                // add new NetNodeNumber and NetNodeEntity to canvas
                                currentNetNodeNumber = new NetNodeNumber(switchID, currentNetNodeEntity.Location, currentNetNodeIcon.ScaleFactor, true, currentNetNodeEntity.NetNodeType);
                                // The entity must hold the new NetNodeNumber before
                                // displayNetNodeEntityInCanvas runs, since that call receives only
                                // the entity.
                                currentNetNodeEntity.NetNodeNumber = currentNetNodeNumber;
                                displayNetNodeEntityInCanvas(currentNetNodeEntity, cvLayoutPane);
                            }
                        }
                    }
                    else
                    {
                        // id is in use, so ensure it is not saved
                        if (switchID == previousNetNodeID)
                        {
                            // is currently assigned id, so can still save
                            txtblkNetNodeIdInUse.Visibility = Visibility.Hidden;

                            // update switch number and save button icon in map
                            if (currentNetNodeNumber != null)
                            {
                                // remove entity from canvas
                                cvLayoutPane.Children.Remove(currentNetNodeNumber);
                                cvLayoutPane.Children.Remove(currentNetNodeIcon);
                                // add new NetNodeNumber and NetNodeEntity to canvas
                                currentNetNodeNumber = new NetNodeNumber(switchID, currentNetNodeEntity.Location, currentNetNodeEntity.NetNodeIcon.ScaleFactor, true, currentNetNodeEntity.NetNodeType);
                                currentNetNodeEntity.NetNodeNumber = currentNetNodeNumber;
                                displayNetNodeEntityInCanvas(currentNetNodeEntity, cvLayoutPane);
                                // An in-use ID equal to previousNetNodeID is the node's own ID
                                // from before editing, so saving is allowed again. If
                                // currentNetNodeNumber is null, only the warning is hidden and the
                                // buttons keep their state.
                                btnSaveNetNode.IsEnabled = true;
                                if (isMapBeingEdited)
                                    btnSaveMap.IsEnabled = true;
                            }
                        }
                        else
                        {
                            // is an in-use id
                            txtblkNetNodeIdInUse.Visibility = Visibility.Visible;
                            // The ID belongs to another node of this type, so both saves are
                            // blocked whether or not a map is being edited.
                            btnSaveNetNode.IsEnabled = false;
                            btnSaveMap.IsEnabled = false;
                        }
                    }
                    
                }
                else
                {
                    // switch id range is not valid
                    txtblkNetNodeIdValidRange.Visibility = Visibility.Visible;
                    // The in-use warning is hidden because the range warning takes precedence;
                    // only one message shows at a time.
                    txtblkNetNodeIdInUse.Visibility = Visibility.Hidden;
                    btnSaveNetNode.IsEnabled = false;
                    btnSaveMap.IsEnabled = false;
                }
            }
            else
            {
                // switch id range is not valid
                txtblkNetNodeIdValidRange.Visibility = Visibility.Visible;
                // Same button state as an out-of-range ID, so clearing the box always blocks
                // saving.
                txtblkNetNodeIdInUse.Visibility = Visibility.Hidden;
                btnSaveNetNode.IsEnabled = false;
                btnSaveMap.IsEnabled = false;
            }
        }

        private void tbSwitchID_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// loads stored net node IDs into a list. compares received net node id to list to see if received id is in use.
        /// </summary>
        /// <param name="nnid">net node id</param>
        /// <param name="nnt">net node type</param>
        private bool checkNetNodeIdIsInUse(int nnid, NetNodeType nnt)
        {
            // Returns true when nnid appears among the IDs that XmlFileHandler reports for node
            // type nnt. It returns false for an empty list, and duplicate entries do not change
            // the result.
            bool inUse = false;
            List<int> loadedIDs = new List<int>();

            // The IDs are read again on every call, so each in-range keystroke in the ID box
            // checks the file's current contents. The list allocated above is replaced by this
            // result.
            loadedIDs = XmlFileHandler.GetAddedNetNodeIDsFromXmlFile(nnt, tempEmapFile, this, backupSavedXmlFile);

            // The scan stops at the first match.
            foreach (int i in loadedIDs)
            {
                if (i == nnid)
                {
                    inUse = true;
                    break;
                }
            }

            return inUse;
        }

        /// <summary>
        /// Shows the switch-only fields, hides the antenna-only ones, and puts switch text and
        /// tooltips on the controls both node types share.
        /// </summary>
        private void switchEntitySelected()
        {
            showHideSwitchSpecifics(true);
            showHideAntennaSpecifics(false);

            gbNetNodeConfig.Header = SWITCHCONFIGURATION_HEADER;
            btnAddNetNode.Content = BTNADDSWITCH_CONTENT;
            btnAddNetNode.ToolTip = BTNADDSWITCH_TOOLTIP;
            txtblkDropNetNodeIconReminder.Text = DROPSWITCHICON_REMINDER;
            btnCancelAddNetNode.Content = "Cancel";
            btnCancelAddNetNode.ToolTip = BTNCANCELADDSWITCH_TOOLTIP;
            btnEditNetNode.Content = BTNEDITSWITCH_CONTENT;
            btnEditNetNode.ToolTip = BTNEDITSWITCH_TOOLTIP;
            btnDeleteNetNode.Content = BTNDELETESWITCH_CONTENT;
            btnDeleteNetNode.ToolTip = BTNDELETESWITCH_TOOLTIP;
            txtblkDeleteNetNodeDoneReminder.Text = DELETESWITCHDONE_REMINDER;
            txtblkNetNodeIDTitle.Text = SWITCHID_TITLE;
            txtblkNetNodeIDTitle.ToolTip = SWITCHID_TOOLTIP;

            gbNetNodeDetail.Header = "Switch Detail";
        }

        /// <summary>
        /// The type is set first, so the ID check and the rest of the configuration use the switch
        /// type.
        /// </summary>
        private void rbSwitchNode_Checked(object sender, RoutedEventArgs e)
        {

            currentNetNodeType = NetNodeType.SwitchNode;
            switchEntitySelected();

            // The reset mode must be assigned before resetNetNodeConfig, which reads it.
            // NewNetNode shows the panel with edit and delete disabled.
            currentResetNetNodeConfig = ResetNetNodeConfig.NewNetNode;
            resetNetNodeConfig();
            // Deselects items of both node types, so nothing stays selected from the type that was
            // previously shown.
            deselectNetNodeTreeViewItems(true, 0, NetNodeType.SwitchNode);
            deselectNetNodeTreeViewItems(true, 0, NetNodeType.AntennaNode);
        }

        private void antennaEntitySelected()
        {
            showHideSwitchSpecifics(false);
            showHideAntennaSpecifics(true);

            gbNetNodeConfig.Header = ANTENNACONFIGURATION_HEADER;
            btnAddNetNode.Content = BTNADDANTENNA_CONTENT;
            btnAddNetNode.ToolTip = BTNADDANTENNA_TOOLTIP;
            txtblkDropNetNodeIconReminder.Text = DROPANTENNAICON_REMINDER;
            btnCancelAddNetNode.Content = "Cancel";
            btnCancelAddNetNode.ToolTip = BTNCANCELADDANTENNA_TOOLTIP;
            btnEditNetNode.Content = BTNEDITANTENNA_CONTENT;
            btnEditNetNode.ToolTip = BTNEDITANTENNA_TOOLTIP;
            btnDeleteNetNode.Content = BTNDELETEANTENNA_CONTENT;
            btnDeleteNetNode.ToolTip = BTNDELETEANTENNA_TOOLTIP;
            txtblkDeleteNetNodeDoneReminder.Text = DELETEANTENNADONE_REMINDER;
            txtblkNetNodeIDTitle.Text = ANTENNAID_TITLE;
            txtblkNetNodeIDTitle.ToolTip = ANTENNAID_TOOLTIP;

            // set net node detail header
            gbNetNodeDetail.Header = "Antenna Detail";
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so the antenna fields keep their layout space and the
        /// surrounding controls do not shift when the type changes.
        /// </summary>
        private void showHideAntennaSpecifics(bool visible)
        {
            if (visible == true)
            {
                // make antenna entities visible
                txtblkNetNodeAPTitle.Visibility = Visibility.Visible;
                chkbxNetNodeAP.Visibility = Visibility.Visible;
                txtblkNetNodeIPTitle.Visibility = Visibility.Visible;
                tbNetNodeIP.Visibility = Visibility.Visible;
                txtblkNetNodeIPDetailTitle.Visibility = Visibility.Visible;
                txtblkNetNodeIPDetailContent.Visibility = Visibility.Visible;
                txtblkNetNodeIsAPDetailTitle.Visibility = Visibility.Visible;
                txtblkNetNodeIsAPDetailContent.Visibility = Visibility.Visible;
            }
            else
            {
                // make antenna entities invisible
                txtblkNetNodeAPTitle.Visibility = Visibility.Hidden;
                chkbxNetNodeAP.Visibility = Visibility.Hidden;
                txtblkNetNodeIPTitle.Visibility = Visibility.Hidden;
                tbNetNodeIP.Visibility = Visibility.Hidden;
                txtblkNetNodeIPDetailTitle.Visibility = Visibility.Hidden;
                txtblkNetNodeIPDetailContent.Visibility = Visibility.Hidden;
                txtblkNetNodeIsAPDetailTitle.Visibility = Visibility.Hidden;
                txtblkNetNodeIsAPDetailContent.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Like the antenna version, Hidden keeps the switch fields' layout space when they are not
        /// shown.
        /// </summary>
        private void showHideSwitchSpecifics(bool visible)
        {
            if (visible == true)
            {
                // make switch entities visible
                txtblkNetNodeGigabitTitle.Visibility = Visibility.Visible;
                chkbxNetNodeGigabit.Visibility = Visibility.Visible;
                txtblkNetNodePortCountTitle.Visibility = Visibility.Visible;
                tbNetNodePortCount.Visibility = Visibility.Visible;
                txtblkNetNodePOETitle.Visibility = Visibility.Visible;
                chkbxNetNodePOECapable.Visibility = Visibility.Visible;
                txtblkNetNodeGigabitDetailTitle.Visibility = Visibility.Visible;
                txtblkNetNodeGigabitDetailContent.Visibility = Visibility.Visible;
                txtblkNetNodePortDetailTitle.Visibility = Visibility.Visible;
                txtblkNetNodePortDetailContent.Visibility = Visibility.Visible;
                txtblkNetNodePOEDetailTitle.Visibility = Visibility.Visible;
                txtblkNetNodePOEDetailContent.Visibility = Visibility.Visible;



            }
            else
            {
                // make switch entities invisible
                txtblkNetNodeGigabitTitle.Visibility = Visibility.Hidden;
                chkbxNetNodeGigabit.Visibility = Visibility.Hidden;
                txtblkNetNodePortCountTitle.Visibility = Visibility.Hidden;
                tbNetNodePortCount.Visibility = Visibility.Hidden;
                txtblkNetNodePOETitle.Visibility = Visibility.Hidden;
                chkbxNetNodePOECapable.Visibility = Visibility.Hidden;
                txtblkNetNodeGigabitDetailTitle.Visibility = Visibility.Hidden;
                txtblkNetNodeGigabitDetailContent.Visibility = Visibility.Hidden;
                txtblkNetNodePortDetailTitle.Visibility = Visibility.Hidden;
                txtblkNetNodePortDetailContent.Visibility = Visibility.Hidden;
                txtblkNetNodePOEDetailTitle.Visibility = Visibility.Hidden;
                txtblkNetNodePOEDetailContent.Visibility = Visibility.Hidden;

            }
        }

        /// <summary>
        /// Mirrors rbSwitchNode_Checked for antennas, with the same order of type, labels, reset
        /// mode, reset and deselection.
        /// </summary>
        private void rbAntennaNode_Checked(object sender, RoutedEventArgs e)
        {

            currentNetNodeType = NetNodeType.AntennaNode;
            antennaEntitySelected();

            currentResetNetNodeConfig = ResetNetNodeConfig.NewNetNode;
            resetNetNodeConfig();
            deselectNetNodeTreeViewItems(true, 0, NetNodeType.SwitchNode);
            deselectNetNodeTreeViewItems(true, 0, NetNodeType.AntennaNode);
        }

        /// <summary>
        /// Moving the slider with no current entity does nothing. The scale is written to the
        /// entity's icon before updateNetNodeIcon runs, so the update sees the new value.
        /// </summary>
        private void sliderNetNodeIconSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (currentNetNodeEntity != null)
            {
                // As for cameras, the current icon and its number are rebuilt at the slider's scale.
                currentNetNodeEntity.NetNodeIcon.ScaleFactor = sliderNetNodeIconSize.Value;
                updateNetNodeIcon(currentNetNodeEntity, cvLayoutPane, true);
                // The entity is pointed at currentNetNodeIcon and currentNetNodeNumber as they
                // stand after updateNetNodeIcon, then displayed again with them.
                currentNetNodeEntity.NetNodeIcon = currentNetNodeIcon;
                currentNetNodeEntity.NetNodeNumber = currentNetNodeNumber;
                displayNetNodeEntityInCanvas(currentNetNodeEntity, cvLayoutPane);
            }
        }

        /// <summary>
        /// SelectionChanged is a bubbling routed event, so this also runs for selection changes in
        /// child selectors. The test only checks that the network node tab is current, and the
        /// reset then uses whatever mode currentResetNetNodeConfig already holds.
        /// </summary>
        private void tabGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // switched tab group

            if (tabGroup.SelectedItem == tabNetworkNode)
            {
                // switched to network node tab
                resetNetNodeConfig();
            }
        }

        /// <summary>
        /// Applies one of three panel states chosen by currentResetNetNodeConfig. Any other value
        /// leaves the panel unchanged.
        /// </summary>
        private void resetNetNodeConfig()
        {
            switch (currentResetNetNodeConfig)
            {
                case ResetNetNodeConfig.NoNetNode:
                    // nothing is selected undeneath Switch tab group
                    rbAntennaNode.Checked -= new RoutedEventHandler(rbAntennaNode_Checked); // turn off event
                    // Delegates made from the same method and target compare equal, so each -=
                    // removes the existing subscription and the matching += restores exactly one.
                    rbAntennaNode.IsChecked = false;
                    rbAntennaNode.Checked += new RoutedEventHandler(rbAntennaNode_Checked); // turn on event

                    rbSwitchNode.Checked -= new RoutedEventHandler(rbSwitchNode_Checked); // turn off event
                    rbSwitchNode.IsChecked = false;
                    rbSwitchNode.Checked += new RoutedEventHandler(rbSwitchNode_Checked); // turn on event

                    // With neither type chosen, the whole configuration panel is hidden.
                    spNetNodeConfig.Visibility = Visibility.Hidden;

                    break;

                case ResetNetNodeConfig.NewNetNode:
                    // users has selected to create a new node network. clicked rb
                    spNetNodeConfig.Visibility = Visibility.Visible;

                    // A new node has nothing stored to edit or delete yet, so these buttons are
                    // disabled and the detail box is hidden.
                    btnEditNetNode.IsEnabled = false;
                    btnDeleteNetNode.IsEnabled = false;

                    gbNetNodeDetail.Visibility = Visibility.Hidden;

                    break;

                case ResetNetNodeConfig.ExistingNetNode:
                    // users has selected to edit an existing node network. clicked Node

                    spNetNodeConfig.Visibility = Visibility.Visible;

                    // enable edit and delete buttons
                    btnEditNetNode.IsEnabled = true;
                    // An existing node was picked, so edit and delete are enabled and its detail
                    // box is shown.
                    btnDeleteNetNode.IsEnabled = true;

                    gbNetNodeDetail.Visibility = Visibility.Visible;

                    break;

            }
        }

    }
}
