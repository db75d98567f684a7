using System;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;

// DialogBox for the satellite view thumbnail download requiring user to enter required information for the view to be down loaded.
namespace EMapCamCoverage
{
    public partial class SatelliteViewDialogBox : Window
    {
        private String street;
        private String city;
        private String state;
        private String zip;
        private Int32 stateIndex;
        private Boolean initStreet;
        private Boolean initCity;
        private Boolean initZip;
        private String mapDataPath;
        private String tempFilePath;
        private String tempEmapFile;
        Window mainWindow;
        String backupSavedXmlFile;

        /// <summary>
        /// Street property
        /// </summary>
        public String Street
        {
            get { return street; }
            set { street = value; }
        }

        /// <summary>
        /// City property
        /// </summary>
        public String City
        {
            get { return city; }
            set { city = value; }
        }

        public String State
        {
            get { return state; }
            set { state = value; }
        }

        public Int32 StateIndex
        {
            get { return stateIndex; }
            set { stateIndex = value; }
        }

        /// <summary>
        /// Zip property
        /// </summary>
        public String Zip
        {
            get { return zip; }
            set { zip = value; }
        }

        public SatelliteViewDialogBox(System.Windows.Window mainWindow, String backupSavedXmlFile)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;
            this.backupSavedXmlFile = backupSavedXmlFile;

            // folder where the temporary map file with the last map location is kept.
            mapDataPath = Environment.GetFolderPath(Utilities.COMMON_APPLICATION_FOLDER) + Utilities.EMAP_MAIN_FOLDER;
            tempFilePath = mapDataPath + Utilities.TEMPFILE_DIRECTORY + @"\";
            tempEmapFile = tempFilePath + Utilities.TEMP_FILE_FOR_EMAP;

            txtblkLastLocation.Visibility = Visibility.Hidden;
            if (File.Exists(tempEmapFile))
            {
                // Only when the stored location exists are the fields filled and the init flags
                // set, so the first key in each field clears the old value.
                if (checkLastMapLocationExistsInXml(tempEmapFile))
                {
                    tbStreet.Text = street;
                    tbCity.Text = city;
                    cbState.SelectedIndex = stateIndex;
                    tbZip.Text = zip;
                    initStreet = true;
                    initCity = true;
                    initZip = true;
                    txtblkLastLocation.Visibility = Visibility.Visible;
                }
            }
            btnSearch.Focus();  // this is done not to see the initial flickering of last locaion related displaying after displaying.
        }


