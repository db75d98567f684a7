using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml.Linq;

namespace EMapCamCoverage
{
    /// <summary>
    /// Interaction logic for ConnectNetNodeDialogBox.xaml
    /// </summary>
    public partial class ConnectNetNodeDialogBox : Window
    {
        private const string SETUPCONNECTION = "To establish logical connection(s), select from the device list below the devices (camera, switch or antenna) to form point-to-point line(s) with the network node itself.";
        private const string NO_CONNECTION_ESTABLISHED = "No connections established.";
        private const string CONNECTIONS_ESTABLISHED = " established connection(s)";
        private const string CONNECTION_SYMBOL_START = " <-- ";
        private const string CONNECTION_SYMBOL_END = " --> ";
        private string mapDataPath;
        private string tempFilePath;        
        private string savedFilePath;
        private string tempEmapFile;
        private bool deviceUnavailable;
        private List<Tuple<int, int, bool>> currentListOfEndpoints;
        private List<ComboBoxMapItem> listOfMapComboBox;
        private List<ComboBoxDeviceItem> listOfDeviceComboBoxInMap;
        private string originatingPointName;
        private NetNodeEntity netNodeItself;        
        private Tuple<int, int> selfTuple;
        private bool showConnections;
        private bool isOffMap;
        private bool enableShowConnections;
        private Window mainWindow;
        private string backupSavedXmlFile;

        #region Properties
        public bool ShowConnections
        {
            get { return showConnections; }
            set { showConnections = value; }
        }
        public bool EnableShowConnections
        {
            get { return enableShowConnections; }
            set { enableShowConnections = value; }
        }
        #endregion

