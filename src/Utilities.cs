using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Reflection;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Controls;

namespace EMapCamCoverage
{
    /// <summary>
    /// Shared constants, file names, image conversion, rotation geometry and the backup-and-restart
    /// path for damaged map data files.
    /// </summary>
    public static class Utilities
    {
        //<!> Do not touch after initial version released.
        //<!> Base folder that holds the videoserverinfo.xml directory.
        public static Environment.SpecialFolder COMMON_APPLICATION_FOLDER { get { return System.Environment.SpecialFolder.CommonApplicationData; } }

        //<!> Do not touch after initial version released.
        //<!> Exception Views
        public static string CAPTION_FOR_EXCEPTION_IN_XMLFILE { get { return "Error Loading Data File"; } }
        public static string MISSING_VALID_INFO_IN_XMLFILE { get { return "Information in the data file is missing or invalid: \"{0}\". "; } }
        public static string MAP_EDITING_NOT_OPERATIONAL { get { return "Map can not be edited: \"{0}\". "; } }
        public static string CONTACT_JALLAZO_REMINDER { get { return "Please contact Jallazo Security for support at 555-0100."; } }
        public static string REINITIALIZE_PROGRAM_REMINDER { get { return "Unfortunately map data could not be recovered. Please start with a new map."; } }
        public static string RESTART_PROGRAM_REMINDER { get { return "Please try restarting the Emap program."; } }
        public static string PROGRAM_RESTART_MESSAGE { get { return "Emap program is trying to recover data..."; } }
        public static string MESSAGEBOX_CAPTION_ERROR { get { return "Critical Error"; } }
        //<!> Do not touch after initial version released.

        //<!> Do not touch after initial version released.
        //<!> Indicator of backup version of file that existed at the beginning of session. if exception occurs again, program terminates.
        public static bool RestoreBackupAttempted { get; set; }
        //<!> Do not touch after initial version released.

        //<!> Do not touch after initial version released.
        //<!> Indicator of Program that contains videoserverinfo.xml
        public static string VIDEOSERVERINFO_FOLDER { get { return "\\Jallazo\\Emap\\"; } }
        public static string FILE_FOR_VIDEOSERVER_INFO { get { return "videoserverinfo.xml"; } }
        //<!> Do not touch after initial version released.

        //<!> Do not touch after initial version released.
        public static string EMAP_MAIN_FOLDER { get { return "\\Jallazo\\Emap\\"; } }
        public static string TEMPFILE_DIRECTORY { get { return "Temp"; } }
        public static string SAVEDFILE_DIRECTORY { get { return "Saved"; } }
        //<!> Do not touch after initial version released.
        //<!> Data file structure information.
        public static string TEMP_FILE_FOR_EMAP { get { return "CurrentWorkingMap.xml"; } }
        public static string CURRENT_VIEW_CAPTURED { get { return "CurrentViewCaptured.jpg"; } }
        public static string SavedDataFilePath { get; set; }
        public static string SAVED_FILE_FOR_EMAP { get { return "SavedEmap-Server-{0}.xml"; } }
        public static string SAVED_EMAP_FILE_PATTERN { get { return "SavedEmap-Server-*.xml"; } }
        public static string SAVED_EMAP_FILE_BACKUP { get { return "SavedEmap-Server-*.bak"; } }
        public static string SAVED_VIEW_IN_JPG { get { return "SavedView-Map-{0}.jpg"; } }
        public static string EXPORT_MAP_INFO_IN_XML { get { return "EmapExported.xml"; } }
        public static string KEY_VALUE_CAMERA_CHANNEL { get { return "Channel"; } }
        public static string XML_ELEMENT_LAST_MAP_LOCATION { get { return "LastMapLocation"; } }
        public static string XML_ELEMENT_MAP_LOCATION_STREET { get { return "Street"; } }
        public static string XML_ELEMENT_MAP_LOCATION_CITY { get { return "City"; } }
        public static string XML_ELEMENT_MAP_LOCATION_STATE_INDEX { get { return "StateIndex"; } }
        public static string XML_ELEMENT_MAP_LOCATION_ZIP_CODE { get { return "Zip"; } }
        //<!> Do not touch after initial version released.

        public static string MAKEASELECTION { get { return "Make a selection to proceed"; } }

        public static int CAMERA_CAPACITY { get { return 32; } }

