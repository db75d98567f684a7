/*
 * Decides, before the map window opens, whether to build a new map, reopen the last map or open
 * another saved one, or to exit. The constructor does all the file work in order: it creates the
 * data folders and finds the saved map file, restoring it from a backup when only that exists. It
 * then compares the saved cameras with the video server's file and rewrites the saved file with
 * the server's details, then sets up the choices. The radio-button and combo-box handlers keep
 * mapUid and isNewMap in step with the user's pick, and the caller reads them through the
 * properties once the dialog closes. Every XML read or write failure goes to
 * Utilities.RestartEmapForXmlFileExceptions, together with the backup file path.
 */
#region using
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Xml.Linq;
using System.IO;
#endregion

namespace EMapCamCoverage
{
    /// <summary>
    /// Interaction logic for WelcomeDialogBox.xaml
    /// </summary>
   
    public partial class WelcomeDialogBox : System.Windows.Window
    {
        /// <summary>
        /// The paths and the server flags are fixed by the constructor. MapUID and IsNewMap keep
        /// changing through the radio-button and combo-box handlers until the dialog closes.
        /// </summary>
        public string OriginalSavedDataFile {
            get
            {
                return originalSavedXmlFile;
            }
            
        }
        public string BackupSavedDataFile {
            get
            {
                return backupSavedXmlFile;
            }
            
        }
        public string MapUID {
            get
            {
                return mapUid;
            }
            
        }
        public bool IsEmapExiting {
            get {
                return isEmapExiting;
            }
            
        }
        public bool IsNewMap {
            get {
                return isNewMap;
            }
            
        }
        public bool IsNewServer {
            get
            {
                return isNewServer;
            }
            
        }
        public bool HasServerInfoChanged {
            get
            {
                return hasServerInfoChanged;
            }
            
        }
        private const string STARTANEWMAP = "To create a new map, click on \"Ok\"; click on \"Cancel\" to exit.";
        private const string EMAP_MUST_EXIT = "E-Map is exiting since no camera infomation is available.";
        private const string CAM_INFO_OF_SERVER_CHANGED = "Camera information has changed. Please update the map accordingly.";
        /// <summary>
        /// Each change fragment starts with a line break and ends with a semicolon, so several can
        /// be appended one after another to CAM_INFO_OF_SERVER_CHANGED.
        /// </summary>
        private const string CAM_COUNT_INCREASED = " \n \"Cameras enabled\" ;";
        private const string CAM_COUNT_DECREASED = "\n \"Cameras disabled\" ;";
        private const string CAM_MIC_TURNED_ON = " \n \"Camera's mic turned on\" ;";
        private const string CAM_MIC_TURNED_OFF = "\n \"Camera's mic turned off\" ;";
        
        private bool backupRecoveryFailed;
        /// <summary>
        /// Records whether the top-level file search found a match; only the first match is kept.
        /// </summary>
        private bool backupDataFound;
        private string backupSavedXmlFile;

        private string originalSavedXmlFile;
        private bool originalDataFound;

        private string mapDataPath;
        private string videoServerInfoPath;

        //used for emap to get server's info in a video server info xm file
        private string tempFilePath;
        private string savedFilePath;
        private string savedEmapFile;
        private string tempEmapFile;
        private string currentViewTempFile;
        
        /// <summary>
        /// The dialog asks to exit only when both of these are true; either one alone still lets
        /// the dialog go on.
        /// </summary>
        private bool serverInfoUnavailable;
        private bool savedEmapInfoUnavailable;

         private bool isNewServer;
        private bool isNewMap;
        private bool isEmapExiting;
        private bool hasServerInfoChanged;
  
        private string mapUid;    //if it is new server or are going to add a new map if its value is empty
        /// <summary>
        /// Holds the CurrentMap UID read by getLastMapName; rbLoadLastMap_Checked copies it into
        /// mapUid.
        /// </summary>
        private string lastMapUid;
        /// <summary>
        /// Maps each UID to its map name for every map except the current one; it is filled only
        /// when the file holds more than one map.
        /// </summary>
        private Dictionary<string, string> otherMapNameUids;