        public ConnectNetNodeDialogBox(ref NetNodeEntity nne, Window mainWindow, string backupSavedXmlFile)
        {
            this.mainWindow = mainWindow;
            this.backupSavedXmlFile = backupSavedXmlFile;
            InitializeComponent();

            netNodeItself = nne;
            switch (nne.NetNodeType)
            {
                case NetNodeType.AntennaNode:
                    selfTuple = new Tuple<int, int>(nne.NetNodeNumber.NetNodeID, Convert.ToInt32(DeviceType.Antenna));
                    break;
                case NetNodeType.SwitchNode:
                    selfTuple = new Tuple<int, int>(nne.NetNodeNumber.NetNodeID, Convert.ToInt32(DeviceType.Switch));
                    break;
            }

            mapDataPath = Environment.GetFolderPath(Utilities.COMMON_APPLICATION_FOLDER) + Utilities.EMAP_MAIN_FOLDER;
            tempFilePath = mapDataPath + Utilities.TEMPFILE_DIRECTORY + "\\";
            savedFilePath = mapDataPath + Utilities.SAVEDFILE_DIRECTORY + "\\";
            tempEmapFile = tempFilePath + Utilities.TEMP_FILE_FOR_EMAP; 

            int addedCamsCount = XmlFileHandler.GetAddedCamTotalCountFromXmlFile(tempEmapFile, mainWindow, backupSavedXmlFile);
            int addeNetNodesCount = XmlFileHandler.GetAddedNetNodeTotalCountFromXmlFile(tempEmapFile, mainWindow, backupSavedXmlFile);

            // The node itself is counted among the added net nodes. With no cameras, at least two
            // net nodes are needed before there is anything else to link to.
            if (addedCamsCount <= 0 && addeNetNodesCount < 2)
            {
                deviceUnavailable = true;
            }
            else
            {
                deviceUnavailable = false;
            }

            txtblkSetupConnectionTitle.Text = SETUPCONNECTION;
            txtblkSetupConnectionTitle.TextWrapping = TextWrapping.Wrap;

            string netNodeTypeText = "";
            switch (nne.NetNodeType)
            {
                case NetNodeType.AntennaNode:
                    netNodeTypeText = "Antenna";
                    break;
                case NetNodeType.SwitchNode:
                    netNodeTypeText = "Switch";
                    break;                
            }

            originatingPointName = netNodeTypeText + " #" + nne.NetNodeNumber.NetNodeID.ToString();

            txtblkDeviceName.Text = originatingPointName;
            txtblkDeviceModel.Text = nne.ModelName;
            txtblkParentMapName.Text = XmlFileHandler.GetMapNameForNetNode(nne, tempEmapFile, mainWindow, backupSavedXmlFile);

            if(deviceUnavailable)
            {
                txtblkDeviceUnavailable.Visibility = System.Windows.Visibility.Visible;
                gbConnectDevice.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                currentListOfEndpoints = XmlFileHandler.GetAddedConnectionEndpointsForNetNode(nne, tempEmapFile, mainWindow, backupSavedXmlFile);
                if (!(currentListOfEndpoints.Count > 0))
                {
                    txtblkListConnections.Text = NO_CONNECTION_ESTABLISHED;
                    txtblkListConnections.Visibility = System.Windows.Visibility.Visible;
                    txtblkListConnections.Foreground = Brushes.Blue;
                    lbAddedConnectionList.Visibility = System.Windows.Visibility.Collapsed;
                    btnRemoveAllConnections.Visibility = System.Windows.Visibility.Collapsed;
                    btnRemoveSelectedConnection.Visibility = System.Windows.Visibility.Collapsed;
                    cbxShowConnectionsInMapNow.IsEnabled = false;
                }
                else
                {
                    populateListBoxOfAddedConnections();
                    // Detach the Checked handler while the stored state is loaded, so that setting
                    // the initial value does not enable OK as if the user had clicked. Reattach it
                    // right after. showConnections starts from the stored state, which a close
                    // without OK or Cancel then keeps.
                    cbxShowConnectionsInMapNow.Checked -= new RoutedEventHandler(cbxShowConnectionsInMapNow_Checked);
                    cbxShowConnectionsInMapNow.IsChecked = XmlFileHandler.CheckShowConnectionsInMapNow(nne, tempEmapFile, mainWindow, backupSavedXmlFile);
                    this.showConnections = cbxShowConnectionsInMapNow.IsChecked.Value;
                    cbxShowConnectionsInMapNow.Checked += new RoutedEventHandler(cbxShowConnectionsInMapNow_Checked);
                }

                //first, fill the combo box with the maps
                listOfMapComboBox = XmlFileHandler.GetListOfMapsFromXmlFile(tempEmapFile, mainWindow, backupSavedXmlFile);
                foreach (ComboBoxMapItem cbi in listOfMapComboBox)
                {
                    cbListOfMaps.Items.Add(cbi);
                }

                txtblkDeviceUnavailable.Visibility = System.Windows.Visibility.Collapsed;
                gbConnectDevice.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// This method reloads the device selection for the currently selected map
        /// </summary>
        private void refreshDeviceSelectionLists()
        {
            ComboBoxMapItem selectedMap = (ComboBoxMapItem)cbListOfMaps.SelectedItem;
            if (selectedMap != null)
            {
                string mapUid = selectedMap.MapUID;
                // Map UIDs are compared case-insensitively. Any map other than the node's own
                // marks the next connection as off-map.
                isOffMap = (string.Compare(netNodeItself.MapUid.ToString(), mapUid, true) == 0) ? false : true;
                //second, get the list of cams and antennas for the selected map                
                listOfDeviceComboBoxInMap = XmlFileHandler.GetListOfDeviceInMapFromXmlFile(mapUid, tempEmapFile, mainWindow, backupSavedXmlFile);
                cbListOfDeviceInMap.Items.Clear();
                bool isConnected;
                foreach (ComboBoxDeviceItem cbi in listOfDeviceComboBoxInMap)
                {
                    //if this net node itself is listed, skip it during populating the list of devices
                    if (!(cbi.DeviceID == selfTuple.Item1 && cbi.DeviceTypeInt == selfTuple.Item2))
                    {
                        isConnected = false;
                        foreach (var endpoint in currentListOfEndpoints)
                        {
                            if (cbi.DeviceID == endpoint.Item1 && cbi.DeviceTypeInt == endpoint.Item2)
                            {
                                isConnected = true;   //endpoint exists? then it is connected!
                                break;
                            }
                        }
                        //since camera is one-way connectable, we need further checks if the camera is connected elsewhere, so we must do an un-connected item removal here.
                        if (!isConnected && cbi.DeviceTypeInt == Convert.ToInt32(DeviceType.Camera))
                        {
                            isConnected = checkCameraIsConnected(cbi.DeviceID, tempEmapFile, mainWindow);
                        }
                        if (!isConnected)
                        {
                            cbListOfDeviceInMap.Items.Add(cbi);
                        }
                    }
                }
                // With candidates, the list is reset to no selection, so Connect stays disabled
                // until a device is picked.
                if (cbListOfDeviceInMap.Items.Count > 0)
                {
                    cbListOfDeviceInMap.IsEnabled = true;
                    cbListOfDeviceInMap.SelectedIndex = -1;
                    cbListOfDeviceInMap.Text = "Select...";
                }
                else
                {
                    // With no candidates left, the device list is disabled and shows "N/A".
                    cbListOfDeviceInMap.IsEnabled = false;
                    cbListOfDeviceInMap.Text = "N/A";
                    btnConnect.Visibility = System.Windows.Visibility.Visible;
                    btnConnect.IsEnabled = false;

                    cbListOfDeviceInMap.SelectedIndex = -1;
                }
            }
            else
            {
                btnConnect.Visibility = System.Windows.Visibility.Collapsed;
                cbListOfDeviceInMap.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// This method checks if a particular camera is already connected to something
        /// </summary>
        /// <param name="camId"></param>
        /// <param name="xmlFile"></param>
        /// <param name="window"></param>
        /// <returns></returns>
        private bool checkCameraIsConnected(int camId, string xmlFile, Window window)
        {
            bool isConnected = false;
            string psg = "Checking if a camera is connected...";

            try
            {
                XElement actualXML = XElement.Load(xmlFile);
                //get all the addedCam elements
                var addedCams = actualXML.Descendants("AddedCam");

                int camIdFromFile;
                foreach (XElement ele in addedCams)
                {
                    camIdFromFile = Convert.ToInt32(ele.Attribute("Channel").Value);
                    if (camIdFromFile == camId)
                    {
                        // A camera counts as connected only when its Connection element holds at
                        // least one EndPoint. The search stops at the first AddedCam whose Channel
                        // matches.
                        if (ele.Descendants("Connection").Count() > 0 &&
                            ele.Descendants("Connection").Descendants("EndPoint").Count() > 0)
                        {
                            isConnected = true;
                        }                        
                        break;
                    }
                }
            }
            catch (Exception)
            {
                psg = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, psg) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(window, psg, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }
            
            return isConnected;
        }

        private void cbListOfMaps_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A SelectedIndex of -1 means nothing is selected, and the device list is not
            // reloaded.
            if (!(cbListOfMaps.SelectedIndex < 0))
            {
                cbListOfDeviceInMap.IsEnabled = true;
                refreshDeviceSelectionLists();
                // Connect stays disabled until a device is chosen in the second list.
                btnConnect.IsEnabled = false;
                btnConnect.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void cbListOfDeviceInMap_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(cbListOfDeviceInMap.SelectedIndex < 0))
            {
                btnConnect.IsEnabled = true;
            }
            else
            {
                btnConnect.IsEnabled = false;
            }
        }

        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            if (!(cbListOfDeviceInMap.SelectedIndex < 0))
            {
                btnOk.IsEnabled = true;

                //first, get the device ID and type they want to connect as endpoint from the map
                ComboBoxDeviceItem selectedDevice = (ComboBoxDeviceItem)cbListOfDeviceInMap.SelectedItem;
                // The tuple is (device ID, device type code, off-map). Off-map is taken from the
                // map selected when Connect is pressed, so each entry keeps its own flag.
                Tuple<int, int, bool> endpoint = new Tuple<int, int, bool>(selectedDevice.DeviceID, selectedDevice.DeviceTypeInt, isOffMap);                

                //add connection to the device only in memory first, we will only update the xml file if they click on OK button
                currentListOfEndpoints.Add(endpoint);

                //reload the list in the list box and selection boxes so we can refresh the current connections listed
                populateListBoxOfAddedConnections();
                refreshDeviceSelectionLists();
            }
        }

        private void lbAddedConnectionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While a connection is selected, Remove Selected replaces Remove All. With no
            // selection, Remove All is shown again.
            if (!(lbAddedConnectionList.SelectedIndex == -1))
            {
                btnRemoveAllConnections.Visibility = System.Windows.Visibility.Hidden;
                btnRemoveSelectedConnection.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btnRemoveAllConnections.Visibility = System.Windows.Visibility.Visible;
                btnRemoveSelectedConnection.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void btnRemoveSelectedConnection_Click(object sender, RoutedEventArgs e)
        {
            ListBoxItem lbi = (ListBoxItem)lbAddedConnectionList.SelectedItem;
            Tuple<int, int, bool> deviceToRemoveFromEndpointList = (Tuple<int, int, bool>)lbi.Tag;
            // Entries are matched on ID and type only, so the off-map flag plays no part. The loop
            // breaks right after Remove, so the list is not enumerated after it changes, and at
            // most one entry is removed.
            foreach (var endpoint in currentListOfEndpoints)
            {
                if (endpoint.Item1 == deviceToRemoveFromEndpointList.Item1 && endpoint.Item2 == deviceToRemoveFromEndpointList.Item2)
                {
                    currentListOfEndpoints.Remove(endpoint);
                    break;
                }
            }
            
            // Both lists are rebuilt, so the removed device shows up again as a candidate.
            populateListBoxOfAddedConnections();
            refreshDeviceSelectionLists();
            
            btnOk.IsEnabled = true;
        }

        private void btnRemoveAllConnections_Click(object sender, RoutedEventArgs e)
        {
            // A new list replaces the old one. Nothing is written to the file until OK.
            currentListOfEndpoints = new List<Tuple<int, int, bool>>();

            populateListBoxOfAddedConnections();
            refreshDeviceSelectionLists();

            btnOk.IsEnabled = true;
        }

        private void populateListBoxOfAddedConnections()
        {
            if (currentListOfEndpoints.Count > 0)
            {
                cbxShowConnectionsInMapNow.IsEnabled = true;

                //first of all, remove old records from the listbox
                for (int i = lbAddedConnectionList.Items.Count - 1; i > -1; i--)
                {
                    lbAddedConnectionList.Items.RemoveAt(i);
                }
                //populate the list box to show the existing connections
                foreach (var item in currentListOfEndpoints)
                {
                    //based on the device type, we need to get the appropriate value of the parent map name
                    string displayText = "Unknown device";
                    string connectionArrow = CONNECTION_SYMBOL_START + ((item.Item3) ? "(off-map)" : "(in-map)") + CONNECTION_SYMBOL_END;

                    // Type codes 1, 2 and 3 are shown as Antenna, Camera and Switch. Any other
                    // code keeps the "Unknown device" text.
                    switch (item.Item2)
                    {
                        case 1:
                            displayText = "Antenna #" + item.Item1.ToString() + connectionArrow + originatingPointName;
                            break;
                        case 2:
                            displayText = "Camera #" + item.Item1.ToString() + connectionArrow + originatingPointName;
                            break;
                        case 3:
                            displayText = "Switch #" + item.Item1.ToString() + connectionArrow + originatingPointName;
                            break;
                    }

                    ListBoxItem lbi = new ListBoxItem();
                    lbi.Content = displayText;
                    // The endpoint tuple is stored in Tag so the remove handler can find the
                    // matching entry in currentListOfEndpoints.
                    lbi.Tag = item;
                    lbAddedConnectionList.Items.Add(lbi);
                }

                txtblkListConnections.Text = currentListOfEndpoints.Count.ToString() + CONNECTIONS_ESTABLISHED;
                txtblkListConnections.Foreground = Brushes.Green;
                lbAddedConnectionList.Visibility = System.Windows.Visibility.Visible;
                btnRemoveAllConnections.Visibility = System.Windows.Visibility.Visible;
                btnRemoveSelectedConnection.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                txtblkListConnections.Text = NO_CONNECTION_ESTABLISHED;
                txtblkListConnections.Visibility = System.Windows.Visibility.Visible;
                txtblkListConnections.Foreground = Brushes.Blue;
                lbAddedConnectionList.Visibility = System.Windows.Visibility.Collapsed;
                btnRemoveAllConnections.Visibility = System.Windows.Visibility.Collapsed;
                btnRemoveSelectedConnection.Visibility = System.Windows.Visibility.Collapsed;                
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is set only when the file was saved. If saving fails, the dialog stays
            // open.
            if (updateAddedConnectionsForNetNodeInXmlFile(netNodeItself, currentListOfEndpoints, tempEmapFile, mainWindow))
            {
                // As on Cancel, the box's state is the choice, however it was set.
                this.showConnections = cbxShowConnectionsInMapNow.IsChecked.Value;
                if (currentListOfEndpoints.Count > 0)
                {
                    // Callers read EnableShowConnections to know whether this node has any links
                    // left after saving.
                    enableShowConnections = true;
                }
                else
                {
                    enableShowConnections = false;
                }
                this.DialogResult = true;                                       
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            //the file is written only on OK, so it still holds the choice the dialog opened with
            this.showConnections = XmlFileHandler.CheckShowConnectionsInMapNow(netNodeItself, tempEmapFile, mainWindow, backupSavedXmlFile);
            this.DialogResult = false;
        }

        private bool updateAddedConnectionsForNetNodeInXmlFile(NetNodeEntity nne, List<Tuple<int, int, bool>> connectionList, string xmlFile, Window window)
        {
            bool isUpdated = false;
            int netNodeId = nne.NetNodeNumber.NetNodeID;
            int netNodeType = 0;
            switch (nne.NetNodeType)
            {
                case NetNodeType.AntennaNode:
                    netNodeType = Convert.ToInt32(DeviceType.Antenna);                            
                    break;
                case NetNodeType.SwitchNode:
                    netNodeType = Convert.ToInt32(DeviceType.Switch);                           
                    break;
            }
            Tuple<int, int> netNodeTuple = new Tuple<int, int>(netNodeId, netNodeType);

            string psg = "Updating added connections for a net node...";
            
            try
            {
                // The whole file is loaded, edited in memory and saved once. Any exception before
                // Save leaves the file unchanged.
                XElement actualXML = XElement.Load(xmlFile);
                
                //get all the connections among the added nodes - antennas and switches both                
                //and also among the mapped cameras
                var addedAntennas = actualXML.Descendants("NetNodes").Descendants("AddedAntenna");
                var addedSwitches = actualXML.Descendants("NetNodes").Descendants("AddedSwitch");
                var addedCams = actualXML.Descendants("AddedCam");
                //then update the added connection among the nodes if we find the current node among these nodes
                updateNetNodeElement(DeviceType.Antenna, ref addedAntennas, netNodeTuple, connectionList);                
                updateNetNodeElement(DeviceType.Switch, ref addedSwitches, netNodeTuple, connectionList);
                if (addedCams.Count() > 0)
                {
                    updateCamElement(ref addedCams, netNodeTuple, connectionList);
                }                

                actualXML.Save(xmlFile);
                isUpdated = true;
                
            }
            catch (Exception)
            {
                psg = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, psg) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(window, psg, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }
            
            return isUpdated;
        }

        /// <summary>
        /// This method updates the connections for the Add Cameras. Cameras can only be connected to others
        /// </summary>
        /// <param name="addedCams"></param>
        /// <param name="selfNetNodeTuple"></param>
        /// <param name="connectionList"></param>
        private void updateCamElement(ref IEnumerable<XElement> addedCams, Tuple<int, int> selfNetNodeTuple, List<Tuple<int, int, bool>> connectionList)
        {
            int selfNetNodeId = selfNetNodeTuple.Item1;
            int selfNetNodeType = selfNetNodeTuple.Item2;

            //there can be only upto two endpoints but we implement here a loop instead of checking only two iterations
            XElement conn;
            XElement epNewAdd = null;
            int camIdFromFile;

            // Each camera in connectionList gets a single Connection with one EndPoint that points
            // back at this node. Any earlier Connection is replaced. Cameras not in the list lose
            // a Connection that names this node.
            foreach (XElement ele in addedCams)
            {                
                camIdFromFile = Convert.ToInt32(ele.Attribute("Channel").Value);
                foreach (var net in connectionList)                            
                {
                    //if we find the device ID and type in this element in the endpointList, perform connection update
                    if (net.Item2 == Convert.ToInt32(DeviceType.Camera) && net.Item1 == camIdFromFile)
                    {
                        epNewAdd = new XElement("EndPoint",
                            new XAttribute("ID", selfNetNodeId.ToString()),
                            new XAttribute("Type", selfNetNodeType.ToString()),
                            new XAttribute("OffMap", (net.Item3) ? "True" : "False")
                       );
                        break;
                    }
                }
                // epNewAdd is reset after use, so a camera with no match in the list is skipped.
                if (epNewAdd != null)
                {
                    if (ele.Descendants("Connection").Count() > 0)
                    {
                        ele.Descendants("Connection").Remove();
                    }

                    conn = new XElement("Connection");
                    conn.Add(epNewAdd);

                    ele.Add(conn);

                    //clear the node for next iteration of loop
                    epNewAdd = null;
                }
                else
                {
                    ele.Descendants("Connection").Where(c => c.Elements("EndPoint").Any(ep => Convert.ToInt32(ep.Attribute("ID").Value) == selfNetNodeId
                        && Convert.ToInt32(ep.Attribute("Type").Value) == selfNetNodeType)).Remove();
                }
            }            
        }

        /// <summary>
        /// This method refreshes the content for any NetNode elements in the xmlFile if its endpoints are changed
        /// </summary>
        /// <param name="type"></param>
        /// <param name="addedNetNodes"></param>
        /// <param name="selfNetNodeTuple"></param>
        /// <param name="connectionList"></param>
        private void updateNetNodeElement(DeviceType type, ref IEnumerable<XElement> addedNetNodes, Tuple<int, int> selfNetNodeTuple, List<Tuple<int, int, bool>> connectionList)
        {
            int selfNetNodeId = selfNetNodeTuple.Item1;
            int selfNetNodeType = selfNetNodeTuple.Item2;
            
            //there can be only upto three endpoints but we implement here a loop instead of checking only three iterations
            XElement connections = null;
            XElement thisNetNodeElement;
            int netNodeIdFromFile;
            int netNodeTypeFromFile;
            bool isOnStack = false;
            bool isOffMap = false;
            //from the cam connection point of view, the cams connect with switch and nodes differently, so we need to remove cam related stuff first
            //Then we can proceed with normal connection procedure for every connection type
            foreach (XElement ele in addedNetNodes)
            {
                thisNetNodeElement = ele;
                netNodeIdFromFile = Convert.ToInt32(thisNetNodeElement.Attribute("ID").Value);
                // The type comes from the parameter, not from the element. The self check
                // therefore needs both the ID and the type of this collection to match.
                netNodeTypeFromFile = Convert.ToInt32(type);
                if (netNodeIdFromFile == selfNetNodeId && netNodeTypeFromFile == selfNetNodeType)
                {                    
                    if (thisNetNodeElement.Descendants("Connections").Count() > 0)
                    {
                        thisNetNodeElement.Descendants("Connections").Remove();
                    }

                    if (connectionList.Count > 0)
                    {
                        connections = new XElement("Connections");
                        foreach (var net in connectionList)
                        {
                            XElement epNewAdd = new XElement("EndPoint",
                                new XAttribute("ID", net.Item1.ToString()),
                                new XAttribute("Type", net.Item2.ToString()),
                                new XAttribute("OffMap", (net.Item3) ? "True" : "False")
                           );
                            connections.Add(epNewAdd);
                        }

                        thisNetNodeElement.Add(connections);
                    }
                    else
                    {
                        // With no connections left, ShowConnections is set to "False" so the map
                        // does not try to draw lines that no longer exist.
                        if (thisNetNodeElement.Descendants("ShowConnections").Count() > 0)
                        {
                            thisNetNodeElement.Descendants("ShowConnections").FirstOrDefault().Value = "False";
                        }
                    }
                }
                else
                {                  
                    if (thisNetNodeElement.Descendants("Connections").Count() > 0)
                    {
                        //get the Endpoints and then find out the current self net node endpoint, and if we find it, update the Endpoint alone 
                        var endPoints = thisNetNodeElement.Descendants("Connections").Descendants();
                        int endPointIdFromFile;
                        int endPointTypeFromFile;

                        foreach (XElement endPoint in endPoints)
                        {
                            XElement epFromFile = endPoint;
                            endPointIdFromFile = Convert.ToInt32(epFromFile.Attribute("ID").Value);
                            endPointTypeFromFile = Convert.ToInt32(epFromFile.Attribute("Type").Value);

                            if (selfNetNodeTuple.Item1 == endPointIdFromFile && selfNetNodeTuple.Item2 == endPointTypeFromFile)
                            {
                                epFromFile.Remove();
                                break;
                            }
                        }

                        //remove the whole endpoints including connections if the child element endpoints are all removed
                        if (endPoints.Count() == 0)
                        {
                            thisNetNodeElement.Descendants("Connections").Remove();
                        }
                    }
                }
            }

            //Loop again by traversing all the elements and handle the one to which the current net node needs to connect to
            foreach (XElement ele in addedNetNodes)
            {
                thisNetNodeElement = ele;

                netNodeIdFromFile = Convert.ToInt32(thisNetNodeElement.Attribute("ID").Value);
                netNodeTypeFromFile = Convert.ToInt32(type);
                isOnStack = false;
                isOffMap = false;
                //if it is excluded by the first IF statement, now IF there is a list in endpointlist, then connect it as well
                if (netNodeIdFromFile != selfNetNodeId || netNodeTypeFromFile != selfNetNodeType)
                {
                    foreach (var net in connectionList)
                    {
                        if (net.Item1 == netNodeIdFromFile && net.Item2 == netNodeTypeFromFile)
                        {
                            isOnStack = true;
                            isOffMap = net.Item3;
                            break;
                        }
                    }
                }

                if (isOnStack)
                {
                    //instead of REMOVING the connection, we will ADD the connection if it's connectable and connect it
                    connections = thisNetNodeElement.Descendants("Connections").FirstOrDefault();

                    XElement epNewAdd = new XElement("EndPoint",
                            new XAttribute("ID", selfNetNodeTuple.Item1.ToString()),
                            new XAttribute("Type", selfNetNodeTuple.Item2.ToString()),
                            new XAttribute("OffMap", (isOffMap) ? "True" : "False")
                       );
                    if (connections == null)
                    {
                        //If (connections == null), this net node may not have anything connected to it to trigger an endpoint creation
                        connections = new XElement("Connections");
                        connections.Add(epNewAdd);

                        thisNetNodeElement.Add(connections);
                    }
                    else
                    {
                        //If (connections == null) is False, that mean this net node is already connected to something else
                        connections.Add(epNewAdd);
                    }
                }
            }
        }

        private void cbxShowConnectionsInMapNow_Checked(object sender, RoutedEventArgs e)
        {
            // showConnections holds the user's choice, which the caller reads through
            // ShowConnections.
            if (cbxShowConnectionsInMapNow.IsChecked.Value)
            {
                this.showConnections = true;
            }

            // The null check covers the handler running before btnOk is assigned.
            if (btnOk != null)
            {
                btnOk.IsEnabled = true;
            }
        }

        private void cbxShowConnectionsInMapNow_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!cbxShowConnectionsInMapNow.IsChecked.Value)
            {
                this.showConnections = false;
            }

            if (btnOk != null)
            {
                btnOk.IsEnabled = true;
            }
        }
    }
}
