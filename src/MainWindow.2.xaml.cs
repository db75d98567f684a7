/*
 * Sets up a map viewing session in the main window and keeps its map XML files in step with it.
 * The constructor builds the data folder paths, then takes one of four startup paths chosen by the
 * emapInternal and isNewMap flags. A new map hides the map panes and only loads server
 * information. An existing map loads the saved XML, fills the map, camera and network-node trees,
 * picks the map to show and displays it; on the branch where emapInternal is false it also
 * refreshes the backup copy. Each XML helper loads a whole file with XElement, changes one part
 * and saves it, and sends any exception to Utilities.RestartEmapForXmlFileExceptions.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Media.Effects;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Linq;
using System.Xml.Linq;

namespace EMapCamCoverage
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region member variables

        /// <summary>
        /// Labels for the three view buttons, read by index 0 to 2 in the constructor, so the order
        /// must match btnSatelliteView, btnFloorPlan and btnHandDrawing.
        /// </summary>
        private string[] map_view_collection = { "Satellite View", "Floorplan View", "Handdrawing" };

        /// <summary>
        /// Tree icons are loaded from pack URIs that point at resources embedded in the
        /// application, so no file on disk is read for them.
        /// </summary>
        private BitmapImage mapIconInMapTree = new BitmapImage(new Uri("pack://application:,,,/Resources/iconmap.png", UriKind.RelativeOrAbsolute));
        private BitmapImage camIconInCamTree = new BitmapImage(new Uri("pack://application:,,,/Resources/iconcam.png", UriKind.RelativeOrAbsolute));
        private BitmapImage switchIconInSwTree = new BitmapImage(new Uri("pack://application:,,,/Resources/iconswitch.png", UriKind.RelativeOrAbsolute));
        private BitmapImage antennaIconInAntTree = new BitmapImage(new Uri("pack://application:,,,/Resources/iconantenna.png", UriKind.RelativeOrAbsolute));

        /// <summary>
        /// Channel list that the constructor copies into cbChannelNumber once the loading calls
        /// have filled it; a channel added here after startup does not appear in the combo box.
        /// </summary>
        private List<CameraBasicInfo> listOfCamBasicInfo = new List<CameraBasicInfo>();

        private bool isBmsNotBmi = false;
        private bool isViewModified = false;
        private bool lowerThanSystemDpi = false;
        private bool isScaleApplied = false;
        private bool fpIuFits = false;
        private bool fpPixelDimMatters = false;
        private bool viewSizeChanged = false;
        private bool modifyOverSizedView = false;
        private double overSizedScaleUpInitValue = 0.0;
        private BitmapImage bmi = new BitmapImage();
        private BitmapImage bms = new BitmapImage();

        private bool isViewSaved = false;

        private double shiftXByUser = 0.0;
        private double shiftYByUser = 0.0;

        private List<DependencyObject> hitResultsList = new List<DependencyObject>();
        #endregion

        /// <summary>
        /// Returns the saved XML path. In the constructor it is assigned only on the branch where
        /// emapInternal is false, from the first matching saved file or from the name rebuilt from
        /// a backup.
        /// </summary>
        public string OriginalSavedDataFile
        {
            get
            {
                return originalSavedXmlFile;
            }
        }

        /// <summary>
        /// Returns the backup path found on the branch where emapInternal is false. Every XML
        /// helper below passes this value to the restart routine when a file operation fails.
        /// </summary>
        public string BackupSavedDataFile
        {
            get
            {
                return backupSavedXmlFile;
            }
        }

        #region constructor
        /// <summary>
        /// Constructor to create a new REALTIME VIEWING SESSION/WINDOW
        /// </summary>
        /// <param name="isNewMap">Flag to indicate a NEW VIEW/MAP needs to be CREATED/Drawn</param>
        /// <param name="isNewServer">Flag to indicate a NEW SERVER is being ADDED into the database</param>
        /// <param name="selectedMapUid">UID for the MAP/VIEW selected</param>
        /// <param name="emapInternal">Flag indicating this call was originated internally from the EMAP_DVR</param>
        /// <param name="numberOfChannels">Number of cameras connected to this EMAP_DVR.</param>
        /// <param name="loadedMapFilePath">The file path to a view to be loaded inside this EMap VIEWING SESSION</param>
        /// <param name="hasServerInfoChanged">Flags if this is connection to a new or a previous server</param>
        public MainWindow(bool isNewMap, bool isNewServer, string selectedMapUid, bool emapInternal,
            int numberOfChannels, string loadedMapFilePath, bool hasServerInfoChanged)
        {
            // Must run first, because every named control used below is created here.
            InitializeComponent();
            // The handler below puts the window back to maximized whenever it is restored, so the
            // session always fills the screen.
            SizeChanged += new SizeChangedEventHandler(MainWindow_SizeChanged);

            this.isNewServer = isNewServer;

            // Caps the window at the primary screen size, so the maximized window does not spread
            // across several monitors.
            this.MaxWidth = SystemParameters.PrimaryScreenWidth;
            this.MaxHeight = SystemParameters.PrimaryScreenHeight;

            // The info tree pane may vary between its minimum constant and 200, while the entity
            // pane has a minimum of 200 and a maximum set by its constant.
            cdInfoTreepane.MaxWidth = 200.0;
            cdInfoTreepane.MinWidth = INFO_TREE_PANE_WIDTH_MIN;

            cdInfoTreepane.Width = new GridLength(INFO_TREE_PANE_WIDTH_MIN);

            cdEntityPane.MaxWidth = ENTITY_PANE_WIDTH_MAX;
            cdEntityPane.MinWidth = 200.0;

            // The entity pane starts at the info pane's minimum constant. WPF keeps the rendered
            // column within MinWidth and MaxWidth.
            cdEntityPane.Width = new GridLength(INFO_TREE_PANE_WIDTH_MIN);
            colDivider1.Width = new GridLength(3.0);
            colDivider2.Width = new GridLength(3.0);

            WindowState = WindowState.Maximized;

            btnSatelliteView.Content = map_view_collection[0];
            btnFloorPlan.Content = map_view_collection[1];
            btnHandDrawing.Content = map_view_collection[2];

            // Drops the last seven characters of the saved-file name constant to get the prefix
            // used to recognise saved files. For example, a 20-character constant keeps its first
            // 13 characters. The constant must be at least seven characters long, or Substring
            // throws.
            savedEmapXmlPrefix = Utilities.SAVED_FILE_FOR_EMAP.Substring(0, Utilities.SAVED_FILE_FOR_EMAP.Length - 7);
            // The upper bound of the valid switch range is written into the message as the literal
            // 10.
            txtblkNetNodeIdValidRange.Text = string.Format("Valid switch number is between 1 and {0}.", 10);
            txtblkNetNodeIdInUse.Text = NETNODE_ID_IN_USE;
            txtblkSelectionNetworkNode.Text = SELECTION_AMAONG_NETWORK_NODES;

            // Paths are joined by plain string concatenation, so the folder constants must carry
            // their own leading separators. Only the temp and saved folders get a trailing
            // backslash here, so file names can be appended to them directly.
            videoServerInfoPath = Environment.GetFolderPath(Utilities.COMMON_APPLICATION_FOLDER) + Utilities.VIDEOSERVERINFO_FOLDER;
            mapDataPath = Environment.GetFolderPath(Utilities.COMMON_APPLICATION_FOLDER) + Utilities.EMAP_MAIN_FOLDER;
            tempFilePath = mapDataPath + Utilities.TEMPFILE_DIRECTORY + "\\";
            savedFilePath = mapDataPath + Utilities.SAVEDFILE_DIRECTORY + "\\";
            // The temp XML is the working copy that edits act on, and the saved XML lives in its
            // own folder. Both depend on mapDataPath, built just above.
            currentViewTempFile = tempFilePath + Utilities.CURRENT_VIEW_CAPTURED;
            savedEmapFile = savedFilePath + Utilities.SAVED_FILE_FOR_EMAP;
            tempEmapFile = tempFilePath + Utilities.TEMP_FILE_FOR_EMAP;

            listOfSwitches = new List<SwitchEntity>();
            listOfNetNodes = new List<NetNodeEntity>();

            // Tags each network tree with the node type it holds, so code that reads a tree's Tag
            // can tell the switch tree from the antenna tree.
            SwitchInfoTree.Tag = NetNodeType.SwitchNode;
            AntennaInfoTree.Tag = NetNodeType.AntennaNode;

            // A session starts with no unsaved changes.
            isMapSaved = true;
            this.emapInternal = emapInternal;

            // This branch runs when the window was opened from inside the recorder. The else
            // branch at the bottom handles a start from outside it, which also reads and repairs
            // the saved and backup files.
            if (emapInternal)
            {
                if (isNewMap)
                {
                    isMapLoaded = false;
                    addingNewMap = true;
                    // A new map starts with the info panes collapsed and all map panes hidden, so
                    // only the view choice is offered until a view type is picked.
                    collapseInfoPanes();

                    btnAddNewMap.IsEnabled = false;

                    tabGroup.IsEnabled = true;

                    gbMapConfiguration.Visibility = Visibility.Hidden;
                    gbMapDetail.Visibility = Visibility.Hidden;
                    svWebBrowser.Visibility = Visibility.Collapsed;
                    cvLayoutPane.Visibility = Visibility.Collapsed;
                    gdMapLocation.Visibility = Visibility.Collapsed;
                    bdPanZoomPane.Visibility = Visibility.Hidden;

                    // Placeholder server details stay in place unless loading the server
                    // information replaces them.
                    currentVideoServer = new VideoServerEntity();
                    currentVideoServer.VServerName = "Server Name Not Available";
                    currentVideoServer.VServerIP = "Server IP Not Available";
                    currentVideoServer.VServerHostname = "videoserver.example";

                    allCamsInMaps = false;

                    // On this branch the server info file is read from the map data folder. The
                    // outside-start branch reads it from videoServerInfoPath.
                    string fileOfServerInfo = mapDataPath + Utilities.FILE_FOR_VIDEOSERVER_INFO;

                    // Loads server and camera data using the channel count passed in by the
                    // caller. Only after that does the temp XML get created from it.
                    loadVideoServerInfo(fileOfServerInfo, numberOfChannels);

                    createTempXmlFileForServer(tempEmapFile);

                    isViewJustLoaded = true;

                    // the save session file name
                    originalMapFileName = string.Format(Utilities.SAVED_FILE_FOR_EMAP, currentVideoServer.VServerUid.ToString());
                    originalMapDirectory = savedFilePath;
                }
                else // not a new map
                {
                    isMapLoaded = true;

                    // to get the outdated file info
                    originalMapFileName = string.Empty;
                    originalMapDirectory = string.Empty;
                    // Splits the path of the view being loaded into a file name and a directory,
                    // returned through the out parameters.
                    Utilities.GetMapFileInfo(loadedMapFilePath, out originalMapFileName, out originalMapDirectory);
                    // end code get outdated file info

                    // if the view is loaded from emap DVR,then this xml is the current saved file
                    string[] xmlFilesExist = Directory.GetFiles(savedFilePath, Utilities.SAVED_EMAP_FILE_PATTERN, SearchOption.TopDirectoryOnly);
                    currentSavedEmapXml = xmlFilesExist[0];

                    btnPrintMap.Visibility = Visibility.Visible;
                    btnPrintMap.IsEnabled = true;
                    // The canvas transform is set up before the panes are shown and before the map
                    // is drawn further down.
                    canvasTransform();

                    addingNewMap = false;
                    expandInfoPanes();

                    tabGroup.IsEnabled = true;

                    tabGroup.SelectedIndex = 0;
                    spViewGroup.Visibility = Visibility.Collapsed;
                    gdEmptyView.Visibility = Visibility.Collapsed;
                    svWebBrowser.Visibility = Visibility.Collapsed;

                    bdPanZoomPane.Visibility = Visibility.Visible;
                    cvLayoutPane.Visibility = Visibility.Visible;

                    gbMapConfiguration.Visibility = Visibility.Visible;
                    gbMapDetail.Visibility = Visibility.Visible;
                    gdMapLocation.Visibility = Visibility.Collapsed;

                    currentVideoServer = new VideoServerEntity();
                    currentVideoServer.VServerName = "Server Name Not Available";
                    currentVideoServer.VServerIP = "Server IP Not Available";
                    currentVideoServer.VServerHostname = "videoserver.example";

                    // Fills currentListOfMaps, listOfNetNodes and the camera data from the saved
                    // file. The result records whether every camera is placed on a map.
                    allCamsInMaps = loadSavedInfoFromSavedEmapFile(currentSavedEmapXml);
                    // Reads the CurrentMap attribute. When it is missing the string is empty and
                    // no map matches, which leads to the fallback below.
                    currentMapUidStr = getCurrentMapUidStr(currentSavedEmapXml);

                    MapEntity activeMap = null;
                    foreach (MapEntity map in currentListOfMaps)
                    {
                        // to show all maps from the saved xml
                        addMapInMapInfoPane(map);

                        // the current map is needed for xml updating
                        currentMap = map;

                        // Each map is compared as text with the stored uid, but the loop keeps
                        // going so that every map and camera still reaches the trees.
                        if (string.Compare(map.MapUid.ToString(), currentMapUidStr) == 0)
                        {
                            activeMap = map;
                        }

                        foreach (CameraEntity cam in map.ListOfCamera)
                        {
                            // to refresh all cameras in the saved xml
                            addCameraInCamInfoPane(cam);
                        }
                    }

                    // If no map matched, the last map listed (left in currentMap by the loop) is
                    // opened, and it is recorded as current in the saved file and the working copy
                    // that edits act on, as for a launch from the recorder.
                    if (activeMap == null && currentMap != null)
                    {
                        updateLastMapInXml(currentSavedEmapXml, currentMap.MapUid.ToString());
                        updateLastMapInXml(tempEmapFile, currentMap.MapUid.ToString());
                    }
                    currentMap = activeMap ?? currentMap;

                    // Network nodes are added after all maps are in the trees. The two flags
                    // passed here are the same ones used on every startup path.
                    foreach (NetNodeEntity netNode in listOfNetNodes)
                    {
                        addNetNodeInNetNodeInfoPane(netNode, false, true);
                    }

                    CamInfoPane.IsExpanded = true;
                    SwitchInfoPane.IsExpanded = true;
                    AntennaInfoPane.IsExpanded = true;

                    // some settings for startup window
                    spCamInMapMsg.Visibility = Visibility.Collapsed;
                    txtblkCamNotInMapReminder.Visibility = Visibility.Collapsed;
                    btnEdit.IsEnabled = true;
                    btnSaveMap.IsEnabled = false;
                    btnDeleteMap.IsEnabled = true;
                    btnAddNewMap.IsEnabled = true;
                    isCameraEditable = false;
                    isMapBeingEdited = false;
                    currentSelectedCamChannel = 0;

                    gbCamDetail.Visibility = Visibility.Collapsed;
                    // The handler is detached while the name is set in code, so loading the map is
                    // not treated as a user edit. It is attached again right after.
                    tbMapName.TextChanged -= tbMapName_TextChanged;
                    tbMapName.Text = currentMap.MapName;
                    tbMapName.TextChanged += tbMapName_TextChanged;
                    tbMapName.IsEnabled = false;
                    // The map is drawn last, once currentMap, the name box and the edit state are
                    // all set.
                    displayCurrentMap(cvLayoutPane, false);
                }

                // Runs for both internal cases, after the server details have been loaded or left
                // as placeholders.
                lblServerName.Content = currentVideoServer.VServerName;
                lblServerIP.Content = currentVideoServer.VServerIP;

                ServerInfoPane.IsExpanded = true;

                // The channel combo box is filled only at startup, from the camera list built by
                // the loading calls above.
                foreach (CameraBasicInfo cbi in listOfCamBasicInfo)
                {
                    cbChannelNumber.Items.Add(cbi.Channel);
                }

                btnEditCamInfo.Visibility = Visibility.Visible;
            }
            else // not started from inside EMap
            {
                // Looks for saved files and backup files in the saved folder. Only the first match
                // of each kind is used.
                string[] xmlFilesExist = Directory.GetFiles(savedFilePath, Utilities.SAVED_EMAP_FILE_PATTERN, SearchOption.TopDirectoryOnly);
                string[] bakFilesExist = Directory.GetFiles(savedFilePath, Utilities.SAVED_EMAP_FILE_BACKUP, SearchOption.TopDirectoryOnly);

                if (xmlFilesExist.Length > 0)
                {
                    originalSavedXmlFile = xmlFilesExist[0];
                    originalDataFound = true;
                }
                else
                {
                    originalDataFound = false;
                }

                if (bakFilesExist.Length > 0)
                {
                    backupDataFound = true;
                    backupSavedXmlFile = bakFilesExist[0];
                }
                else
                {
                    backupDataFound = false;
                }

                // When there is no saved XML but a backup exists, the saved file is rebuilt from
                // it. Its name is the backup name with the extension changed, so "X.bak" becomes
                // "X.xml".
                if (!originalDataFound)
                {
                    if (backupDataFound)
                    {
                        originalSavedXmlFile = Path.ChangeExtension(backupSavedXmlFile, ".xml");
                        XmlFileHandler.RestoreSavedEmapFileFromBackup(backupSavedXmlFile, originalSavedXmlFile, this);
                    }
                }

                // When neither file was found, originalSavedXmlFile is left as it was and that
                // value is used as the current saved XML.
                currentSavedEmapXml = originalSavedXmlFile;

                string fileOfServerInfo = videoServerInfoPath + Utilities.FILE_FOR_VIDEOSERVER_INFO;

                isMapSaved = true;
                if (isNewMap)
                {
                    addingNewMap = true;
                    collapseInfoPanes();

                    btnAddNewMap.IsEnabled = false;
                    btnAddNewMap.Visibility = Visibility.Collapsed;
                    btnCancelAddNewMap.IsEnabled = true;
                    btnCancelAddNewMap.Visibility = Visibility.Visible;

                    tabGroup.IsEnabled = true;

                    gbMapConfiguration.Visibility = Visibility.Hidden;
                    gbMapDetail.Visibility = Visibility.Hidden;
                    svWebBrowser.Visibility = Visibility.Collapsed;
                    cvLayoutPane.Visibility = Visibility.Collapsed;
                    gdMapLocation.Visibility = Visibility.Collapsed;
                    bdPanZoomPane.Visibility = Visibility.Hidden;

                    currentVideoServer = new VideoServerEntity();
                    currentVideoServer.VServerName = "Server Name Not Available";
                    currentVideoServer.VServerIP = "Server IP Not Available";
                    currentVideoServer.VServerHostname = "videoserver.example";
                    allCamsInMaps = false;

                    // A new server has no saved data yet. Its information comes from the video
                    // server info folder with a channel count of 0, and the temp XML is then
                    // created from it.
                    if (isNewServer)
                    {
                        loadVideoServerInfo(fileOfServerInfo, 0);
                        createTempXmlFileForServer(tempEmapFile);
                    }
                    else // build cameras in servers in current srever xml info
                    {
                        // Adding a map to a known server first loads all existing maps and
                        // cameras, so they show in the trees alongside the new one.
                        allCamsInMaps = loadSavedInfoFromSavedEmapFile(currentSavedEmapXml);

                        foreach (MapEntity map in currentListOfMaps)
                        {
                            // to show all maps from the saved xml
                            addMapInMapInfoPane(map);

                            // the current map is needed for xml updating
                            currentMap = map;

                            foreach (CameraEntity cam in map.ListOfCamera)
                            {
                                // to refresh all cameras in the saved xml
                                addCameraInCamInfoPane(cam);
                            }
                        }

                        // currentMap was set inside the loop only so the trees could be filled. It
                        // is cleared because the map being added is not yet the current one.
                        currentMap = null;

                        foreach (NetNodeEntity netNode in listOfNetNodes)
                        {
                            addNetNodeInNetNodeInfoPane(netNode, false, true);
                        }

                        // fn starts as a description of this step. On failure it is turned into
                        // the full error message shown before the restart.
                        string fn = "Backing up Emap XML file...";
                        try
                        {
                            // Copies the saved XML over a file with the same name and a .bak
                            // extension, overwriting any older backup. This keeps a backup that
                            // matches the data just loaded.
                            string backupName = Path.ChangeExtension(currentSavedEmapXml, ".bak");
                            FileInfo fi = new FileInfo(currentSavedEmapXml);
                            fi.CopyTo(backupName, true);
                        }
                        catch (Exception)
                        {
                            fn = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, fn) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                            Utilities.RestartEmapForXmlFileExceptions(this, fn, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                MessageBoxButton.OK, MessageBoxImage.Hand, backupSavedXmlFile);
                        }
                    }

                    // The server labels are set after either branch, so they show the loaded
                    // values or the placeholders.
                    lblServerName.Content = currentVideoServer.VServerName;
                    lblServerIP.Content = currentVideoServer.VServerIP;

                    ServerInfoPane.IsExpanded = true;

                    foreach (CameraBasicInfo cbi in listOfCamBasicInfo)
                    {
                        cbChannelNumber.Items.Add(cbi.Channel);
                    }
                    // Marks the view as just loaded, the same way the internal new-map path does.
                    isViewJustLoaded = true;
                }
                else // map isnt new, there is data for the view
                {
                    btnPrintMap.Visibility = Visibility.Visible;
                    btnPrintMap.IsEnabled = true;
                    canvasTransform();

                    addingNewMap = false;
                    expandInfoPanes();

                    tabGroup.IsEnabled = true;

                    tabGroup.SelectedIndex = 0;
                    spViewGroup.Visibility = Visibility.Collapsed;
                    gdEmptyView.Visibility = Visibility.Collapsed;
                    svWebBrowser.Visibility = Visibility.Collapsed;

                    bdPanZoomPane.Visibility = Visibility.Visible;
                    cvLayoutPane.Visibility = Visibility.Visible;

                    gbMapConfiguration.Visibility = Visibility.Visible;
                    gbMapDetail.Visibility = Visibility.Visible;
                    gdMapLocation.Visibility = Visibility.Collapsed;

                    currentVideoServer = new VideoServerEntity();
                    currentVideoServer.VServerName = "Server Name Not Available";
                    currentVideoServer.VServerIP = "Server IP Not Available";
                    currentVideoServer.VServerHostname = "videoserver.example";

                    // Loads the saved file that was found or restored above. Maps are then matched
                    // against the uid passed in by the caller, not against the CurrentMap
                    // attribute stored in the file.
                    allCamsInMaps = loadSavedInfoFromSavedEmapFile(currentSavedEmapXml);

                    MapEntity activeMap = null;
                    foreach (MapEntity map in currentListOfMaps)
                    {
                        // to show all maps from the saved xml
                        addMapInMapInfoPane(map);

                        // the current map is needed for xml updating
                        currentMap = map;

                        // Uses a case-sensitive text comparison, so selectedMapUid must be in the
                        // same text form that MapUid.ToString produces.
                        if (string.Compare(map.MapUid.ToString(), selectedMapUid) == 0)
                        {
                            activeMap = map;
                        }

                        foreach (CameraEntity cam in map.ListOfCamera)
                        {
                            // to refresh all cameras in the saved xml
                            addCameraInCamInfoPane(cam);
                        }
                    }

                    // If no map matched, currentMap is null here and the else branch returns. The
                    // constructor then stops without filling the network tree, the server labels
                    // or the channel list.
                    currentMap = activeMap;
                    if (currentMap != null)
                    {
                        foreach (NetNodeEntity netNode in listOfNetNodes)
                        {
                            addNetNodeInNetNodeInfoPane(netNode, false, true);
                        }

                        // some settings for startup window
                        spCamInMapMsg.Visibility = Visibility.Collapsed;
                        txtblkCamNotInMapReminder.Visibility = Visibility.Collapsed;
                        btnEdit.IsEnabled = true;
                        btnSaveMap.IsEnabled = false;
                        btnDeleteMap.IsEnabled = true;
                        btnAddNewMap.IsEnabled = true;
                        isCameraEditable = false;
                        isMapBeingEdited = false;
                        currentSelectedCamChannel = 0;

                        lblServerName.Content = currentVideoServer.VServerName;
                        lblServerIP.Content = currentVideoServer.VServerIP;

                        ServerInfoPane.IsExpanded = true;

                        foreach (CameraBasicInfo cbi in listOfCamBasicInfo)
                        {
                            cbChannelNumber.Items.Add(cbi.Channel);
                        }

                        gbCamDetail.Visibility = Visibility.Collapsed;
                        tbMapName.TextChanged -= tbMapName_TextChanged;
                        tbMapName.Text = currentMap.MapName;
                        tbMapName.TextChanged += tbMapName_TextChanged;
                        tbMapName.IsEnabled = false;

                        displayCurrentMap(cvLayoutPane, false);

                        // Only when the server details have changed is the saved file exported for
                        // the recorder. This runs before CurrentMap is updated below.
                        if (hasServerInfoChanged)
                        {
                            exportXmlForDVR(currentSavedEmapXml, false);
                        }

                        // The opened map is stored as CurrentMap so the next launch from inside
                        // the recorder reopens it, and in the working copy that edits act on.
                        updateLastMapInXml(currentSavedEmapXml, currentMap.MapUid.ToString());
                        updateLastMapInXml(tempEmapFile, currentMap.MapUid.ToString());

                        // The backup is taken after CurrentMap is written, so the .bak file
                        // already records the map that was opened.
                        string fn = "Backing up Emap XML file...";
                        try
                        {
                            string backupName = Path.ChangeExtension(currentSavedEmapXml, ".bak");
                            FileInfo fi = new FileInfo(currentSavedEmapXml);
                            fi.CopyTo(backupName, true);
                        }
                        catch (Exception)
                        {
                            fn = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, fn) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                            Utilities.RestartEmapForXmlFileExceptions(this, fn, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                MessageBoxButton.OK, MessageBoxImage.Hand, backupSavedXmlFile);
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Only the Normal state is switched back, so minimizing still works. Together with the
        /// size limits set in the constructor, this keeps the window full-screen.
        /// </summary>
        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.WindowState == WindowState.Normal)
            {
                this.WindowState = WindowState.Maximized;
            }
        }
        /// <summary>
        /// Sets the name, model and IP of the camera with the given channel, found under the root's
        /// Cameras element, and saves the file in place.
        /// </summary>
        private void updateCamInfoInXmlFile(string xmlfile, int channel, string name, string model, string ip)
        {
            string funcName = "Updating a camera info in XML...";
            try
            {
                XElement loadedData = XElement.Load(xmlfile);
                // The int cast on the attribute throws when a Camera has no channel attribute or
                // its value is not a number. That exception is handled by the catch below.
                var camEntry = from cam in loadedData.Element("Cameras").Descendants("Camera")
                               where (int)cam.Attribute(Utilities.KEY_VALUE_CAMERA_CHANNEL) == channel
                               select cam;

                // SingleOrDefault gives null when no camera has this channel, so the next line
                // then throws. It throws directly when two cameras share the channel. Both cases
                // end in the catch.
                XElement targetCamEntry = camEntry.SingleOrDefault();
                // Existing Name, Model and IP attributes are overwritten. A missing attribute
                // throws instead of being created.
                targetCamEntry.Attribute("Name").Value = name;
                targetCamEntry.Attribute("Model").Value = model;
                targetCamEntry.Attribute("IP").Value = ip;

                loadedData.Save(xmlfile);
            }
            catch (Exception)
            {
                // For every failure the user is shown the same message naming this step, and the
                // restart is given the backup file path.
                funcName = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, funcName) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, funcName, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                    MessageBoxButton.OK, MessageBoxImage.Hand, backupSavedXmlFile);
            }
        }

        /// <summary>
        /// Returns the CurrentMap attribute of the Maps element. A missing element or attribute
        /// gives an empty string rather than an error, and only load or parse failures reach the
        /// restart.
        /// </summary>
        private string getCurrentMapUidStr(string xmlfile)
        {
            string value = string.Empty;

            string funcName = "Getting current map id from XML...";
            try
            {
                XElement loadedData = XElement.Load(xmlfile);
                if (loadedData.Element("Maps") != null)
                {
                    if (loadedData.Element("Maps").Attribute("CurrentMap") != null)
                    {
                        value = loadedData.Element("Maps").Attribute("CurrentMap").Value;
                    }
                }
            }
            catch (Exception)
            {
                funcName = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, funcName) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, funcName, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                    MessageBoxButton.OK, MessageBoxImage.Hand, backupSavedXmlFile);
            }

            return value;
        }

        /// <summary>
        /// Writes the uid into the CurrentMap attribute of Maps. Unlike the reader above, it
        /// expects both the element and the attribute to exist already; if either is missing, the
        /// null access ends in the restart.
        /// </summary>
        private void updateLastMapInXml(string xmlfile, string mapUidStr)
        {
            string funcName = "Updating last map in XML...";
            try
            {
                XElement loadedData = XElement.Load(xmlfile);
                loadedData.Element("Maps").Attribute("CurrentMap").Value = mapUidStr;
                loadedData.Save(xmlfile);
            }
            catch (Exception)
            {
                funcName = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, funcName) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, funcName, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                    MessageBoxButton.OK, MessageBoxImage.Hand, backupSavedXmlFile);
            }
        }
        /// <summary>
        /// Stores the floor plan path in a LastFloorplanFile element under the root. The element is
        /// added on the first call and updated on later ones, so repeated calls keep a single
        /// entry.
        /// </summary>
        private void saveFloorplanFileInXml(string xmlfile, string floorplanFile)
        {
            string funcName = "Saving floor plan file info in XML...";
            try
            {
                XElement loadedData = XElement.Load(xmlfile);

                if (loadedData.Element("LastFloorplanFile") == null)
                {
                    XElement newFpFileSection = new XElement("LastFloorplanFile", floorplanFile);
                    loadedData.Add(newFpFileSection);
                }
                else
                {
                    loadedData.Element("LastFloorplanFile").Value = floorplanFile;
                }
                loadedData.Save(xmlfile);
            }
            catch (Exception)
            {
                funcName = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, funcName) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, funcName, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                    MessageBoxButton.OK, MessageBoxImage.Hand, backupSavedXmlFile);
            }
        }
        /// <summary>
        /// Stores the address in a LastMapLocation element under the root. The first call builds
        /// the element with its five children.
        /// </summary>
        private void saveMapLocationInXml(string xmlfile, string street, string city, string state, int stateIndex, string zip)
        {
            string funcName = "Saving map geo location in XML...";
            try
            {
                XElement loadedData = XElement.Load(xmlfile);
                if (loadedData.Element("LastMapLocation") == null)
                {
                    XElement newLocSection = new XElement("LastMapLocation",
                                                                new XElement("Street", street),
                                                                new XElement("City", city),
                                                                new XElement("State", state),
                                                                new XElement("StateIndex", stateIndex),
                                                                new XElement("Zip", zip));
                    loadedData.Add(newLocSection);
                }
                else
                {
                    // Later calls expect all five children to be present and overwrite their text.
                    // A missing child throws and ends in the restart.
                    XElement existingLocSection = loadedData.Element("LastMapLocation");
                    existingLocSection.Element("Street").Value = street;
                    existingLocSection.Element("City").Value = city;
                    existingLocSection.Element("State").Value = state;
                    // The state index is stored as its ToString text, the same form the XElement
                    // constructor above writes for an int.
                    existingLocSection.Element("StateIndex").Value = stateIndex.ToString();
                    existingLocSection.Element("Zip").Value = zip;
                }
                loadedData.Save(xmlfile);
            }
            catch (Exception)
            {
                funcName = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, funcName) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, funcName, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                    MessageBoxButton.OK, MessageBoxImage.Hand, backupSavedXmlFile);
            }
        }

        /// <summary>
        /// Copies the server name, IP and host name from the root of serverXml onto the root of
        /// eMapXml. It then replaces the camera list in eMapXml with the one from serverXml. Only
        /// eMapXml is saved.
        /// </summary>
        private void updateSavedEmapXmlFile(string serverXml, string eMapXml)
        {
            string funcName = "Updating saved map info in XML...";
            try
            {
                XElement emap = XElement.Load(serverXml);
                XElement saved = XElement.Load(eMapXml);

                saved.Attribute("ServerName").Value = emap.Attribute("ServerName").Value;
                saved.Attribute("ServerIP").Value = emap.Attribute("ServerIP").Value;
                saved.Attribute("ServerHostName").Value = emap.Attribute("ServerHostName").Value;
                
                // Removes Camera elements at any depth in eMapXml, not only those under Cameras.
                // The cameras from serverXml are then placed under eMapXml's Cameras element.
                saved.Descendants("Camera").Remove();
                saved.Element("Cameras").Add(emap.Descendants("Camera"));
                // The file is saved only after both loads and all edits succeed, so a failure at
                // any step leaves eMapXml unchanged on disk.
                saved.Save(eMapXml);
            }
            catch (Exception)
            {
                funcName = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, funcName) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, funcName, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                    MessageBoxButton.OK, MessageBoxImage.Hand, backupSavedXmlFile);
            }
        }
        #endregion
    }
}