        public static BitmapImage ModifyBitmapSourceDpi(double newDpi, BitmapSource sourceImage)
        {
            int width = sourceImage.PixelWidth;
            int height = sourceImage.PixelHeight;

            // The source is converted to Bgra32 first, so every pixel is 4 bytes and matches the
            // Bgra32 format given to Create below whatever the source's own pixel format.
            BitmapSource bgraSource = new FormatConvertedBitmap(sourceImage, System.Windows.Media.PixelFormats.Bgra32, null, 0);
            int stride = width * 4;
            byte[] pixelData = new byte[stride * height];
            bgraSource.CopyPixels(pixelData, stride, 0);

            // Same pixels, only the DPI changes, so the map keeps its pixel size while WPF lays it
            // out at a different physical size.
            BitmapSource newBitmapSource = BitmapSource.Create(width, height, newDpi, newDpi, System.Windows.Media.PixelFormats.Bgra32, null, pixelData, stride);
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            MemoryStream memoryStream = new MemoryStream();
            BitmapImage bImg = new BitmapImage();

            encoder.Frames.Add(BitmapFrame.Create(newBitmapSource));
            encoder.Save(memoryStream);

            bImg.BeginInit();
            // A copy of the encoded bytes is given to the image, so closing memoryStream below
            // does not take the stream away from it.
            bImg.StreamSource = new MemoryStream(memoryStream.ToArray());
            bImg.EndInit();

            memoryStream.Close();
            return bImg;
        }

        public static string ZoomLowerLimit(double zoomMin, bool useString, string lowerLimit)
        {
            if (useString)
            {
                return lowerLimit;
            }
            else
            {
                // Turns a zoom factor into a percent label, e.g. 0.25 gives "25%".
                return Convert.ToString(zoomMin * 100) + "%";
            }
        }

        public static string ZoomUpperLimit(double zoomMax, bool useString, string upperLimit)
        {
            if (useString)
            {
                return upperLimit;
            }
            else
            {
                return Convert.ToString(zoomMax * 100) + "%";
            }
        }

        public static BitmapImage Bitmap2BitmapImage(Bitmap bitmap)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                // Re-encoded as JPEG, so any transparency in the bitmap is lost.
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Jpeg);
                memory.Position = 0;
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                // OnLoad decodes the whole stream during EndInit, which is why the image still
                // works after the using block disposes the stream.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();