        /// <summary>
        /// This is to verify whether last map location info exists . If not there is no last location info and we don't want to display anything
        /// because there won't be nothing to display about last map location.
        /// </summary>
        /// <param name="xmlfile"></param>
        private Boolean checkLastMapLocationExistsInXml(String xmlfile)
        {
            // comment: temp xml file to be opened and retrieve last saved map locaion info childs and sub-childs.
            String whereIsProblem = "Checking if last map location info exists...";
            Boolean resultExists = false;
            try
            {
                // Any load or parse failure, including a state index that is not a number, goes to
                // the catch, which restarts the program with the backup file.
                XElement xmlClientGui = XElement.Load(xmlfile);

                // for getting link to Last Map Location children nodes only
                XElement xmlLastMapLoc = xmlClientGui.Element(Utilities.XML_ELEMENT_LAST_MAP_LOCATION);
                if (xmlLastMapLoc == null)
                    resultExists = false;
                else
                {
                    // Each child is optional; a missing one leaves its field unchanged, yet the
                    // result is still true once the parent element exists.
                    if (xmlLastMapLoc.Element(Utilities.XML_ELEMENT_MAP_LOCATION_STREET) != null)
                        street = xmlLastMapLoc.Element(Utilities.XML_ELEMENT_MAP_LOCATION_STREET).Value;
                    if (xmlLastMapLoc.Element(Utilities.XML_ELEMENT_MAP_LOCATION_CITY) != null)
                        city = xmlLastMapLoc.Element(Utilities.XML_ELEMENT_MAP_LOCATION_CITY).Value;
                    if (xmlLastMapLoc.Element(Utilities.XML_ELEMENT_MAP_LOCATION_STATE_INDEX) != null)
                        stateIndex = Convert.ToInt32(xmlLastMapLoc.Element(Utilities.XML_ELEMENT_MAP_LOCATION_STATE_INDEX).Value);
                    if (xmlLastMapLoc.Element(Utilities.XML_ELEMENT_MAP_LOCATION_ZIP_CODE) != null)
                        zip = xmlLastMapLoc.Element(Utilities.XML_ELEMENT_MAP_LOCATION_ZIP_CODE).Value;
                    resultExists = true;
                }
            }
            catch (Exception)
            {
                whereIsProblem = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, whereIsProblem) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(mainWindow, whereIsProblem, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Hand, backupSavedXmlFile);
            }
            return resultExists;
        }


        #region Events

        /// <summary>
        /// When user clicks satellite search button, search the data.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            street = tbStreet.Text;
            city = tbCity.Text;
            stateIndex = cbState.SelectedIndex;
            zip = tbZip.Text;

            // Empty street, city or zip, or no state chosen, keeps the dialog open and shows the
            // warning; no trimming is done, so blank spaces pass.
            if (String.IsNullOrEmpty(street) || String.IsNullOrEmpty(city) || String.IsNullOrEmpty(zip) || stateIndex == -1)
                txtblkMissingLocationInfo.Visibility = Visibility.Visible;
            else
            {
                // SelectedValuePath is Content, so the state is the two-letter item text; it is
                // read only here, after the index was checked.
                state = cbState.SelectedValue.ToString();
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// Cancel the search function.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// When mouse is clicked in StreetTextBox the cursor is moved to the front, so the first typed key clears the stored text.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbStreet_GotMouseCapture(object sender, MouseEventArgs e)
        {
            // Moving the caret to the start arms the clear in KeyDown, so the first typed key in
            // this box replaces the whole stored text.
            tbStreet.SelectionStart = 0;
        }                
        
        /// <summary>
        /// When the first key typed in StreetTextBox after the stored location was filled in is at the front cursor position, then all existing text will be removed.
        /// Otherwise not.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbStreet_KeyDown(object sender, KeyEventArgs e)
        {
            if (initStreet)
            {
                initStreet = false;
                txtblkLastLocation.Visibility = Visibility.Hidden;

                // Only the first key after the stored location was filled in clears it, and only
                // a key that types with the caret at position 0; Tab and the arrow keys keep it.
                if (tbStreet.SelectionStart == 0 && !Utilities.IsNavigationKey(e.Key))
                {
                    tbStreet.Text = "";
                }
            }

            txtblkMissingLocationInfo.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// When mouse is clicked in CityTextBox the cursor is moved to the front, so the first typed key clears the stored text.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbCity_GotMouseCapture(object sender, MouseEventArgs e)
        {
            tbCity.SelectionStart = 0;
        }

        /// <summary>
        /// When the first key typed in CityTextBox after the stored location was filled in is at the front cursor position, then all existing text will be removed.
        /// Otherwise not.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbCity_KeyDown(object sender, KeyEventArgs e)
        {
            if (initCity)
            {
                initCity = false;
                txtblkLastLocation.Visibility = Visibility.Hidden;
                if (tbCity.SelectionStart == 0 && !Utilities.IsNavigationKey(e.Key))
                {
                    tbCity.Text = "";
                }
            }

            txtblkMissingLocationInfo.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// When mouse is clicked in ZipTextBox the cursor is moved to the front, so the first typed key clears the stored text.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbZip_GotMouseCapture(object sender, MouseEventArgs e)
        {
            tbZip.SelectionStart = 0;
        }

        /// <summary>
        /// When the first key typed in ZipTextBox after the stored location was filled in is at the front cursor position, then all existing text will be removed.
        /// Otherwise not.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbZip_KeyDown(object sender, KeyEventArgs e)
        {
            if (initZip)
            {
                initZip = false;
                txtblkLastLocation.Visibility = Visibility.Hidden;
                if (tbZip.SelectionStart == 0 && !Utilities.IsNavigationKey(e.Key))
                {
                    tbZip.Text = "";
                }
            }

            txtblkMissingLocationInfo.Visibility = Visibility.Hidden;
        }


        /// <summary>
        /// Focusing the state box hides the last-location note but, unlike the text boxes, changes
        /// no init flag.
        /// </summary>
        private void cbState_GotFocus(object sender, RoutedEventArgs e)
        {
            txtblkLastLocation.Visibility = Visibility.Hidden;
        }

        private void cbState_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection check avoids hiding the warning when the selection is cleared to -1.
            if (cbState.SelectedIndex != -1)
                txtblkMissingLocationInfo.Visibility = Visibility.Hidden;
        }

        #endregion Events
    }
}
