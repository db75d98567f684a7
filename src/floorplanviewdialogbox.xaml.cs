using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Microsoft.Win32;
using System.IO;

namespace EMapCamCoverage
{
    public partial class FloorplanViewDialogBox : Window
    {
        //All the String constants
        private const string FILE_NOT_AVAILABLE = "File is not available! Please try again.";
        private const string FILE_NOT_SELECTED = "File is not selected !";

        //Variables
        public string FloorplanFileName { get { return floorplanFileName; } }
        private string floorplanFileName = string.Empty;
        private string preLoadedFloorplanFile;
        private int customWidth;
        public int CustomWidth { get { return customWidth; } }
        private int customHeight;
        public int CustomHeight { get { return customHeight; } }
        private string mapDataPath;
        private string tempFilePath;
        private string tempEmapFile;
        private string backupSavedXmlFile;

        /// <summary>
        /// Resolves the shared temp emap file and, if it names a last floorplan, prefills the
        /// filename box with it.
        /// </summary>
        public FloorplanViewDialogBox(Window mainWindow, string backupSavedXmlFile)
        {
            InitializeComponent();
            mapDataPath = Environment.GetFolderPath(Utilities.COMMON_APPLICATION_FOLDER) + Utilities.EMAP_MAIN_FOLDER;
            tempFilePath = mapDataPath + Utilities.TEMPFILE_DIRECTORY + "\\";
            tempEmapFile = tempFilePath + Utilities.TEMP_FILE_FOR_EMAP;
            this.backupSavedXmlFile = backupSavedXmlFile;

            //Check whether last floorplan file exists in xmlfile
            if (checkLastFloorplanFileExistsInXml(tempEmapFile, mainWindow))
            {
                //preloadFloorplanFile exists in xmlfile, hence load that file as floorplan on canvas.
                tbFilename.TextChanged -= tbFilename_TextChanged;
                tbFilename.Text = preLoadedFloorplanFile;
                tbFilename.TextChanged += tbFilename_TextChanged;
                txtblkLastFloorplan.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden rather than Collapsed keeps the label's row, so the dialog size does not
                // change when the label is hidden later.
                txtblkLastFloorplan.Visibility = Visibility.Hidden;
            }

            //Initially custom textboxes for floorplan view size are hidden
            gdCustomViewSize.Visibility = Visibility.Collapsed;
            // Only Fit mode is reachable here. Setting IsChecked raises rbFitViewSize_Checked,
            // which collapses the custom size grid again.
            spFloorplanViewSize.Visibility = Visibility.Collapsed;
            rbFitViewSize.IsChecked = true;
            rbOriginalViewSize.Visibility = Visibility.Collapsed;
            rbCustomViewSize.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Returns true only when the root element has a LastFloorplanFile child; its value may be
        /// empty. Any read or parse failure takes the restart path and returns false.
        /// </summary>
        private bool checkLastFloorplanFileExistsInXml(string xmlfile, Window window)
        {
            string exceptionMesg = "Checking if last floorplan file exists...";
            bool isFloorplanOfXmlFileExists = false;
            try
            {
                System.Xml.Linq.XElement savedXmlFile;
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // DTDs are rejected and there is no resolver, so the file cannot pull in external
                // entities or files.
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;
                using (XmlReader reader = XmlReader.Create(xmlfile, readerSettings))
                {
                    savedXmlFile = System.Xml.Linq.XElement.Load(reader);
                }

                System.Xml.Linq.XElement isLastFloorplanFileExists = savedXmlFile.Element("LastFloorplanFile");

                if (isLastFloorplanFileExists != null)
                {
                    preLoadedFloorplanFile = isLastFloorplanFileExists.Value;
                    isFloorplanOfXmlFileExists = true;
                }
            }
            catch (Exception) //all exceptons are taken as general to make use of same message for all instead of specific exceptions
            {
                // The step description is fed into the shared format string, and the restart
                // notice is added on a new line.
                exceptionMesg = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, exceptionMesg) + "\n"
                                                                                                       + Utilities.PROGRAM_RESTART_MESSAGE;

                Utilities.RestartEmapForXmlFileExceptions(window, exceptionMesg, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                                        MessageBoxButton.OK, MessageBoxImage.Error, backupSavedXmlFile);
            }

            return isFloorplanOfXmlFileExists;
        }


        //Button LOAD Click event handler
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // Empty input shows a message and leaves the dialog open; DialogResult is not set.
            if (string.IsNullOrEmpty(tbFilename.Text))//i.e. If user hasn't selected any file and directly clicked on LOAD button, then display message
            {
                txtblkFileNotAvailable.Visibility = Visibility.Visible;
                txtblkFileNotAvailable.Text = FILE_NOT_SELECTED;
            }
            else
            {//If user has browsed for any file, still the file does not exist
                // The name is stored before the existence check, so FloorplanFileName holds the
                // typed path even when the file is missing.
                floorplanFileName = tbFilename.Text;
                if (!File.Exists(floorplanFileName))
                {
                    txtblkFileNotAvailable.Visibility = Visibility.Visible;
                    txtblkFileNotAvailable.Text = FILE_NOT_AVAILABLE;
                }
                else
                {
                    txtblkFileNotAvailable.Visibility = Visibility.Hidden;
                    // Setting DialogResult closes a dialog opened with ShowDialog and returns true
                    // to the caller.
                    DialogResult = true;
                }
            }
        }

        //Button CANCEL Click event handler
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        //Browse button click event handler 
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();

            //Give some default name
            ofd.FileName = "Floorplan";
            // The filter holds "description|pattern" pairs; each pattern list is separated by
            // semicolons.
            ofd.DefaultExt = ".jpg";//Default file extension
            //Filter files by extension
            ofd.Filter = "JPEG File (*.jpg; *jpeg) |*.jpg; *.jpeg" +
                         "|PDF File (*.pdf) | *.pdf" +
                         "|PNG File (*.png) |*.png" +
                         "|Bitmpap File (*.bmp; *.dib)|*.bmp; *.dib" +
                         "|GIF File (*.gif)|*.gif" +
                         "|TIFF File (*.tif; *.tiff)|*.tif; *.tiff";

            //Show Open File dialog box and get result from dialog box
            bool? result = ofd.ShowDialog();

            //Process open file dialog box results
            if (result == true)
            {
                //Save the selected filename in textbox having same name
                tbFilename.Text = ofd.FileName;
            }
        }

        //Add handler for captured event
        private void rbCustomViewSize_Checked(object sender, RoutedEventArgs e)
        {
            gdCustomViewSize.Visibility = Visibility.Visible;
            // Width and height are read only when Custom is checked, so later edits to the boxes
            // are not picked up. Convert.ToInt32 throws on text that is not an integer.
            customWidth = Convert.ToInt32(tbCustomWidth.Text);
            customHeight = Convert.ToInt32(tbCustomHeight.Text);
        }

        //Add handler for captured event
        private void rbFitViewSize_Checked(object sender, RoutedEventArgs e)
        {
            gdCustomViewSize.Visibility = Visibility.Collapsed;
        }

        //Add handler for captured event
        private void rbOriginalViewSize_Checked(object sender, RoutedEventArgs e)
        {
            gdCustomViewSize.Visibility = Visibility.Collapsed;
        }

        //Add handler for captured event
        private void tbFilename_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any change to the filename text means the box no longer holds the saved floorplan.
            txtblkLastFloorplan.Visibility = Visibility.Hidden;
        }
    }
}
