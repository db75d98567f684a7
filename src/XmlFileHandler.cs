/*
 * Reads and edits the saved e-map XML file for the map and device views. The methods that read the
 * file load it fresh with XElement.Load, query its Map, AddedCam, AddedAntenna and AddedSwitch
 * elements, and return plain values, lists or dictionaries, so nothing is kept between calls.
 * Cameras are tied to a map through their parent element's UID and MapName attributes, while
 * antennas and switches carry their own MapUid and are matched by ID. Each method that calls
 * XElement.Load wraps that work in a try block: on any exception it formats its caption into
 * Utilities.MISSING_VALID_INFO_IN_XMLFILE, passes it with the backup path to
 * Utilities.RestartEmapForXmlFileExceptions, and then returns the default or partly built result
 * it already holds. Two methods also write back to the file: one adds camera vertexes that can be
 * rebuilt from location, size and orientation, and the other sets show-connection flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace EMapCamCoverage
{
    /// <summary>
    /// handle reading/writing XML file
    /// </summary>
    public static class XmlFileHandler
    {
        /// <summary>
        /// Overwrites savedFile with a copy of backupFile. Its failure path does not pass a backup
        /// path: it calls Utilities.ShutdownForXmlFileExceptionMessage with the restart reminder
        /// text instead of the restart helper that the other methods use.
        /// </summary>
        public static void RestoreSavedEmapFileFromBackup(string backupFile, string savedFile, Window window)
        {
            string errorMessageCaption = "Restoring Emap file from backup...";
            try
            {
                FileInfo backup = new FileInfo(backupFile);
                // The second argument of CopyTo is true, so an existing savedFile is replaced
                // rather than causing an IOException.
                backup.CopyTo(savedFile, true);
            }
            catch (Exception ex)
            {
                // The step caption is placed into the shared format string, and the reminder is
                // added on a new line.
                errorMessageCaption = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, errorMessageCaption) + "\n" + Utilities.RESTART_PROGRAM_REMINDER;
                Utilities.ShutdownForXmlFileExceptionMessage(window, errorMessageCaption, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns the Map element whose UID attribute equals the CurrentMap attribute of the Maps
        /// element. It returns null when the file holds no Map element at all, or when no Map has
        /// that UID.
        /// </summary>
        public static XElement GetCurrentMapFromXmlFile(string xmlFile, Window window, string backupSavedXmlFile)
        {
            XElement currentMap = null;

            string errorMessageCaption = "Getting current map from XML...";
            try
            {
                XElement emap = XElement.Load(xmlFile);

                //if no map has been defined
                if (emap.Descendants("Map").Count() == 0)
                {
                    currentMap = null;
                }
                else
                {
                    // If the Maps element or its CurrentMap attribute is absent, this line throws
                    // a NullReferenceException, which goes to the catch block; the method then
                    // returns null.
                    String currentMapUID = emap.Element("Maps").Attribute("CurrentMap").Value;
                    var maps = from m in emap.Descendants("Map")
                               where m.Attribute("UID").Value == currentMapUID
                               select m;

                    //currently defined maps can only be one
                    currentMap = maps.SingleOrDefault();
                }
            }
            catch (Exception Ex)
            {
                errorMessageCaption = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, errorMessageCaption) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(window, errorMessageCaption, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }
            return currentMap;
        }

        /// <summary>
        /// Finds the MapName of the map whose UID equals the node's MapUid. The result stays
        /// "Unknown" only when the file has no Map elements.
        /// </summary>
        public static string GetMapNameForNetNode(NetNodeEntity nne, string xmlFile, Window window, string backupSavedXmlFile)
        {
            string mapNameStr = "Unknown";

            string errorMessageCaption = "Getting map name for a net node from XML...";
            try
            {
                XElement emap = XElement.Load(xmlFile);

                if (emap.Descendants("Map").Count() > 0)
                {
                    String mapUID = nne.MapUid.ToString();
                    var maps = from m in emap.Descendants("Map")
                               where m.Attribute("UID").Value == mapUID
                               select m;

                    // When no Map has a matching UID, SingleOrDefault returns null and the
                    // Attribute call throws. Control then goes to the catch block, and "Unknown"
                    // is still returned after the handler runs.
                    mapNameStr = maps.SingleOrDefault().Attribute("MapName").Value.ToString();
                }
            }
            catch (Exception Ex)
            {
                errorMessageCaption = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, errorMessageCaption) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(window, errorMessageCaption, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }
            return mapNameStr;
        }

        /// <summary>
        /// Builds one ComboBoxMapItem for each Map element, in document order, holding its MapName
        /// and UID.
        /// </summary>
        public static List<ComboBoxMapItem> GetListOfMapsFromXmlFile(string xmlFile, Window window, string backupSavedXmlFile)
        {
            List<ComboBoxMapItem> mapList = new List<ComboBoxMapItem>();

            string errorMessageCaption = "Getting list of map name/uid pair from XML...";
            try
            {
                XElement emap = XElement.Load(xmlFile);

                var maps = emap.Descendants("Map");
                // The Count check only skips an empty loop. Any Map element that lacks UID or
                // MapName throws during the loop, and the list returned after the handler keeps
                // the items added before that element.
                if (maps.Count() > 0)
                {
                    foreach (XElement item in maps)
                    {
                        String mapUIDStr = item.Attribute("UID").Value.ToString();
                        String mapNameStr = item.Attribute("MapName").Value.ToString();

                        ComboBoxMapItem comboBoxMapItem = new ComboBoxMapItem(mapNameStr, mapUIDStr);
                        mapList.Add(comboBoxMapItem);
                    }
                }
            }
            catch (Exception Ex)
            {
                errorMessageCaption = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, errorMessageCaption) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(window, errorMessageCaption, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }
            return mapList;
        }

        /// <summary>
        /// Lists all devices placed on one map. Antennas come first, then cameras, then switches,
        /// each group in document order. Every map UID comparison ignores case.
        /// </summary>
        public static List<ComboBoxDeviceItem> GetListOfDeviceInMapFromXmlFile(string mapUidStr, string xmlFile, Window window, string backupSavedXmlFile)
        {
            List<ComboBoxDeviceItem> deviceList = new List<ComboBoxDeviceItem>();

            string errorMessageCaption = "Getting list of device type/id pair from XML...";
            try
            {
                XElement emap = XElement.Load(xmlFile);
                // Antennas and switches record their map in their own MapUid attribute, so they
                // can sit anywhere in the tree.
                foreach (XElement xElement in emap.Descendants("AddedAntenna"))
                {
                    string mapID = xElement.Attribute("MapUid").Value.ToString();
                    if (String.Compare(mapID, mapUidStr, true) == 0)
                    {
                        deviceList.Add(new ComboBoxDeviceItem(DeviceType.Antenna, Convert.ToInt32(xElement.Attribute("ID").Value)));
                    }
                }

                // Cameras have no MapUid of their own. Their map is the UID attribute of their
                // direct parent element, and the Channel number serves as their identifier.
                foreach (XElement xElement in emap.Descendants("AddedCam"))
                {
                    string mapID = xElement.Parent.Attribute("UID").Value.ToString();
                    if (String.Compare(mapID, mapUidStr, true) == 0)
                    {
                        // A Channel or ID value that is not an integer makes Convert.ToInt32
                        // throw. The partial list built so far is then returned after the handler.
                        deviceList.Add(new ComboBoxDeviceItem(DeviceType.Camera, Convert.ToInt32(xElement.Attribute("Channel").Value)));
                    }
                }

                foreach (XElement xElement in emap.Descendants("AddedSwitch"))
                {
                    string mapID = xElement.Attribute("MapUid").Value.ToString();
                    if (String.Compare(mapID, mapUidStr, true) == 0)
                    {
                        deviceList.Add(new ComboBoxDeviceItem(DeviceType.Switch, Convert.ToInt32(xElement.Attribute("ID").Value)));
                    }
                }
            }
            catch (Exception Ex)
            {
                errorMessageCaption = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, errorMessageCaption) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(window, errorMessageCaption, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }
            return deviceList;
        }

        /// <summary>
        /// Counts every Camera element below the given element, at any depth. No error handling is
        /// done here, so a null argument throws to the caller.
        /// </summary>
        public static Int32 GetCamCountFromElement(XElement cameras)
        {
            int camCount = 0;

            camCount = cameras.Descendants("Camera").Count();

            return camCount;
        }

        /// <summary>
        /// Maps each AddedCam's Channel to its parent's MapName. Along the way it repairs cameras
        /// that have no Vertexes element but have all four of Location, IconWidth, IconHeight and
        /// Orientation: it computes their four corners, appends them, and saves the file.
        /// </summary>
        public static Dictionary<int, string> GetAddedCamsInfoInXmlFile(string xmlfile, Window window, string backupSavedXmlFile)
        {
            Dictionary<int, string> addedCamsDict = new Dictionary<int, string>();

            string errorMessageCaption = "Getting added camera's channel/map info...";
            try
            {
                XElement emap = XElement.Load(xmlfile);
                // These working values are declared outside the loop and are not reset for each
                // camera. This is harmless because vertexes are built only when all four values
                // were read for the current camera in the same pass.
                bool useAddedCamDefaultLocationAndSize = true;
                double locX = 0, locY = 0;
                Point camLocOnCanvas = new Point();
                double camIconWidth = 0, camIconHeight = 0, camOrientation = 0;
                Tuple<Point, Point, Point, Point> camCtrlVertex = new Tuple<Point, Point, Point, Point>(new Point(), new Point(), new Point(), new Point());

                foreach (XElement xAddedCam in emap.Descendants("AddedCam"))
                {
                    //fix file written with no vertex property
                    if (xAddedCam.Descendants("Vertexes").Count() == 0)
                    {
                        // The flag starts true for each camera and is cleared by any missing part.
                        // If even one of the four is absent, no vertexes are written and the
                        // camera stays as it was.
                        useAddedCamDefaultLocationAndSize = true;
                        if (xAddedCam.Descendants("Location").Count() > 0)
                        {
                            locX = Convert.ToDouble(xAddedCam.Descendants("Location").FirstOrDefault().Attribute("X").Value);
                            locY = Convert.ToDouble(xAddedCam.Descendants("Location").FirstOrDefault().Attribute("Y").Value);
                            camLocOnCanvas = new Point(locX, locY);
                        }
                        else
                        {
                            useAddedCamDefaultLocationAndSize = false;
                        }
                        if (xAddedCam.Descendants("IconWidth").Count() > 0)
                        {
                            camIconWidth = Convert.ToDouble(xAddedCam.Descendants("IconWidth").FirstOrDefault().Value);
                        }
                        else
                        {
                            useAddedCamDefaultLocationAndSize = false;
                        }
                        if (xAddedCam.Descendants("IconHeight").Count() > 0)
                        {
                            camIconHeight = Convert.ToDouble(xAddedCam.Descendants("IconHeight").FirstOrDefault().Value);
                        }
                        else
                        {
                            useAddedCamDefaultLocationAndSize = false;
                        }
                        if (xAddedCam.Descendants("Orientation").Count() > 0)
                        {
                            camOrientation = Convert.ToDouble(xAddedCam.Descendants("Orientation").FirstOrDefault().Value);
                        }
                        else
                        {
                            useAddedCamDefaultLocationAndSize = false;
                        }

                        //use added cam default location and size if not all of them have been defined
                        if (useAddedCamDefaultLocationAndSize)
                        {
                            //replace camControl vertexes using default entries
                            camCtrlVertex = XmlFileHandler.GetCameraControlVertex(camLocOnCanvas, camIconWidth, camIconHeight, camOrientation);
                            Point camCtrlVertex1 = camCtrlVertex.Item1;
                            Point camCtrlVertex2 = camCtrlVertex.Item2;
                            Point camCtrlVertex3 = camCtrlVertex.Item3;
                            Point camCtrlVertex4 = camCtrlVertex.Item4;

                            XElement loadedVertex = new XElement("Vertexes",
                                                                  new XElement("Vertex", new XAttribute("X", camCtrlVertex1.X.ToString()), new XAttribute("Y", camCtrlVertex1.Y.ToString())),
                                                                  new XElement("Vertex", new XAttribute("X", camCtrlVertex2.X.ToString()), new XAttribute("Y", camCtrlVertex2.Y.ToString())),
                                                                  new XElement("Vertex", new XAttribute("X", camCtrlVertex3.X.ToString()), new XAttribute("Y", camCtrlVertex3.Y.ToString())),
                                                                  new XElement("Vertex", new XAttribute("X", camCtrlVertex4.X.ToString()), new XAttribute("Y", camCtrlVertex4.Y.ToString()))
                                                                 );
                            xAddedCam.Add(loadedVertex);

                            // The whole document is saved once for each repaired camera, inside
                            // the loop, so repairs made before a later exception are already on
                            // disk.
                            emap.Save(xmlfile);
                        }     
                    }

                    // Dictionary.Add throws on a duplicate Channel. That stops the scan, and the
                    // dictionary is returned holding only the earlier cameras.
                    addedCamsDict.Add(Convert.ToInt32(xAddedCam.Attribute("Channel").Value), xAddedCam.Parent.Attribute("MapName").Value);
                }
            }
            catch (Exception Ex)
            {
                errorMessageCaption = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, errorMessageCaption) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(window, errorMessageCaption, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }
            return addedCamsDict;
        }

        /// <summary>
        /// Computes the four corners of a camera icon that is camIconWidth wide and camIconHeight
        /// tall and whose bottom-edge midpoint sits at the origin, rotated by camOrientation and
        /// then placed at camLocOnCanvas through Utilities.shiftCoordsByCenterpoint. It reads no
        /// file and has no error handling.
        /// </summary>
        public static Tuple<Point, Point, Point, Point> GetCameraControlVertex(Point camLocOnCanvas, double camIconWidth, double camIconHeight, double camOrientation)
        {
            // For example, width 40 and height 20 give offsets (-20,0), (20,0), (20,-20) and
            // (-20,-20), so the icon extends toward negative Y from its location point.
            Point initCamCtrlVertex1 = new Point(0 - (camIconWidth / 2), 0);
            Point initCamCtrlVertex2 = new Point((camIconWidth / 2), 0);
            Point initCamCtrlVertex3 = new Point((camIconWidth / 2), 0 - camIconHeight);
            Point initCamCtrlVertex4 = new Point(0 - (camIconWidth / 2), 0 - camIconHeight);

            Point camCtrlVertex1;
            // This unrotated placement is the result when orientation is zero.
            Utilities.shiftCoordsByCenterpoint(initCamCtrlVertex1, camLocOnCanvas, out camCtrlVertex1);
            Point camCtrlVertex2;
            Utilities.shiftCoordsByCenterpoint(initCamCtrlVertex2, camLocOnCanvas, out camCtrlVertex2);
            Point camCtrlVertex3;
            Utilities.shiftCoordsByCenterpoint(initCamCtrlVertex3, camLocOnCanvas, out camCtrlVertex3);
            Point camCtrlVertex4;
            Utilities.shiftCoordsByCenterpoint(initCamCtrlVertex4, camLocOnCanvas, out camCtrlVertex4);
            Tuple<Point, Point, Point, Point> camCtrlVertex = new Tuple<Point, Point, Point, Point>(camCtrlVertex1, camCtrlVertex2, camCtrlVertex3, camCtrlVertex4);

            // An exact zero orientation skips the polar round trip, and the shifted corners
            // computed above are returned as they are.
            if (camOrientation != 0)
            {
                //compute current cam icon vertexes
                Tuple<double, double> rotatedCamCtrlVertex1 = new Tuple<double, double>(0, 0);
                Tuple<double, double> rotatedCamCtrlVertex2 = new Tuple<double, double>(0, 0);
                Tuple<double, double> rotatedCamCtrlVertex3 = new Tuple<double, double>(0, 0);
                Tuple<double, double> rotatedCamCtrlVertex4 = new Tuple<double, double>(0, 0);

                //convert Cartesian system to polar system(CW)
                Utilities.ConvertToPolarCoords(initCamCtrlVertex1, out rotatedCamCtrlVertex1);
                Utilities.ConvertToPolarCoords(initCamCtrlVertex2, out rotatedCamCtrlVertex2);
                Utilities.ConvertToPolarCoords(initCamCtrlVertex3, out rotatedCamCtrlVertex3);
                Utilities.ConvertToPolarCoords(initCamCtrlVertex4, out rotatedCamCtrlVertex4);

                //rotate for current camera orientation
                Utilities.UpdateCartesianCoords(rotatedCamCtrlVertex1, camOrientation, out camCtrlVertex1);
                Utilities.UpdateCartesianCoords(rotatedCamCtrlVertex2, camOrientation, out camCtrlVertex2);
                Utilities.UpdateCartesianCoords(rotatedCamCtrlVertex3, camOrientation, out camCtrlVertex3);
                Utilities.UpdateCartesianCoords(rotatedCamCtrlVertex4, camOrientation, out camCtrlVertex4);

                //shift updated control coordinates
                Utilities.shiftCoordsByCenterpoint(camCtrlVertex1, camLocOnCanvas, out camCtrlVertex1);
                Utilities.shiftCoordsByCenterpoint(camCtrlVertex2, camLocOnCanvas, out camCtrlVertex2);
                Utilities.shiftCoordsByCenterpoint(camCtrlVertex3, camLocOnCanvas, out camCtrlVertex3);
                Utilities.shiftCoordsByCenterpoint(camCtrlVertex4, camLocOnCanvas, out camCtrlVertex4);
                camCtrlVertex = new Tuple<Point, Point, Point, Point>(camCtrlVertex1, camCtrlVertex2, camCtrlVertex3, camCtrlVertex4);
            }
            return camCtrlVertex;

        }


        /// <summary>
        /// Counts only AddedCam elements under xMap whose Visible attribute equals "true", ignoring
        /// case. There is no try block, so a camera with no Visible attribute throws to the caller.
        /// </summary>
        public static int GetAddedCamsCountInMap(XElement xMap)
        {
            int addedCamCount = 0;

            if (xMap.Descendants("AddedCam").Count() > 0)
            {
                foreach (XElement xAddedCam in xMap.Descendants("AddedCam"))
                {
                    if (String.Compare(xAddedCam.Attribute("Visible").Value, "true", true) == 0)//camera is checked as added
                        addedCamCount++;
                }
            }
            return addedCamCount;
        }

        /// <summary>
        /// Maps each AddedCam's Channel to its direct parent's UID. It is the UID counterpart of
        /// GetAddedCamsInfoInXmlFile and makes no repairs.
        /// </summary>
        public static Dictionary<int, string> GetMapUIDStringForAddedCams(string xmlfile, Window window, string backupSavedXmlFile)
        {
            Dictionary<int, string> addedCamsMapUidDict = new Dictionary<int, string>();

            string errorMessageCaption = "Getting map uid for added camera from XML...";
            try
            {
                XElement emap = XElement.Load(xmlfile);

                foreach (XElement xAddedCam in emap.Descendants("AddedCam"))
                {
                    // A repeated Channel anywhere in the file makes Add throw, which ends the scan
                    // with the pairs collected so far.
                    addedCamsMapUidDict.Add(Convert.ToInt32(xAddedCam.Attribute("Channel").Value), xAddedCam.Parent.Attribute("UID").Value);
                }
            }
            catch (Exception Ex)
            {
                errorMessageCaption = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, errorMessageCaption) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(window, errorMessageCaption, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }
            return addedCamsMapUidDict;
        }

        /// <summary>
        /// Counts every AddedCam under the one Map whose UID matches mapUidStr, ignoring case,
        /// whether Visible or not. Unlike GetAddedCamsCountInMap, it does not filter on that flag.
        /// </summary>
        public static int getCamCountFromXmlFile(String xmlfile, string mapUidStr, Window window, string backupSavedXmlFile)
        {
            int currentMapAddedCamCount = 0;

            string errorMessageCaption = "Getting count of added cameras in a map from XML...";
            try
            {
                // dynamically access file elements
                XElement emap = XElement.Load(xmlfile);
                // Single throws when no Map matches or when several do. Either case goes to the
                // catch block, and 0 is returned afterward.
                XElement xMap = emap.Descendants("Map").Where(m => String.Compare(mapUidStr, m.Attribute("UID").Value, true) == 0).Single();
                currentMapAddedCamCount = xMap.Descendants("AddedCam").Count();
            }
            catch (Exception Ex)
            {
                errorMessageCaption = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, errorMessageCaption) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(window, errorMessageCaption, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }
            return currentMapAddedCamCount;
        }

        /// <summary>
        /// Counts AddedCam elements across all maps in the file, with no Visible filter.
        /// </summary>
        public static int GetAddedCamTotalCountFromXmlFile(String xmlFile, Window window, string backupSavedXmlFile)
        {
            int camTotalCount = 0;

            string errorMessageCaption = "Getting total count of added cameras from XML...";
            try
            {
                XElement emap = XElement.Load(xmlFile);
                camTotalCount = emap.Descendants("AddedCam").Count();
            }
            catch (Exception Ex)
            {
                errorMessageCaption = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, errorMessageCaption) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(window, errorMessageCaption, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }
            return camTotalCount;
        }
        
        /// <summary>
        /// Collects the ID attribute of every added switch or antenna in the file, across all maps,
        /// in document order.
        /// </summary>
        public static List<int> GetAddedNetNodeIDsFromXmlFile(NetNodeType nnt, String xmlfile, Window window, string backupSavedXmlFile)
        {
            List<int> addedIDs =new List<int>();

            string errorMessageCaption = "Getting added net node ids from XML...";
            try
            {
                XElement emap = XElement.Load(xmlfile);

                int addedDevicesCount = 0;
                List<XElement> addedDevices = new List<XElement>();
                // Any other node type leaves the list empty, and an empty list is returned.
                switch (nnt)
                {
                    case NetNodeType.SwitchNode:
                        addedDevicesCount = emap.Descendants("AddedSwitch").Count();
                        addedDevices = emap.Descendants("AddedSwitch").ToList();
                        break;
                    case NetNodeType.AntennaNode:
                        addedDevicesCount = emap.Descendants("AddedAntenna").Count();
                        addedDevices = emap.Descendants("AddedAntenna").ToList();
                        break;
                }
                // The count is held separately, but the loop over the same list would do nothing
                // when it is zero.
                if (addedDevicesCount > 0)//net nodes are found
                {
                    foreach (XElement addedDevice in addedDevices)
                    {
                        addedIDs.Add(Convert.ToInt32(addedDevice.Attribute("ID").Value));
                    }
                }
            }
            catch (Exception Ex)
            {
                errorMessageCaption = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, errorMessageCaption) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(window, errorMessageCaption, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }
            return addedIDs;
        }
        
        /// <summary>
        /// id is generated in the range [1, capacity]
        /// </summary>
        /// <param name="nnt"></param>
        /// <param name="capacity"></param>
        /// <returns></returns>
        public static List<int> GetAvailableNetNodeIDs(NetNodeType nnt, String xmlfile,int capacity, Window window, string backupSavedXmlFile)
        {
            List<int> availableIDs = new List<int>();
            List<int> addedIDs = GetAddedNetNodeIDsFromXmlFile(nnt, xmlfile, window, backupSavedXmlFile);

            for (int i = 1; i <= capacity; i++)
            {
                bool idFound = false;
                // A linear search per candidate is fine here because the list holds only this node
                // type's used IDs.
                foreach (int availableId in addedIDs)
                {
                    if (i == availableId)
                    {
                        idFound = true;
                        break;
                    }
                }
                if (!idFound)
                    availableIDs.Add(i);
            }
            return availableIDs;
        }

        /// <summary>
        /// Adds the number of AddedSwitch elements to the number of AddedAntenna elements under
        /// xMap. For example, 2 switches and 3 antennas give 5. The Count checks only skip adding
        /// zero.
        /// </summary>
        public static int GetAddedNetNodeCountInMap(XElement xMap)
        {
            int addedNodeCount = 0;

            if (xMap.Descendants("AddedSwitch").Count() > 0)
            {
                addedNodeCount = addedNodeCount + xMap.Descendants("AddedSwitch").Count();                
            }
            if (xMap.Descendants("AddedAntenna").Count() > 0)
            {
                addedNodeCount = addedNodeCount + xMap.Descendants("AddedAntenna").Count();
            }
            return addedNodeCount;
        }

        /// <summary>
        /// Gives the same switch-plus-antenna sum as GetAddedNetNodeCountInMap, but for the whole
        /// file rather than one map element.
        /// </summary>
        public static int GetAddedNetNodeTotalCountFromXmlFile(String xmlFile, Window window, string backupSavedXmlFile)
        {
            int netToptalCount = 0;

            string errorMessageCaption = "Getting total count of net nodes from XML...";
            try
            {
                XElement emap = XElement.Load(xmlFile);
                if (emap.Descendants("AddedSwitch").Count() > 0)
                {
                    netToptalCount = netToptalCount + emap.Descendants("AddedSwitch").Count();
                }
                if (emap.Descendants("AddedAntenna").Count() > 0)
                {
                    netToptalCount = netToptalCount + emap.Descendants("AddedAntenna").Count();
                }
            }
            catch (Exception Ex)
            {
                errorMessageCaption = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, errorMessageCaption) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(window, errorMessageCaption, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }
            return netToptalCount;
        }

        /// <summary>
        /// Returns true when any switch or antenna with this node's type and NetNodeID has at least
        /// one EndPoint inside a Connections element.
        /// </summary>
        public static bool CheckExistingConnectionsForNetNode(NetNodeEntity nne, string xmlFile, Window window, string backupSavedXmlFile)
        {
            bool hasConnection = false;

            int netID = nne.NetNodeNumber.NetNodeID;
            string errorMessageCaption = "Checking existing connections for a net node...";

            string tagName = "";
            // The tag is chosen before the try block. Any other node type leaves it empty,
            // Descendants("") then throws inside the try, and false is returned after the handler.
            switch (nne.NetNodeType)
            {
                case NetNodeType.AntennaNode:
                    tagName = "AddedAntenna";
                    break;
                case NetNodeType.SwitchNode:
                    tagName = "AddedSwitch";
                    break;
            }
            try
            {
                XElement emap = XElement.Load(xmlFile);
                var xNodes = emap.Descendants(tagName);
                // The loop does not stop at the first match, so every node with this ID is
                // checked, and any one of them with endpoints makes the result true.
                foreach (var xNode in xNodes)
                {
                    if (Convert.ToInt32(xNode.Attribute("ID").Value) == netID)
                    {
                        if (xNode.Descendants("Connections").Count() > 0)
                        {
                            var xConnections = xNode.Descendants("Connections");
                            if (xConnections.Descendants("EndPoint").Count() > 0)//has connections
                            {
                                hasConnection = true;
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                errorMessageCaption = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, errorMessageCaption) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(window, errorMessageCaption, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }
            return hasConnection;
        }

        /// <summary>
        /// Returns one (ID, Type, OffMap) tuple for each EndPoint under the Connections of the
        /// first node with this type and ID. Type is kept as an int so GetDeviceLocationInXmlFile
        /// can cast it to DeviceType.
        /// </summary>
        public static List<Tuple<int, int, bool>> GetAddedConnectionEndpointsForNetNode(NetNodeEntity nne, string xmlFile, Window window, string backupSavedXmlFile)
        {
            List<Tuple<int, int, bool>> connections = new List<Tuple<int, int, bool>>();
            int netID = nne.NetNodeNumber.NetNodeID;
            string errorMessageCaption = "Getting end points of added connections for a net node...";

            string tagName = "";
            switch (nne.NetNodeType)
            {
                case NetNodeType.AntennaNode:
                    tagName = "AddedAntenna";
                    break;
                case NetNodeType.SwitchNode:
                    tagName = "AddedSwitch";
                    break;
            }
            try
            {
                XElement emap = XElement.Load(xmlFile);
                var xNodes = emap.Descendants(tagName);

                foreach (var xNode in xNodes)
                {
                    if (Convert.ToInt32(xNode.Attribute("ID").Value) == netID)
                    {
                        if (xNode.Descendants("Connections").Count() > 0)
                        {
                            var xConnections = xNode.Descendants("Connections");
                            if (xConnections.Descendants("EndPoint").Count() > 0)//has connections
                            {
                                foreach (var xConnection in xConnections.Descendants("EndPoint"))
                                {
                                    Int32 iD = Convert.ToInt32(xConnection.Attribute("ID").Value);
                                    Int32 type = Convert.ToInt32(xConnection.Attribute("Type").Value);
                                    // bool.Parse accepts "True" or "false" in any case and throws
                                    // on anything else, including a missing attribute. The
                                    // endpoints read before that point stay in the returned list.
                                    bool offMap = bool.Parse(xConnection.Attribute("OffMap").Value);
                                    Tuple<int, int, bool> conn = new Tuple<int, int, bool>(iD, type, offMap);
                                    connections.Add(conn);
                                }
                            }
                        }
                        // Stops at the first node with this ID even when it has no connections, so
                        // a later duplicate ID is never read.
                        break;
                    }
                }
            }
            catch (Exception Ex)
            {
                errorMessageCaption = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, errorMessageCaption) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(window, errorMessageCaption, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }
            return connections;
        }
        
        /// <summary>
        /// Reports whether the first ShowConnections element of a node with this type and ID holds
        /// true. The file must contain a NetNodes element, or false is returned without searching.
        /// </summary>
        public static bool CheckShowConnectionsInMapNow(NetNodeEntity nne, string xmlFile, Window window, string backupSavedXmlFile)
        {
            bool showConnect = false;

            string errorMessageCaption = "Checking if show connection is enabled for a net node...";
            try
            {
                XElement emap = XElement.Load(xmlFile);

                IEnumerable<XElement> xNodes = null;

                if (emap.Descendants("NetNodes").Count() > 0)
                {
                    switch (nne.NetNodeType)
                    {
                        case NetNodeType.SwitchNode:
                            xNodes = emap.Descendants("AddedSwitch");
                            break;
                        case NetNodeType.AntennaNode:
                            xNodes = emap.Descendants("AddedAntenna");
                            break;
                    }

                    foreach (var xNode in xNodes)
                    {
                        if (Convert.ToInt32(xNode.Attribute("ID").Value) == nne.NetNodeNumber.NetNodeID)
                        {
                            if (xNode.Descendants("ShowConnections").Count() > 0)
                            {
                                XElement xShowConnect = xNode.Descendants("ShowConnections").FirstOrDefault();
                                // Boolean.Parse accepts the "True" and "False" strings that
                                // UpdateShowConnectionsInXmlFile writes. A false value does not
                                // stop the loop, so another node with the same ID can still make
                                // the result true.
                                if (Boolean.Parse(xShowConnect.Value))
                                {
                                    showConnect = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                errorMessageCaption = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, errorMessageCaption) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(window, errorMessageCaption, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }
            return showConnect;
        }

        /// <summary>
        /// Sets the ShowConnections flag of nodes with this type and ID to showConnections. When
        /// exclusive is true, it also sets the flag to False on every other node of both types, so
        /// at most this one shows connections. Only existing ShowConnections elements are changed;
        /// none are created.
        /// </summary>
        public static void UpdateShowConnectionsInXmlFile(NetNodeEntity nne, bool showConnections, bool exclusive, string xmlFile, Window window, string backupSavedXmlFile)
        {
            IEnumerable<XElement> xNodesForShowConn = null;
            IEnumerable<XElement> xNodesForNoShowConn = null;

            string errorMessageCaption = "Updating show connection for net nodes...";
            try
            {
                XElement emap = XElement.Load(xmlFile);

                // Without a NetNodes element nothing is changed and the file is not saved.
                if (emap.Descendants("NetNodes").Count() > 0)
                {
                    switch (nne.NetNodeType)
                    {
                        case NetNodeType.SwitchNode:
                            xNodesForShowConn = emap.Descendants("AddedSwitch");
                            xNodesForNoShowConn = emap.Descendants("AddedAntenna");
                            break;
                        case NetNodeType.AntennaNode:
                            xNodesForShowConn = emap.Descendants("AddedAntenna");
                            xNodesForNoShowConn = emap.Descendants("AddedSwitch");
                            break;
                    }

                    foreach (var xNodeItem in xNodesForShowConn)
                    {
                        XElement xNode = xNodeItem;
                        // Every node of the same type whose ID matches gets the requested value,
                        // so duplicate IDs all change together.
                        if (Convert.ToInt32(xNode.Attribute("ID").Value) == nne.NetNodeNumber.NetNodeID)
                        {
                            if (xNode.Descendants("ShowConnections").Count() > 0)
                            {
                                XElement xShowConnect = xNode.Descendants("ShowConnections").FirstOrDefault();
                                if (showConnections)
                                {
                                    xShowConnect.Value = "True";
                                }
                                else
                                {
                                    xShowConnect.Value = "False";
                                }
                            }
                        }
                        else//for other net nodes
                        {
                            // With exclusive false, other nodes keep their current flags, so
                            // several nodes can show connections at once.
                            if (exclusive)
                            {
                                if (xNode.Descendants("ShowConnections").Count() > 0)
                                {
                                    XElement xShowConnect = xNode.Descendants("ShowConnections").FirstOrDefault();
                                    xShowConnect.Value = "False";
                                }
                            }
                        }
                    }

                    //handle exclusive show connections
                    if (exclusive)
                    {
                        // Every node of the other type is cleared. No ID check is needed, because
                        // the target node can only be of the first type.
                        foreach (var xNodeItem in xNodesForNoShowConn)
                        {
                            XElement xNode = xNodeItem;

                            if (xNode.Descendants("ShowConnections").Count() > 0)
                            {
                                XElement xShowConnect = xNode.Descendants("ShowConnections").FirstOrDefault();
                                xShowConnect.Value = "False";
                            }
                        }
                    }
                    // One save after all changes, so the file is written only when the whole
                    // update ran without an exception.
                    emap.Save(xmlFile);
                }
            }
            catch (Exception Ex)
            {
                errorMessageCaption = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, errorMessageCaption) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(window, errorMessageCaption, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }
        }

        /// <summary>
        /// Returns the canvas locations of this node's connection endpoints that are on the current
        /// map, in endpoint order. Endpoints flagged OffMap are skipped. Each endpoint looks up its
        /// location with a separate load of the file.
        /// </summary>
        public static List<Point> GetEndPointLocationsInXmlFile(NetNodeEntity nne, string xmlFile, Window window, string backupSavedXmlFile)
        {
            List<Point> endPointLocations = new List<Point>();
            List<Tuple<int, int, bool>> connections = XmlFileHandler.GetAddedConnectionEndpointsForNetNode(nne, xmlFile, window, backupSavedXmlFile);
            foreach (var conn in connections)
            {
                if (conn.Item3 == false)//not offMap
                {
                    // An endpoint whose device cannot be found still adds the point (0,0), because
                    // that is GetDeviceLocationInXmlFile's default.
                    endPointLocations.Add(XmlFileHandler.GetDeviceLocationInXmlFile(conn, xmlFile, window, backupSavedXmlFile));
                }
            }
            return endPointLocations;
        }

        /// <summary>
        /// Finds the first Location of the device named by the tuple's ID and Type, and returns
        /// (0,0) when no device matches. The int Type is cast straight to DeviceType, so its
        /// numbering must match the values stored in EndPoint elements.
        /// </summary>
        public static Point GetDeviceLocationInXmlFile(Tuple<int, int, bool> tuple, string xmlFile, Window window, string backupSavedXmlFile)
        {
            Point location = new Point(0, 0);

            IEnumerable<XElement> xDevices = null;
            DeviceType deviceType = (DeviceType)tuple.Item2;
            bool IsNetNode = false;

            string errorMessageCaption = "Getting device location from XML...";
            try
            {
                XElement emap = XElement.Load(xmlFile);

                // A Type that matches none of the cases leaves xDevices null. The foreach then
                // throws, and (0,0) is returned after the handler.
                switch (deviceType)
                {
                    case DeviceType.Antenna:
                        xDevices = emap.Descendants("AddedAntenna");
                        IsNetNode = true;
                        break;
                    case DeviceType.Camera:
                        xDevices = emap.Descendants("AddedCam");
                        break;
                    case DeviceType.Switch:
                        xDevices = emap.Descendants("AddedSwitch");
                        IsNetNode = true;
                        break;
                }

                foreach (var xDevice in xDevices)
                {
                    int deviceId = 0;
                    // Net nodes are identified by ID, but cameras use Channel, which matches how
                    // GetListOfDeviceInMapFromXmlFile numbers each kind.
                    if (IsNetNode)//for net node
                    {
                        deviceId = Convert.ToInt32(xDevice.Attribute("ID").Value);
                    }
                    else//for cameras
                    {
                        deviceId = Convert.ToInt32(xDevice.Attribute("Channel").Value);
                    }
                    if (deviceId == tuple.Item1)
                    {
                        // A matching device with no Location element gives null here, so the next
                        // line throws into the catch block.
                        XElement xLocation = xDevice.Descendants("Location").FirstOrDefault();
                        double locX = Convert.ToDouble(xLocation.Attribute("X").Value);
                        double locY = Convert.ToDouble(xLocation.Attribute("Y").Value);
                        location = new Point(locX, locY);
                        break;
                    }
                }
            }
            catch (Exception Ex)
            {
                errorMessageCaption = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, errorMessageCaption) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(window, errorMessageCaption, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }
            return location;
        }

    }
}
