/*
 * Handles the map tree's context-menu actions: reordering maps, hiding or showing the coverage
 * sectors of a map's cameras, and replicating a map. It also holds helpers that fill, sort and
 * deselect the camera, switch and antenna trees. Each action first changes the working XML file
 * (tempEmapFile). When the map has been saved, the same change goes to the saved file: the
 * original file for an internal session, or the per-video-server file otherwise. The trees, the
 * canvas cvLayoutPane and the shared state (currentMap, currentListOfMaps, listOfNetNodes) are
 * then rebuilt from the file or from the lists in memory. Any XML failure goes to
 * Utilities.RestartEmapForXmlFileExceptions together with backupSavedXmlFile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using System.Printing;
using System.Windows.Xps;
using System.Xml.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace EMapCamCoverage
{
    public partial class MainWindow : System.Windows.Window
    {
        #region Private Event Handlers

        
        /// <summary>
        /// Get current map entity index.
        /// </summary>
        /// <param name="xmlfile"></param>
        /// <param name="mapUidStr"></param>
        /// <param name="selectedMapElement"></param>
        /// <returns></returns>
        private int getIndexInMapTree(string xmlfile, string mapUidStr, out XElement selectedMapElement)
        {
            string msg = "Getting map index in map tree...";
            // When no Map element has the UID, index stays 0 and selectedMapElement stays null, so
            // the caller cannot tell a missing map from the first map.
            int index = 0;
            selectedMapElement = null;
            try
            {
                XElement doc = XElement.Load(xmlfile);
                // Descendants finds Map elements at any depth, so the index is a position in
                // document order across the whole file.
                List<XElement> element = doc.Descendants("Map").ToList<XElement>();

                foreach (XElement e in element)
                {
                    // The UID match ignores case. A Map element without a UID attribute throws
                    // here, and the catch below handles it.
                    if (string.Compare(e.Attribute("UID").Value, mapUidStr, true) == 0)
                    {
                        // The first match wins because of the break, so a duplicate UID further
                        // down is never found.
                        index = element.IndexOf(e);
                        selectedMapElement = e;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                msg = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, msg) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, msg, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }
            return index;
        }

        /// <summary>
        /// Move the current selected map entity's tree view item in xml file according to its UID.
        /// </summary>
        /// <param name="xmlfile"></param>
        /// <param name="mapUidStr"></param>
        /// <param name="step"></param>
        private void moveMapInTree(string xmlfile, string mapUidStr, int step)
        {
            string msg = "Moving map in info tree...";
            try
            {
                // The file is read twice: once here into doc, and once inside getIndexInMapTree
                // for the element being moved.
                XElement doc = XElement.Load(xmlfile);
                List<XElement> element = doc.Descendants("Map").ToList<XElement>();
                int count = element.Count;
                XElement insertedElement = null;
                // insertedElement comes from getIndexInMapTree's own load of the file, not from
                // this element list. The list entry at index is dropped, and this equal copy is
                // put in its new place.
                int index = getIndexInMapTree(xmlfile, mapUidStr, out insertedElement);
                // These edge returns happen before anything is written, and they also skip the
                // tree rebuild at the end, so the file and the tree stay as they were.
                if (step < 0 && index == 0)
                {
                    return;
                }
                if (step > 0 && index == count - 1)
                {
                    return;
                }
                // Any step below -1 moves the map to the top. Example: with [A,B,C,D], moving C
                // with -2 removes it to give [A,B,D], then inserts it at 0 to give [C,A,B,D].
                if (step < -1)
                {
                    element.RemoveAt(index);
                    element.Insert(0, insertedElement);
                }
                else if (step == -1)
                {
                    element.RemoveAt(index);
                    // Example: moving C (index 2) up by one removes it to give [A,B,D], then
                    // inserts it at 1 to give [A,C,B,D].
                    element.Insert(index - 1, insertedElement);
                }
                else if (step == 1)
                {
                    element.RemoveAt(index);
                    element.Insert(index + 1, insertedElement);
                }
                else if (step > 1)
                {
                    element.RemoveAt(index);
                    // After RemoveAt the list holds count-1 items, so inserting at count-1 appends
                    // at the end. Example: moving B (index 1) to the bottom gives [A,C,D], then
                    // [A,C,D,B].
                    element.Insert(count - 1, insertedElement);
                }
                // Every Map element is detached and then re-added in the new order under the
                // root's first Maps child. insertedElement still has a parent in the other loaded
                // tree, so LINQ to XML adds a clone of it.
                doc.Descendants("Map").Remove();
                foreach (XElement ele in element)
                {
                    doc.Element("Maps").Add(ele);
                }
                doc.Save(xmlfile);
                //Remove all maps in tree.
                for (int i = count - 1; i >= 0; i--)
                {
                    // Items are removed from the last index down, so the indices still to be
                    // removed do not shift. count is the number of Map elements in the file, which
                    // is taken to match the number of items in the tree.
                    MapInfoTree.Items.RemoveAt(i);
                }
            }
            catch (Exception ex)
            {
                msg = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, msg) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, msg, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }
            // This rebuild runs after the try block, including after a caught exception. It
            // refills the map tree from the file as it now stands on disk.
            List<MapEntity> listOfMaps = restoreListOfMapsFromXmlFile(xmlfile);
            foreach (MapEntity me in listOfMaps)
            {
                addMapInMapInfoPane(me);
            }
            // With no current map (a new map being added) there is nothing to highlight.
            if (currentMap != null)
            {
                highlightCurrentMapInTree();
            }
        }

        /// <summary>
        /// Join with moveMapInTree and updateMapPositionInXmlFile().
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void miMoveMapUp_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag holds the map's UID string. The working file and the tree are
            // reordered first, then the saved file with the same step.
            MenuItem miMoveMapUp = (MenuItem)sender;
            string mapUidStr = miMoveMapUp.Tag.ToString();
            moveMapInTree(tempEmapFile, mapUidStr, -1);
            saveMapMovingToXml(mapUidStr, -1);
        }

        private void miMoveMapDown_Click(object sender, RoutedEventArgs e)
        {
            MenuItem miMoveMapDown = (MenuItem)sender;
            string mapUidStr = miMoveMapDown.Tag.ToString();
            moveMapInTree(tempEmapFile, mapUidStr, 1);
            saveMapMovingToXml(mapUidStr, 1);
        }

        /// <summary>
        /// -2 stands for any step below -1, which moves the map to the top of the list.
        /// </summary>
        private void miMoveMapTop_Click(object sender, RoutedEventArgs e)
        {
            MenuItem miMoveMapTop = (MenuItem)sender;
            string mapUidStr = miMoveMapTop.Tag.ToString();
            moveMapInTree(tempEmapFile, mapUidStr, -2);
            saveMapMovingToXml(mapUidStr, -2);
        }

        /// <summary>
        /// 2 stands for any step above 1, which moves the map to the bottom of the list.
        /// </summary>
        private void miMoveMapBottom_Click(object sender, RoutedEventArgs e)
        {
            MenuItem miMoveMapBottom = (MenuItem)sender;
            string mapUidStr = miMoveMapBottom.Tag.ToString();
            moveMapInTree(tempEmapFile, mapUidStr, 2);
            saveMapMovingToXml(mapUidStr, 2);
        }

        /// <summary>
        /// Need to be joined with miMoveMapUp_Click and miMoveMapDown_Click.
        /// </summary>
        /// <param name="mapUidStr"></param>
        /// <param name="step"></param>
        private void saveMapMovingToXml(string mapUidStr, int step)
        {
            // While the map is unsaved, only the working file is reordered.
            if (isMapSaved)
            {
                if (emapInternal)
                {
                    savedEmapFile = originalMapDirectory + originalMapFileName;
                }
                else
                {
                    // The format string takes the video server's UID, which gives one saved file
                    // per server.
                    savedEmapFile = string.Format(savedFilePath + Utilities.SAVED_FILE_FOR_EMAP, currentVideoServer.VServerUid.ToString());
                }
                // The saved file is searched for its own index of the UID, so the move is made
                // relative to that file's order, not the working file's.
                updateMapPositionInXmlFile(savedEmapFile, mapUidStr, step);
            }
        }

        /// <summary>
        /// UPdate saved XML. Jon with saveMapMovingToXml.
        /// </summary>
        /// <param name="xmlfile"></param>
        /// <param name="mapUidStr"></param>
        /// <param name="step"></param>
        private void updateMapPositionInXmlFile(string xmlfile, string mapUidStr, int step)
        {
            string msg = "Updating map position in XML...";
            try
            {
                XElement doc = XElement.Load(xmlfile);
                List<XElement> element = doc.Descendants("Map").ToList<XElement>();
                int count = element.Count;
                XElement insertedElement = null;
                // The steps are the same as in moveMapInTree, but only the file is written; no
                // tree is rebuilt.
                int index = getIndexInMapTree(xmlfile, mapUidStr, out insertedElement);
                // At either end of the list the method returns without saving the file.
                if (step < 0 && index == 0)
                {
                    return;
                }
                if (step > 0 && index == count - 1)
                {
                    return;
                }
                if (step < -1)
                {
                    element.RemoveAt(index);
                    element.Insert(0, insertedElement);
                }
                else if (step == -1)
                {
                    element.RemoveAt(index);
                    element.Insert(index - 1, insertedElement);
                }
                else if (step == 1)
                {
                    element.RemoveAt(index);
                    element.Insert(index + 1, insertedElement);
                }
                else if (step > 1)
                {
                    element.RemoveAt(index);
                    element.Insert(count - 1, insertedElement);
                }
                doc.Descendants("Map").Remove();
                foreach (XElement ele in element)
                {
                    doc.Element("Maps").Add(ele);
                }
                doc.Save(xmlfile);
            }
            catch (Exception ex)
            {
                msg = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, msg) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, msg, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }
        }

        /// <summary>
        /// Perform the operation of hiding coverages of entities in the map.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hideCoverageInMap_Checked(object sender, RoutedEventArgs e)
        {
            MenuItem miHideCoverageInMap = (MenuItem)sender;
            string mapUidStr;
            // A camera or node being added or edited is saved or cancelled first, as an unsaved
            // map is, since the redraw below would replace its drawing.
            bool isIconBeingChanged = remindToSaveCamOrNetNode();
            // The action runs only on a saved map with no camera or node edit in progress.
            // Otherwise the else branch undoes the check mark.
            if (isMapSaved && !isIconBeingChanged)
            {
                mapUidStr = miHideCoverageInMap.Tag.ToString();
                // If the map has no cameras in the working file, there is nothing to hide, and the
                // warning branch runs instead.
                int camCountInSelectedMapXmlFile = XmlFileHandler.getCamCountFromXmlFile(tempEmapFile, mapUidStr, this, backupSavedXmlFile);
                if (camCountInSelectedMapXmlFile > 0)
                {
                    // The map's hidden list records one CircleSector entry that stands for all
                    // camera sectors of that map, and this entry is what gets written to the XML.
                    HiddenEntity hiddenEntity = HiddenEntity.CircleSector;
                    string tempFile = string.Empty;
                    foreach (MapEntity me in currentListOfMaps)
                    {
                        if (string.Compare(me.MapUid.ToString(), mapUidStr) == 0)
                        {
                            List<CameraEntity> listOfCamEntity = me.ListOfCamera;
                            foreach (CameraEntity ce in listOfCamEntity)
                            {
                                // currentCircleSector and currentCameraEntity are also flagged, so
                                // that the selected sector and the selected camera agree with the
                                // map's cameras when the map is drawn again.
                                if (currentCircleSector == ce.CircleSector)
                                {
                                    currentCircleSector.IsHidden = true;
                                }
                                ce.CircleSector.IsHidden = true;
                                if (currentCameraEntity == ce)
                                {
                                    currentCameraEntity.CircleSector.IsHidden = true;
                                }
                            }
                            me.ListOfHiddenEntity.Add(hiddenEntity);
                        }
                        //Add update to XML file.
                        updateHiddenEntityInXML(tempEmapFile, mapUidStr);
                        if (emapInternal)
                        {
                            tempFile = originalMapDirectory + originalMapFileName;
                        }
                        else
                        {
                            tempFile = string.Format(savedFilePath + Utilities.SAVED_FILE_FOR_EMAP, currentVideoServer.VServerUid.ToString());
                        }
                        // The hidden list is written to the saved file as well. That file is
                        // chosen the same way as in saveMapMovingToXml.
                        updateHiddenEntityInXML(tempFile, mapUidStr);

                        if (currentMap != null)
                        {
                            // The canvas is cleared and redrawn only when the changed map is the
                            // one shown. Any other map picks up the flag the next time it is
                            // displayed.
                            if (string.Compare(currentMap.MapUid.ToString(), mapUidStr) == 0)
                            { //Only redisplay currnetMap when the currentMap need hidden
                                //Redisplay the current map
                                int countOfChildren = cvLayoutPane.Children.Count;
                                if (countOfChildren > 0)
                                {
                                    for (int i = countOfChildren - 1; i >= 0; i--)
                                    {
                                        // Children are removed from the last index down, so the
                                        // indices still to be removed stay valid.
                                        cvLayoutPane.Children.RemoveAt(i);
                                    }
                                }
                                displayCurrentMap(cvLayoutPane, false);
                            }
                        }
                    }
                    // As on Save Map, the recorder's export follows the written file. It draws the
                    // shown map again, so during a new map the next Save Map exports.
                    if (currentMap != null)
                        exportXmlForDVR(tempFile, false);
                }
                else
                {
                    // The message names the map that was right-clicked.
                    string msg = string.Format(NO_CAMS_IN_MAP, currentListOfMaps.Find(me => string.Compare(me.MapUid.ToString(), mapUidStr) == 0).MapName);
                    MessageBoxResult result = MessageBox.Show(msg, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    // The click is rejected, so the map item is deselected and the menu item is
                    // unchecked.
                    currentMapTvi.IsSelected = false;
                    // The Unchecked handler is detached while IsChecked is reset to false, so that
                    // hideCoverage_Unchecked does not run and show everything. It is reattached
                    // afterwards.
                    miHideCoverageInMap.Unchecked -= new RoutedEventHandler(hideCoverage_Unchecked);
                    miHideCoverageInMap.IsChecked = false;
                    miHideCoverageInMap.Unchecked += new RoutedEventHandler(hideCoverage_Unchecked);
                }
            }
            else
            {
                if (!isIconBeingChanged)
                {
                    string msg = string.Format(SAVE_MAP_REMINDER, tbMapName.Text);
                    MessageBoxResult result = MessageBox.Show(msg, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                currentMapTvi.IsSelected = false;
                miHideCoverageInMap.Unchecked -= new RoutedEventHandler(hideCoverage_Unchecked);
                miHideCoverageInMap.IsChecked = false;
                miHideCoverageInMap.Unchecked += new RoutedEventHandler(hideCoverage_Unchecked);
            }
        }

        /// <summary>
        /// Perform the operation of unhiding the coverages of all entities in the map.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hideCoverage_Unchecked(object sender, RoutedEventArgs e)
        {
            MenuItem miUnhideCoverageInMap = (MenuItem)sender;
            // As on hiding, camera or node work is saved or cancelled first.
            bool isIconBeingChanged = remindToSaveCamOrNetNode();
            // This mirrors hideCoverageInMap_Checked, with IsHidden set to false on every camera
            // sector of the map.
            if (isMapSaved && !isIconBeingChanged)
            {
                HiddenEntity hiddenEntity = HiddenEntity.CircleSector;
                string mapUidStr = miUnhideCoverageInMap.Tag.ToString();
                string tempFile = string.Empty;
                foreach (MapEntity me in currentListOfMaps)
                {
                    if (string.Compare(me.MapUid.ToString(), mapUidStr) == 0)
                    {
                        List<CameraEntity> listOfCamEntity = me.ListOfCamera;
                        foreach (CameraEntity ce in listOfCamEntity)
                        {
                            if (currentCircleSector == ce.CircleSector)
                            {
                                currentCircleSector.IsHidden = false;
                            }
                            ce.CircleSector.IsHidden = false;
                            if (currentCameraEntity == ce)
                            {
                                currentCameraEntity.CircleSector.IsHidden = false;
                            }
                        }
                        // List.Remove drops only the first CircleSector entry in the map's hidden
                        // list.
                        me.ListOfHiddenEntity.Remove(hiddenEntity);
                    }
                    //Add update to XML file.
                    updateHiddenEntityInXML(tempEmapFile, mapUidStr);
                    if (emapInternal)
                    {
                        tempFile = originalMapDirectory + originalMapFileName;
                    }
                    else
                    {
                        tempFile = string.Format(savedFilePath + Utilities.SAVED_FILE_FOR_EMAP, currentVideoServer.VServerUid.ToString());
                    }
                    // The saved file gets the same hidden list as the working file.
                    updateHiddenEntityInXML(tempFile, mapUidStr);

                    if (currentMap != null)
                    {
                        if (string.Compare(currentMap.MapUid.ToString(), mapUidStr) == 0)
                        { //Only redisplay currnetMap when the currentMap need unhidden
                            //Redisplay the current map
                            int countOfChildren = cvLayoutPane.Children.Count;
                            if (countOfChildren > 0)
                            {
                                for (int i = countOfChildren - 1; i >= 0; i--)
                                {
                                    cvLayoutPane.Children.RemoveAt(i);
                                }
                            }
                            displayCurrentMap(cvLayoutPane, false);
                        }
                    }
                }
                // The DVR export reads tempFile, which holds the saved-file path chosen in the
                // loop.
                if (currentMap != null)
                    exportXmlForDVR(tempFile, false);
            }
            else
            {
                if (!isIconBeingChanged)
                {
                    string msg = string.Format(SAVE_MAP_REMINDER, tbMapName.Text);
                    MessageBoxResult result = MessageBox.Show(msg, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                currentMapTvi.IsSelected = false;
                // The Checked handler is detached while the check mark is restored, so that hiding
                // does not run again.
                miUnhideCoverageInMap.Checked -= new RoutedEventHandler(hideCoverageInMap_Checked);
                miUnhideCoverageInMap.IsChecked = true;
                miUnhideCoverageInMap.Checked += new RoutedEventHandler(hideCoverageInMap_Checked);
            }
        }

        /// <summary>
        /// Refresh the state of hidden entity information in the xml file.
        /// </summary>
        /// <param name="xmlfile"></param>
        /// <param name="mapUidStr"></param>
        private void updateHiddenEntityInXML(string xmlfile, string mapUidStr)
        {
            MapEntity me = null;
            // The UID is matched here with case, against the maps in memory, and the last match is
            // kept. The XML lookup below ignores case.
            foreach (MapEntity m in currentListOfMaps)
            {
                if (string.Compare(m.MapUid.ToString(), mapUidStr) == 0)
                {
                    me = m;
                }
            }
            List<HiddenEntity> listOfHiddenEntity = me.ListOfHiddenEntity;
            string msg = "Updating hidden entity in XML...";
            try
            {
                XElement doc = XElement.Load(xmlfile);
                // SingleOrDefault throws if two Map elements share the UID, and the catch handles
                // that.
                XElement ele = doc.Descendants("Map").Where(xel => string.Compare(xel.Attribute("UID").Value, mapUidStr, true) == 0).SingleOrDefault<XElement>();
                // The old HiddenEntity elements are removed before the list is written, so the
                // file mirrors the list and entries do not pile up.
                ele.Descendants("HiddenEntity").Remove();
                foreach (HiddenEntity hiddenEntity in listOfHiddenEntity)
                {
                    // Each entry is stored as the enum name, for example
                    // <HiddenEntity>CircleSector</HiddenEntity>.
                    XElement hiddenElement = new XElement("HiddenEntity", hiddenEntity.ToString());
                    ele.Add(hiddenElement);
                }
                doc.Save(xmlfile);
            }
            catch (Exception ex)
            {
                msg = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, msg) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, msg, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }
        }

        /// <summary>
        /// Replicate the selected map and update the XML files.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tviReplicateMap_Click(object sender, RoutedEventArgs e)
        {
            // A camera or node edit that is still in progress stops replication.
            if (remindToSaveCamOrNetNode())
                return;
            if (isMapSaved)
            {
                MenuItem tviReplicateMap = (MenuItem)sender;
                ReplicateMapDialogBox dialog = new ReplicateMapDialogBox(tviReplicateMap.Tag.ToString(), this, backupSavedXmlFile);
                dialog.Owner = this;
                // When replication is unavailable, the dialog is never shown. Its DialogResult
                // then stays null, and the block below is skipped.
                if (!dialog.ReplicationUnavailable)
                {
                    dialog.ShowDialog();
                }

                if (dialog.DialogResult.GetValueOrDefault() && dialog.DialogResult.HasValue)
                {
                    // The dialog has written the copy into the working file, so the cameras, nodes
                    // and maps are all reloaded from that file.
                    allCamsInMaps = loadInfoFromXml(tempEmapFile);
                    // The reload made new camera and node objects, so the old ones are let go.
                    releaseCurrentEntities();
                    // When some cameras are not placed in any map yet, another map can be added.
                    if (!allCamsInMaps)
                    {
                        if (isMapSaved)
                        {
                            btnAddNewMap.IsEnabled = true;
                        }
                    }

                    // currentMap is set again from the file's current-map record, because the
                    // reload replaced every MapEntity object.
                    XElement currentMapElement = XmlFileHandler.GetCurrentMapFromXmlFile(tempEmapFile, this, backupSavedXmlFile);
                    
                    foreach (MapEntity me in currentListOfMaps)
                    {
                        if (string.Compare(me.MapUid.ToString(), currentMapElement.Attribute("UID").Value, true) == 0)
                        {
                            currentMap = me;
                        }
                    }

                    int childCount = cvLayoutPane.Children.Count;
                    if (childCount > 0)
                    {
                        for (int i = childCount - 1; i >= 0; i--)
                        {
                            cvLayoutPane.Children.RemoveAt(i);
                        }
                    }
                    displayCurrentMap(cvLayoutPane, false);

                    // The dialog has written the copy to the working file and the in-memory lists
                    // have just been reloaded from it, so currentMap (re-found from the file's
                    // current-map record) is added to the map tree and its cameras to the camera
                    // tree.
                    addMapInMapInfoPane(currentMap);

                    foreach (CameraEntity ce in currentMap.ListOfCamera)
                    {
                        addCameraInCamInfoPane(ce);
                    }

                    FileInfo temp = new FileInfo(tempEmapFile);

                    if (emapInternal)
                    {
                        // A new map of an internal session has no loaded file: it is saved where
                        // saveMapChanges saves it.
                        savedEmapFile = isMapLoaded ? currentSavedEmapXml : savedFilePath + originalMapFileName;
                    }
                    else
                    {
                        // For an external session, the saved file is the per-video-server file.
                        savedEmapFile = string.Format(savedFilePath + Utilities.SAVED_FILE_FOR_EMAP, currentVideoServer.VServerUid.ToString());
                    }

                    string msg = "Copying temp file to saved file.";
                    try
                    {
                        // The whole working file overwrites the saved file, which carries the
                        // replicated map over.
                        temp.CopyTo(savedEmapFile, true);
                    }
                    catch (Exception ex)
                    {
                        msg = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, msg) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                        Utilities.RestartEmapForXmlFileExceptions(this, msg, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
                    }
                    // The original file is updated only when an internal session loaded an
                    // existing file.
                    if (emapInternal && isMapLoaded)
                    {
                        updateOriginalEmapFile();
                    }
                    // The DVR export reads the file that was just copied.
                    exportXmlForDVR(savedEmapFile, false);
                }
            }
            else
            {
                string msg = string.Format(SAVE_MAP_REMINDER, tbMapName.Text);
                MessageBoxResult result = MessageBox.Show(msg, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Counts the Camera elements under Cameras and compares that with the number of cameras
        /// placed in maps. Equal counts give true: for example 5 and 5 give true, while 5 cameras
        /// with 4 placed give false. A read error also gives false.
        /// </summary>
        private bool checkAllCamsInMaps(string xmlfile)
        {
            bool allCamsInMaps = false;
            string msg = "Checking if all cameras are in maps...";
            try
            {
                XElement doc = XElement.Load(xmlfile);
                Dictionary<int, string> addedCameraInXml = XmlFileHandler.GetAddedCamsInfoInXmlFile(xmlfile, this, backupSavedXmlFile);
                IEnumerable<XElement> listOfCamera = from cam in doc.Element("Cameras").Descendants("Camera")
                                                     select cam;
                if (addedCameraInXml.Count == listOfCamera.Count())
                    allCamsInMaps = true;
            }
            catch (Exception ex)
            {
                msg = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, msg) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, msg, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }
            return allCamsInMaps;
        }

        /// <summary>
        /// Replaces the camera info, node and map lists from the file as side effects. The return
        /// value is the same as in checkAllCamsInMaps.
        /// </summary>
        private bool loadInfoFromXml(string xmlfile)
        {
            bool allCamsInMaps = false;
            string msg = "Loading info from XML for replication...";
            try
            {
                XElement doc = XElement.Load(xmlfile);
                listOfCamBasicInfo = restoreListOfCameraBasicInfo(xmlfile);
                // The maps take their nodes from listOfNetNodes, so it is read from the file first.
                listOfNetNodes = restoreListOfNetNodesFromXmlFile(xmlfile);
                currentListOfMaps = restoreListOfMapsFromXmlFile(xmlfile);
                // This is the same count comparison as in checkAllCamsInMaps, done on the file
                // that was just loaded.
                Dictionary<int, string> addedCameraInXml = XmlFileHandler.GetAddedCamsInfoInXmlFile(xmlfile, this, backupSavedXmlFile);
                IEnumerable<XElement> listOfCamera = from cam in doc.Element("Cameras").Descendants("Camera")
                                                     select cam;
                if (addedCameraInXml.Count == listOfCamera.Count())
                    allCamsInMaps = true;
            }
            catch (Exception ex)
            {
                msg = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, msg) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, msg, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }
            return allCamsInMaps;
        }

        /// <summary>
        /// Adds a camera to the camera tree. The item's Tag is the channel number, which the
        /// sorting and deselection code reads as an integer.
        /// </summary>
        private void addCameraInCamInfoPane(CameraEntity ce)
        {
            int camChannel = ce.CameraBasicInfo.Channel;
            string mapName = currentMap.MapName;
            TreeViewItem tviNoCam = null;
            foreach (TreeViewItem tvi in CamInfoTree.Items)
            {
                // The placeholder item is found by its header text. It has no channel Tag, so it
                // must go before the list is sorted.
                if (string.Compare(tvi.Header.ToString(), NO_CAM_IN_TREE) == 0)
                {
                    tviNoCam = tvi;
                }
            }
            //Remove the tree view item saying "No cam".
            if (tviNoCam != null)
            {
                CamInfoTree.Items.Remove(tviNoCam);
            }

            string camName = ce.CameraBasicInfo.Name;
            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;
            System.Windows.Controls.Image image = new System.Windows.Controls.Image();
            image.Source = camIconInCamTree;
            image.Width = 22;
            image.Height = 22;
            sp.Children.Add(image);
            // The header reads, for example, "3 - Lobby" for channel 3.
            TextBlock tb = new TextBlock() { Text = camChannel + " - " + camName };
            tb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            sp.Children.Add(tb);

            // currentCamTvi keeps the new item so that other code can reach the camera that was
            // just added.
            currentCamTvi = new TreeViewItem() { Header = sp, Tag = camChannel };
            currentCamTvi.Selected += new System.Windows.RoutedEventHandler(tviCameraEntity_Selected);
            CamInfoTree.Items.Add(currentCamTvi);
            // The tree is re-sorted after each addition.
            sortAddedEntityInfoTree(CamInfoTree, false);
            // The camera pane is opened and the switch and antenna panes are collapsed, so that
            // the new item can be seen.
            CamInfoPane.IsExpanded = true;
            SwitchInfoPane.IsExpanded = false;
            AntennaInfoPane.IsExpanded = false;
        }

        /// <summary>
        /// Sorts the camera tree by Tag, read as a channel number, in ascending order with a bubble
        /// sort. Example [3,1,2]: the first pass gives [1,3,2] and then [1,2,3], and the second
        /// pass finds nothing to swap. Every Tag must convert to an integer.
        /// </summary>
        private void sortCamInfoTree()
        {
            ItemCollection ic = CamInfoTree.Items;
            int count = ic.Count;
            for (int i = count - 1; i > 0; i--)
            {
                for (int j = 0; j < i; j++)
                {
                    TreeViewItem tvi1 = (TreeViewItem)ic.GetItemAt(j);
                    TreeViewItem tvi2 = (TreeViewItem)ic.GetItemAt(j + 1);
                    if (Convert.ToInt32(tvi1.Tag) > Convert.ToInt32(tvi2.Tag))
                    {
                        ic.RemoveAt(j);
                        ic.Insert(j + 1, tvi1);
                    }
                }
            }
        }

        private void deselectMapTreeViewItems(bool allMaps, string mapUid)
        {
            ItemCollection ic = MapInfoTree.Items;
            int count = ic.Count;
            for (int i = 0; i < count; i++)
            {
                TreeViewItem tvi = (TreeViewItem)ic.GetItemAt(i);
                if (allMaps)
                {
                    // With allMaps set, each map item in the tree is deselected.
                    tvi.IsSelected = false;
                }
                else
                {
                    if (string.Compare(tvi.Tag.ToString(), mapUid, true) == 0)
                    {
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Picks the switch or antenna tree by node type, then deselects its items. With
        /// allNetNodes set, every item is deselected and the nodes are redrawn. Otherwise only the
        /// item whose ID matches is deselected.
        /// </summary>
        private void deselectNetNodeTreeViewItems(bool allNetNodes, int netNodeId, NetNodeType nnt)
        {
            TreeView tv = null;
            switch (nnt)
            {
                case NetNodeType.SwitchNode:
                    tv = SwitchInfoTree;
                    break;
                case NetNodeType.AntennaNode:
                    tv = AntennaInfoTree;
                    break;
                default:
                    break;
            }
            ItemCollection ic = tv.Items;
            int count = ic.Count;
            for (int i = 0; i < count; i++)
            {
                TreeViewItem tvi = (TreeViewItem)ic.GetItemAt(i);
                // A tree with a single placeholder item has no AddedNetNodeTag to read, so the
                // method stops there.
                if (count == 1)
                {
                    if (tvi.HasHeader)
                    {
                        switch (nnt)
                        {
                            case NetNodeType.SwitchNode:
                                if (string.Compare(tvi.Header.ToString(), NO_SWITCH_IN_TREE, true) == 0)
                                {
                                    return;
                                }
                                break;
                            case NetNodeType.AntennaNode:
                                if (string.Compare(tvi.Header.ToString(), NO_ANTENNA_IN_TREE, true) == 0)
                                {
                                    return;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
                // Node items carry an AddedNetNodeTag, and NnId identifies the node within its
                // tree.
                AddedNetNodeTag anntn = (AddedNetNodeTag)tvi.Tag;

                int nnId = anntn.NnId;
                if (allNetNodes)
                {
                    tvi.IsSelected = false;
                    displayNetNodesInCurrentMap(cvLayoutPane, false);
                }else
                {
                    // Unlike deselectCamTreeViewItems, only the matching item is deselected, and
                    // the search stops there.
                    if (nnId == netNodeId)
                    {
                        tvi.IsSelected = false;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Hides the connection lines of the selected node. Its own connections and the map's
        /// connections that start from it are marked invisible. The node's entry in listOfNetNodes
        /// is replaced, and the node is written to the working file.
        /// </summary>
        private void hideNetworkConnectionsForNetNode()
        {
            if (currentNetNodeEntity != null && currentMap != null)
            {
                currentNetNodeEntity.ShowConnections = false;
                
                removeConnectionLinesFromCanvas();
                NetworkConnection nnc;
                
                if(currentMap != null && currentMap.ListOfConnections != null)
                {
                    foreach (NetworkConnection nc in currentMap.ListOfConnections)
                    {
                        nnc = nc;
                        // Nodes are told apart by type and ID together, so a switch and an antenna
                        // can share an ID.
                        if (nnc.OriginalNetNode.NetNodeType == currentNetNodeEntity.NetNodeType && nnc.OriginalNetNode.NetNodeNumber.NetNodeID == currentNetNodeEntity.NetNodeNumber.NetNodeID)
                        {
                            nnc.IsVisible = false;
                        }
                    }
                    // The lines of another node that stay shown are drawn again.
                    displayConnectionsInCurrentMap(null, true, false);
                }
                uncheckShowConnectionForNetNode(currentNetNodeEntity);

                if (currentNetNodeEntity.NetworkConnections != null && currentNetNodeEntity.NetworkConnections.Count > 0)
                {
                    foreach (NetworkConnection nc in currentNetNodeEntity.NetworkConnections)
                    {
                        nnc = nc;
                        // The node's own connection list is flagged too, so that a later redraw
                        // built from it leaves the lines hidden.
                        nnc.IsVisible = false;
                    }
                }

                foreach (NetNodeEntity nne in listOfNetNodes)
                {
                    if (nne.NetNodeType == currentNetNodeEntity.NetNodeType && nne.NetNodeNumber.NetNodeID == currentNetNodeEntity.NetNodeNumber.NetNodeID)
                    {
                        // The entry is swapped for currentNetNodeEntity, which moves it to the end
                        // of the list. The break is required because changing the list during
                        // foreach would throw on the next iteration.
                        listOfNetNodes.Remove(nne);
                        listOfNetNodes.Add(currentNetNodeEntity);
                        break;
                    }
                }
                isNetNodeIDChanged = false;
                // The node's ShowConnections change is written to the working file only.
                updateNetNodeEntityInXmlFile(currentNetNodeEntity, tempEmapFile);
            }
        }

        /// <summary>
        /// With allCams set, every camera item is deselected. Otherwise every item except the one
        /// for camChannel is deselected, and that item keeps its current state.
        /// </summary>
        private void deselectCamTreeViewItems(bool allCams, int camChannel)
        {
            ItemCollection ic = CamInfoTree.Items;
            int count = ic.Count;
            for (int i = 0; i < count; i++)
            {
                TreeViewItem tvi = (TreeViewItem)ic.GetItemAt(i);
                // A lone "No cam" placeholder has no channel Tag, so the method returns before
                // Convert.ToInt32 would have to read it.
                if (count == 1)
                {
                    if (tvi.HasHeader)
                    {
                        if (string.Compare(tvi.Header.ToString(), NO_CAM_IN_TREE, true) == 0)
                        {
                            return;
                        }
                    }
                }
                if (allCams)
                {
                    tvi.IsSelected = false;
                }
                else
                {
                    // Tags are compared as channel numbers, so the item whose Tag equals
                    // camChannel is the one left alone.
                    if (Convert.ToInt32(tvi.Tag) != camChannel)
                    {
                        tvi.IsSelected = false;
                    }
                }
            }
        }
        #endregion
    }
}