        /// <summary>
        /// The saved file may already have been rewritten on disk by the time the dialog is shown,
        /// because the comparison and update steps below save straight to it.
        /// </summary>
        public WelcomeDialogBox()
        {
            InitializeComponent();

            txtblkWelcomeTitle.Text = STARTANEWMAP;
            txtblkWelcomeTitle.TextWrapping = TextWrapping.Wrap;

            //check existence of paths and xmlfiles
            videoServerInfoPath = System.Environment.GetFolderPath(Utilities.COMMON_APPLICATION_FOLDER) + Utilities.VIDEOSERVERINFO_FOLDER;
            // Each folder constant is appended to the common application folder with no separator
            // added, so any separator has to come from the Utilities constants.
            mapDataPath = System.Environment.GetFolderPath(Utilities.COMMON_APPLICATION_FOLDER) + Utilities.EMAP_MAIN_FOLDER;

            // The temp and saved folders get a trailing backslash, so file names can be appended
            // straight after them.
            tempFilePath = mapDataPath + Utilities.TEMPFILE_DIRECTORY + "\\";
            savedFilePath = mapDataPath +Utilities.SAVEDFILE_DIRECTORY + "\\";

            currentViewTempFile = tempFilePath + Utilities.CURRENT_VIEW_CAPTURED;

            // Published through the static Utilities.SavedDataFilePath before any file is searched
            // or restored.
            Utilities.SavedDataFilePath = savedFilePath;

            // Creating the root folder also creates both subfolders. Otherwise each missing
            // subfolder is created on its own, so after this block both folders exist.
            if (!Directory.Exists(mapDataPath))
            {
                Directory.CreateDirectory(mapDataPath);
                
                Directory.CreateDirectory(tempFilePath);
                Directory.CreateDirectory(savedFilePath);
            }
            else
            {
                if (!Directory.Exists(tempFilePath))
                    Directory.CreateDirectory(tempFilePath);
                if (!Directory.Exists(savedFilePath))
                    Directory.CreateDirectory(savedFilePath);

            }

            savedEmapFile = savedFilePath +Utilities.SAVED_FILE_FOR_EMAP;
            tempEmapFile = tempFilePath + Utilities.TEMP_FILE_FOR_EMAP;


            //check existence of xml in savedFilePath
            string[] savedFilePathArray = Directory.GetFiles(savedFilePath, Utilities.SAVED_EMAP_FILE_PATTERN, SearchOption.TopDirectoryOnly);
            // Both searches look only at the top level of the saved folder. When several files
            // match, only the first element of the array returned by Directory.GetFiles is used.
            string[] backupFilePathArray = Directory.GetFiles(savedFilePath, Utilities.SAVED_EMAP_FILE_BACKUP, SearchOption.TopDirectoryOnly);

            if (savedFilePathArray.Length > 0)
            {
                savedEmapInfoUnavailable = false;
                originalSavedXmlFile = savedFilePathArray[0];

                originalDataFound = true;

            }
            else
            {
                originalDataFound = false;

            }

            if (backupFilePathArray.Length > 0)
            {
                backupDataFound = true;
                backupSavedXmlFile = backupFilePathArray[0];
            }
            else
            {

                backupDataFound = false;

            }

            // With no saved file but a backup, the saved name is made by switching the backup's
            // extension to .xml, so saved\name.ext becomes saved\name.xml. The data is then marked
            // available right after the restore call.
            if (!originalDataFound)
            {
                if (backupDataFound)
                {
                    originalSavedXmlFile = System.IO.Path.ChangeExtension(backupSavedXmlFile, ".xml");
                    XmlFileHandler.RestoreSavedEmapFileFromBackup(backupSavedXmlFile, originalSavedXmlFile, this);
                    savedEmapInfoUnavailable = false;
                }
                else
                    savedEmapInfoUnavailable = true;


            }

            string strVideoServerInfoXml = videoServerInfoPath + Utilities.FILE_FOR_VIDEOSERVER_INFO;

            // If either the folder or the file is missing, serverInfoUnavailable is set, and none
            // of the comparison or choice setup below runs.
            if (Directory.Exists(videoServerInfoPath))
            {
                
                if (File.Exists(strVideoServerInfoXml))
                {
                    //proceed
                    serverInfoUnavailable = false;

                    if (savedEmapInfoUnavailable)   //both are unavailable
                    {

                        // Nothing is saved yet, so there is nothing to compare; both flags go up
                        // and the dialog keeps its new-map defaults.
                        isNewMap = true;
                        isNewServer = true;
                    }
                    else
                    {

                        isNewServer = false;
                        // Every later step reloads this file from disk, so each step sees what the
                        // previous one saved.
                        string savedEmapFileToBeCompared = originalSavedXmlFile;


                        hasServerInfoChanged = false;
                        string camChangeDetails = string.Empty;

                        //caminfo in server xml and emap xml are different
                        XElement camElementInServer = null;
                        XElement camElementInEmapXml = null;



                        //chk channels of cams in saved emap xml exist in server's xml (channels of added cams are not considered)
                        camElementInServer = loadCamInfoFromXmlFile(strVideoServerInfoXml);

                        // If the saved file has gone, camElementInEmapXml stays null.
                        if (File.Exists(savedEmapFileToBeCompared))
                        {
                            camElementInEmapXml = loadCamInfoFromXmlFile(savedEmapFileToBeCompared);
                        }

                        // Both counts stay 0 unless both Cameras elements loaded, so with either
                        // side missing the counts match and no count change is reported.
                        int camCountOfServer = 0;
                        int camCountOfEmapXml = 0;

                        if ((camElementInServer != null) && (camElementInEmapXml != null))
                        {
                            camCountOfServer = XmlFileHandler.GetCamCountFromElement(camElementInServer);
                            camCountOfEmapXml = XmlFileHandler.GetCamCountFromElement(camElementInEmapXml);

                        }

                        List<int> listOfCamChannelsNotInServer = new List<int>();

                        // For example, with 8 cameras on the server and 10 in the saved file, the
                        // decrease fragment is picked and hasServerInfoChanged is set; the block
                        // below then also collects the saved channels the server lacks.
                        if (camCountOfServer != camCountOfEmapXml)
                        {
                            if (camCountOfServer > camCountOfEmapXml)
                            {
                                camChangeDetails = CAM_COUNT_INCREASED;
                            }
                            else
                            {

                                camChangeDetails = CAM_COUNT_DECREASED;
                            }


                            hasServerInfoChanged = true;

                        }

                        // Missing channels are searched for only when the server reports fewer
                        // cameras. With equal counts but different channels, the list stays empty.
                        if (camCountOfServer < camCountOfEmapXml)
                        {

                            listOfCamChannelsNotInServer = findMissingCams(camElementInServer, camElementInEmapXml);


                        }

                        // Hiding runs only when the saved file has AddedCam elements. If the list
                        // is empty, hideMissingAddedCams returns without loading the file.
                        if (getAddedCamsCountInXmlFile(savedEmapFileToBeCompared) > 0)
                        {

                            //Hide cams not available on server
                            hideMissingAddedCams(savedEmapFileToBeCompared, listOfCamChannelsNotInServer);


                        }

                        //if mic info changed, update the xml file of emap
                        string micOnOffChangeDetails = string.Empty;
                        // This rewrite also recomputes the visibility of every AddedCam against
                        // the server's camera channels. It runs after the hiding above, so its
                        // result is the one left in the file.
                        updateSavedEmapXmlFile(strVideoServerInfoXml, savedEmapFileToBeCompared, out micOnOffChangeDetails);

                        if (!string.IsNullOrEmpty(micOnOffChangeDetails))
                        {

                            // Microphone fragments are appended after any count fragment, so the
                            // reminder lists the count change first.
                            camChangeDetails += micOnOffChangeDetails;
                            hasServerInfoChanged = true;
                        }


                        if (hasServerInfoChanged)
                        {
                            //messagebox
                            string strTemp = CAM_INFO_OF_SERVER_CHANGED + camChangeDetails;

              
                            // The reminder only informs; its result is not read, and setup goes
                            // on.
                            MessageBoxResult result = MessageBox.Show(strTemp, "Reminder", MessageBoxButton.OK, MessageBoxImage.Asterisk);


                        }


                        // Counts every Map element anywhere in the file, at any depth.
                        int mapCount = getMapCountInFile(savedEmapFileToBeCompared);


                        if (mapCount > 0)
                        {
                            txtblkWelcomeTitle.Text = Utilities.MAKEASELECTION;


                            // This call also stores lastMapUid, which rbLoadLastMap_Checked needs.
                            // It must therefore run before the last-map button is checked below.
                            string lastMapName = getLastMapName(savedEmapFileToBeCompared);



                            // Appends to the label text set in XAML, so a label "Last map" becomes
                            // Last map: "Name". When no Map matches CurrentMap, the name is null
                            // and empty quotes are shown.
                            txtblkLastMap.Text += ": \"" + lastMapName + "\"";




                            // With exactly one map, only the load-last option is offered. With
                            // more, the other maps fill the combo box, which stays collapsed until
                            // the other-maps button is checked.
                            if (mapCount == 1)
                            {
                                rbLoadLastMap.Visibility = Visibility.Visible;
                                rbLoadOtherMaps.Visibility = Visibility.Collapsed;

                                cbListOfOtherMaps.Visibility = Visibility.Collapsed;

                            }
                            else
                            {

                                rbLoadLastMap.Visibility = Visibility.Visible;
                                rbLoadOtherMaps.Visibility = Visibility.Visible;

                                otherMapNameUids = getOtherMapNameUids(savedEmapFileToBeCompared);



                                foreach (KeyValuePair<string, string> entry in otherMapNameUids)
                                {

                                    // Passes the map name (the dictionary value) first and the UID
                                    // (the key) second.
                                    cbListOfOtherMaps.Items.Add(new ComboBoxMapItem(entry.Value, entry.Key));
                                    
                                }

                                cbListOfOtherMaps.Visibility = Visibility.Collapsed;

                            }

                            // In WPF, setting IsChecked to true raises Checked, so with
                            // rbLoadLastMap_Checked attached this also sets mapUid from
                            // lastMapUid.
                            rbLoadLastMap.IsChecked = true;
                            rbAddNewMap.IsChecked = false;

                        }
                        else
                        {
                            // With no maps saved, adding a new map is the only choice offered.
                            isNewMap = true;

                            rbAddNewMap.Visibility = Visibility.Visible;

                            rbAddNewMap.IsChecked = true;
                            rbLoadLastMap.IsChecked = false;

                            rbLoadLastMap.Visibility = Visibility.Collapsed;
                            rbLoadOtherMaps.Visibility = Visibility.Collapsed;


                            cbListOfOtherMaps.Visibility = Visibility.Collapsed;

                        }

                    // Runs for both branches above. When the number of visible AddedCam elements
                    // equals the number of Camera elements, the add-new option is unchecked; for
                    // example, 4 cameras and 4 visible added cameras give true. The button itself
                    // stays visible.
                    if (checkIfAllCamsInMaps(savedEmapFileToBeCompared))
                            rbAddNewMap.IsChecked = false;



                    } //end of if saved emap info not available
                }
                else
                {
                    serverInfoUnavailable = true;
                }

            }
            else {
                serverInfoUnavailable = true;
            
            }

            //user can only exit if both cant
            if (serverInfoUnavailable && savedEmapInfoUnavailable)
            {
                //emapexit

                MessageBoxResult noServerInfoAlert = MessageBox.Show(EMAP_MUST_EXIT, "Warning", MessageBoxButton.OK, MessageBoxImage.Hand);

                // Only an OK result sets isEmapExiting; otherwise it keeps its default of false.
                if (noServerInfoAlert == MessageBoxResult.OK)
                {

                    isEmapExiting = true;
                }
                else
                {

                }


            }
            else
            {
                //continue to use
                isEmapExiting = false;

               

            }



        }
          /// <summary>
          /// Reads the CurrentMap attribute of Maps and returns UID to name for every other Map
          /// element. A missing Maps element or attribute throws inside the try, which leads to the
          /// restart handler. After that, whatever was collected is returned, possibly nothing.
          /// </summary>
          private Dictionary<string, string> getOtherMapNameUids(string xmlfile)
        {
           
            Dictionary<string, string> mapnameUids = new Dictionary<string, string>();

            string operationInfo = "Getting other map names from XML...";

            string currentMapUID = "";

            try
            {
                XElement xmlelement = XElement.Load(xmlfile);

                currentMapUID = xmlelement.Element("Maps").Attribute("CurrentMap").Value;//uid of cur map


                //get all maps
                IEnumerable<XElement> allMaps = from m in xmlelement.Descendants("Map")

                                                where m.Attribute("UID").Value != currentMapUID

                                                select m;

           

                //show other maps in combobox
                foreach (XElement map in allMaps)
                {

                    // The UID is the key, so two maps sharing a UID make Add throw, which ends up
                    // in the catch below.
                    mapnameUids.Add(map.Attribute("UID").Value, map.Attribute("MapName").Value);
                }




            }
            catch (Exception ex)
            {

                operationInfo = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, operationInfo) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;

                Utilities.RestartEmapForXmlFileExceptions(this, operationInfo, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK,
               MessageBoxImage.Hand, backupSavedXmlFile);


            }

