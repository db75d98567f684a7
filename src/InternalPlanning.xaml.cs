/*
 * Startup dialog for internal planning that prepares the program-data folders, empties the saved
 * folder and writes a default video-server XML file if none exists. The user then either starts a
 * new map with a chosen channel count or loads a saved E-map XML file. Loading copies the chosen
 * file, and each background image it names from the same folder, into the saved folder before
 * closing with DialogResult true. App then reads IsNewMap, NumberOfChannels and
 * LoadedEMapFilePath, while the radio-button handlers set isNewMap, which decides what OK
 * validates.
 */
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using Microsoft.Win32;
using System.Windows.Media;
using System.Xml.Linq;
using System.Linq;

namespace EMapCamCoverage
{
    /// <summary>
    /// Interaction logic for InternalPlanning.xaml
    /// </summary>
    /// 
 

public partial class InternalPlanning : Window
{
      private const string FILE_NOT_AVAILABLE = "File is not available! Please try again.";
      private const string FILE_NOT_SELECTED = "File is not selected !";
      private const string FILE_NOT_VALID = "File is not a valid Emap data file.";

      /// <summary>
      /// Program-data root; the temp and saved folders are subfolders of it.
      /// </summary>
      private string mapDataPath;
      private string tempFilePath;
      private string savedFilePath;

      /// <summary>
      /// Used as a format pattern for the copied map file; btnOk_Click fills it with the loaded
      /// file's name minus its last four characters.
      /// </summary>
      private string savedEmapFile;
      private string tempEmapFile;
      private string currentViewTempFile;

      /// <summary>
      /// Set by the radio-button handlers; it stays false if neither fires, so OK then takes the
      /// load path.
      /// </summary>
      private bool isNewMap;
      public bool IsNewMap
      {
            get
            {
                  return isNewMap;
            }
      }

      private int numberOfChannels;
      public int NumberOfChannels
      {
            get
            {
                  return numberOfChannels;
            }
      }

      private string loadedEMapFilePath;
      public string LoadedEMapFilePath
      {
            get
            {
                  return loadedEMapFilePath;
            }
      }

      public InternalPlanning()
      {
            InitializeComponent();

            txtblkWelcomeTitle.Text = Utilities.MAKEASELECTION;
            txtblkWelcomeTitle.TextWrapping = TextWrapping.Wrap;          

            mapDataPath = Environment.GetFolderPath(Utilities.COMMON_APPLICATION_FOLDER) + Utilities.EMAP_MAIN_FOLDER;
            tempFilePath = mapDataPath + Utilities.TEMPFILE_DIRECTORY + "\\";
            savedFilePath = mapDataPath + Utilities.SAVEDFILE_DIRECTORY + "\\";
            currentViewTempFile = tempFilePath + Utilities.CURRENT_VIEW_CAPTURED;

            // When the root is new, both subfolders must be made; otherwise each is created only
            // if it is missing.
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

            savedEmapFile = savedFilePath + Utilities.SAVED_FILE_FOR_EMAP;
            tempEmapFile = tempFilePath + Utilities.TEMP_FILE_FOR_EMAP;

            // Delete all files in saved directory
            DirectoryInfo dir = new DirectoryInfo(savedFilePath);

            // Every file in the saved folder is removed each time the dialog opens, so the folder
            // then holds only what this session copies in.
            foreach (FileInfo file in dir.GetFiles())
            {
                  file.Delete();
            }

            // Create default xml file if not exist
            string xmlfile = mapDataPath + Utilities.FILE_FOR_VIDEOSERVER_INFO;

            // The default server file is written only when absent; an existing file is left as it
            // is.
            if (!File.Exists(xmlfile))
            {
                  generateXmlFileForServer(xmlfile);
            }
             
            // Choices run from 1 to CAMERA_CAPACITY inclusive, so each item is itself a channel
            // count.
            for (int i = 1; i <= Utilities.CAMERA_CAPACITY; i++)
            {
                  cbNumberOfChannels.Items.Add(i);
            }
            // Text is appended to what the block already holds, and the block is collapsed right
            // after.
            txtblkWindowsResolution.Text += SystemParameters.PrimaryScreenWidth.ToString() + " by " + SystemParameters.PrimaryScreenHeight.ToString();
            txtblkWindowsResolution.Visibility = Visibility.Collapsed;
      }

