/*
 * Runs a dialog that copies one map in the temporary e-map XML file into a new map. The
 * constructor loads the original Map element by UID and suggests a name. It then fills two
 * dropdowns: the original map's visible added cameras, and the cameras whose channel no map has
 * added yet. The user pairs cameras one at a time; each pair leaves both dropdowns for a list and
 * can be undone singly, or all at once from snapshot dictionaries. On OK the name is checked
 * against every map, the background image is copied, and a new Map element with the retargeted
 * paired cameras and the original's hidden entities is appended, made current and saved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using System.Xml.Linq;
using System.IO;

using EMapCamCoverage;

namespace EMapCamCoverage
{
    /// <summary>
    /// Interaction logic for ReplicateMapDialogBox.xaml
    /// </summary>
    public partial class ReplicateMapDialogBox : Window
    {
        const string REPLICATEMAP = "To replicate a map, the background view of the original map is adopted for new map; available cameras can be selected to add to new map with the same location and coverage as the matched cameras in the original map.";
        const string NO_CAMS_PAIRED_UP = "No cameras are matched.";
        const string LIST_OF_PAIRED_CAMS = "Matched Cameras";

        string mapDataPath;
        string videoServerInfoPath;
        string tempFilePath;
        string savedFilePath;
        /// <summary>
        /// All reads and the final save go through this one temporary XML file, built in the
        /// constructor from the common application folder.
        /// </summary>
        string tempEmapFile;
        string currentViewTempFile;

        string originalMapName;
        XElement originalMapElement;

        /// <summary>
        /// While true, the first key pressed in the name box clears the suggested name (see
        /// KeyDown); btnOk sets it again when it restores the suggestion.
        /// </summary>
        bool initializingMapName = false;
        /// <summary>
        /// While true, refilling a dropdown leaves it with no selection; btnMatchCams clears it so
        /// that later refills select the first camera.
        /// </summary>
        bool initializingCameraList = false;
        string currentNewMapName;
        /// <summary>
        /// Channel-to-name maps behind the two dropdowns; entries leave as they are paired and come
        /// back when a pair is removed.
        /// </summary>
        Dictionary<int, string> listOfAddedCamsInOrigMap;
        /// <summary>
        /// Snapshots taken once in the constructor; Remove All copies them back rather than sharing
        /// them, so later pairing cannot shrink them.
        /// </summary>
        Dictionary<int, string> listOfAddedCamsInOrigMap_Reset;
        Dictionary<int, string> listOfAvailableCameras;
        Dictionary<int, string> listOfAvailableCameras_Reset;
        /// <summary>
        /// Key is a channel in the original map, value the channel of the available camera that
        /// takes its place; only created when the original map has added cameras, otherwise it
        /// stays null.
        /// </summary>
        Dictionary<int, int> listOfPairedCameras;

        /// <summary>
        /// Set when no Map has the given UID; the public property lets the code that created the
        /// dialog see that nothing could be copied.
        /// </summary>
        bool replicationUnavailable = false;
        public bool ReplicationUnavailable
        { get { return replicationUnavailable; } }

        Window mainWindow;
        string backupSavedXmlFile;

        public ReplicateMapDialogBox(string originalMapUid, Window mainWindow, string backupSavedXmlFile)
        {
            InitializeComponent();
            txtblkReplicateMapTitle.Text = REPLICATEMAP;
            txtblkReplicateMapTitle.TextWrapping = TextWrapping.Wrap;
            this.mainWindow = mainWindow;
            this.backupSavedXmlFile = backupSavedXmlFile;

            mapDataPath = Environment.GetFolderPath(Utilities.COMMON_APPLICATION_FOLDER) + Utilities.EMAP_MAIN_FOLDER;
            tempFilePath = mapDataPath + Utilities.TEMPFILE_DIRECTORY + "\\";
            savedFilePath = mapDataPath + Utilities.SAVEDFILE_DIRECTORY + "\\";

            tempEmapFile = tempFilePath + Utilities.TEMP_FILE_FOR_EMAP;
            // Null when no Map has this UID, and also after the restart handler runs when the file
            // cannot be read.
            originalMapElement = getMapElementFromXml(tempEmapFile, originalMapUid, mainWindow);

            // original map may no longer exist
            if (originalMapElement == null)
            {
                // The constructor returns here, so the camera dictionaries stay null and no
                // dropdown is filled.
                replicationUnavailable = true;
                string msg = "Original map is not available.";
                var result = MessageBox.Show(msg, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            else
            {
                replicationUnavailable = false;
            }

            originalMapName = originalMapElement.Attribute("MapName").Value;
            // ***** start of map name set-up *****
            txtblkOriginalMapName.Text = originalMapName;
            tbNewMapName.Text = originalMapName + " (copy)";
            // Setting Text above raises TextChanged, which turns the text green, so this colour
            // has to be set after the assignment.
            tbNewMapName.Foreground = Brushes.Salmon;   // to prepare for input and distinguish from typed values

            // Both flags start true: the first key replaces the suggestion, and the dropdowns
            // below are filled with nothing selected.
            initializingMapName = true;
            initializingCameraList = true;  // no default selection in camera dropdowns

            // Counts AddedCam elements anywhere below this map, hidden ones included, whereas
            // getAddedCamsInMap lists only visible ones whose parent is the map.
            int addedCamCount = originalMapElement.Descendants("AddedCam").Count();
            if (addedCamCount <= 0)  // need at least one added camera in original map to replicate camera coverages
            {
                gbCameraMatchup.Visibility = Visibility.Collapsed;
            }
            // ***** end of map name set-up *****

            // ***** start of camera set-up *****
            else  // need at least one added camera
            {
                gbCameraMatchup.Visibility = Visibility.Visible;
                listOfAddedCamsInOrigMap = getAddedCamsInMap(tempEmapFile, originalMapUid, mainWindow);
                // A copy, not a reference, so pairing can remove entries from the working
                // dictionary while the snapshot keeps the full list.
                listOfAddedCamsInOrigMap_Reset = new Dictionary<int, string>(listOfAddedCamsInOrigMap);

                listOfAvailableCameras = getAvailableCameras(tempEmapFile, mainWindow);
                listOfAvailableCameras_Reset = new Dictionary<int, string>(listOfAvailableCameras);

                // With initializingCameraList still true, neither dropdown gets a selection, so
                // btnMatchCams stays disabled until the user picks in both.
                updateCameraCombBox(cbListOfCamInOrigMap, listOfAddedCamsInOrigMap);
                updateCameraCombBox(cbListOfCamInNewMap, listOfAvailableCameras);
                // With no unused camera there is nothing to pair with, so the match-up box is
                // hidden even though the original map has cameras.
                if (listOfAvailableCameras.Count == 0) // can't replicate 
                {
                    gbCameraMatchup.Visibility = Visibility.Collapsed;
                }

                // Start in the empty state: no pairs, grey placeholder text and the pair list
                // hidden.
                listOfPairedCameras = new Dictionary<int, int>();
                txtblkListCamPairs.Text = NO_CAMS_PAIRED_UP;
                txtblkListCamPairs.Foreground = Brushes.Gray;
                txtblkListCamPairs.HorizontalAlignment = HorizontalAlignment.Center;
                lbSelectedCameraList.Visibility = Visibility.Collapsed;
            }
            // ***** end of camera set-up *****
        }

        // get list of Added Camera (id, camName) in specified map; called during initialization
        private Dictionary<int, string> getAddedCamsInMap(string xmlfile, string mapUid, Window window)
        {
            string progressDesc = "Getting added cameras in a map from XML...";

            Dictionary<int, string> addedCams = new Dictionary<int, string>();

            try
            {
                XElement configLayout = XElement.Load(xmlfile);

                IEnumerable<XElement> camList = configLayout.Descendants("Camera");
                // Matching on the parent's UID keeps only AddedCam elements that sit directly
                // under this map. As when the map is loaded, only visible ones are listed; a
                // camera the recorder dropped stays in the map hidden and has no Camera.
                IEnumerable<XElement> addedCamList = from ac in configLayout.Descendants("AddedCam")
                                                     where string.Compare(ac.Parent.Attribute("UID").Value, mapUid) == 0 // current map
                                                        && String.Compare(ac.Attribute("Visible").Value, "true", true) == 0
                                                     select ac;

                // add decsriptions from camera config
                foreach (XElement addedCam in addedCamList)
                {
                    // The parsed channel becomes the dictionary key; a repeated channel makes Add
                    // throw, which lands in the catch below.
                    int channel = Convert.ToInt32(addedCam.Attribute("Channel").Value);

                    // Channel is the key that links AddedCam to Camera; a listed AddedCam has
                    // exactly one.
                    string camName = camList.Where(c => Convert.ToInt32(c.Attribute("Channel").Value) == channel).SingleOrDefault().Attribute("Name").Value;
                    addedCams.Add(channel, camName);
                }

            }
            catch (Exception)
            {
                // Any failure ends here, whether from loading, a missing attribute or a
                // non-numeric channel; the method then returns the entries added before the
                // failure.
                progressDesc = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, progressDesc) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(mainWindow, progressDesc, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                                           MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }

            return addedCams;
        }

        // get list of available/unused cameras; called during initialization
        private Dictionary<int, string> getAvailableCameras(string xmlfile, Window window)
        {
            string progressDesc = "Getting available cameras from XML...";

            Dictionary<int, string> availCameras = new Dictionary<int, string>();

            try
            {
                XElement configLayout = XElement.Load(xmlfile);
                IEnumerable<XElement> camList = configLayout.Descendants("Camera");
                // AddedCam elements are taken from every map in the file, so a camera placed on
                // any map is not offered.
                IEnumerable<XElement> addedCamList = configLayout.Descendants("AddedCam");

                bool camPaired;
                int camChannel;
                string camDescr;
                int currentChannel;
                // Each camera's channel is checked against all added cameras; e.g. if cameras are
                // on channels 1, 2 and 3 and channel 2 is added on some map, the result holds 1
                // and 3.
                foreach (XElement cam in camList)
                {
                    camPaired = false;
                    camChannel = Convert.ToInt32(cam.Attribute("Channel").Value);
                    camDescr = cam.Attribute("Name").Value;

                    foreach (XElement addedCam in addedCamList)
                    {
                        currentChannel = Convert.ToInt32(addedCam.Attribute("Channel").Value);
                        if (currentChannel == camChannel)
                        {
                            camPaired = true;
                            break;
                        }
                    }

                    if (!camPaired)
                    {
                        // Two Camera elements with the same channel make Add throw, which goes to
                        // the catch below.
                        availCameras.Add(camChannel, camDescr);
                    }
                }
            }
            catch (Exception)
            {
                progressDesc = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, progressDesc) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(mainWindow, progressDesc, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                                           MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }

            return availCameras;
        }

        private XElement getMapElementFromXml(string xmlfile, string mapUid, Window window)
        {
            string progressDesc = "Getting map element from XML...";
            XElement map = null;

            try
            {
                XElement configLayout = XElement.Load(xmlfile);

                // SingleOrDefault gives null when no map has the UID and throws when two do; the
                // catch turns a throw into the restart path.
                map = (from m in configLayout.Descendants("Map")
                       where string.Compare(m.Attribute("UID").Value, mapUid) == 0
                       select m).SingleOrDefault();

            }
            catch (Exception)
            {
                progressDesc = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, progressDesc) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(mainWindow, progressDesc, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                                               MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }

            return map;
        }

        private void tbNewMapName_GotMouseCapture(object sender, MouseEventArgs e)
        {
            // This puts the caret at the front, so the first key press hits the SelectionStart == 0
            // check in KeyDown and replaces the whole suggested name.
            tbNewMapName.SelectionStart = 0;
        }

        private void tbNewMapName_KeyDown(object sender, KeyEventArgs e)
        {
            // The flag is cleared on the first key whether or not the box is emptied, so every
            // later key edits normally.
            if (initializingMapName)
            {
                initializingMapName = false;

                // Only the first key on the suggested name clears the box, with the caret at
                // position 0. That covers typing, Backspace and Delete alike, and it happens before
                // the key itself is applied; Tab and the arrow keys keep the suggestion.
                if (tbNewMapName.SelectionStart == 0 && !Utilities.IsNavigationKey(e.Key))  // cursor at front textbox; first key pressed or backspace key/delete key
                {
                    tbNewMapName.Text = "";
                    tbNewMapName.Foreground = Brushes.Green;
                }
            }
        }

        private void tbNewMapName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This also fires when code assigns Text, which is why the constructor and btnOk set
            // their own colour after assigning it.
            tbNewMapName.Foreground = Brushes.Green;
            if (!string.IsNullOrEmpty(tbNewMapName.Text))
            {
                // An emptied box leaves the previous non-empty name in currentNewMapName.
                currentNewMapName = tbNewMapName.Text;
            }
            // Any edit hides the name-in-use warning that btnOk shows.
            txtblkMapNameInUse.Visibility = Visibility.Hidden;
        }

        private void cbListOfCamInOrigMap_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The match button is enabled only while both dropdowns have a selection; the other
            // dropdown's handler applies the same test.
            if (cbListOfCamInOrigMap.SelectedIndex >= 0 && cbListOfCamInNewMap.SelectedIndex >= 0)
            {
                btnMatchCams.IsEnabled = true;
            }
            else
            {
                btnMatchCams.IsEnabled = false;
            }
        }

        private void cbListOfCamInNewMap_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbListOfCamInNewMap.SelectedIndex >= 0 && cbListOfCamInOrigMap.SelectedIndex >= 0)
            {
                btnMatchCams.IsEnabled = true;
            }
            else
            {
                btnMatchCams.IsEnabled = false;
            }
        }

        private void btnMatchCams_Click(object sender, RoutedEventArgs e)
        {
            // From here on, refilled dropdowns select their first entry, so another pair can be
            // matched right away.
            initializingCameraList = false;

            // The dropdown items are plain strings, so the channel is parsed back out of the
            // displayed text.
            int key1 = getChannelNumber(cbListOfCamInOrigMap.SelectedValue.ToString());
            int key2 = getChannelNumber(cbListOfCamInNewMap.SelectedValue.ToString());
            // key1 cannot already be a key, because every paired original channel has been removed
            // from its dropdown.
            listOfPairedCameras.Add(key1, key2);

            displayCameraMatchup();

            // remove items from dropdowns and update dropdowns
            listOfAddedCamsInOrigMap.Remove(key1);
            // When either list runs out no further pair is possible, so the button is disabled
            // here.
            if (listOfAddedCamsInOrigMap.Count == 0)
            {
                btnMatchCams.IsEnabled = false;
            }
            updateCameraCombBox(cbListOfCamInOrigMap, listOfAddedCamsInOrigMap);

            listOfAvailableCameras.Remove(key2);
            if (listOfAvailableCameras.Count == 0)
            {
                btnMatchCams.IsEnabled = false;
            }
            updateCameraCombBox(cbListOfCamInNewMap, listOfAvailableCameras);
        }

        private void updateCameraCombBox(ComboBox cb, Dictionary<int, string> camList)
        {
            // Items are removed from the last index down to 0, so the indices still to be removed
            // stay valid.
            int itemCount = cb.Items.Count;
            for (int i = itemCount - 1; i > -1; i--)
            {
                cb.Items.RemoveAt(i);
            }

            if (camList.Count > 0)
            {
                cb.IsEnabled = true;

                string item;
                foreach (var x in camList)
                {
                    // The "Cam <channel> - <name>" form is what getChannelNumber parses.
                    item = "Cam " + x.Key.ToString() + " - " + x.Value;
                    cb.Items.Add(item);
                }
                // Select the first entry only after a match has been made; at start and after
                // Remove All the dropdown is left unselected.
                if (!initializingCameraList)
                {
                    cb.SelectedIndex = 0;
                }
            }
            else
            {
                // An empty list leaves the dropdown cleared and disabled.
                cb.IsEnabled = false;
            }
        }

        private void displayCameraMatchup()
        {
            // With pairs, the list box is rebuilt from the dictionary; with none it is only hidden
            // and its items stay, which is why Remove All clears them itself.
            if (listOfPairedCameras.Count > 0)
            {
                int itemCount = lbSelectedCameraList.Items.Count;
                for (int i = itemCount - 1; i > -1; i--)
                {
                    lbSelectedCameraList.Items.RemoveAt(i);
                }

                string item;
                ListBoxItem lbItem;
                foreach (var x in listOfPairedCameras)
                {
                    item = "Cam " + x.Key.ToString() + " <=> Cam " + x.Value.ToString();
                    lbItem = new ListBoxItem();
                    lbItem.Content = item;
                    // The Tag holds (original channel, new channel), which
                    // btnRemoveMatchedCamPair_Click reads back.
                    lbItem.Tag = new Tuple<int,int>(x.Key, x.Value);
                    lbSelectedCameraList.Items.Add(lbItem);
                }
                txtblkListCamPairs.Text = LIST_OF_PAIRED_CAMS;
                txtblkListCamPairs.Foreground = Brushes.Green;
                lbSelectedCameraList.Visibility = Visibility.Visible;
                btnRemoveAllMatchedCamPair.Visibility = Visibility.Visible;
                // The single-remove button appears only once an entry is selected; see
                // lbSelectedCameraList_SelectionChanged.
                btnRemoveMatchedCamPair.Visibility = Visibility.Collapsed;
            }
            else
            {
                txtblkListCamPairs.Text = NO_CAMS_PAIRED_UP;
                txtblkListCamPairs.Foreground = Brushes.Gray;
                lbSelectedCameraList.Visibility = Visibility.Collapsed;
                btnRemoveAllMatchedCamPair.Visibility = Visibility.Hidden;
                btnRemoveMatchedCamPair.Visibility = Visibility.Collapsed;
            }
        }
        
        private int getChannelNumber(string caminfo)
        {
            int ret = 0;
            // Skips the four characters of "Cam " and takes the text up to the space before the
            // first dash; e.g. "Cam 12 - Lobby" has its dash at 7, so Substring(4, 2) gives "12".
            int indexFirstDash = caminfo.IndexOf("-");
            string temp = caminfo.Substring(4, indexFirstDash - 1 - 4);
            try
            {
                ret = Convert.ToInt32(temp);
            }
            catch (Exception)
            {
                throw;
            }

            return ret;
        }

        // get Name (descr) of camera for specified channel
        private string getCameraNameFromXml(string xmlfile, int channel, Window window)
        {
            // Stays "Unknown" when loading or lookup fails and the restart handler returns.
            string camName = "Unknown";

            string progressDesc = "Getting camera name from XML...";

            try
            {
                XElement configLayout = XElement.Load(xmlfile);
                IEnumerable<XElement> camList = configLayout.Descendants("Camera");

                // SingleOrDefault returns null when no camera has the channel, so reading the
                // attribute throws and the catch runs.
                camName = camList.Where(c => Convert.ToInt32(c.Attribute("Channel").Value) == channel).SingleOrDefault().Attribute("Name").Value;
            }
            catch (Exception)
            {
                progressDesc = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, progressDesc) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(mainWindow, progressDesc, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                                           MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }

            return camName;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // An empty name brings back the suggestion in red, rearms first-key clearing, and
            // keeps the dialog open.
            if (string.IsNullOrEmpty(tbNewMapName.Text))
            {
                tbNewMapName.Text = originalMapName + " (copy)";
                // Set after Text, because the TextChanged raised by that assignment turns the text
                // green.
                tbNewMapName.Foreground = Brushes.Red;
                initializingMapName = true;
            }
            else
            {
                string progressDesc = "Updating replicated map info in XML...";
                bool mapNameMatch = false;

                try
                {
                    XElement configLayout = XElement.Load(tempEmapFile);

                    IEnumerable<XElement> mapList = configLayout.Descendants("Map");
                    foreach (var m in mapList)
                    {
                        // Names are compared case-insensitively with every map in the file, the
                        // original included, so "Lobby" clashes with "lobby".
                        if (string.Compare(m.Attribute("MapName").Value, tbNewMapName.Text, true) == 0)
                        {
                            mapNameMatch = true;
                            break;
                        }
                    }

                    if (mapNameMatch)
                    {
                        // The dialog stays open; the next edit hides this warning again.
                        txtblkMapNameInUse.Visibility = Visibility.Visible;
                        return;
                    }

                    // get the next valid unique id
                    IEnumerable<XElement> mapElementsInXml = getListOfMapElement(tempEmapFile);
                    Guid newMapUid = Guid.Empty;
                    bool checkingUid = true;
                    // Each pass draws a new GUID and compares its string form with every existing
                    // map's UID; with no maps the first GUID is used straight away.
                    do
                    {
                        newMapUid = Guid.NewGuid();
                        if (mapElementsInXml.Count() == 0) // no existing maps
                        {
                            break;
                        }
                        foreach (XElement m in mapElementsInXml)
                        {
                            if (string.Compare(m.Attribute("UID").Value, newMapUid.ToString()) == 0) // match found, check for next
                                checkingUid = false;
                        }
                    } while (checkingUid == false); // repeat until no match found

                    // make copy of origal background view to new map file name
                    string origBkgrdViewFile = savedFilePath + originalMapElement.Attribute("Background").Value;
                    FileInfo origBkgrdView = new FileInfo(origBkgrdViewFile);
                    // The copied background is named from the new map name through
                    // Utilities.SAVED_VIEW_IN_JPG, and the true flag on CopyTo overwrites a file
                    // already there.
                    string newBkgrdViewJpgFile = string.Format(Utilities.SAVED_VIEW_IN_JPG, tbNewMapName.Text);
                    string newBkgrdViewFile = savedFilePath + newBkgrdViewJpgFile;
                    progressDesc = "Copying original view file to new view file...";
                    try
                    {
                        origBkgrdView.CopyTo(newBkgrdViewFile, true);
                    }
                    catch (Exception)
                    {
                        progressDesc = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, progressDesc) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                        Utilities.RestartEmapForXmlFileExceptions(mainWindow, progressDesc, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                                                   MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
                    }

                    // The new map takes Width, Height and MapType from the original; only UID,
                    // name and background differ.
                    XElement newMapElement = new XElement("Map",
                                                        new XAttribute("UID", newMapUid.ToString()),
                                                        new XAttribute("MapName", tbNewMapName.Text),
                                                        new XAttribute("Background", newBkgrdViewJpgFile),
                                                        new XAttribute("Width", originalMapElement.Attribute("Width").Value),
                                                        new XAttribute("Height", originalMapElement.Attribute("Height").Value),
                                                        new XAttribute("MapType", originalMapElement.Attribute("MapType").Value));

                    // Null when the original map had no added cameras, since the constructor only
                    // creates the dictionary in that branch.
                    if (listOfPairedCameras != null && listOfPairedCameras.Count > 0)
                    {
                        int origChannel;
                        XElement addedCam;
                        foreach (var x in listOfPairedCameras)
                        {
                            origChannel = x.Key;
                            // The original map's AddedCam for this channel has its Channel
                            // switched to the paired camera; its other attributes and child
                            // elements are kept.
                            addedCam = getAddedCamElement(originalMapElement, origChannel);
                            addedCam.Attribute("Channel").Value = x.Value.ToString();
                            // The copy is not connected, and has the microphone of its own
                            // channel's camera in the camera list.
                            addedCam.Elements("Connection").Remove();
                            addedCam.SetAttributeValue("Microphone", configLayout.Descendants("Camera")
                                .First(c => Convert.ToInt32(c.Attribute("Channel").Value) == x.Value).Attribute("Microphone").Value);
                            // An element that already has a parent is copied by LINQ to XML when
                            // added, so the new map gets its own AddedCam.
                            newMapElement.Add(addedCam);
                        }
                    }

                    // Add back hidden entities
                    if (originalMapElement.Descendants("HiddenEntity").Count() > 0)
                    {
                        // Descendants also finds HiddenEntity elements nested below the map's
                        // direct children.
                        foreach (XElement hiddenEntity in originalMapElement.Descendants("HiddenEntity"))
                        {
                            newMapElement.Add(hiddenEntity);
                        }
                    }

                    // The new map becomes the current map before the whole tree is written back to
                    // the temporary file.
                    configLayout.Element("Maps").Attribute("CurrentMap").Value = newMapUid.ToString();
                    configLayout.Element("Maps").Add(newMapElement);

                    configLayout.Save(tempEmapFile);
                }
                catch (Exception)
                {
                    progressDesc = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, progressDesc) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                    Utilities.RestartEmapForXmlFileExceptions(mainWindow, progressDesc, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                                               MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
                }

                // Setting DialogResult closes the window and makes ShowDialog return true.
                DialogResult = true;
            }
        }

        private XElement getAddedCamElement(XElement mapElement, int channel)
        {
            // Null when the map has no AddedCam on the channel; SingleOrDefault throws if two
            // share it.
            XElement addedCam = (
                                    from ac in mapElement.Descendants("AddedCam")
                                    where Convert.ToInt32(ac.Attribute("Channel").Value) == channel
                                    select ac
                                ).SingleOrDefault();

            return addedCam;
        }

        private IEnumerable<XElement> getListOfMapElement(string xmlfile)
        {
            string progressDesc = "Getting list of map elements...";
            IEnumerable<XElement> mapList = null;

            try
            {
                XElement configLayout = XElement.Load(xmlfile);
                // Descendants is evaluated lazily, so each later Count or foreach walks the loaded
                // tree again.
                mapList = configLayout.Descendants("Map");
            }
            catch (Exception)
            {
                progressDesc = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, progressDesc) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(mainWindow, progressDesc, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                                           MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }

            return mapList;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Only btnOk writes to the file, so closing here discards the name and any pairs.
            DialogResult = false;
        }

        private void btnRemoveMatchedCamPair_Click(object sender, RoutedEventArgs e)
        {
            // lbSelectedCameraList_SelectionChanged shows this button only while an entry is
            // selected, so SelectedItem is the pair to undo.
            ListBoxItem lbItem = (ListBoxItem)lbSelectedCameraList.SelectedItem;
            Tuple<int, int> camPair = (Tuple<int, int>)lbItem.Tag;

            int key1 = camPair.Item1;
            // Names are read from the Camera elements again, because the pairs dictionary holds
            // only channels.
            string cam1 = getCameraNameFromXml(tempEmapFile, key1, mainWindow);

            int key2 = camPair.Item2;
            string cam2 = getCameraNameFromXml(tempEmapFile, key2, mainWindow);

            // Removing by the original channel drops the pair; both channels are then added back
            // to their dropdown lists.
            listOfPairedCameras.Remove(key1);
            displayCameraMatchup();

            listOfAddedCamsInOrigMap.Add(key1, cam1);
            listOfAvailableCameras.Add(key2, cam2);

            updateCameraCombBox(cbListOfCamInOrigMap, listOfAddedCamsInOrigMap);
            updateCameraCombBox(cbListOfCamInNewMap, listOfAvailableCameras);
        }

        private void btnRemoveAllMatchedCamPair_Click(object sender, RoutedEventArgs e)
        {
            listOfPairedCameras = new Dictionary<int, int>();

            // Cleared here because displayCameraMatchup only hides the list box when no pairs
            // remain.
            int itemCount = lbSelectedCameraList.Items.Count;
            for (int i = itemCount - 1; i > -1; i--)
            {
                lbSelectedCameraList.Items.RemoveAt(i);
            }

            displayCameraMatchup();

            // Fresh copies of the snapshots, so later pairing never alters them.
            listOfAddedCamsInOrigMap = new Dictionary<int, string>(listOfAddedCamsInOrigMap_Reset);
            listOfAvailableCameras = new Dictionary<int, string>(listOfAvailableCameras_Reset);

            updateCameraCombBox(cbListOfCamInOrigMap, listOfAddedCamsInOrigMap_Reset);
            updateCameraCombBox(cbListOfCamInNewMap, listOfAvailableCameras_Reset);

            // Set only after the refills above, so they still selected a first entry if a match
            // had been made; from here on, refills leave nothing selected, as at start.
            initializingCameraList = true;
            cbListOfCamInOrigMap.Text = "Select...";
            cbListOfCamInNewMap.Text = "Select...";
        }

        private void lbSelectedCameraList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no entry selected only Remove All is offered; selecting an entry swaps it for
            // the single-remove button.
            if (lbSelectedCameraList.SelectedIndex == -1)
            {
                btnRemoveAllMatchedCamPair.Visibility = Visibility.Visible;
                btnRemoveMatchedCamPair.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnRemoveAllMatchedCamPair.Visibility = Visibility.Collapsed;
                btnRemoveMatchedCamPair.Visibility = Visibility.Visible;
            }
        }
    }
}