            return mapnameUids;
        }

        /// <summary>
        /// Returns the name of the Map whose UID equals CurrentMap, stores that UID in lastMapUid
        /// as a side effect, and returns null when no map matches. After a load error it returns an
        /// empty string once the restart handler has run.
        /// </summary>
        private string getLastMapName(string xmlfile)
        {

            string lastMapName = "";

            string operationInfo = "Getting last map name from XML...";

            string currentMapUID = "";

            try
            {
                XElement xmlelement = XElement.Load(xmlfile);

                currentMapUID = xmlelement.Element("Maps").Attribute("CurrentMap").Value;//uid of last/current map

                // The UID is stored before the query, so it is set even when no Map carries it.
                lastMapUid = currentMapUID;

                //get all maps
                IEnumerable<String> allMaps = from m in xmlelement.Descendants("Map")

                                              where m.Attribute("UID").Value == currentMapUID

                                              select m.Attribute("MapName").Value;



                lastMapName = allMaps.FirstOrDefault();




            }
            catch (Exception ex)
            {

                operationInfo = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, operationInfo) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;

                Utilities.RestartEmapForXmlFileExceptions(this, operationInfo, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK,
               MessageBoxImage.Hand, backupSavedXmlFile);


            }

            return lastMapName;
        }

        /// <summary>
        /// Takes RoutedEventArgs rather than SelectionChangedEventArgs. It only shows the combo box
        /// and clears isNewMap; it leaves mapUid as it is.
        /// </summary>
        private void cbListOfOtherMaps_SelectionChanged(object sender, RoutedEventArgs e)
        {
            isNewMap = false;
            cbListOfOtherMaps.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// Returns the Cameras child of the file's root, or null when the root has none. After a
        /// load error it also returns null, once the restart handler has run.
        /// </summary>
        private XElement loadCamInfoFromXmlFile(string xmlFile)
        {

            XElement camElement = null;

            string operationInfo = "Loading camera info from XML...";

            try
            {

                XElement mapelement = XElement.Load(xmlFile);
                if (mapelement.Element("Cameras") != null)
                {
                    camElement = mapelement.Element("Cameras");
                }

            }
            catch (Exception ex)
            {

                operationInfo = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, operationInfo) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;

                Utilities.RestartEmapForXmlFileExceptions(this, operationInfo, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK,
               MessageBoxImage.Hand, backupSavedXmlFile);


            }

            return camElement;

        }

        /// <summary>
        /// Returns the channels of saved cameras that no server camera shares. Channels are
        /// compared as attribute strings, so "1" and "01" count as different. For example, saved
        /// channels 1, 2, 3 against server channels 1, 3 give [2].
        /// </summary>
        private List<int> findMissingCams(XElement camsOfServer, XElement camsOfEmap)
        {
            List<int> listMissingCams = new List<int>();
            bool isChannelExistent;

            //camchanged
            foreach (XElement camElementInEmap in camsOfEmap.Descendants("Camera"))
            {
                isChannelExistent = false;
                // The inner loop has no break, so it scans every server camera even after a match.
                foreach (XElement camElementInServer in camsOfServer.Descendants("Camera"))
                {

                    //if both channels are same
                    if (camElementInServer.Attribute("Channel").Value == camElementInEmap.Attribute("Channel").Value)
                    {
                        isChannelExistent = true;

                    }

                }

                if (!isChannelExistent)
                {

                    //channel not existent in server
                    listMissingCams.Add(Convert.ToInt32(camElementInEmap.Attribute("Channel").Value));


                }
            }

            return listMissingCams;

        }

        /// <summary>
        /// Counts AddedCam elements anywhere in the file; the result is 0 after a load error.
        /// </summary>
        private int getAddedCamsCountInXmlFile(string xmlfile)
        {
            string operationInfo = "Getting added camera count from XML...";
            int addedCamsCount = 0;
            try
            {
                XElement xmlelement = XElement.Load(xmlfile);

                addedCamsCount = xmlelement.Descendants("AddedCam").Count();//number of added cams





            }
            catch (Exception ex)
            {

                operationInfo = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, operationInfo) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;

                Utilities.RestartEmapForXmlFileExceptions(this, operationInfo, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK,
               MessageBoxImage.Hand, backupSavedXmlFile);


            }

            return addedCamsCount;
        }

        /// <summary>
        /// For each missing channel, sets Visible to "false" on the first AddedCam with that
        /// channel, then saves the whole file once. With an empty list, the file is neither loaded
        /// nor saved.
        /// </summary>
        private void hideMissingAddedCams(string xmlfile, List<int> listOfMissingCams)
        {

            string operationInfo = "Making missing added cameras invisible in XML...";
            if (listOfMissingCams.Count > 0)
            {

                try
                {
                    XElement xmlFileElement = XElement.Load(xmlfile);

                    int channelInt;
                    foreach (int channel in listOfMissingCams)
                    {
                        foreach (XElement addedCam in xmlFileElement.Descendants("AddedCam"))
                        {
                            channelInt = Convert.ToInt32(addedCam.Attribute("Channel").Value);

                            if (channelInt == channel)
                            {

                                addedCam.Attribute("Visible").Value = "false";
                                break; //since channels are unique. I dont expect that there are more channel to find. so end loop.
                            }

                        }
                    }

                    // Saved only after all channels are handled, so a failure partway leaves the
                    // file on disk unchanged.
                    xmlFileElement.Save(xmlfile);

                }
                catch (Exception ex)
                {

                    operationInfo = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, operationInfo) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;

                    Utilities.RestartEmapForXmlFileExceptions(this, operationInfo, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK,
                   MessageBoxImage.Hand, backupSavedXmlFile);


                }
            }

        }

        /// <summary>
        /// Copies the server's name, IP and host name onto the saved file's root, with fallbacks.
        /// It then replaces every saved Camera with the server's Camera elements and syncs each
        /// AddedCam's visibility and microphone setting with the camera on the same channel. Each
        /// microphone fragment is reported at most once, and the file is saved only if every step
        /// succeeded.
        /// </summary>
        private void updateSavedEmapXmlFile(string serverXml, string eMapXml, out string micOnOffChangeDetails)
        {


            string operationInfo = "Updating saved info in XML...";
            micOnOffChangeDetails = "";

            bool micOnChanged = false, micOffChanged = false;


            try
            {

                XElement xmlFileOfServerElement = XElement.Load(serverXml);
                XElement xmlFileOfEmapElement = XElement.Load(eMapXml);

                //update server info in xml of emap
                if (xmlFileOfServerElement.Attribute("ServerName") != null)
                {
                    // The saved root must already carry these attributes, since setting Value on a
                    // missing attribute throws and jumps to the catch before anything is saved.
                    xmlFileOfEmapElement.Attribute("ServerName").Value = xmlFileOfServerElement.Attribute("ServerName").Value;
                }
                else
                {
                    xmlFileOfEmapElement.Attribute("ServerName").Value = "Unknown Server";
                }
                if (xmlFileOfServerElement.Attribute("ServerIP") != null)
                {
                    xmlFileOfEmapElement.Attribute("ServerIP").Value = xmlFileOfServerElement.Attribute("ServerIP").Value;
                }
                else
                {
                    xmlFileOfEmapElement.Attribute("ServerIP").Value = "N/A";
                }
                if (xmlFileOfServerElement.Attribute("ServerHostName") != null)
                {
                    xmlFileOfEmapElement.Attribute("ServerHostName").Value = xmlFileOfServerElement.Attribute("ServerHostName").Value;
                }
                else
                {
                    xmlFileOfEmapElement.Attribute("ServerHostName").Value = "N/A";
                }
                // Removes Camera elements at any depth in the saved file. The server's elements
                // already have a parent, so LINQ to XML adds copies under Cameras and leaves the
                // server document as it was.
                xmlFileOfEmapElement.Descendants("Camera").Remove();

                // Needs a Cameras element in the saved file; without one the call throws and the
                // saved file on disk stays unchanged.
                xmlFileOfEmapElement.Element("Cameras").Add(xmlFileOfServerElement.Descendants("Camera"));

                if (xmlFileOfEmapElement.Descendants("AddedCam").Count() > 0)
                {

                    foreach (XElement addedCam in xmlFileOfEmapElement.Descendants("AddedCam"))
                    {
                        addedCam.Attribute("Visible").Value = "false"; //hide first and unhide again until chk channel is found

                        // Channels are compared as integers here, unlike findMissingCams, so "01"
                        // matches "1" in this method.
                        int addedCamChannel = Convert.ToInt32(addedCam.Attribute("Channel").Value);

                        foreach (XElement videoCam in xmlFileOfEmapElement.Descendants("Camera"))
                        {
                            int videoCamChannel = Convert.ToInt32(videoCam.Attribute("Channel").Value);

                            if (addedCamChannel == videoCamChannel)
                            {
                                //microphone
                                if (addedCam.Attribute("Microphone") == null)
                                {
                                    // An added camera with no Microphone attribute starts as
                                    // "Off", so a server camera set to "On" counts as turned on.
                                    addedCam.SetAttributeValue("Microphone", "Off");
                                }

                                //if channel exist in serverobj, unhide cam
                                addedCam.Attribute("Visible").Value = "true";


                                // Only On and Off, matched exactly and case-sensitively, are
                                // synced; any other value on either side leaves the added camera's
                                // setting as it is. For example, a server "On" with a saved "Off"
                                // becomes "On" and appends the turned-on fragment once, however
                                // many cameras change.
                                if (string.Compare(videoCam.Attribute("Microphone").Value, "On") == 0 &&
                                   string.Compare(addedCam.Attribute("Microphone").Value, "Off") == 0)
                                {
                                    //turned on
                                    addedCam.Attribute("Microphone").Value = "On";

                                    if (!micOnChanged)
                                    {

                                        micOnOffChangeDetails += CAM_MIC_TURNED_ON;

                                        micOnChanged = true;
                                    }


                                }
                                else if (string.Compare(videoCam.Attribute("Microphone").Value, "Off") == 0 &&
                                   string.Compare(addedCam.Attribute("Microphone").Value, "On") == 0)
                                {
                                    //turned off
                                    addedCam.Attribute("Microphone").Value = "Off";

                                    if (!micOffChanged)
                                    {

                                        micOnOffChangeDetails += CAM_MIC_TURNED_OFF;

                                        micOffChanged = true;
                                    }


                                }

                                // Stops at the first server camera with a matching channel.
                                break;



                            }


                        }
                    }


                }
                // Reached only when nothing above threw, so the file is written all at once or not
                // at all.
                xmlFileOfEmapElement.Save(eMapXml);

            }
            catch (Exception ex)
            {
                operationInfo = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, operationInfo) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;

                Utilities.RestartEmapForXmlFileExceptions(this, operationInfo, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK,
               MessageBoxImage.Hand, backupSavedXmlFile);


            }



        }

        /// <summary>
        /// Counts Map elements at any depth; the result is 0 after a load error, once the restart
        /// handler has run.
        /// </summary>
        private int getMapCountInFile(string xmlfile)
        {
            string operationInfo = "Getting map count from XML...";
            int mapCount = 0;
            try
            {
                XElement xmlelement = XElement.Load(xmlfile);

                mapCount = xmlelement.Descendants("Map").Count();




            }
            catch (Exception ex)
            {

                operationInfo = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, operationInfo) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;

                Utilities.RestartEmapForXmlFileExceptions(this, operationInfo, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK,
               MessageBoxImage.Hand, backupSavedXmlFile);


            }

            return mapCount;
        }

       /// <summary>
       /// Returns true when the count of AddedCam elements whose Visible is "true"
       /// (case-insensitive) equals the count of Camera elements. Only the counts are compared, not
       /// the channels, so 0 cameras and 0 visible added cameras also give true. The result is
       /// false after any error.
       /// </summary>
       private bool checkIfAllCamsInMaps(string xmlfile)
        {
            bool isAllCamsInMaps = false;

            string operationInfo = "Checking if all cameras are in map...";


            try
            {
                XElement xmlelement = XElement.Load(xmlfile);

                int videoCamsCount = xmlelement.Descendants("Camera").Count();

                IEnumerable<XElement> addedVisibleCams = from ac in xmlelement.Descendants("AddedCam")

                                            where string.Compare(ac.Attribute("Visible").Value, "true", true) == 0

                                            select ac;


                if (addedVisibleCams.Count()==videoCamsCount)
                {

                    isAllCamsInMaps = true;

                }





            }
            catch (Exception ex)
            {

                operationInfo = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, operationInfo) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;

                Utilities.RestartEmapForXmlFileExceptions(this, operationInfo, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK,
               MessageBoxImage.Hand, backupSavedXmlFile);


            }

            return isAllCamsInMaps;
        }

       

        /// <summary>
        /// An empty mapUid marks the choice of a new map for the caller.
        /// </summary>
        private void rbAddNewMap_Checked(object sender, RoutedEventArgs e)
        {
            isNewMap = true;
            mapUid = "";
            // The null check guards calls made before cbListOfOtherMaps is assigned, as can happen
            // while InitializeComponent is still running.
            if (cbListOfOtherMaps != null)
            {

                cbListOfOtherMaps.Visibility = Visibility.Collapsed;

            }


                       
        }

        private void rbLoadLastMap_Checked(object sender, RoutedEventArgs e)
        {
            isNewMap = false;
            // lastMapUid is null until getLastMapName has run.
            mapUid = lastMapUid;
            if (cbListOfOtherMaps != null)
            {

                cbListOfOtherMaps.Visibility = Visibility.Collapsed;

            }

        }

        private void rbLoadOtherMaps_Checked(object sender, RoutedEventArgs e)
        {
            isNewMap = false;
            // The map shown picked in the list, or the last map while none is picked.
            mapUid = (cbListOfOtherMaps.SelectedItem != null) ? ((ComboBoxMapItem)cbListOfOtherMaps.SelectedItem).MapUID : lastMapUid;
            cbListOfOtherMaps.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Keeps mapUid in step with the picked item while the user changes the selection.
        /// </summary>
        private void cbListOfOtherMaps_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //get map uid of other selected map
            mapUid = ((ComboBoxMapItem)cbListOfOtherMaps.SelectedItem).MapUID;


        }

        /// <summary>
        /// Closes the dialog with true only when one of the three options is checked; otherwise the
        /// dialog stays open. IsChecked is a nullable bool, hence the comparison with true.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (rbAddNewMap.IsChecked == true ||
                rbLoadLastMap.IsChecked == true || rbLoadOtherMaps.IsChecked == true)
            {
                
                DialogResult = true;
            }

               

        }

        /// <summary>
        /// Setting DialogResult closes a dialog opened with ShowDialog and hands false to the
        /// caller.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            //continue to exit emap
            DialogResult = false;
        }
    }
}