      private void generateXmlFileForServer(string xmlfile)
      {
            string MethodDescription = "Generation of video server info";
            // One Camera element per channel, numbered 1 to CAMERA_CAPACITY to match the combo box
            // range; each camera's IP attribute ends in its channel number.
            int _channels = Utilities.CAMERA_CAPACITY;

            try
            {
                  XElement vs = new XElement("VideoServer",
                      new XAttribute("ServerName", "Internal Server"),
                      new XAttribute("ServerIP", "10.10.10.99"),
                      new XAttribute("ServerHostName", "someserver.example"),
                      new XElement("Cameras",
                          from i in Enumerable.Range(1, _channels)
                          select new XElement("Camera",
                              new XAttribute("Channel", i),
                              new XAttribute("Name", "Sample Cam"),
                              new XAttribute("Type", "Sample Type"),
                              new XAttribute("Model", "Sample Model"),
                              new XAttribute("IP", "10.10.10." + i.ToString()),
                              new XAttribute("Microphone", "Off")
                          )
                      )
                  );

                  vs.Save(xmlfile); 
            }
            catch (Exception)
            {
                  // Any failure while building or saving the file is reported through the shared
                  // XML-error shutdown helper with a restart reminder.
                  MethodDescription = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, MethodDescription) + "\n" + Utilities.RESTART_PROGRAM_REMINDER;
                  Utilities.ShutdownForXmlFileExceptionMessage(this, MethodDescription, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
      }

      #region Setup / Load map
      private void rbSetupNewMap_Checked(object sender, RoutedEventArgs e)
      {
            spSelectNumberOfChannels.Visibility = Visibility.Visible;
            gdBrowseForFile.Visibility = Visibility.Collapsed;
            isNewMap = true;
      }

      private void rbLoadAMap_Checked(object sender, RoutedEventArgs e)
      {
            spSelectNumberOfChannels.Visibility = Visibility.Collapsed;
            gdBrowseForFile.Visibility = Visibility.Visible;
            isNewMap = false;
      }

      private void btnOk_Click(object sender, RoutedEventArgs e)
      {
            // A new map needs only a channel count; a red label flags a missing selection until
            // cbNumberOfChannels_SelectionChanged resets it.
            if (isNewMap)
            {
                  if (cbNumberOfChannels.SelectedIndex == -1)
                  {
                        txtblkSelectNumberOfChannels.Foreground = Brushes.Red;
                        return;
                  }
                  else
                  {
                        // Items are ints, so SelectedValue converts directly; e.g. picking the
                        // fourth item gives 4.
                        numberOfChannels = Convert.ToInt32(cbNumberOfChannels.SelectedValue);
                        DialogResult = true;
                  }
            }
            else
            {
                  if (string.IsNullOrEmpty(tbFilename.Text))
                  {
                        txtblkFileNotAvailable.Visibility = Visibility.Visible;
                        txtblkFileNotAvailable.Text = FILE_NOT_SELECTED;
                        return;
                  }
                
                  // The path may be typed in or filled by Browse, so whether it exists is checked
                  // here.
                  string backupFilename = tbFilename.Text;

                  if (!File.Exists(backupFilename))
                  {
                        txtblkFileNotAvailable.Visibility = Visibility.Visible;
                        txtblkFileNotAvailable.Text = FILE_NOT_AVAILABLE;
                        return;
                  }

                  // Copy selected file to saved folder           
                  string emapFileName = string.Empty;
                  string backupFileDirectory = string.Empty;

                  // Splits the chosen path into the map file name and its folder; that folder is
                  // where background images are looked for.
                  Utilities.GetMapFileInfo(backupFilename, out emapFileName, out backupFileDirectory);

                  // The names of images to copy come from the Background attributes of the chosen
                  // file's Maps/Map elements.
                  List<string> allMapBackgroundFiles = getAllMapBackgroundFiles(backupFilename);

                  string MethodDescription = "Copying selected Emap file to saved map path...";

                  FileInfo backupFile = new FileInfo(backupFilename);
                  // Drops the last four characters, e.g. "Floor1.xml" becomes "Floor1", which then
                  // fills the saved-file pattern.
                  string destinationFile = string.Format(savedEmapFile, emapFileName.Substring(0, emapFileName.Length - 4));

                  try
                  {
                        // Overwrites any file of the same name already in the saved folder.
                        backupFile.CopyTo(destinationFile, true);
                  }
                  catch (Exception)
                  {
                        MethodDescription = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, MethodDescription) + "\n" + Utilities.RESTART_PROGRAM_REMINDER;
                        Utilities.ShutdownForXmlFileExceptionMessage(this, MethodDescription, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Hand);
                  }

                   DirectoryInfo mapBackgroundDirectory = new DirectoryInfo(backupFileDirectory);

                  // Every file in the map's folder is examined, but only those whose name matches
                  // a listed background are copied.
                  foreach (FileInfo file in mapBackgroundDirectory.GetFiles())
                  {
                        bool foundMapFile = false;

                        // Keeps the part after the directory and its separator, e.g.
                        // "Maps\floor1.png" with directory "Maps" gives "floor1.png".
                        string relativeName = file.FullName.Substring(file.DirectoryName.Length + 1, file.FullName.Length - file.DirectoryName.Length - 1);

                        foreach (string mapFilename in allMapBackgroundFiles)
                        {
                              // Case-insensitive, so "Floor1.PNG" in the XML matches floor1.png on
                              // disk.
                              if (String.Compare(relativeName, mapFilename, true) == 0)
                              {
                                    foundMapFile = true;
                                    break;
                              }
                        }

                        if (foundMapFile)
                        {
                              string savedMap = savedFilePath + relativeName;

                              try
                              {
                                    file.CopyTo(savedMap, true);
                              }
                              catch (Exception)
                              {
                                    MethodDescription = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, MethodDescription) + "\n" + Utilities.RESTART_PROGRAM_REMINDER;
                                    Utilities.ShutdownForXmlFileExceptionMessage(this, MethodDescription, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Hand);
                              }
                        }
                  }

                  // App receives the original path, not the copy in the saved folder.
                  loadedEMapFilePath = backupFilename;
                  txtblkFileNotAvailable.Visibility = Visibility.Hidden;
                  DialogResult = true;
            }
      }

