/*
 * Restores the map editor's state from a saved XML file and writes a temporary XML file describing
 * the current video server. loadSavedInfoFromSavedEmapFile is the entry point for a saved file. It
 * fills currentVideoServer from the root attributes, then fills listOfCamBasicInfo, then
 * listOfNetNodes, then currentListOfMaps. Each restore helper loads the file again by itself. The
 * map restore reads listOfNetNodes, so net nodes must be loaded before maps. Most helpers catch
 * any exception and pass a stage message and backupSavedXmlFile to
 * Utilities.RestartEmapForXmlFileExceptions; the helpers without a try block let their exceptions
 * reach the caller's catch. loadVideoServerInfo instead appends cameras read from a DVR-generated
 * file, and createTempXmlFileForServer writes the server and camera list back out in the same root
 * format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO;
using System.Xml.Linq;
using Microsoft.Win32;
using System.ComponentModel;
using System.Xml.Xsl;
using System.Windows.Xps.Packaging;
using System.Windows.Xps;
using System.Windows.Xps.Serialization;
using System.Windows.Markup;
using System.Printing;
using System.Security.Cryptography;
using System.Net.Mail;
using System.Net;
using System.Windows.Ink;


namespace EMapCamCoverage
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns true only when the count of entries from
        /// XmlFileHandler.GetAddedCamsInfoInXmlFile equals the count of Camera elements under the
        /// root's Cameras element. For example, 4 bad entries out of 4 cameras gives true and 3 out
        /// of 4 gives false. 0 out of 0 also gives true. If the file does not exist, nothing is
        /// loaded, no state changes and the result is false.
        /// </summary>
        private bool loadSavedInfoFromSavedEmapFile(String savedXmlFile)
        {
            // Stays false on every path except the count match below, including when an exception
            // is handled.
            bool badIPFound = false;
            // Holds the text of the current stage, which the catch blocks format into the error
            // message. After the copy step it keeps the copy text, so a failure in any later step
            // in this method is reported with that text.
            String exceptionMessageGuide = "Loading saved map info from XML...";
            try
            {
                // A missing file skips all loading and falls straight through to return false.
                if (File.Exists(savedXmlFile) == true)
                {
                    //first get the Info of bad added cam from xml to display for user warning purposes.
                    Dictionary<int, String> badAddedCams = XmlFileHandler.GetAddedCamsInfoInXmlFile(savedXmlFile, this, backupSavedXmlFile);
                    
                    //next copy the original file to the temporary file
                    exceptionMessageGuide = "Copying saved file to temp file...";
                    // Copies the saved file to tempEmapFile. Passing true to CopyTo overwrites any
                    // existing temp file.
                    FileInfo sourceFile = new FileInfo(savedXmlFile);
                    try
                    {
                        // A failed copy is handled in its own catch, separate from the outer
                        // catch. Once the restart helper returns, the method goes on reading from
                        // savedXmlFile itself, not from the copy.
                        sourceFile.CopyTo(tempEmapFile, true);
                    }
                    catch (Exception e1)
                    {
                        // Builds the dialog text by formatting the stage into
                        // Utilities.MISSING_VALID_INFO_IN_XMLFILE and appending the restart
                        // message on a new line.
                        exceptionMessageGuide = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, exceptionMessageGuide)
                           + '\n' + Utilities.PROGRAM_RESTART_MESSAGE;
                        // Passes backupSavedXmlFile along with the message, caption, OK button and
                        // Hand icon.
                        Utilities.RestartEmapForXmlFileExceptions(this,
                                                               exceptionMessageGuide,
                                                               Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                                               MessageBoxButton.OK,
                                                               MessageBoxImage.Hand,
                                                               backupSavedXmlFile);
                    }

                    

                    //load xml into xelement
                    XElement loadedXMLData = XElement.Load(savedXmlFile);
                    //get the video server info
                    if (loadedXMLData.Attribute("ServerName") != null)
                    {
                        // Each server attribute is optional. A missing one falls back to a default
                        // text, so a file without server details still loads.
                        currentVideoServer.VServerName = loadedXMLData.Attribute("ServerName").Value.ToString();
                    }
                    else
                    {
                        // Used when the root has no ServerName attribute.
                        currentVideoServer.VServerName = "Unknown Server";
                    }
                    //video server IP

                    if (loadedXMLData.Attribute("ServerIP") != null)
                    {
                        // Used when the root has a ServerIP attribute; without one the IP becomes
                        // INFO_NOT_AVAILABLE.
                        currentVideoServer.VServerIP = loadedXMLData.Attribute("ServerIP").Value.ToString();
                    }
                    else
                    {
                        // Same placeholder that loadVideoServerInfo uses for a missing IP.
                        currentVideoServer.VServerIP = INFO_NOT_AVAILABLE;
                    }
                    //video server hostname
                    if (loadedXMLData.Attribute("ServerHostName") != null)
                    {
                        // The hostname is read here but not in loadVideoServerInfo, so only saved
                        // files restore it.
                        currentVideoServer.VServerHostname = loadedXMLData.Attribute("ServerHostName").Value.ToString();
                    }
                    else
                    {
                        // Placeholder for a missing ServerHostName attribute.
                        currentVideoServer.VServerHostname = INFO_NOT_AVAILABLE;
                    }
                    //video server UID for uploading purposes
                    if (loadedXMLData.Attribute("UID") != null)
                    {
                        // new Guid(string) throws FormatException for malformed text, and the
                        // outer catch handles it.
                        currentVideoServer.VServerUid = new Guid(loadedXMLData.Attribute("UID").Value.ToString());
                    }
                    else
                    {
                        // Without a UID attribute, the parameterless constructor gives Guid.Empty.
                        currentVideoServer.VServerUid = new Guid();
                    }

                    //get the list of cameras
                    listOfCamBasicInfo = new List<CameraBasicInfo>();
                    // The helper loads the file again and returns a new list, which replaces the
                    // empty one created on the previous line.
                    listOfCamBasicInfo = restoreListOfCameraBasicInfo(savedXmlFile);

                    //get a list of cams from original file - 
                    var originalListOfCams = from cam in loadedXMLData.Element("Cameras").Descendants("Camera")
                                             select cam;
                    //if the count of bad added cameras equals the camera count, flag it.
                    if (badAddedCams.Count == originalListOfCams.Count())
                        badIPFound = true;
                    

                    //load Net Nodes
                    listOfNetNodes = restoreListOfNetNodesFromXmlFile(savedXmlFile);

                    // Must run after listOfNetNodes is assigned, because
                    // restoreNetNodeEntityListForMap filters that field by map UID.
                    currentListOfMaps = restoreListOfMapsFromXmlFile(savedXmlFile);


                }
            }
            catch (Exception e)
            {
                // Any failure not handled by the inner copy catch ends up here, and the remaining
                // steps are skipped.
                exceptionMessageGuide = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, exceptionMessageGuide)
                           + '\n' + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this,
                                                       exceptionMessageGuide,
                                                       Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                                       MessageBoxButton.OK,
                                                       MessageBoxImage.Hand,
                                                       backupSavedXmlFile);
            }
            // When an exception is handled, the value is still the initial false unless the count
            // check had already run.
            return badIPFound;
        }

        /// <summary>
        /// Collects net nodes from every NetNodes element at any depth. All AddedSwitch nodes come
        /// first, then all AddedAntenna nodes, each group in document order. A missing child
        /// element or attribute raises NullReferenceException, and a bad number, Guid or Boolean
        /// raises a format exception. The catch then reports the failure, and the method returns
        /// only the nodes added before the failing one.
        /// </summary>
        private List<NetNodeEntity> restoreListOfNetNodesFromXmlFile(String xmlFile)
        {
            List<NetNodeEntity> resultList = new List<NetNodeEntity>();
            // Stage text used only by this method's catch.
            String exceptionMessageGuide = "Restoring net node list from XML...";
            try
            {
                // Reloads the file rather than reusing the caller's XElement.
                XElement loadedData = XElement.Load(xmlFile);
                // Descendants searches at any depth, so NetNodes sections nested anywhere in the
                // document are all included.
                var originalListOfNetNodes = from node in loadedData.Descendants("NetNodes")
                                             select node;
                // With no NetNodes element at all, an empty list is returned.
                if (originalListOfNetNodes.Count() > 0)
                {
                    // Descendants on a sequence of elements gathers the matching descendants of
                    // each NetNodes element into one sequence.
                    var netNodeSwitches = from node in originalListOfNetNodes.Descendants("AddedSwitch")
                                          select node;
                    XElement currentSwitch;
                    if (netNodeSwitches.Count() > 0)
                    {
                        foreach (var item in netNodeSwitches)
                        {
                            currentSwitch = (XElement)item;
                            NetNodeEntity temp = new NetNodeEntity(NetNodeType.SwitchNode);
                            // ID and ScaleFactor must be integral text. A value such as "1.5"
                            // makes Convert.ToInt32 throw, which ends the whole restore.
                            int id_1 = Convert.ToInt32(currentSwitch.Attribute("ID").Value);
                            int sf_1 = Convert.ToInt32(currentSwitch.Element("ScaleFactor").Value);
                            double centerPointX = Convert.ToDouble(currentSwitch.Element("Location").Attribute("X").Value);
                            double centerPointY = Convert.ToDouble(currentSwitch.Element("Location").Attribute("Y").Value);
                            Point center = new Point(centerPointX, centerPointY);
                            // The number label and the icon share the same center, scale factor
                            // and node type, and both receive false for their fourth argument.
                            NetNodeNumber nodeNum_1 = new NetNodeNumber(id_1, center, (Double)sf_1, false, NetNodeType.SwitchNode);
                            NetNodeIcon nodeIcon_1 = new NetNodeIcon((Point)center, (Double)sf_1, false, NetNodeType.SwitchNode);
                            temp.NetNodeNumber = nodeNum_1;
                            temp.NetNodeIcon = nodeIcon_1;
                            temp.Location = center;
                            // MapUid links the node to a map. restoreNetNodeEntityListForMap
                            // compares it to each Map element's UID.
                            temp.MapUid = new Guid(currentSwitch.Attribute("MapUid").Value);
                            temp.ModelName = currentSwitch.Element("Model").Value;
                            // Boolean.Parse accepts only "True" or "False" (any case, surrounding
                            // whitespace allowed). Anything else throws.
                            temp.IsGigabit = Boolean.Parse(currentSwitch.Element("Gigabit").Value);
                            temp.IsPOE = Boolean.Parse(currentSwitch.Element("POE").Value);
                            // PortCount is kept as raw text, not parsed as a number.
                            temp.PortCount = currentSwitch.Element("PortCount").Value;
                            temp.Description = currentSwitch.Element("Description").Value;
                            temp.ShowConnections = Boolean.Parse(currentSwitch.Element("ShowConnections").Value);
                            // ShowConnections must be assigned before this call, because each
                            // connection's visibility is copied from it.
                            temp.NetworkConnections = loadNetworkConnectionsFromNetNodeElement(temp, xmlFile);
                            resultList.Add(temp);
                        }
                    }
                    var netNodeAntennas = from node in originalListOfNetNodes.Descendants("AddedAntenna")
                                          select node;
                    XElement currentAntenna;
                    if (netNodeAntennas.Count() > 0)
                    {
                        foreach (var item_dos in netNodeAntennas)
                        {
                            currentAntenna = (XElement)item_dos;
                            // Antennas share the ID, scale factor, location, map UID, model and
                            // description fields with switches. They read AP and IP instead of
                            // Gigabit, POE and PortCount.
                            NetNodeEntity ant = new NetNodeEntity(NetNodeType.AntennaNode);
                            int id_2 = Convert.ToInt32(currentAntenna.Attribute("ID").Value);
                            int sf_2 = Convert.ToInt32(currentAntenna.Element("ScaleFactor").Value);
                            double centerPointX = Convert.ToDouble(currentAntenna.Element("Location").Attribute("X").Value);
                            double centerPointY = Convert.ToDouble(currentAntenna.Element("Location").Attribute("Y").Value);
                            Point center = new Point(centerPointX, centerPointY);
                            // Same construction as for switches, with the antenna node type.
                            NetNodeNumber nodeNum_2 = new NetNodeNumber(id_2, center, (Double)sf_2, false, NetNodeType.AntennaNode);
                            NetNodeIcon nodeIcon_2 = new NetNodeIcon((Point)center, (Double)sf_2, false, NetNodeType.AntennaNode);
                            ant.NetNodeNumber = nodeNum_2;
                            ant.NetNodeIcon = nodeIcon_2;
                            ant.Location = center;
                            ant.MapUid = new Guid(currentAntenna.Attribute("MapUid").Value);
                            ant.ModelName = currentAntenna.Element("Model").Value;
                            ant.Description = currentAntenna.Element("Description").Value;
                            // The AP element must hold Boolean text, the same as the switch flags.
                            ant.IsAccessPoint = Boolean.Parse(currentAntenna.Element("AP").Value);
                            ant.IP = currentAntenna.Element("IP").Value;
                            ant.ShowConnections = Boolean.Parse(currentAntenna.Element("ShowConnections").Value);
                            // As with switches, ShowConnections is set first so the connections
                            // pick up its visibility.
                            ant.NetworkConnections = loadNetworkConnectionsFromNetNodeElement(ant, xmlFile);
                            resultList.Add(ant);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Uses the net node stage text. resultList keeps whatever was added before the
                // failure.
                exceptionMessageGuide = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, exceptionMessageGuide) + "\n" 
                                        + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this,
                                                       exceptionMessageGuide,
                                                       Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                                       MessageBoxButton.OK,
                                                       MessageBoxImage.Hand,
                                                       backupSavedXmlFile);
            }
            // Returns an empty list when there is no NetNodes element or no switch and antenna
            // elements.
            return resultList;
        }

        /// <summary>
        /// Builds one connection per end point that XmlFileHandler.GetEndPointLocationsInXmlFile
        /// finds for the node. Each connection refers back to nne as its origin and stores only the
        /// far end point. All connections get the same style: dash 3, thickness 2 and the
        /// NC_STROKECOLOR color. There is no try block, so failures reach the caller's catch.
        /// </summary>
        private List<NetworkConnection> loadNetworkConnectionsFromNetNodeElement(NetNodeEntity nne,
                                                                                    String xmlFile)
        {
            List<NetworkConnection> resultList = new List<NetworkConnection>();
            // The file path is passed down, and the end point lookup reads the file again for each
            // node.
            List<Point> endPointLocations = XmlFileHandler.GetEndPointLocationsInXmlFile(nne, xmlFile, this, backupSavedXmlFile);
            foreach (Point item in endPointLocations)
            {
                NetworkConnection nc = new NetworkConnection();
                nc.OriginalNetNode = nne;
                nc.EndPoint = item;
                // Dash value, thickness and color are fixed here and not read from the file.
                nc.StrokeDashValue = 3d;
                nc.StrokeThickness = 2d;
                // ColorConverter.ConvertFromString throws if NC_STROKECOLOR is not a color text it
                // recognizes. That would abort the caller's net node restore.
                nc.StrokeColor = (Color)ColorConverter.ConvertFromString(NC_STROKECOLOR);
                // Same result as assigning nne.ShowConnections directly. Hidden connections are
                // still created, only marked invisible.
                nc.IsVisible = nne.ShowConnections == true ? true : false;
                resultList.Add(nc);
            }
            return resultList;
        }

        /// <summary>
        /// Reads AddedSwitch elements under any Switches section into SwitchEntity objects. It
        /// reads the same location, scale factor, map UID and switch details as the net node switch
        /// restore, but no ShowConnections flag and no connections. On failure it reports the error
        /// and returns the switches read so far.
        /// </summary>
        private List<SwitchEntity> restoreListOfSwitchesFromXmlFile(String xmlfile)
        {
            List<SwitchEntity> resultList = new List<SwitchEntity>();
            String exceptionMessageGuide = "Restoring switch list from XML...";
            try
            {
                XElement loadedData = XElement.Load(xmlfile);
                // Looks for Switches sections, not NetNodes, so this reads a different part of the
                // document from restoreListOfNetNodesFromXmlFile.
                var originalListOfSwitches = from sw in loadedData.Descendants("Switches")
                                              select sw;
                if (originalListOfSwitches.Count() > 0)
                {
                    var actualSwitches = from sw in originalListOfSwitches.Descendants("AddedSwitch")
                                          select sw;

                    if (actualSwitches.Count() > 0)
                    {
                        foreach (var item in actualSwitches)
                        {
                            SwitchEntity temp = new SwitchEntity();
                            // ID and ScaleFactor must be integral text, as in the net node
                            // restore.
                            int id = Convert.ToInt32(item.Attribute("ID").Value);
                            int sf = Convert.ToInt32(item.Element("ScaleFactor").Value);
                            double centerPointX = Convert.ToDouble(item.Element("Location").Attribute("X").Value);
                            double centerPointY = Convert.ToDouble(item.Element("Location").Attribute("Y").Value);
                            Point center = new Point(centerPointX, centerPointY);
                            // The number and the icon are built from the same center and scale
                            // factor, with false as the last argument.
                            SwitchNumber swNum = new SwitchNumber(id, center, (Double)sf, false);
                            SwitchIcon swIcon = new SwitchIcon((Point)center, (Double)sf, false);
                            temp.SwitchNumber = swNum;
                            temp.SwitchIcon = swIcon;
                            temp.Location = center;
                            temp.MapUid = new Guid(item.Attribute("MapUid").Value);
                            temp.ModelName = item.Element("Model").Value;
                            // Gigabit and POE must be "True" or "False" in any case, or
                            // Boolean.Parse throws.
                            temp.IsGigabit = Boolean.Parse(item.Element("Gigabit").Value);
                            temp.IsPOE = Boolean.Parse(item.Element("POE").Value);
                            temp.PortCount = item.Element("PortCount").Value;
                            temp.Description = item.Element("Description").Value;
                            resultList.Add(temp);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Reports with the switch stage text before the partial list is returned.
                exceptionMessageGuide = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, exceptionMessageGuide) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this,
                                                       exceptionMessageGuide,
                                                       Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                                       MessageBoxButton.OK,
                                                       MessageBoxImage.Hand,
                                                       backupSavedXmlFile);
            }
            return resultList;
        }

        /// <summary>
        /// Builds one CameraBasicInfo per Camera element under the root's Cameras element, in
        /// document order. Map membership is filled only when XmlFileHandler reports at least one
        /// bad added camera. Otherwise every camera gets IsInMap false, MapName "n/a" and
        /// Guid.Empty. Example: bad entries {3: "Lobby"} and a UID entry for channel 3 give camera
        /// 3 IsInMap true, MapName "Lobby" and that UID, while camera 5 keeps the defaults.
        /// </summary>
        private List<CameraBasicInfo> restoreListOfCameraBasicInfo(String xmlfile)
        {
            List<CameraBasicInfo> resultCamList = new List<CameraBasicInfo>();
            // Set true as soon as there is one bad entry, which turns on the per-camera lookups
            // below.
            bool badIPFound = false;
            String exceptionMessageGuide = "Restoring camera info list from XML...";
            try
            {
                // If the root has no Cameras element, Element returns null and the query throws
                // NullReferenceException, which the catch handles.
                XElement loadedData = XElement.Load(xmlfile);
                Dictionary<int, String> badAddedCams = XmlFileHandler.GetAddedCamsInfoInXmlFile(xmlfile, this, backupSavedXmlFile);
                // Maps channel numbers to map UID text. It is only consulted when badIPFound is
                // true.
                Dictionary<int, String> addedCamsWithMapUID = XmlFileHandler.GetMapUIDStringForAddedCams(xmlfile, this, backupSavedXmlFile);
                if (badAddedCams.Count > 0)
                {
                    badIPFound = true;
                }

                //get a list of cams from original file - 
                var originalListOfCams = from cam in loadedData.Element("Cameras").Descendants("Camera")
                                         select cam;
                foreach (var item in originalListOfCams)
                {
                    // Defaults kept by any camera whose channel has no entry in the dictionaries.
                    bool inMap = false;
                    String mapName = "n/a";
                    Guid mapUId = new Guid();
                    if (badIPFound)
                    {
                        foreach (KeyValuePair<int, String> badCam in badAddedCams)
                        {
                            // Linear scan of the dictionary, matching on the parsed Channel
                            // attribute. The channel text is parsed again on each pass.
                            if (badCam.Key == Convert.ToInt32(item.Attribute("Channel").Value))
                            {
                                inMap = true;
                                // The dictionary value becomes the map name shown for the camera.
                                mapName = badCam.Value;
                                break;
                            }
                        }
                        foreach (KeyValuePair<int, String> camUIDS in addedCamsWithMapUID)
                        {
                            if (camUIDS.Key == Convert.ToInt32(item.Attribute("Channel").Value))
                            {
                                // The UID text must be a valid Guid, or the whole camera restore
                                // fails into the catch.
                                mapUId = new Guid(camUIDS.Value);
                                break;
                            }
                        }
                    }
                    // The basic info comes from the Camera element. Its map fields are then
                    // overwritten with the values found above.
                    CameraBasicInfo temp = Utilities.CreateNewCameraBasicInfo(item);
                    temp.IsInMap = inMap;
                    temp.MapName = mapName;
                    temp.MapUid = mapUId;
                    resultCamList.Add(temp);
                }
            }
            catch (Exception e)
            {
                // On failure the cameras added so far are returned.
                exceptionMessageGuide = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, exceptionMessageGuide) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this,
                                                       exceptionMessageGuide,
                                                       Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                                       MessageBoxButton.OK,
                                                       MessageBoxImage.Hand,
                                                       backupSavedXmlFile);
            }
            return resultCamList;
        }

        /// <summary>
        /// Builds one MapEntity per Map element at any depth. Each map gets its hidden entity list,
        /// its visible cameras, the net nodes from listOfNetNodes whose MapUid matches, and those
        /// nodes' connections. Any failure reports the error and returns the maps finished before
        /// it.
        /// </summary>
        private List<MapEntity> restoreListOfMapsFromXmlFile(String xmlfile)
        {
            List<MapEntity> listOfMaps = new List<MapEntity>();
            String exceptionMessageGuide = "Restoring map list from XML...";
            try
            {
                XElement loadedData = XElement.Load(xmlfile);
                var maps = from map in loadedData.Descendants("Map")
                           select map;
                if (maps.Count() > 0)
                {
                    foreach (var theMap in maps)
                    {
                        // The order inside the loop matters. Connections are taken from the map's
                        // net node list, so that list must be filled first, and the hidden check
                        // below acts on the cameras already restored.
                        MapEntity mapEntity = new MapEntity();
                        mapEntity.MapName = theMap.Attribute("MapName").Value;
                        // Plain string concatenation, so savedFilePath or the Background value
                        // must supply the path separator.
                        mapEntity.Background = savedFilePath + theMap.Attribute("Background").Value;
                        // Width and Height are parsed with the current culture.
                        mapEntity.MapSize = new Size(Convert.ToDouble(theMap.Attribute("Width").Value),
                                                    Convert.ToDouble(theMap.Attribute("Height").Value));
                        // This Enum.Parse overload is case-sensitive, so MapType must match an
                        // enum name exactly or it throws.
                        mapEntity.MapType = (MapType)Enum.Parse(typeof(MapType), theMap.Attribute("MapType").Value);
                        // The map UID must be valid Guid text. It is also the key that net nodes
                        // and cameras are matched to.
                        mapEntity.MapUid = new Guid(theMap.Attribute("UID").Value);
                        //get hidden entity info
                        mapEntity.ListOfHiddenEntity = restoreHiddenEntityList(theMap, xmlfile);

                        //get the list of cameras in the loaded map

                        mapEntity.ListOfCamera = restoreCameraEntityList(theMap, xmlfile);

                        //get the list of net node entities in the loaded map

                        mapEntity.ListOfNetNode = restoreNetNodeEntityListForMap(theMap, xmlfile);

                        //get the list of network connections in the loaded map

                        mapEntity.ListOfConnections = restoreNetworkConnectionForMap(mapEntity.ListOfNetNode);

                        //now adjust the circles if hidden
                        foreach (var item in mapEntity.ListOfHiddenEntity)
                        {
                            // A hidden entry whose name is CircleSector, compared without case,
                            // hides the coverage sector of every camera in this map. Duplicate
                            // entries just set the flag again.
                            if (String.Compare("CircleSector", item.ToString(),true) == 0)
                            {
                                foreach (var camItem in mapEntity.ListOfCamera)
                                {
                                    camItem.CircleSector.IsHidden = true;
                                }
                            }
                        }

                        //add the map entity to the list
                        listOfMaps.Add(mapEntity);
                    }
                }
            }
            catch (Exception e)
            {
                // Reports with the map stage text, which covers exceptions from the helpers
                // without their own try block.
                exceptionMessageGuide = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, exceptionMessageGuide) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this,
                                                       exceptionMessageGuide,
                                                       Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                                       MessageBoxButton.OK,
                                                       MessageBoxImage.Hand,
                                                       backupSavedXmlFile);
            }
            
            // Holds only the maps fully built before any failure.
            return listOfMaps;
        }



        /// <summary>
        /// Builds camera entities from the AddedCam elements of one map. Cameras whose Visible
        /// attribute is not "true" (any case) are skipped. Each entity is paired with the
        /// CameraBasicInfo of the same channel. The camera info is restored from the file again on
        /// every call, so once per map. There is no try block, so a missing element or bad number
        /// reaches the map restore's catch.
        /// </summary>
        private List<CameraEntity> restoreCameraEntityList(XElement map, String xmlfile)
        {
            List<CameraEntity> loadedCamEntityList = new List<CameraEntity>();
            // Re-reads the camera list from the file.
            List<CameraBasicInfo> tempCamBasicInfoList = restoreListOfCameraBasicInfo(xmlfile);
            foreach (var item in map.Descendants("AddedCam"))
            {
                //first filter is to remove non visible items.
                if (String.Compare(item.Attribute("Visible").Value, "true", true) == 0)
                {
                    // Stays null when no restored camera has this channel, and that null is then
                    // passed to the CameraEntity constructor.
                    CameraBasicInfo theBasicInfo = null;
                    int theChannel = Convert.ToInt32(item.Attribute("Channel").Value);
                    Point theLocation = new Point(Convert.ToDouble(item.Element("Location").Attribute("X").Value),
                                                    Convert.ToDouble(item.Element("Location").Attribute("Y").Value));
                    double theOrientation = Convert.ToDouble(item.Element("Orientation").Value);
                    double theBodyWidth = Convert.ToDouble(item.Element("IconDims").Element("BodyWidth").Value);
                    double theBodyHeight = Convert.ToDouble(item.Element("IconDims").Element("BodyHeight").Value);
                    double theLensWidth = Convert.ToDouble(item.Element("IconDims").Element("LensWidth").Value);
                    double theLensHeight = Convert.ToDouble(item.Element("IconDims").Element("LensHeight").Value);
                    // The number label spans the body width and the body plus lens height. For
                    // example, body 20x30 and lens 10x8 give numX 20 and numY 38.
                    double numX = theBodyWidth;
                    double numY = theBodyHeight + theLensHeight;
                    // Angle of view and reach are passed, with the location, to the coverage
                    // sector.
                    double theAov = Convert.ToDouble(item.Element("AOV").Value);
                    double theReach = Convert.ToDouble(item.Element("Reach").Value);

                    // The Microphone attribute is optional. Only the value "On" (any case) turns
                    // the microphone on, and a missing or other value leaves it off.
                    bool theMic = false;
                    if (item.Attribute("Microphone") != null)
                    {
                        if (String.Compare(item.Attribute("Microphone").Value, "On", true) == 0)
                        {
                            theMic = true;
                        }
                    }
                    // The same icon size object is given to the icon and stored on the entity.
                    CamIconSize tempCamSize = new CamIconSize(theBodyWidth, theBodyHeight, theLensWidth, theLensHeight);
                    CameraIcon tempIcon = new CameraIcon(theLocation, tempCamSize, false, theMic);
                    CircleSector tempCircle = new CircleSector(theAov, theReach, theLocation);
                    //camera number is always visible
                    CameraNumber tempNumber = new CameraNumber(theChannel, theLocation, numX, numY, false, theOrientation);
                    // Takes the first basic info with a matching channel. Later duplicates are
                    // ignored.
                    foreach (var subItem in tempCamBasicInfoList)
                    {
                        if (subItem.Channel == theChannel)
                        {
                            theBasicInfo = subItem;
                            break;
                        }
                    }
                    // The entity starts from the basic info. Its placement and drawing parts are
                    // then set from this AddedCam element.
                    CameraEntity camEntity = new CameraEntity(theBasicInfo);
                    // The UID comes from the enclosing Map element, not from the basic info's
                    // MapUid.
                    camEntity.MapUid = new Guid(map.Attribute("UID").Value);
                    camEntity.Orientation = theOrientation;
                    camEntity.Location = theLocation;
                    camEntity.CamIconSize = tempCamSize;
                    camEntity.CameraIcon = tempIcon;
                    camEntity.CircleSector = tempCircle;
                    camEntity.CameraNumber = tempNumber;

                    loadedCamEntityList.Add(camEntity);
                }
            }
            return loadedCamEntityList;
        }

        /// <summary>
        /// Parses the text of each HiddenEntity element under the map into the HiddenEntity enum,
        /// ignoring case. Unknown text makes Enum.Parse throw ArgumentException. There is no try
        /// block, so the map restore's catch handles it.
        /// </summary>
        private List<HiddenEntity> restoreHiddenEntityList(XElement map, String xmlfile)
        {
            List<HiddenEntity> resultList = new List<HiddenEntity>();
            var originalList = from h in map.Descendants("HiddenEntity")
                                       select h;
            // Guard that returns an empty list when the map has no hidden entries.
            if (originalList.Count() > 0)
            {
                foreach (var item in originalList)
                {
                    resultList.Add((HiddenEntity)Enum.Parse(typeof(HiddenEntity), item.Value, true));
                }
            }
            return resultList;
        }

        /// <summary>
        /// Flattens the connections of the map's net nodes into one list, node by node and in each
        /// node's connection order.
        /// </summary>
        private List<NetworkConnection> restoreNetworkConnectionForMap(List<NetNodeEntity> netNodesInMap)
        {
            List<NetworkConnection> resultList = new List<NetworkConnection>();
            foreach (var item in netNodesInMap)
            {
                // Expects NetworkConnections to be non-null, which the net node restore ensures by
                // always assigning a list.
                if (item.NetworkConnections.Count > 0)
                {
                    resultList.AddRange(item.NetworkConnections);
                }
            }
            return resultList;
        }

        /// <summary>
        /// Picks the entries of listOfNetNodes whose MapUid matches the map's UID attribute.
        /// Guid.ToString gives hyphenated hex text and the comparison ignores case, so the
        /// attribute must be in that hyphenated form to match. An empty or unloaded listOfNetNodes
        /// yields an empty list.
        /// </summary>
        private List<NetNodeEntity> restoreNetNodeEntityListForMap(XElement map, string xmlfile)
        {
            List<NetNodeEntity> resultList = new List<NetNodeEntity>();
            // Index loop over the field. ElementAt on a List reads by index.
            for (int i = 0; i < listOfNetNodes.Count; i++)
            {
                NetNodeEntity item = listOfNetNodes.ElementAt(i);
                // A missing UID attribute throws NullReferenceException here, which reaches the
                // map restore's catch.
                if (String.Compare(item.MapUid.ToString(), map.Attribute("UID").Value, true) == 0)
                {
                    resultList.Add(item);
                }
            }
            return resultList;
        }

        /// <summary>
        /// Reads a DVR-generated file and appends its cameras to listOfCamBasicInfo without
        /// clearing it first. When numOfChannels is 0, every camera is added. Otherwise only
        /// channels up to numOfChannels are added. For example, 8 with cameras 1 to 16 adds
        /// channels 1 to 8 and sets the count to 8. Only the server name and IP are read here.
        /// </summary>
        private void loadVideoServerInfo(String xmlfile, int numOfChannels)
        {
            // Stage text used by the catch block.
            String exceptionMessageGuide = "Loading video server Info from DVR generated XML...";
            try
            {
                XElement loadedData = XElement.Load(xmlfile);
                //get the video server info
                if (loadedData.Attribute("ServerName") != null)
                {
                    // Falls back to defaults for missing attributes, the same way the saved-file
                    // loader does.
                    currentVideoServer.VServerName = loadedData.Attribute("ServerName").Value;
                }
                else
                {
                    currentVideoServer.VServerName = "Unknown Server";
                }
                //video server IP

                if (loadedData.Attribute("ServerIP") != null)
                {
                    currentVideoServer.VServerIP = loadedData.Attribute("ServerIP").Value;
                }
                else
                {
                    currentVideoServer.VServerIP = INFO_NOT_AVAILABLE;
                }

                //get the list of cameras
                var allCams = (numOfChannels == 0) ? from cam in loadedData.Element("Cameras").Descendants("Camera")
                                                     select cam
                                   : from cam in loadedData.Element("Cameras").Descendants("Camera")
                                     where System.Convert.ToInt32(cam.Attribute("Channel").Value) <= numOfChannels
                                     select cam;

                // When numOfChannels is 0, the count is of Camera elements anywhere in the
                // document. Otherwise it is numOfChannels itself, even if the file lists fewer
                // cameras, so 8 with only 4 cameras still gives 8.
                currentVidServerCamCount = (numOfChannels == 0) ? loadedData.Descendants("Camera").Count()
                                                                : numOfChannels;


                // The filtered query runs here. A non-numeric Channel attribute throws during the
                // loop, and the cameras added before it stay in the list.
                foreach (var item in allCams)
                {

                    // Each camera element is converted with the same helper that the saved-file
                    // restore uses.
                    listOfCamBasicInfo.Add(Utilities.CreateNewCameraBasicInfo(item));
                }

            }
            catch (Exception e)
            {
                // Reports the failure with the DVR stage text.
                exceptionMessageGuide = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, exceptionMessageGuide) + "\n" 
                                        + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this,
                                                       exceptionMessageGuide,
                                                       Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                                       MessageBoxButton.OK,
                                                       MessageBoxImage.Hand,
                                                       backupSavedXmlFile);
            }
            // Runs after the try/catch, so currentListOfMaps takes the server's map list even when
            // reading failed.
            currentListOfMaps = currentVideoServer.ListOfMap;
        }

        /// <summary>
        /// Writes a VideoServer root holding the server name, IP, hostname and UID. Under it goes a
        /// Cameras element with one Camera per entry in listOfCamBasicInfo, giving channel, name,
        /// type, model, IP and microphone state. These are the attribute names that the loaders in
        /// this class read back. Any existing file at the path is overwritten.
        /// </summary>
        private void createTempXmlFileForServer(String xmlfile)
        {
            // Nothing is written, and no message is shown, when there is no current server or no
            // camera info.
            if (currentVideoServer != null && this.listOfCamBasicInfo.Count > 0)
            {
                // Stage text used by this method's catch.
                String exceptionMessageGuide = "Creating temporary map file";
                try
                {
                    // A null value in any attribute makes the XAttribute constructor throw
                    // ArgumentNullException, and the catch handles it. The UID is written as Guid
                    // text, which new Guid(string) in the saved-file loader can parse back.
                    XElement newFile = new XElement("VideoServer",
                                        new XAttribute("ServerName", currentVideoServer.VServerName),
                                        new XAttribute("ServerIP", currentVideoServer.VServerIP),
                                        new XAttribute("ServerHostName", currentVideoServer.VServerHostname),
                                        new XAttribute("UID", currentVideoServer.VServerUid),
                                        new XElement("Cameras", from cam in this.listOfCamBasicInfo
                                                                select new XElement("Camera",
                                                                            new XAttribute("Channel", cam.Channel),
                                                                            new XAttribute("Name", cam.Name),
                                                                            new XAttribute("Type", cam.Type),
                                                                            new XAttribute("Model", cam.Model),
                                                                            new XAttribute("IP", cam.IP),
                                                                            new XAttribute("Microphone", cam.IsMicOn == true ? "On" : "Off")
                                                                            )
                                            )
                                        );
                    // Saving to an unwritable path throws, and the catch handles it like a bad
                    // file.
                    newFile.Save(xmlfile);
                }
                catch (Exception e)
                {
                    // Uses the same message format and backup file as the loaders.
                    exceptionMessageGuide = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, exceptionMessageGuide) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                    Utilities.RestartEmapForXmlFileExceptions(this,
                                                           exceptionMessageGuide,
                                                           Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                                           MessageBoxButton.OK,
                                                           MessageBoxImage.Hand,
                                                           backupSavedXmlFile);
                }
            }
        }
    }
}
