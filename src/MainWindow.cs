/*
 * Keeps the window's map configuration XML in step with what the user does, and rebuilds the
 * window's trees and canvas from a saved map file. Most of the XML helpers load the whole file
 * into an XElement, find their target through the CurrentMap attribute on the Maps element, change
 * the tree and save it back over the same path. On any exception, each helper formats its own
 * title into Utilities.MISSING_VALID_INFO_IN_XMLFILE and passes it, with backupSavedXmlFile, to
 * Utilities.RestartEmapForXmlFileExceptions. Query helpers then return their starting value.
 * Because removeCurrentMapFromXmlFile moves CurrentMap, net nodes must be removed first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using System.IO;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace EMapCamCoverage
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// 
    public partial class MainWindow : Window
    {
        #region Function declaration

        #region XML Update Functions

        // Generate the XML File For Server
        // Input: Xml file name
        private void generateXmlFileForServer(string xmlfile)
        {
            // The title names the step in the error message; the catch block formats it into
            // MISSING_VALID_INFO_IN_XMLFILE.
            string title = "Generating of server info";

            // With no current video server nothing is written, and any file already at xmlfile is
            // left as it was.
            if (currentVideoServer != null)
            {
                try
                {
                    // Builds a VideoServer root with one Camera child per entry of
                    // listOfCamBasicInfo, in list order. An empty list still gives an empty
                    // Cameras element.
                    XElement serverElement = new XElement("VideoServer"
                           , new XAttribute("ServerName", currentVideoServer.VServerName)
                           , new XAttribute("ServerIP", currentVideoServer.VServerIP)
                           , new XAttribute("ServerHostName", currentVideoServer.VServerHostname)
                           , new XElement("Cameras"
                           , from cam in listOfCamBasicInfo
                             select new XElement("Camera"
                               , new XAttribute("Channel", cam.Channel)
                               , new XAttribute("Name", cam.Name)
                               , new XAttribute("Type", cam.Type)
                               , new XAttribute("Model", cam.Model)
                               , new XAttribute("IP", cam.IP))));
                    // Save writes the new tree over xmlfile, so any earlier content there is
                    // replaced, not merged.
                    serverElement.Save(xmlfile);
                }
                catch (Exception ex)
                {
                    // The formatted title plus the restart notice become the message passed to the
                    // shared exception handler.
                    title = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, title) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                    Utilities.RestartEmapForXmlFileExceptions(this, title, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Hand, backupSavedXmlFile);
                }
            }
        }

        /// <summary>
        /// Update the map name of current select map in XML file
        /// </summary>
        /// <param name="mapXmlFile">the xml file</param>
        /// <param name="mapName">the map name</param>
        private void updateCurrentMapNameInXmlFile(string mapXmlFile, string mapName)
        {
            string title = "Updating current map name in XML...";

            try
            {
                XElement emapElement = XElement.Load(mapXmlFile);
                if (emapElement.Element("Maps") != null)
                {
                    // The file is saved only when a Maps element exists and at least one Map
                    // element is found. Otherwise it is not rewritten.
                    if (emapElement.Descendants("Map").Any())
                    {
                        foreach (XElement mapElement in emapElement.Descendants("Map"))
                        {
                            // The CurrentMap value is read again for each Map. A Map without a
                            // UID, or a missing CurrentMap, throws a NullReferenceException that
                            // goes to the catch block.
                            if (mapElement.Attribute("UID").Value.Equals(
                                emapElement.Element("Maps").Attribute("CurrentMap").Value))
                            {
                                // The old name is kept in previousMapName before it is
                                // overwritten. If several Map elements share the current UID, the
                                // name from the last one wins.
                                previousMapName = mapElement.Attribute("MapName").Value;
                                mapElement.Attribute("MapName").Value = mapName;
                            }
                        }
                        // The file is saved even when no UID matched, in which case its content is
                        // unchanged.
                        emapElement.Save(mapXmlFile);
                    }
                }
            }
            catch (Exception ex)
            {
                title = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, title) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, title, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Hand, backupSavedXmlFile);
            }
        }


        #endregion

        #region XML Query Functions

        /// <summary>
        /// Get the current saved view file
        /// </summary>
        /// <param name="xmlfile">the XML file</param>
        /// <returns>the saved view file</returns>
        private string getCurrentSavedViewFile(string xmlfile)
        {
            // If loading or lookup fails, the handler is called and this empty string is returned.
            string savedViewFile = "";

            string title = "Loading saved view file from XML...";

            try
            {
                XElement emapElement = XElement.Load(xmlfile);
                // A missing Maps element or CurrentMap attribute throws here and goes to the catch
                // block.
                string currentMapUID = emapElement.Element("Maps").Attribute("CurrentMap").Value;
                // SingleOrDefault throws when two Map elements share the current UID. It gives
                // null when none does, which then fails on the next line; both cases end in the
                // catch block.
                XElement mapElement = (from feet in emapElement.Descendants("Map")
                                        where feet.Attribute("UID").Value.Equals(currentMapUID)
                                        select feet as XElement).SingleOrDefault();
                // Returns the Background attribute of the current map, which this code treats as
                // the saved view file.
                savedViewFile = mapElement.Attribute("Background").Value;
            }
            catch (Exception ex)
            {
                title = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, title) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, title, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Hand, backupSavedXmlFile);
            }

            return savedViewFile;
        }


        /// <summary>
        /// Get map count in XML file
        /// </summary>
        /// <param name="xmlfile">XML file</param>
        /// <returns>the map count</returns>
        private int checkMapCountInFile(string xmlfile)
        {
            string title = "Checking map count in XML...";
            // Stays 0 when the file cannot be loaded, so callers cannot tell a failed read from an
            // empty file.
            int mapCount = 0;

            try
            {
                XElement emapElement = XElement.Load(xmlfile);
                // Counts Map elements at any depth, not only direct children of Maps.
                mapCount = (from feet in emapElement.Descendants("Map")
                            select feet as XElement).Count();
            }
            catch (Exception ex)
            {
                title = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, title) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, title, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Hand, backupSavedXmlFile);
            }
            return mapCount;
        }

        #endregion

        #region XML Remove Functions

        /// <summary>
        /// Remove all net node in current map of XML file
        /// </summary>
        /// <param name="xmlFile">the XML file</param>
        private void removeAllNetNodeInCurrentMapFromXmlFile(string xmlFile)
        {
            string title = "Removing net nodes of current map from XML...";
            try
            {
                // Antenna and switch entries are matched to the map through their own MapUid
                // attribute, so this must run while CurrentMap still names the map whose nodes
                // should go.
                XElement emapElement;
                emapElement = XElement.Load(xmlFile);
                // Store UID of map entity to string form
                string currentMapUid = emapElement.Element("Maps").Attribute("CurrentMap").Value;

                // remove antennas
                emapElement.Descendants("AddedAntenna")
                    .Where(addedAntennaElement => addedAntennaElement.Attribute("MapUid").Value == currentMapUid)
                    .Remove();

                // remove switches
                emapElement.Descendants("AddedSwitch")
                    .Where(addedSwitchElement => addedSwitchElement.Attribute("MapUid").Value == currentMapUid)
                    .Remove();

                // Extensions.Remove collects its matches before detaching them. A matched node
                // lacking MapUid throws during that collection, so the file is then left unsaved
                // and unchanged.
                emapElement.Save(xmlFile);
            }
            catch (Exception ex)
            {
                title = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, title) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, title, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Hand, backupSavedXmlFile);
            }
        }

        /// <summary>
        /// Remove the current map from XML
        /// </summary>
        /// <param name="onlyMapInFile">indicator showing it is whether the last map in file or not</param>
        /// <param name="xmlFile">XML file</param>
        private void removeCurrentMapFromXmlFile(bool onlyMapInFile, string xmlFile)
        {

            // Run removeAllNetNodeInCurrentMapFromXmlFile before this method if the map's nodes
            // should go. After this save, CurrentMap names another map or Maps is gone.
            string title = "Removing current map from XML";

            try
            {

                XElement emapElement;
                emapElement = XElement.Load(xmlFile);
                // Store UID of map entity to string form
                string currentMapUid = emapElement.Element("Maps").Attribute("CurrentMap").Value;

                // Antennas and switches that point at this map through MapUid are left in place
                // here. Net nodes are removed separately by
                // removeAllNetNodeInCurrentMapFromXmlFile.
                emapElement.Descendants("Map")
                    .Where(mapElement => mapElement.Attribute("UID").Value == currentMapUid)
                    .Remove();

                // The caller decides whether this was the last map; the code does not count the
                // remaining Map elements itself.
                if (onlyMapInFile)
                {
                    // Removes the whole Maps element, including its CurrentMap attribute and any
                    // Map children still under it.
                    emapElement.Element("Maps").Remove();
                }
                else
                {
                    // The first remaining Map in document order becomes current. If none remains,
                    // First throws, the catch block runs and the file is not saved.
                    var node = emapElement.Descendants("Map").First();
                    emapElement.Element("Maps").Attribute("CurrentMap").Value = node.Attribute("UID").Value;
                }

                emapElement.Save(xmlFile);
            }
            catch (Exception ex)
            {
                title = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, title) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, title, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Hand, backupSavedXmlFile);
            }


        }

        /// <summary>
        /// Remove the corresponding map element and its saved view file of map in XML file
        /// </summary>
        /// <param name="mapUidStr">the map UID in string form</param>
        private void removeExportedMap(string mapUidStr)
        {

            // The export file path is the video server info path with the EXPORT_MAP_INFO_IN_XML
            // suffix appended.
            string exportXmlPath = videoServerInfoPath + Utilities.EXPORT_MAP_INFO_IN_XML;
            // This value is a format string; its placeholder is filled with a map's MapName to
            // locate that map's exported view image.
            string savedViewFileInExportDir = videoServerInfoPath + Utilities.SAVED_VIEW_IN_JPG;

            string title = "Removing exported map in XML...";

            if (File.Exists(exportXmlPath))
            {
                try
                {
                    XElement emapElement = XElement.Load(exportXmlPath);

                    if (emapElement.Element("Maps") != null)
                    {
                        // The count acts only as a gate: with no Map elements the file is neither
                        // changed nor re-saved.
                        int exportMapCount = (from feet in emapElement.Descendants("Map")
                                              select feet as XElement).Count();

                        if (exportMapCount > 0)
                        {
                            // Only the first Map whose UID matches has its view file deleted; the
                            // break stops the search there.
                            foreach (XElement mapElement in emapElement.Descendants("Map"))
                            {
                                if (string.Compare(mapUidStr, mapElement.Attribute("UID").Value) == 0)
                                {
                                    // The view file is located by the map's name, not its UID.
                                    // Renaming a map without renaming the file means the file is
                                    // not found and is left on disk.
                                    string savedViewFileName = string.Format(savedViewFileInExportDir, mapElement.Attribute("MapName").Value);
                                    // From here on, the outer catch block also reports under this
                                    // title, because the variable is shared.
                                    title = "Removing exported map view file";
                                    if (File.Exists(savedViewFileName))
                                    {
                                        FileInfo file = new FileInfo(savedViewFileName);
                                        try
                                        {
                                            // If deletion fails, the handler is called and
                                            // execution continues, so the Map element below is
                                            // still removed.
                                            file.Delete();
                                        }
                                        catch (Exception ex)
                                        {
                                            title = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, title) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                                            Utilities.RestartEmapForXmlFileExceptions(this, title, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Hand, backupSavedXmlFile);
                                        }
                                    }
                                    break;
                                }
                            }

                            //remove the selected map from export map info in XML file
                            emapElement.Descendants("Map")
                                .Where(mapElement => string.Compare(mapElement.Attribute("UID").Value, mapUidStr) == 0)
                                .Remove();

                            // DateTime.Now already has local Kind, so ToLocalTime returns the same
                            // value. The string uses the current culture's default date format.
                            DateTime creationTime = DateTime.Now;
                            creationTime = creationTime.ToLocalTime();
                            string exportTime = creationTime.ToString();

                            // CreationTime is refreshed whenever the file has at least one Map,
                            // even if no UID matched. It is added to the root when absent.
                            if (emapElement.Attribute("CreationTime") != null)
                            {
                                emapElement.Attribute("CreationTime").Value = exportTime;
                            }
                            else
                            {
                                XAttribute newCreationTimeAttribute = new XAttribute("CreationTime", exportTime);
                                emapElement.Add(newCreationTimeAttribute);
                            }

                            emapElement.Save(exportXmlPath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    title = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, title) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                    Utilities.RestartEmapForXmlFileExceptions(this, title, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Hand, backupSavedXmlFile);
                }
            }
        }

        #endregion

        #region Save, Edit new map

        /// <summary>
        /// Update the current map element in XML file
        /// </summary>
        /// <param name="xmlfile">the xml file</param>
        private void updateMapElementInXmlFile(string xmlfile, XElement mapElement)
        {

            string title = "Updating map element in XML...";
            try
            {
                XElement emapElement = XElement.Load(xmlfile);
                // Store UID of map entity to string form
                string currentMapUid = mapElement.Attribute("UID").Value;

                // Snapshot of all Map elements in document order. Its positions must match the
                // index returned by getIndexInMapTree.
                List<XElement> mapElementList = emapElement.Descendants("Map").ToList();

                XElement mapElementInFile = null;

                // The index is looked up from the file path, not from the emapElement loaded
                // above. It assumes both readings of the file list the maps in the same order.
                int ind = getIndexInMapTree(xmlfile, currentMapUid, out mapElementInFile);

                // An index outside the list throws ArgumentOutOfRangeException here, and the file
                // is left unsaved.
                mapElementList.RemoveAt(ind);

                // add new map element
                mapElementList.Insert(ind, mapElement);
                // Detaches every Map from the tree; the list still holds them, so they can be
                // re-added in the new order.
                emapElement.Descendants("Map").Remove();

                // rebuild emap element
                foreach (XElement mapElementRebuild in mapElementList)
                {
                    // Every Map, including any that were nested deeper, is re-added as a direct
                    // child of Maps. For maps A, B, C with B replaced by B2, the result is A, B2,
                    // C.
                    emapElement.Element("Maps").Add(mapElementRebuild);
                }

                emapElement.Save(xmlfile);
            }
            catch (Exception ex)
            {
                title = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, title) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, title, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Hand, backupSavedXmlFile);
            }

        }


        /// <summary>
        /// Update the current map in map configuration file if there is no problem during saving map
        /// </summary>
        /// <param name="xmlfile">the map configuration file</param>
        private void updateCurrentMapInXmlFile(string xmlfile)
        {
            string title = "Updating current map in XML...";
            try
            {
                XElement emapElement = XElement.Load(xmlfile);
                // The check counts Maps at any depth, but the next line only reads a direct child.
                // A Maps element nested elsewhere therefore throws into the catch block.
                if (emapElement.Descendants("Maps").Count() > 0)
                {
                    // Uses the in-memory currentMap, so that field must be set before this is
                    // called; a null currentMap throws into the catch block.
                    emapElement.Element("Maps").Attribute("CurrentMap").Value = currentMap.MapUid.ToString();
                    emapElement.Save(xmlfile);
                }
            }
            catch (Exception ex)
            {
                title = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, title) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, title, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Hand, backupSavedXmlFile);
            }

        }

        #endregion


        #region Map Tree functions

        /// <summary>
        /// Get all the map background file in XML file
        /// </summary>
        /// <param name="xmlfile">XML file</param>
        /// <returns>the list of background file</returns>
        private List<string> getAllMapBackgroundFiles(string xmlfile)
        {
            List<string> mapBackGroundFiles = new List<string>();

            string title = "Getting all map background files from XML...";
            try
            {
                XElement emapElement = XElement.Load(xmlfile);
                // A file without a Maps element throws here, and the empty list is returned after
                // the handler.
                if (emapElement.Element("Maps").Descendants("Map").Count() > 0)
                {
                    foreach (XElement mapElement in emapElement.Element("Maps").Descendants("Map"))
                    {
                        // Paths are collected in document order. A Map without Background throws
                        // partway through, and the list gathered so far is returned.
                        mapBackGroundFiles.Add(mapElement.Attribute("Background").Value);
                    }
                }
            }
            catch (Exception ex)
            {
                title = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, title) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, title, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Hand, backupSavedXmlFile);
            }

            // The list may be empty or partial when an exception was handled.
            return mapBackGroundFiles;
        }

        #endregion


        /// <summary>
        /// Reset treeview by removing all items
        /// </summary>
        /// <param name="tv">tree view needed to reset</param>
        private void resetInfoTree(TreeView tv, EntityType et)
        {
            ItemCollection ic = tv.Items;
            int icnt = ic.Count;
            // Walks from the last item to the first, so RemoveAt never shifts an index still to be
            // visited.
            for (int ite = icnt - 1; ite >= 0; ite--)
            {
                // Every item must be a TreeViewItem; any other item type throws
                // InvalidCastException.
                TreeViewItem tvi = (TreeViewItem)tv.Items.GetItemAt(ite);
                switch (et)
                {
                    case EntityType.MapEntity:
                        // Unhooking with a new delegate works because delegates compare equal by
                        // target and method. The handler detached depends on et, and both antenna
                        // and switch trees pass NetNodeEntity.
                        tvi.Selected -= new RoutedEventHandler(tviMapEntity_Selected);
                        break;
                    case EntityType.CamEntity:
                        tvi.Selected -= new RoutedEventHandler(tviCameraEntity_Selected);
                        break;
                    case EntityType.NetNodeEntity:
                        tvi.Selected -= new RoutedEventHandler(tviNetNodeEntity_Selected);
                        break;
                }
                // The handler is detached before the item leaves the tree, so the removed item
                // keeps no link to this window's handler.
                tv.Items.RemoveAt(ite);
            }
        }

        #region MainWindow loading functions

        /// <summary>
        /// Reloaded from the saved map file
        /// </summary>
        /// <param name="savedEmapFile">the saved map file</param>
        /// <returns></returns>
        private bool reloadFromSavedMapFile(string savedEmapFile)
        {
            // Stays false when the file names no current map. The cameras and entities have still
            // been reloaded and released at that point, but the trees and canvas are left
            // untouched.
            bool bl = false;

            allCamsInMaps = loadSavedInfoFromSavedEmapFile(savedEmapFile);
            // The reload made new camera and node objects, so the old ones are let go.
            releaseCurrentEntities();

            // The UID string decides whether any of the UI below is rebuilt and which map ends up
            // selected.
            currentMapUidStr = getCurrentMapUidStr(savedEmapFile);

            if (!string.IsNullOrEmpty(currentMapUidStr))
            {
                MapEntity emSelected = null;
                resetInfoTree(MapInfoTree, EntityType.MapEntity);
                // Each tree is emptied and given a single placeholder header item before the real
                // entries are added.
                TreeViewItem tviMap = new TreeViewItem() { Header = NO_MAP_IN_TREE };
                MapInfoTree.Items.Add(tviMap);

                resetInfoTree(CamInfoTree, EntityType.CamEntity);
                TreeViewItem tviCam = new TreeViewItem() { Header = NO_CAM_IN_TREE };
                CamInfoTree.Items.Add(tviCam);

                resetInfoTree(AntennaInfoTree, EntityType.NetNodeEntity);
                TreeViewItem tviAntenna = new TreeViewItem() { Header = NO_ANTENNA_IN_TREE };
                AntennaInfoTree.Items.Add(tviAntenna);

                resetInfoTree(SwitchInfoTree, EntityType.NetNodeEntity);
                TreeViewItem tviSwitch = new TreeViewItem() { Header = NO_SWITCH_IN_TREE };
                SwitchInfoTree.Items.Add(tviSwitch);

                // currentMap points at each map in turn while that map and its cameras are added.
                // It is set to the matching map only after the loop.
                foreach (MapEntity em in currentListOfMaps)
                {
                    addMapInMapInfoPane(em);

                    currentMap = em;

                    if (string.Compare(em.MapUid.ToString(), currentMapUidStr) == 0)
                    {
                        emSelected = em;
                    }

                    foreach (CameraEntity cam in em.ListOfCamera)
                    {
                        addCameraInCamInfoPane(cam);
                    }
                }

                // If no map's UID equals currentMapUidStr, emSelected is null and the next line
                // throws a NullReferenceException, which this method does not catch.
                currentMap = emSelected;
                currentMapName = currentMap.MapName;

                foreach (NetNodeEntity nn in listOfNetNodes)
                {
                    addNetNodeInNetNodeInfoPane(nn, false, true);
                }

                CamInfoPane.IsExpanded = true;
                SwitchInfoPane.IsExpanded = true;
                AntennaInfoPane.IsExpanded = true;

                // hide the "Camera is moved" message
                spCamInMapMsg.Visibility = Visibility.Hidden;
                txtblkCamNotInMapReminder.Visibility = Visibility.Hidden;

                // enable the map buttons except Save
                btnEdit.IsEnabled = true;
                btnSaveMap.IsEnabled = false;
                btnDeleteMap.IsEnabled = true;
                btnPrintMap.IsEnabled = true;
                btnAddNewMap.IsEnabled = true;

                // disable camera content edit ability until map is selected
                isCameraEditable = false;
                isMapBeingEdited = false;

                // disable camera content editiability
                currentSelectedCamChannel = 0;
                gbCamDetail.Visibility = Visibility.Hidden;

                // The handler is detached while the text is set, so loading the name neither turns
                // it green nor sets mapNameChanged.
                tbMapName.TextChanged -= new TextChangedEventHandler(tbMapName_TextChanged);
                tbMapName.Text = currentMap.MapName;
                tbMapName.TextChanged += new TextChangedEventHandler(tbMapName_TextChanged);
                tbMapName.IsEnabled = false;

                // Reset layout area
                cvLayoutPane.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));

                int cv_ChildrenCount = cvLayoutPane.Children.Count;
                if (cv_ChildrenCount > 0)
                {
                    // Children are removed from the end for the same index reason as in
                    // resetInfoTree; the count is taken once beforehand.
                    for (int i = cv_ChildrenCount - 1; i > -1; i--)
                    {
                        cvLayoutPane.Children.RemoveAt(i);
                    }
                }

                // The canvas is redrawn only after currentMap has been set to the selected map.
                displayCurrentMap(cvLayoutPane, false);

                bl = true;

                btnCenterMap.Visibility = Visibility.Visible;
                // mapOffCenter is read after displayCurrentMap has run, so the centre button
                // reflects the state as it stands after the redraw.
                btnCenterMap.IsEnabled = mapOffCenter;
            }
            return bl;
        }

        #endregion

        /// <summary>
        /// Mark any change in map name
        /// </summary>
        /// <param name="sender">tbMapName</param>
        /// <param name="e">TextChangedEvent</param>
        private void tbMapName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Green marks a user edit; while isViewJustLoaded is true the colour is left as it is.
            if (!isViewJustLoaded)
            {
                tbMapName.Foreground = Brushes.Green;
            }
            // Set on every text change, including ones made from code while the handler is
            // attached.
            mapNameChanged = true;
        }

        #region Method Update Map Name in Map Tree

        /// <summary>
        /// Update the map name in map tree by finding and replacing visual element
        /// </summary>
        /// <param name="mapName">the new map name</param>
        private void updateMapNameInMapTree(string mapName)
        {
            currentMapTvi.ToolTip = mapName;

            // Searches the visual tree of the selected item. Every TextBlock found must carry a
            // Guid Tag, because unboxing a null or non-Guid Tag throws.
            foreach (TextBlock tb in Utilities.FindVisualChildren<TextBlock>(currentMapTvi))
            {
                // Only text blocks tagged with the current map's UID are renamed, so other text
                // inside the item keeps its content.
                if ((Guid)tb.Tag == currentMap.MapUid)
                {
                    tb.Text = mapName;
                }
            }
        }

        #endregion

        #region Map View Mode Button functions

        /// <summary>
        /// View map in satellite mode and disable the appropriate view
        /// </summary>
        /// <param name="sender">btnSatelliteView button</param>
        /// <param name="e">RoutedEvent</param>
        private void btnSatelliteView_Click(object sender, RoutedEventArgs e)
        {

            // The application name is handed to Utilities.EnableIEMode before the dialog, and
            // through it the browser control, is shown.
            string applicationName = Utilities.GetApplicationName();
            Utilities.EnableIEMode(applicationName);

            // The dialog receives backupSavedXmlFile as well as this window, and is modal with
            // this window as owner.
            SatelliteViewDialogBox svdb = new SatelliteViewDialogBox(this, backupSavedXmlFile);
            svdb.Owner = this;
            svdb.ShowDialog();
            // A null or false dialog result leaves the view, the fields and the buttons unchanged.
            if (svdb.DialogResult.GetValueOrDefault())
            {

                // The UI switches to the web browser pane, hides the canvas and image panes, and
                // turns off the zoom title and slider.
                currentMapType = MapType.SatelliteView;

                // hide the map view options
                spViewGroup.Visibility = Visibility.Hidden;
                btnCaptureView.IsEnabled = true;
                btnDeleteView.IsEnabled = true;
                btnDeleteView.Visibility = Visibility.Visible;
                btnModifyView.IsEnabled = true;

                imageImport.Visibility = Visibility.Hidden;
                svWebBrowser.Visibility = Visibility.Visible;
                cvLayoutPane.Visibility = Visibility.Hidden;
                gdEmptyView.Visibility = Visibility.Collapsed;
                bdPanZoomPane.Visibility = Visibility.Visible;
                gbMapConfiguration.Visibility = Visibility.Visible;
                gbMapDetail.Visibility = Visibility.Visible;
                gdMapLocation.Visibility = Visibility.Visible;
                txtblkZoomTitle.Visibility = Visibility.Hidden;
                gdZoomSlider.Visibility = Visibility.Hidden;


                // The address parts are copied to fields before use, so they remain available
                // after the dialog is closed.
                svstreet = svdb.Street;
                svcity = svdb.City;
                svstate = svdb.State;
                svzip = svdb.Zip;
                svstateindex = svdb.StateIndex;

                StringBuilder url = new StringBuilder();

                url.Append(GOOGLEMAPQUERY);
                // Each address part that is filled in is followed by ",+" except the zip code. For
                // example, street "1 Main St", city "Springfield" and no state or zip give "1 Main
                // St,+Springfield,+" between the query and its parameters. Each part is URL
                // escaped, so a '#', '&' or space in it does not cut the query.
                if (!string.IsNullOrEmpty(svstreet))
                {
                    url.Append(Uri.EscapeDataString(svstreet) + ",+");
                }

                if (!string.IsNullOrEmpty(svcity))
                {
                    url.Append(Uri.EscapeDataString(svcity) + ",+");
                }

                if (!string.IsNullOrEmpty(svstate))
                {
                    url.Append(Uri.EscapeDataString(svstate) + ",+");
                }

                if (!string.IsNullOrEmpty(svzip))
                {
                    url.Append(Uri.EscapeDataString(svzip));
                }

                // The parameter suffix is appended even when every address part was empty, leaving
                // just the query followed by its parameters.
                url.Append(GOOGLEMAPQUERY_PARAMS);

                // navigate to google map service
                svWebBrowser.Navigate(url.ToString());

                // Update Map Type
                txtblkMapTypeContent.Text = btnSatelliteView.Content.ToString();
                txtblkMapMoreDetailTitle.Text = "The map view is located at ";
                txtblkMapMoreDetailContent.Visibility = Visibility.Hidden;
                gdLocation.Visibility = Visibility.Visible;

                // Update address
                txtblkStreet.Text = svstreet;
                txtblkCity.Text = svcity;
                txtblkState.Text = svstate;
                txtblkZip.Text = svzip;


                // This assignment fires tbMapName_TextChanged, which sets mapNameChanged to true;
                // the next line sets the Salmon colour, replacing any green set there.
                tbMapName.Text = "New Satellite View";
                tbMapName.Foreground = new SolidColorBrush(Colors.Salmon);

                isViewJustLoaded = false;
                // All three view buttons are disabled, so no other view type can be chosen while
                // this view is in place.
                btnSatelliteView.IsEnabled = false;
                btnFloorPlan.IsEnabled = false;
                btnHandDrawing.IsEnabled = false;
            }
        }

        #endregion

        #endregion

    }
}