                return bitmapImage;
            }
        }

        public static BitmapImage LoadBitmapImageFromUri(string uri, Window window, string backupSavedXmlFile)
        {
            BitmapImage objImage = new BitmapImage();
            string caption = "Loading map background";
            if (!string.IsNullOrEmpty(uri))
            {
                try
                {
                    using (FileStream f = File.OpenRead(uri))
                    {
                        if (f != null)
                        {
                            objImage.BeginInit();
                            // OnLoad makes the image read the file fully during EndInit, so the file
                            // can be closed right after.
                            objImage.CacheOption = BitmapCacheOption.OnLoad;
                            objImage.StreamSource = f;
                            objImage.EndInit();
                        }
                        // A failure to open or decode the map background falls into the catch and
                        // starts backup recovery; the using block has closed the file by then.
                        f.Close();
                    }
                }
                catch
                {
                    caption = string.Format(MISSING_VALID_INFO_IN_XMLFILE, caption)
                                + "\n" + PROGRAM_RESTART_MESSAGE;
                    RestartEmapForXmlFileExceptions(window, caption, CAPTION_FOR_EXCEPTION_IN_XMLFILE,
                                        MessageBoxButton.OK, MessageBoxImage.Error,
                                        backupSavedXmlFile);
                }
            }
            // Without a uri, or if recovery returns without exiting, an empty uninitialized image
            // is returned.
            return objImage;
        }

        /// <summary>
        /// Depth-first walk of the whole visual tree below depObj, yielding each matching element
        /// before its own descendants.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        //Used for an application which opens a website that utilizes IE's webgl through web control.
        //The web control is not IE, but the host applicaiton executable which has the web control.
        public static void EnableIEMode(string applicationName)
        {
            RegistryKey registryKey = Registry.CurrentUser;
            string subkeyPath = @"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION\";
            //Get the subkey and allows write access
            RegistryKey tempRegistryKey = registryKey.OpenSubKey(subkeyPath, true);
            //If it does not exist, create it
            if (tempRegistryKey == null)
                tempRegistryKey = registryKey.CreateSubKey(subkeyPath);
            //Set the new value.
            tempRegistryKey.SetValue(applicationName, 9000);
            tempRegistryKey.Close();
        }

        /// <summary>
        /// Tab, the arrow keys, Home, End, PageUp and PageDown move the caret or the focus and type
        /// nothing.
        /// </summary>
        public static bool IsNavigationKey(System.Windows.Input.Key key)
        {
            return key == System.Windows.Input.Key.Tab || (key >= System.Windows.Input.Key.PageUp && key <= System.Windows.Input.Key.Down);
        }

        public static string GetApplicationName()
        {
            string exeName = Assembly.GetExecutingAssembly().GetName().Name + ".exe";
            return exeName;
        }

        public static System.Windows.Point calculateNewLocationWithRotation(System.Windows.Point centerOfRotation, System.Windows.Point originLocation, double rotationDegree)
        {
            System.Windows.Point newLoc = originLocation;
            double X = originLocation.X - centerOfRotation.X;
            // Y is negated so the angle is measured with Y up, as in usual math axes, while screen
            // Y grows downward.
            double Y = -(originLocation.Y - centerOfRotation.Y);

            double radius = GetDistanceOfTwoPoints(originLocation, centerOfRotation);

            double newArg = 0.0;
            // Points straight on an axis get their angle set directly; a point on the center
            // itself keeps 0 and radius 0.
            if (X == 0 && Y > 0)
            {
                newArg = Math.PI / 2;
            }
            else if (X == 0 && Y < 0)
            {
                newArg = -Math.PI / 2;
            }
            else if (X > 0 && Y == 0)
            {
                newArg = 0.0;
            }
            else if (X < 0 && Y == 0)
            {
                newArg = Math.PI; //a half of pi rotation
            }
            else
            {
                newArg = Math.Atan2(Y, X);
            }

            if (rotationDegree != 0.0)
            {
                double rotation = rotationDegree * Math.PI / 180; // .net Math.Cos and Math.Sin expects radians 
                if (rotation > 0.0) // positive rotation
                {
                    // Subtracting the angle in math axes turns the point clockwise on screen.
                    // Negative degrees add their magnitude, so both branches equal newArg -
                    // rotation.
                    newArg -= rotation;
                }
                else
                {
                    newArg += (rotation * -1);
                }

                if (newArg < 0.0)
                {
                    // Brings a negative angle into 0 to 2π; Cos and Sin give the same result
                    // either way.
                    newArg = 2 * Math.PI + newArg;
                }
                double newX = radius * Math.Cos(newArg);
                double newY = radius * Math.Sin(newArg);
                newLoc.X = centerOfRotation.X + newX;
                // Y is flipped back to screen axes. Example: center (0,0), point (10,0), 90
                // degrees gives (0,10), below the center on screen.
                newLoc.Y = centerOfRotation.Y - newY;
            }
            return (newLoc);
        }

        private static double GetDistanceOfTwoPoints(System.Windows.Point pa, System.Windows.Point pb)
        {
            double rX = pa.X - pb.X;
            double rY = pa.Y - pb.Y;
            double radius = Math.Sqrt((rX * rX) + (rY * rY));
            return radius;
        }


        public static void GetMapFileInfo(string filePath, out string fileName, out string directory)
        {
            // Finds the last backslash by searching the reversed path. Example: "C:\a\m.xml" gives
            // fileName "m.xml" and directory "C:\a\" with the backslash kept.
            string reversed = reverse(filePath);
            int dirMarkerIndex = reversed.IndexOf(@"\");
            // With no backslash, IndexOf gives -1 and the start index goes one past the end, so
            // Substring throws.
            int fileNameStartIndex = filePath.Length - dirMarkerIndex;
            fileName = filePath.Substring(fileNameStartIndex,
                    filePath.Length - fileNameStartIndex);
            directory = filePath.Substring(0, fileNameStartIndex);
        }

        private static string reverse(string str)
        {
            char[] charArray = str.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        /* Angle between centerpoint and a target point, so after already shifted
         * UpdateCartesianCoords calculates based on values relative to 0,0.
         * 
         * Spec says Top left = 0,0 with left shifted centerpoint X and
         * Top shifted centerpoint Y.
         * Spec also says counter-Colck wise rotation is supported,
         * so the value should be in the range of positive 180 degree
         * to negative 180 degree. But rotation is clockwise in our control.
         * Kind of confusing. We might need a imagination of flipped Y axis
         */
        public static void ConvertToPolarCoords(System.Windows.Point p, out Tuple<double, double> polarCoords)
        {
            double x = p.X;
            double y = p.Y;
            //Radius = sqrt(x*x+y*y);
            double radius = Math.Sqrt(x * x + y * y);
            //Arctan of y over x, in degrees
            double thetaInDegree = Math.Atan2(y, x) * 180 / Math.PI;
            polarCoords = new Tuple<double, double>(radius, thetaInDegree);
        }

        #region Some utilities are not used. Added and can be used later.
        public static void shiftCoordsByCenterpoint(System.Windows.Point originalPoint, System.Windows.Point centerPoint, out System.Windows.Point updatedPoint)
        {
            // Get value of left shifted by Centerpoint value
            double Xa = originalPoint.X + centerPoint.X;
            // Get value of top shifted by Centerpoint value
            double Ya = -originalPoint.Y + centerPoint.Y;
            updatedPoint = new System.Windows.Point(Xa, Ya);
        }

        /* "X and Y using const Y shift" == "polar coordinates centered around a fixed rotation center"
         * So actually top left set to sliding to zero origin, where we do the shift
         */
        public static void UpdateCartesianCoords(Tuple<double, double> originalPolarCoords, double rotationInDegree, out System.Windows.Point updatedCartesianCoords)
        {
            updatedCartesianCoords = new System.Windows.Point(0.0, 0.0);
            double radius = originalPolarCoords.Item1;
            double oldTheta = originalPolarCoords.Item2;
            // update theta with rotationAngle
            double theta = (oldTheta - rotationInDegree) * Math.PI / 180;
            
            // Get new X and new Y values of cartesian Coords
            double X_a = radius * Math.Cos(theta);
            double Y_a = radius * Math.Sin(theta);
            // update the cartesian coodinates variables
            updatedCartesianCoords = new System.Windows.Point(X_a, Y_a);
        }
        #endregion

        public static void ShutdownForXmlFileExceptionMessage(Window owner, string exceptionDetail, string caption,
                                                        MessageBoxButton button, MessageBoxImage image)
        {
            // Every file directly in SavedDataFilePath is deleted before the program starts a new
            // copy of itself and exits.
            DirectoryInfo currentDir = new DirectoryInfo(SavedDataFilePath);
            foreach (FileInfo x in currentDir.GetFiles())
            {
                x.Delete();
            }

            //restart EmapDVR with the arguments it was started with
            System.Diagnostics.Process.Start(Application.ResourceAssembly.Location, string.Join(" ", Environment.GetCommandLineArgs().Skip(1)));
            Environment.Exit(0);
        }

        public static void RestartEmapForXmlFileExceptions(Window owner, string exceptionDetail, string caption,
                                                        MessageBoxButton button, MessageBoxImage image,
                                                        string backupDataFile)
        {
            // Only one backup restore per session; a second data error, or no backup file, leads
            // to wiping the saved folder and restarting.
            if ((!RestoreBackupAttempted) && File.Exists(backupDataFile))
            {
                RestoreBackupAttempted = true;
                string fileToRestore = System.IO.Path.ChangeExtension(backupDataFile, ".xml");
                XmlFileHandler.RestoreSavedEmapFileFromBackup(backupDataFile, fileToRestore, owner);

                if (Application.Current != null)
                {
                    MessageBoxResult result = MessageBox.Show(owner, exceptionDetail, caption, button, image);
                    switch (result)
                    {
                        case MessageBoxResult.OK:
                            // The backup is deleted only after the user presses OK; any other
                            // answer returns to the caller without restarting.
                            System.IO.File.Delete(backupDataFile);
                            //restart EmapDVR with the arguments it was started with
                            System.Diagnostics.Process.Start(Application.ResourceAssembly.Location, string.Join(" ", Environment.GetCommandLineArgs().Skip(1)));
                            Environment.Exit(0);
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // With no running WPF application no message can be shown, so the process just
                    // ends without restarting.
                    Environment.Exit(0);
                }
            }
            else
            {
                MessageBoxResult result = MessageBox.Show(owner, REINITIALIZE_PROGRAM_REMINDER,
                                                caption, button, image);
                // The user's answer is ignored; the wipe and restart happen whatever button is
                // pressed.
                ShutdownForXmlFileExceptionMessage(owner, exceptionDetail, caption, button, image);
            }
        }

        /// <summary>
        /// Extract Type and Mic status from XML element, and generate new CameraBasicInfo with them.
        /// Types other than Analog, IP and Sample Type are set to Unknown.
        /// Analog cameras get no model or IP; other types read them from the element.
        /// </summary>
        public static CameraBasicInfo CreateNewCameraBasicInfo(XElement xCam)
        {
            CameraBasicInfo newCam = new CameraBasicInfo();

            string type = "Unknown";
            switch (xCam.Attribute("Type").Value)
            {
                case "Analog":
                    type = "Analog";
                    break;
                case "IP":
                    type = "IP";
                    break;
                case "Sample Type":
                    type = "Sample Type";
                    break;
            }
            if (type == "Analog")
            {
                // Channel must parse as an Int32, or Convert throws FormatException.
                int channel = Convert.ToInt32(xCam.Attribute("Channel").Value);
                string name = xCam.Attribute("Name").Value;
                string typePassedIn = xCam.Attribute("Type").Value;
                string model = "(Analog)";
                string ip = "N/A";
                bool connectStatus = false;
                string serverLocation = "N/A";
                Guid uuid = new Guid();
                bool micOn;
                // Case-insensitive, so "on" and "ON" both turn the microphone on; any other value
                // means off.
                if (string.Compare(xCam.Attribute("Microphone").Value, "On", true) == 0)
                {
                    micOn = true;
                }
                else
                {
                    micOn = false;
                }
                newCam = new CameraBasicInfo(channel, name, typePassedIn, model, ip, connectStatus, serverLocation, uuid, micOn);

            }
            else if (type == "IP")
            {
                int channel = Convert.ToInt32(xCam.Attribute("Channel").Value);
                string name = xCam.Attribute("Name").Value;
                string typePassedIn = xCam.Attribute("Type").Value;
                string model = xCam.Attribute("Model").Value;
                string ip = xCam.Attribute("IP").Value;
                bool connectStatus = false;
                string serverLocation = "N/A";
                Guid uuid = new Guid();
                bool micOn;
                if (string.Compare(xCam.Attribute("Microphone").Value, "On", true) == 0)
                {
                    micOn = true;
                }
                else
                {
                    micOn = false;
                }
                newCam = new CameraBasicInfo(channel, name, typePassedIn, model, ip, connectStatus, serverLocation, uuid, micOn);
            }
            else
            {
                int channel = Convert.ToInt32(xCam.Attribute("Channel").Value);
                string name = xCam.Attribute("Name").Value;
                // Unlike the two branches above, this passes the normalized type, so an
                // unrecognised type is stored as "Unknown" or "Sample Type" as matched.
                string typePassedIn = type;
                string model = xCam.Attribute("Model").Value;
                string ip = xCam.Attribute("IP").Value;
                bool connectStatus = false;
                string serverLocation = "N/A";
                Guid uuid = new Guid();
                bool micOn;
                if (string.Compare(xCam.Attribute("Microphone").Value, "On", true) == 0)
                {
                    micOn = true;
                }
                else
                {
                    micOn = false;
                }

                newCam = new CameraBasicInfo(channel, name, typePassedIn, model, ip, connectStatus, serverLocation, uuid, micOn);
            }
            return newCam;
        }

        public static bool IsCroppingRotatedByOddOfNinety(double rotationAngle) 
        {
            bool isOddRotation = false;
            int factor = 0;
            if (rotationAngle != 0)
            {
                // Convert.ToInt32 rounds to the nearest integer, half to even: 90 gives factor 1
                // (odd), 180 gives 2, and 45 gives 0.5, which rounds to 0 (even).
                factor = Convert.ToInt32(rotationAngle / 90);
                // Negative odd factors give a remainder of -1, which is still nonzero, so -90 also
                // counts as odd.
                if ((factor) % 2 != 0)
                {
                    isOddRotation = true;
                }
            }
            
            return isOddRotation;
        }
    }
}