      private List<string> getAllMapBackgroundFiles(string xmlfile)
      {
            string MethodDescription = "Getting all map background files...";

            List<string> mapNames = new List<string>();
            try
            {
                  XElement macPoints = XElement.Load(xmlfile);

                  // A missing Maps element or Background attribute causes a null dereference
                  // inside the try and lands in the catch; a Maps element with no Map descendants
                  // yields an empty list.
                  if (macPoints.Element("Maps").Descendants("Map").Count() > 0)
                  {
                        foreach (var map in macPoints.Element("Maps").Descendants("Map"))
                        {
                              mapNames.Add(map.Attribute("Background").Value);
                        }
                  }
            }
            catch (Exception)
            {
                  MethodDescription = string.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, MethodDescription) + "\n" + Utilities.RESTART_PROGRAM_REMINDER;
                  Utilities.ShutdownForXmlFileExceptionMessage(this, MethodDescription, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return mapNames;
      }
      #endregion

      private void btnCancel_Click(object sender, RoutedEventArgs e)
      {
            DialogResult = false;
      }

      private void tbFilename_TextChanged(object sender, TextChangedEventArgs e)
      {

      }

      /// <summary>
      /// Hides any earlier file error and replaces the path only when the user confirms; the
      /// default name and filter show XML files.
      /// </summary>
      private void btnBrowse_Click(object sender, RoutedEventArgs e)
      {
            txtblkFileNotAvailable.Visibility = Visibility.Hidden;

            OpenFileDialog dlg = new OpenFileDialog();
            dlg.FileName = "SavedEmap";
            dlg.DefaultExt = ".xml";
            dlg.Filter = "XML File (*.xml) | *.xml";

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                  tbFilename.Text = dlg.FileName;
            }
      }

      private void cbNumberOfChannels_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
            // Undoes the red warning set by btnOk_Click once a channel count is picked.
            if (txtblkSelectNumberOfChannels.Foreground == Brushes.Red)
            {
                  txtblkSelectNumberOfChannels.Foreground = Brushes.Black;
            }
      }
}

}
