using System;
using System.Linq;
using System.IO;
using System.Diagnostics;

using System.Collections.Generic;

using System.Windows;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using System.Drawing.Printing;
using System.Drawing.Imaging;



namespace EMapCamCoverage
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // Constants used in this widget
        const double MAPLEGEND_DIMS_WIDTH_FULL_NONETNODE = 126.0;
        /// <summary>
        /// This is the legend height for the full, unfolded layout without the network-node rows.
        /// The _FULL pair below is the larger size with them.
        /// </summary>
        const double MAPLEGEND_DIMS_HEIGHT_FULL_NONETNODE = 99.0;
        const double MAPLEGEND_DIMS_WIDTH_FULL = 152.0;
        /// <summary>
        /// These full-size values are larger than the _NONETNODE pair, 152 by 140 against 126 by
        /// 99.
        /// </summary>
        const double MAPLEGEND_DIMS_HEIGHT_FULL = 140.0;
        const double MAPLEGEND_DIMS_HEIGHT_HIDDEN = 102.0;  // Height when the legend is folded.
        const double MAPLEGEND_DIMS_WIDTH_HIDDEN = 43.0;  // Width when the legend is folded.

        /// <summary>
        /// This is the starting value of displayTimerCounter, which begins at 0.1 rather than zero.
        /// </summary>
        const double DISPLAY_TIMER_INIT_VALUE = 0.1;

        const double NC_STROKEDASHVALUE = 3.0;
        const double NC_STROKETHICKNESS = 2.0;
        const string NC_STROKECOLOR = "Salmon";

        /// <summary>
        /// This is the upper bound of the switch number range. VALID_SWITCH_ID_RANGE takes a bound
        /// through its {0} placeholder, giving the range 1 to 10.
        /// </summary>
        const int SWITCH_CAPACITY = 10;

        /// <summary>
        /// This is the matching upper bound for network-node IDs. Like the switch bound, it is 10.
        /// </summary>
        const int NETNODE_CAPACITY = 10;

        // Column Devider Width
        const double COLUMN_DIVIDER_WIDTH = 3.0;

        // Info tree pane width range
        const double INFO_TREE_PANE_WIDTH_MIN = 130.0;
        /// <summary>
        /// The info tree pane width is bounded to 130 to 200. The minimum must stay below the
        /// maximum, or the range is empty.
        /// </summary>
        const double INFO_TREE_PANE_WIDTH_MAX = 200.0;

        // Entity pane width range
        const double ENTITY_PANE_WIDTH_MIN = 200.0;
        /// <summary>
        /// The entity pane width is bounded to 200 to 320, so it is always at least as wide as the
        /// widest info tree pane.
        /// </summary>
        const double ENTITY_PANE_WIDTH_MAX = 320.0;

        /// <summary>
        /// This is the number of cameras the tree is built for.
        /// </summary>
        const int NUMBER_OF_CAMS_IN_TREE = 16;


        // Google Map query string
        const string GOOGLEMAPQUERY = "http://maps.google.com/maps?q=";

        /// <summary>
        /// These parameters are appended after the query text. For example, GOOGLEMAPQUERY + place
        /// + "&amp;t=k&amp;z=18" asks for a satellite view at the closest zoom.
        /// </summary>
        const string GOOGLEMAPQUERY_PARAMS = "&t=k&z=18";	// k--- satellite; z[0-18], 18 is the maximum. 

        /// <summary>
        /// The maximum and minimum are both 800, which pins the drawing pane width at 800.
        /// </summary>
        const double MAXWIDTH_DRAWINGPANE = 800;
        const double MINWIDTH_DRAWINGPANE = 800;

        // DPI assumption for the system display mode
        const double SYSTEMDISPLAY_DPI = 96;

        /// <summary>
        /// A fit view at half scale shows a 1600-wide map at 800.
        /// </summary>
        const double FITVIEW_SCALEDOWN_HALF = 0.5;  // this value may be either larger or smaller than 1.0 (for scaling down by half)
        /// <summary>
        /// With a factor of 4, an image shown at 200 wide can be enlarged to 800.
        /// </summary>
        const double FITVIEW_SCALEUP_FACTOR = 4.0; // for scaling up.
        /// <summary>
        /// Zoom starts at 1.0, which is the image at its own size.
        /// </summary>
        const double INITZOOMSCALE = 1.0;

        /// <summary>
        /// Each wheel notch changes the zoom by 0.1, so ten notches move the scale by a full 1.0.
        /// </summary>
        const double MOUSEWHEELSTEP = 0.1;

        /// <summary>
        /// Together with the maximum, this allows a full 360-degree turn. Both -180 and +180 are
        /// the same heading.
        /// </summary>
        const double MINROTATION_IN_DEGREE = -180.00; // in minus form, it goes counter-clockwise
        const double MAXROTATION_IN_DEGREE = +180.00; // in plus form, it turns clockwise

        /// <summary>
        /// The angle of view runs from 5 to 110 degrees, so a camera sector is never a full circle
        /// and never a bare line.
        /// </summary>
        const double AOV_MIN_IN_DEGREE = 5;
        const double AOV_MAX_IN_DEGREE = 110;

        /// <summary>
        /// The reach runs from 20 to 800. 800 matches the fixed drawing pane width.
        /// </summary>
        const double REACH_MIN = 20;
        const double REACH_MAX = 800;

        /// <summary>
        /// These are the two orientation step sizes: a fine step of 1 degree and a coarse step of 5
        /// degrees.
        /// </summary>
        const double ORIENT_DEGREE_1 = 1;
        const double ORIENT_DEGREE_5 = 5;


        // Zoom slider can be expanded up when necessary, but no going down.
        const string ORIGINALVIEW_SCALEDOWNLIMIT = "FIT VIEW";
        /// <summary>
        /// These two labels mark the ends of the zoom slider. The lower end is the fit view and the
        /// upper end is the actual size.
        /// </summary>
        const string ORIGINALVIEW_SCALEUPLIMIT = "100%";

        // Shared slider scale between network node icon and cam icon
        const double CAM_ICON_SIZE_SCALE_MIN = 1.0;
        /// <summary>
        /// Camera and network-node icons share this scale range of 1 to 4 times their base size.
        /// </summary>
        const double CAM_ICON_SIZE_SCALE_MAX = 4.0;


        // Constants to be used to modify switch configuration
        const string SWITCHCONFIGURATION_HEADER = "Switch Configuraton";
        const string BTNADDSWITCH_CONTENT = "Add Switch";
        const string BTNADDSWITCH_TOOLTIP = "Add a switch icon to the map.";
        const string BTNCANCELADDSWITCH_CONTENT = "Cancel";
        const string BTNCANCELADDSWITCH_TOOLTIP = "Cancel adding a switch icon to the map.";
        const string BTNEDITSWITCH_CONTENT = "Edit Switch";
        const string BTNEDITSWITCH_TOOLTIP = "Modify a switch icon.";
        const string BTNDELETESWITCH_CONTENT = "Delete Switch";
        const string BTNDELETESWITCH_TOOLTIP = "Remove switch icon from the map.";

        const string SWITCHID_TITLE = "Switch #";
        const string SWITCHID_TOOLTIP = "A unique number used to identify a switch.";
        const string SWITCHMODEL_TITLE = "Model"; // fixed title

        // Constants to be used to modify antenna configuration
        const string ANTENNACONFIGURATION_HEADER = "Antenna Configuraton";
        const string BTNADDANTENNA_CONTENT = "Add Antenna";
        const string BTNADDANTENNA_TOOLTIP = "Add a Antenna icon to the map.";
        const string BTNCANCELADDANTENNA_CONTENT = "Cancel";
        const string BTNCANCELADDANTENNA_TOOLTIP = "Cancel adding a Antenna icon to the map.";
        const string BTNEDITANTENNA_CONTENT = "Edit Antenna";
        const string BTNEDITANTENNA_TOOLTIP = "Modify a Antenna icon.";
        const string BTNDELETEANTENNA_CONTENT = "Delete Antenna";
        const string BTNDELETEANTENNA_TOOLTIP = "Remove Antenna icon from the map.";

        const string ANTENNAID_TITLE = "Antenna #";
        const string ANTENNAID_TOOLTIP = "A unique number used to identify an antenna.";
        const string ANTENNAMODEL_TITLE = "Model"; // fixed title

        // Reminders to be printed to screen, modulating network node management
        const string DROPSWITCHICON_REMINDER = "Move cursor over map and click to add a switch icon.";
        const string DROPANTENNAICON_REMINDER = "Move cursor over map and click to add an antenna icon.";
        const string EDITSWITCHICON_REMINDER = "Enter switch info and save:";
        const string EDITNETNODEICON_REMINDER = "Enter device info and save:";
        const string DELETESWITCHDONE_REMINDER = "Add a new switch, or select a switch to edit/delete.";
        const string EDITANTENNAICON_REMINDER = "Enter antenna info and save:";
        const string DELETEANTENNADONE_REMINDER = "Add a new antenna, or select an antenna to edit/delete.";

        /// <summary>
        /// Files whose name contains this prefix are treated as map backgrounds. Other names used
        /// in the same folder should not contain it.
        /// </summary>
        const string MAPBACKGROUND_FILEPREFIX = "mb"; // part of file name used to identify map background

        // Reminders to be printed to screen, modulating camera management
        const string DROPCAMICON_REMINDER = "Move cursor over map and click to add a camera icon with coverage.";
        const string EDITCAMICON_REMINDER = "Adjust camera icon size and coverage below:";

        // Handle dialogs
        const string DELETE_CAMERA_ICON_MESSAGETEXT = "Are you sure to remove the camera icon for channel {0} from the map?";
        const string MAP_NAME_EXISTS = "Map with the same name exists! \nPlease rename the current map.";
        const string DELETE_SWITCH_ICON_MESSAGETEXT = "Are you sure to remove the switch #{0} from the map?";
        /// <summary>
        /// This message needs two arguments in order: the node type, then its ID number.
        /// </summary>
        const string DELETE_NETNODE_ICON_MESSAGETEXT = "Are you sure to remove the currently selected {0} #{1} from the map?";

        // Init program related which may be released later
        const string EMAP_MUST_EXIT = "E-Map is exiting since no camera infomation is available.";
        const string CAM_INFO_OF_SERVER_CHANGED = "Camera information has changed. Please update the map accordingly.";

        // Map and Cam related
        const string MAP_IS_SAVED = "Map \"{0}\" has been saved.";
        /// <summary>
        /// {0} is placed inside the quotes, so the number is shown quoted, for example Camera #"5".
        /// </summary>
        const string CAM_IS_SAVED = "Camera #\"{0}\" has been saved.";
        const string SW_IS_SAVED = "Switch #\"{0}\" has been saved.";
        const string ANT_IS_SAVED = "Antenna #\"{0}\" has been saved.";
        const string MAP_IS_BEING_EDITED = "Map \"{0}\" is being edited.";
        const string MAP_HAS_BEEN_DELETED = "Map \"{0}\" has been deleted!";

        /// <summary>
        /// {0} takes the map name.
        /// </summary>
        const string SAVE_MAP_REMINDER = "Please save the map \"{0}\" first!";
        const string NO_CAMS_IN_MAP = "No cameras in map \"{0}\"!";

        // Minimum dimension of cropping frame in pixels
        const double MINIMUM_DIM_CROPPING_FRAME = 10.0;

        // Custom messages
        const string SAVE_CAM_REMINDER = "Please save the camera first!";
        const string SAVE_NETNODE_REMINDER = "Please save the network node first!";
        const string ADD_NEW_MAP_REMINDER = "Please save or cancel new map first!";
        /// <summary>
        /// {0} takes the map name.
        /// </summary>
        const string SAVE_CURRENTVIEW_INFILE_PROMPT = "Would you like to save the current view of the map \"{0}\" to a image file?";
        const string SAVE_CURRENTVIEW_INFILE_CAPTION = "Save A File";
        const string SAVE_CHANGES_BEFORE_EXIT = "Do you want to save the changes before exiting the E-Map?";
        const string SAVE_CHANGES_DIALOG_TITLE = "Save changes";
        const string SAVE_CHANGES_FAILURE_MSG = "Oops! Saving the changes was a failure. Exit anyway?";
        const string SAVE_CHANGES_FAILURE_TITLE = "Changes not saved";
        const string EXITING_EMAP_MSG = "Are you sure to exit the program?";
        const string EXITING_EMAP_TITLE = "Closing Emap...";
        const string CAM_IN_MAP_MSG = "The camera icon for this channel is added to the map: \n";
        const string CAM_NOT_IN_MAP_REMINDER = "Use \"Edit Map\" or \"New Map\" to add this camera in a map.";
        const string CAPTURE_VIEW_TO_ADD_CAM = "Capture a view to add this camera.";
        const string DELETE_CURRENT_MAP_REMINDER = "Sure to delete \"{0}\"?";
        /// <summary>
        /// {0} takes the upper bound of valid switch numbers.
        /// </summary>
        const string VALID_SWITCH_ID_RANGE = "Valid switch number is between 1 and {0}.";
        const string SWITCH_ID_IN_USE = "Switch number is in use!";

        const string SELECTION_AMAONG_NETWORK_NODES = "Select a network node.";
        const string VALID_NETNODE_ID_RANGE = "Valid switch number is between 1 and {0}.";
        const string NETNODE_ID_IN_USE = "The ID number is in use!";

        // Info Tree related
        const string NO_MAP_IN_TREE = "No map";
        const string NO_CAM_IN_TREE = "No camera";
        const string NO_ANTENNA_IN_TREE = "No antenna";
        const string NO_SWITCH_IN_TREE = "No switch";

        const string INFO_NOT_SPECIFIED = "Unknown";
        const string INFO_NOT_AVAILABLE = "N/A";

        // variables for initializing the program
        bool backupDataFound = false;
        string backupSavedXmlFile = "";
        string originalSavedXmlFile = "";
        bool originalDataFound = false;

        /// <summary>
        /// The counter starts from the same 0.1 as DISPLAY_TIMER_INIT_VALUE. Putting it back to
        /// that constant restores the start state.
        /// </summary>
        double displayTimerCounter = DISPLAY_TIMER_INIT_VALUE;

        bool isDisplayTimerStarted = false;

      

        MapLegend currentMapLegend;

        bool isMapLegendAdded = false;

        
        List<SwitchEntity> listOfSwitchesInCurrentMap;

        List<SwitchEntity> listOfSwitches;

        List<NetNodeEntity> listOfNetNodes;

        List<NetworkConnection> listOfConnectionsInCurrentMap;

        bool isSwitchIDChanged = false;
        bool isNetNodeIDChanged = false;

        int previousSwitchID;
        int previousAntennaID;
        int previousNetNodeID;

        ResetNetNodeConfig currentResetNetNodeConfig;
       
        List<int> availableSwitchIds;
        List<int> availableNetNodeIds;

        bool isCircleSectorHidden = false; 

        List<int> hiddenEntityList;

        string savedEmapXmlPrefix;

        bool isMapLoaded = false;

        string currentSavedEmapXml;

        string originalMapFileName;

        string originalMapDirectory;

        string currentMapUidStr;


        bool emapInternal;

        string floorplanFileToSave = "";

        bool isPdfLoaded; 

        bool mapNameChanged = false;
        string previousMapName = "";

        // custom define for crop and rotation
        double croppedRotationAngle = System.Convert.ToDouble(0.0);
        double croppedRotationPrevious = System.Convert.ToDouble(0.0);

        ImageBrush croppedViewImageBrush;
        Size sizeOfCroppedView;

        bool croppingDone = false;

        Rect croppingFrameRect;

        Point startingPointCropping;
        Point endPointCropping;

        /// <summary>
        /// A single cropping rectangle and a single shaded path are created up front and reused for
        /// each new crop.
        /// </summary>
        Rectangle currentCroppingRect = new Rectangle();
        System.Windows.Shapes.Path currentCroppingShadedPath = new System.Windows.Shapes.Path();


        /// <summary>
        /// A value of 1.0 means no adjustment, which is the 96 DPI case given by SYSTEMDISPLAY_DPI.
        /// </summary>
        double highDPIAdjustment = System.Convert.ToDouble(1.0);   // default for regular DPI system

        // this version is adding the info server 
        bool serverInfoUnavailable;   // at the very beginning the data is good.

        bool savedEmapInfoUnavailable;

        // info embedded in savedEmap.xml
        string svstreet;
        string svcity;
        string svstate;
        int svstateindex;   // internal use for state combo box reset.
        string svzip;

        // Bit map image related
        double bmiSystemDpiRatio = System.Convert.ToDouble(1.0); // scaling ratio (from the dots to screen display on a non-standard DPI system)

        double bmsSystemDpiRatio = System.Convert.ToDouble(1.0); // scaling ratio (from the screen display to the dots used for screen shot on a non-standard DPI system)
        /// <summary>
        /// All three ratios start at 1.0, the factor that leaves sizes unchanged.
        /// </summary>
        double scaleFactorInEffect = System.Convert.ToDouble(1.0);

        bool isViewJustLoaded = false;
        bool viewOffCenter;
        BitmapImage savedView;

        // Emap view canvas
        double canvasWidth = (double)Properties.Settings.Default.camCoverageCanvasWidth;
        /// <summary>
        /// Both settings values are cast to double so they can be used directly in layout
        /// arithmetic.
        /// </summary>
        double canvasHeight = (double)Properties.Settings.Default.camCoverageCanvasHeight;

        // Zoom / pan 
        Point origin;
        Point start;

        // Location marker for entering new map
        Point movingIconStart;
        Point movingIconMidPoint;
        Point movingOffset;
        bool movingStarted = false;

        // Camera Info
        bool isAddingCam = false;
        bool isEditingCam = false;
        bool isCamIconAdded = false;
        bool isCamBeingDeleted = false;

        // Switch Info
        bool isAddingSwitch = false;
        bool isEditingSwitch = false;
        bool isSwitchIconAdded = false;
        bool isSwitchBeingDeleted = false;

        // NetworkNode Info
        bool isAddingNetNode = false;
        bool isEditingNetNode = false;
        bool isNetNodeAdded = false;
        bool isNetNodeBeingDeleted = false;

        bool isNewView = false;
        bool isViewCaptured = false;

        bool isMapSaved = false;
        bool allCamsInMaps = false;

        bool isCameraEditable = false; // controls access to cam editing

        bool isNetNodeEditable = false; // controls access to network node editing

        bool addingNewMap = false;

        bool cancelAddingNewMap = false;

        bool isMapBeingEdited = false;

        bool isMapBeingDeleted = false;

        string originalMapName;

        string currentMapName;


        bool mapOffCenter;


        // Path related
        string mapDataPath;

        string videoServerInfoPath;

        string tempFilePath;
        string savedFilePath;
        string currentViewTempFile;
        string savedEmapFile;
        string tempEmapFile;

        //variables to be used for the save dialogue
        string lastUsedFolderToSave;
        string lastUsedFileNameToSave;

        // flag indicating legitimiate video server entity
        bool isNewServer = false; 
        VideoServerEntity currentVideoServer;

        int currentVidServerCamCount;
        
        List<MapEntity> currentListOfMaps;  
        
        // Map Entity
        MapEntity currentMap;  //current selected map
        MapType currentMapType;
        TreeViewItem currentMapTvi;

        // Switch entity
        SwitchEntity currentSwitch;

        // Cam Entity
        TreeViewItem currentCamTvi;
        CameraEntity currentCameraEntity;



        CameraBasicInfo currentCamBasicInfo;

        Point currentLocationClicked; // camera location

        CamIconSize currentCamIconSize;    // size of camera icon

        CameraIcon currentCameraIcon; // an element consisting of icon (image), coordinates and orientation

        CircleSector currentCircleSector;

        CameraNumber currentCamereNumber;

        /// <summary>
        /// Channel 0 is the starting value, before any camera has been selected.
        /// </summary>
        int currentSelectedCamChannel = 0;


        TreeViewItem currentSwitchTvi;

        SwitchEntity currentSwitchEntity;

        SwitchIcon currentSwitchIcon; // an element consisting of icon (image), coordinates and orientation; no orientation use

        SwitchNumber currentSwitchNumber;   // an element consisting of number label, coordinates
       

        // NetworkNode Entity (such as switch, antenna)

        NetNodeType currentNetNodeType;

        TreeViewItem currentNetNodeTvi;

        NetNodeEntity currentNetNodeEntity;

        NetNodeIcon currentNetNodeIcon; // an element consisting of icon (image), coordinates and orientation; no orientation use

        NetNodeNumber currentNetNodeNumber;   // an element consisting of number label, coordinates

        /// <summary>
        /// Node ID 0 is the starting value, before any node has been selected. Valid node IDs begin
        /// at 1.
        /// </summary>
        int currentSelectedNetNodeId = 0;



        // Original cam and switch entities. Not changing one.
        CameraEntity originalCameraEntity;

        SwitchEntity originalSwitchEntity;

        NetNodeEntity originalNetNodeEntity;


        // Slider parameters   (temporary setting)
        SliderParam sliderParamZoom;
        SliderParam sliderParamCamIconSize;
        SliderParam sliderParamAngleOfView; 
        SliderParam sliderParamReach;

}
}
