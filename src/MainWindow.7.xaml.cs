/*
 * Handles the camera editing controls and draws map entities on the layout canvas. It also writes
 * cameras into the saved map XML, exports the canvas to JPEG and copies the saved map files to a
 * chosen folder, and clears map and network entries from the tree views. Camera edits work on
 * shared window state: currentCameraEntity, currentCircleSector, currentMap and the canvas
 * cvLayoutPane. A coverage sector sits on the canvas only while its IsHidden flag is false, and
 * every add and remove path here checks that flag so canvas membership and the flag stay in step.
 * Each XML edit reads the current map element from the file, changes it in memory and writes the
 * whole element back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml.Linq;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.IO;
using Microsoft.Win32;
using System.IO.Packaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace EMapCamCoverage
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Rebuilds the current camera's coverage sector at the slider's new reach, keeping its
        /// angle of view and centre and rotating it by the angle typed in the orientation box.
        /// Nothing happens when no camera is selected.
        /// </summary>
        private void sliderReachRange_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The handlers are detached while the controls are reset in
            // InitializeControlsForCameraSetup, so a reset with no camera selected does not reach
            // this point through the slider.
            if (currentCameraEntity != null)
            {
                double newReach = sliderReachRange.Value;
                currentCircleSector = currentCameraEntity.CircleSector;
                Point centerOfCircleSector = currentCircleSector.PointClickedOnCanvas;
                double aov = currentCircleSector.Aov;

                // The box may hold a trailing degree sign, so it is stripped before parsing. For
                // example, "45°" becomes "45" and parses to 45, and "45" without the sign is
                // parsed as it is.
                string orientationStr = tbOrientationInDegree.Text;
                string orientationInDegreeStr = orientationStr;
                if (orientationStr.EndsWith("°"))
                {
                    int length = orientationStr.Length;
                    orientationInDegreeStr = orientationStr.Substring(0, length - 1);
                }

                double orientation = 0;
                // On a parse failure, such as "abc°", the text turns red and the sector keeps its
                // old reach. The entity's Orientation field is not changed by this handler in
                // either case.
                bool validOrientation = double.TryParse(orientationInDegreeStr,out orientation);
                if (!validOrientation)
                {
                    tbOrientationInDegree.Foreground = Brushes.Red;
                    return;
                }
                else
                {
                    // The old sector is on the canvas only when it is not hidden, so it is removed
                    // only in that case. A new sector is then always added, which also makes a
                    // hidden sector visible while the camera is edited; on a map with hidden
                    // coverage the camera save hides it again.
                    tbOrientationInDegree.Foreground = Brushes.Black;
                    if (!currentCircleSector.IsHidden)
                        cvLayoutPane.Children.Remove(currentCircleSector);

                    // The sector is built anew rather than resized, because only the constructor
                    // takes aov, reach and centre. Its canvas position comes from LocOnCanvasX and
                    // LocOnCanvasY.
                    currentCircleSector = new CircleSector(aov, newReach, centerOfCircleSector);
                    cvLayoutPane.Children.Add(currentCircleSector);
                    Canvas.SetLeft(currentCircleSector, currentCircleSector.LocOnCanvasX);
                    Canvas.SetTop(currentCircleSector, currentCircleSector.LocOnCanvasY);

                    // The rotation is applied about the sector's own RotationCenter, so the sector
                    // turns around the camera point rather than around the canvas origin.
                    RotateTransform rotation = new RotateTransform(orientation,
                                                        currentCircleSector.RotationCenter.X,
                                                        currentCircleSector.RotationCenter.Y);

                    currentCircleSector.RenderTransform = rotation;
                    // The entity must point at the new sector so that a later removal by
                    // removeCameraEntityFromCanvas finds the element that is actually on the
                    // canvas.
                    currentCameraEntity.CircleSector = currentCircleSector;
                }
                
            }
        }

        /// <summary>
        /// Builds a separate CameraEntity from the given one's values. The basic info, location,
        /// icon size, icon and sector are built as new objects, so later edits to these objects on
        /// the clone do not change the source.
        /// </summary>
        private CameraEntity CloneCameraEntity(CameraEntity currentCameraEntity)
        {
            CameraEntity clonedCamera = new CameraEntity();
            clonedCamera.MapUid = currentCameraEntity.MapUid;
            clonedCamera.Orientation = currentCameraEntity.Orientation;

            double aov = currentCameraEntity.CircleSector.Aov;
            double reach = currentCameraEntity.CircleSector.Reach;
  
            CameraBasicInfo clonedCamBasicInfo = new CameraBasicInfo(currentCameraEntity.CameraBasicInfo.Channel, 
                                                                     currentCameraEntity.CameraBasicInfo.Name, 
                                                                     currentCameraEntity.CameraBasicInfo.Type, 
                                                                     currentCameraEntity.CameraBasicInfo.Model, 
                                                                     currentCameraEntity.CameraBasicInfo.IP, 
                                                                     currentCameraEntity.CameraBasicInfo.IsInMap, 
                                                                     currentCameraEntity.CameraBasicInfo.MapName, 
                                                                     currentCameraEntity.CameraBasicInfo.MapUid, currentCameraEntity.CameraBasicInfo.IsMicOn);
            clonedCamera.CameraBasicInfo = clonedCamBasicInfo;

            Point location = new Point(currentCameraEntity.Location.X, currentCameraEntity.Location.Y);
            clonedCamera.Location = location;

            CamIconSize camIconSize = new CamIconSize(currentCameraEntity.CamIconSize.CamBodyWidth,
                                                      currentCameraEntity.CamIconSize.CamBodyHeight,
                                                      currentCameraEntity.CamIconSize.CamLensWidth,
                                                      currentCameraEntity.CamIconSize.CamLensHeight);
            clonedCamera.CamIconSize = camIconSize;

            // The cloned icon is always built with the flag set to true, whatever the source
            // icon's flag was.
            CameraIcon clonedCamIcon = new CameraIcon(location, camIconSize, true, currentCameraEntity.CameraBasicInfo.IsMicOn);
            clonedCamera.CameraIcon = clonedCamIcon;

            // The sector is rebuilt from aov, reach and location. Only the hidden flag is carried
            // over from the old sector; any rotation set on the old sector is not copied to the
            // new one.
            CircleSector clonedCircleSector = new CircleSector(aov, reach, location);
            if (currentCameraEntity.CircleSector.IsHidden)
            {
                clonedCircleSector.IsHidden = true;
            }

            clonedCamera.CircleSector = clonedCircleSector;

            return clonedCamera;
        }

        /// <summary>
        /// Resets the icon-size, angle-of-view, reach and orientation controls to their starting
        /// values. Each control's change handler is detached while the value is set and reattached
        /// afterwards, so the reset does not rebuild or resize the current camera.
        /// </summary>
        private void InitializeControlsForCameraSetup()
        {
            currentCamIconSize = new CamIconSize();

            // The icon-size slider takes its range and step from the SliderParam bound through the
            // grid's DataContext; the label text is built from the slider value read after that
            // binding.
            sliderCamIconSize.ValueChanged -= sliderCamIconSize_ValueChanged;
            sliderParamCamIconSize = new SliderParam(1, 4, 1);
            gdCamIconSizeSlider.DataContext = sliderParamCamIconSize;
            sliderCamIconSize.ValueChanged += sliderCamIconSize_ValueChanged;
            txtblkCurrentIconSize.Text = "(size " + sliderCamIconSize.Value + ")";

            // The angle-of-view slider is set to 5 and its label shows the value rounded to one
            // decimal place, for example "(5°)".
            sliderParamAngleOfView = new SliderParam(5, AOV_MAX_IN_DEGREE, 5, true);
            sliderAovRange.ValueChanged -= sliderAovRange_ValueChanged;

            gdAovSlider.DataContext = sliderParamAngleOfView;
            sliderAovRange.Value = 5;
            sliderAovRange.ValueChanged += sliderAovRange_ValueChanged;
            txtblkCurrentAOV.Text = "(" + Math.Round(sliderAovRange.Value, 1) + "°)";

            // The reach slider starts at REACH_MIN. No reach label is updated here.
            sliderReachRange.ValueChanged -= sliderReachRange_ValueChanged;
            sliderParamReach = new SliderParam(REACH_MIN, 800, REACH_MIN);
            gdReachSlider.DataContext = sliderParamReach;
            sliderReachRange.Value = REACH_MIN;
            sliderReachRange.ValueChanged += sliderReachRange_ValueChanged;

            // The orientation box restarts at "0°". The trailing sign matches the format that
            // sliderReachRange_ValueChanged strips before parsing.
            tbOrientationInDegree.TextChanged -= tbOrientationInDegree_TextChanged;
            tbOrientationInDegree.Text = "0°";
            tbOrientationInDegree.TextChanged += tbOrientationInDegree_TextChanged;
        }

        /// <summary>
        /// Finds the camera on the current map whose channel equals the selected channel number. It
        /// returns null when no map is loaded, the map has no cameras or no channel matches.
        /// </summary>
        private CameraEntity getCurrentCameraEntity()
        {
            CameraEntity cameraEntity = null;
            // With no channel selected there is no camera to return, as for a channel with no
            // camera on the current map.
            if (cbChannelNumber.SelectedValue == null)
            {
                return cameraEntity;
            }
            int channelNum = (int)cbChannelNumber.SelectedValue;
            List<CameraEntity> listOfCamera = new List<CameraEntity>();
            if (currentMap != null)
            {
                listOfCamera = currentMap.ListOfCamera;
                if (listOfCamera.Count > 0)
                {
                    // The loop does not stop at a match. If two cameras share a channel, the last
                    // one in the list is returned.
                    foreach (var camEntity in listOfCamera)
                    {
                        if (camEntity.CameraBasicInfo.Channel == channelNum)
                        {
                            cameraEntity = camEntity;
                        }
                    }
                }
            }
            return cameraEntity;
        }


        /// <summary>
        /// Adds a network node's icon and number label to the canvas, each at its own precomputed
        /// canvas offset. The loc variable is read but not used for placement.
        /// </summary>
        private void displayNetNodeEntityInCanvas(NetNodeEntity ne, Canvas canvas)
        {
            Point loc = ne.Location;
            NetNodeIcon nIcon = ne.NetNodeIcon;
            NetNodeNumber nNumber = ne.NetNodeNumber;
            canvas.Children.Add(nIcon);
            Canvas.SetLeft(nIcon, nIcon.LocOnCanvasX);
            Canvas.SetTop(nIcon, nIcon.LocOnCanvasY);

            canvas.Children.Add(nNumber);
            Canvas.SetLeft(nNumber, nNumber.LocOnCanvasX);
            Canvas.SetTop(nNumber, nNumber.LocOnCanvasY);

        }

        /// <summary>
        /// Places a switch's icon and number on the canvas the same way as a network node, using
        /// their own LocOnCanvasX and LocOnCanvasY.
        /// </summary>
        private void displaySwitchEntityInCanvas(SwitchEntity se, Canvas canvas)
        {
            Point loc = se.Location;
            SwitchIcon sIcon = se.SwitchIcon;
            SwitchNumber sNumber = se.SwitchNumber;
            canvas.Children.Add(sIcon);
            Canvas.SetLeft(sIcon, sIcon.LocOnCanvasX);
            Canvas.SetTop(sIcon, sIcon.LocOnCanvasY);

            canvas.Children.Add(sNumber);
            Canvas.SetLeft(sNumber, sNumber.LocOnCanvasX);
            Canvas.SetTop(sNumber, sNumber.LocOnCanvasY);

        }

        /// <summary>
        /// Draws one connection as a straight line from the originating node's location to the
        /// connection's end point, with the connection's colour, thickness and dash value.
        /// </summary>
        private void displayNetworkConnectionInCanvas(NetworkConnection connection, ref Canvas canvas)
        {
            Line newLine = new Line();

            // A dash array with one value uses that length for both dash and gap, so the line
            // alternates equal dashes and spaces.
            newLine.StrokeDashArray = new DoubleCollection() { connection.StrokeDashValue};
            
            newLine.X1 = connection.OriginalNetNode.Location.X;
            newLine.Y1 = connection.OriginalNetNode.Location.Y;
            newLine.X2 = connection.EndPoint.X;
            newLine.Y2 = connection.EndPoint.Y;
            newLine.Stroke = new SolidColorBrush(connection.StrokeColor);
            newLine.StrokeThickness = connection.StrokeThickness;

            canvas.Children.Add(newLine);
        }

        /// <summary>
        /// Puts a camera's icon, sector and number on the canvas and rotates each by the camera's
        /// orientation about its own rotation centre. The three parts therefore turn together
        /// around the camera.
        /// </summary>
        private void displayCameraEntityInCanvas(CameraEntity cameraEntity, Canvas canvas)
        {
            Point location = cameraEntity.Location;
            double orientation = cameraEntity.Orientation;
            CameraIcon camIcon = cameraEntity.CameraIcon;
            CircleSector circleSector = cameraEntity.CircleSector;
            CameraNumber camNumber = cameraEntity.CameraNumber;

            canvas.Children.Add(camIcon);
            Canvas.SetLeft(camIcon, camIcon.LocOnCanvasX);
            Canvas.SetTop(camIcon, camIcon.LocOnCanvasY);

            // A hidden sector is neither added nor given a transform. removeCameraEntityFromCanvas
            // relies on this and only removes the sector when it is not hidden.
            if (!circleSector.IsHidden)
            {
                canvas.Children.Add(circleSector);
                Canvas.SetLeft(circleSector, circleSector.LocOnCanvasX);
                Canvas.SetTop(circleSector, circleSector.LocOnCanvasY);
            }

            canvas.Children.Add(camNumber);
            Canvas.SetLeft(camNumber, camNumber.LocOnCanvasX);
            Canvas.SetTop(camNumber, camNumber.LocOnCanvasY);

            // Each part gets its own RotateTransform, because a part's RotationCenter is in that
            // part's local coordinates and differs between icon, sector and number.
            RotateTransform rotationForCamIcon = new RotateTransform(orientation,
                                                                     camIcon.RotationCenter.X,
                                                                     camIcon.RotationCenter.Y);


            camIcon.RenderTransform = rotationForCamIcon;
            if (!circleSector.IsHidden)
            {
                RotateTransform rotationForCircleSector = new RotateTransform(orientation,
                                                                              circleSector.RotationCenter.X,
                                                                              circleSector.RotationCenter.Y);
                circleSector.RenderTransform = rotationForCircleSector;
            }
            RotateTransform rotationForCameraNumber = new RotateTransform(orientation,
                                                                          camNumber.RotationCenter.X,
                                                                          camNumber.RotationCenter.Y);
            camNumber.RenderTransform = rotationForCameraNumber;
        }

        /// <summary>
        /// Removes the camera's visuals from the canvas and leaves the entity itself unchanged. The
        /// sector is removed under the same IsHidden test used when it was added, so the flag must
        /// not change while the camera is shown.
        /// </summary>
        private void removeCameraEntityFromCanvas(CameraEntity cameraEntity, Canvas canvas)
        {
            canvas.Children.Remove(cameraEntity.CameraIcon);
            if (!cameraEntity.CircleSector.IsHidden)
            {
                canvas.Children.Remove(cameraEntity.CircleSector);
            }
            canvas.Children.Remove(cameraEntity.CameraNumber);
        }
        /// <summary>
        /// Replaces the camera's icon with a new one built from the given flag. The whole camera is
        /// taken off the canvas first, and the new icon is not added here, so the camera stays off
        /// the canvas until a caller displays it again.
        /// </summary>
        private void updateCameraIconColor(CameraEntity cameraEntity, Canvas canvas, bool current)
        {
            removeCameraEntityFromCanvas(cameraEntity, canvas);
            CameraIcon cameraIcon = new CameraIcon(cameraEntity.Location, cameraEntity.CamIconSize, current, cameraEntity.CameraBasicInfo.IsMicOn);
            cameraEntity.CameraIcon = cameraIcon;
        }

        /// <summary>
        /// Detaches the three mouse handlers that drag a camera icon. Detaching a handler that is
        /// not attached has no effect, so this can be called in any state.
        /// </summary>
        private void disableCameraIconMoving()
        {
            cvLayoutPane.MouseLeftButtonDown -= cvLayoutPane_MouseLeftButtonDown_MoveCameraIcon;
            cvLayoutPane.MouseMove -= cvLayoutPane_MouseMove_MoveCameraIcon;
            cvLayoutPane.MouseLeftButtonUp -= cvLayoutPane_MouseLeftButtonUp_MoveCameraIcon;
        }

        //Attention! This function is always been called only after displayCameraEntityInCanvas.
        private void updateCameraNumber(CameraEntity cameraEntity, Canvas canvas, bool current, double rotationDegree, bool displayNewCameraNumber)
        {
            // Builds a new number label from the channel, location, icon size, flag and rotation,
            // and stores it on the entity before touching the canvas. The old label is always
            // removed, and the new one is shown only when displayNewCameraNumber is true.
            CameraNumber oldCameraNumber = cameraEntity.CameraNumber;
            CameraBasicInfo camBasicInfo = cameraEntity.CameraBasicInfo;

            CameraNumber newCameraNumber = new CameraNumber(camBasicInfo.Channel,
                                                            cameraEntity.Location,
                                                            cameraEntity.CameraIcon.CamIconWidth,
                                                            cameraEntity.CameraIcon.CamIconHeight,
                                                            current,
                                                            rotationDegree);
            cameraEntity.CameraNumber = newCameraNumber;
            canvas.Children.Remove(oldCameraNumber);
            if (displayNewCameraNumber)
            {
                canvas.Children.Add(newCameraNumber);
                Canvas.SetLeft(newCameraNumber, newCameraNumber.LocOnCanvasX);
                Canvas.SetTop(newCameraNumber, newCameraNumber.LocOnCanvasY);

                RotateTransform rotationForNumber = new RotateTransform(rotationDegree,
                                                                newCameraNumber.RotationCenter.X,
                                                                newCameraNumber.RotationCenter.Y);
                newCameraNumber.RenderTransform = rotationForNumber;
            }
        }

        /// <summary>
        /// Appends an AddedCam element for the camera to the current map element in the file. The
        /// element holds icon dimensions, location, orientation, angle of view, reach, number
        /// centre and four control vertices, followed by any Connection element passed in.
        /// </summary>
        private void saveCameraEntityInXmlFile(CameraEntity ce, string xmlFile, XElement connection = null)
        {
            int chanum = ce.CameraBasicInfo.Channel;

            double camBodyWidth = ce.CamIconSize.CamBodyWidth;
            double camBodyHeight = ce.CamIconSize.CamBodyHeight;
            double camLensWidth = ce.CamIconSize.CamLensWidth;
            double camLensHeight = ce.CamIconSize.CamLensHeight;

            double locX = ce.Location.X;
            double locY = ce.Location.Y;
            double orientation = ce.Orientation;

            double aov = ce.CircleSector.Aov;
            double reach = ce.CircleSector.Reach;

            Point icon_center = new Point(locX, locY);
            double icon_width = camBodyWidth;
            // Height counts body plus lens, so the control outline covers the whole icon.
            double icon_height = camBodyHeight + camLensHeight;

            double number_sector_radius = ce.CameraNumber.CircleRadius;

            //This is center pos for camera number in cameraIconDim coordinate
            Point number_pos = new Point(ce.Location.X, ce.Location.Y + icon_height / 2);

            //This is centre pos for camera number in global orientation
            Point number_new_center = new Point(ce.Location.X, ce.Location.Y - ce.CameraNumber.MinGapFromCameraIcon - ce.CameraNumber.CircleRadius);

            // The four control vertices come from the icon centre, its width and height, and the
            // orientation.
            Tuple<Point, Point, Point, Point> control_points = XmlFileHandler.GetCameraControlVertex(icon_center, icon_width, icon_height, ce.Orientation);
            Point pt1 = control_points.Item1;
            Point pt2 = control_points.Item2;
            Point pt3 = control_points.Item3;
            Point pt4 = control_points.Item4;

            // number_new_center is computed for orientation 0, directly above the icon by the gap
            // plus the radius. For example, location (100, 200) with a gap of 3 and a radius of 10
            // gives (100, 187). For any other orientation the point is rotated about the camera
            // location.
            if (ce.Orientation != 0)
            {
                number_pos = Utilities.calculateNewLocationWithRotation(ce.Location, number_pos, ce.Orientation);
                number_new_center = Utilities.calculateNewLocationWithRotation(ce.Location, number_new_center, ce.Orientation);

            }

            // Retrieve original EMap before adding camera entity.
            XElement emap = XmlFileHandler.GetCurrentMapFromXmlFile(xmlFile, this, backupSavedXmlFile);
            
            // Visible is always written as "true" here, whatever the sector's hidden flag is. When
            // connection is null, LINQ to XML ignores the null content and no Connection child is
            // written.
            XElement cam = new XElement("AddedCam",
                                            new XAttribute("Channel", chanum.ToString()),
                                            new XAttribute("Microphone", ce.CameraBasicInfo.IsMicOn ? "On" : "Off"),
                                            new XElement("IconDims",
                                                new XElement("BodyWidth", camBodyWidth),
                                                new XElement("BodyHeight", camBodyHeight),
                                                new XElement("LensWidth", camLensWidth),
                                                new XElement("LensHeight", camLensHeight)
                                            ),
                                            new XElement("Location", new XAttribute("X", locX), new XAttribute("Y", locY)),
                                            new XElement("Orientation", orientation),                                              
                                            new XElement("AOV", aov),
                                            new XElement("Reach", reach),
                                            new XElement("NumberRadius", ce.CameraNumber.CircleRadius),
                                            new XElement("NumberCenter", new XAttribute("X", number_new_center.X), new XAttribute("Y", number_new_center.Y)),
                                            new XAttribute("Visible", "true"),
                                            new XElement("Vertexes", new XElement("Vertex", new XAttribute("X", pt1.X.ToString()), new XAttribute("Y", pt1.Y.ToString())),
                                                                     new XElement("Vertex", new XAttribute("X", pt2.X.ToString()), new XAttribute("Y", pt2.Y.ToString())),
                                                                     new XElement("Vertex", new XAttribute("X", pt3.X.ToString()), new XAttribute("Y", pt3.Y.ToString())),
                                                                     new XElement("Vertex", new XAttribute("X", pt4.X.ToString()), new XAttribute("Y", pt4.Y.ToString()))
                                                        ),
                                            connection
                                            );

            // The map element is written back to the file as a whole, so the camera is stored only
            // after updateMapElementInXmlFile completes.
            emap.Add(cam);
            updateMapElementInXmlFile(xmlFile, emap);
        }

        /// <summary>
        /// An update is a removal followed by a fresh add, so the camera's element moves to the end
        /// of the map element. The new element keeps the old one's Connection.
        /// </summary>
        private void updateCameraEntityInXmlFile(CameraEntity ce, string xmlFile)
        {
            // The removal argument runs first, and that removal writes the file.
            // saveCameraEntityInXmlFile then reads the file again, so it starts from the map
            // without the old element.
            saveCameraEntityInXmlFile(ce, xmlFile, removeCameraEntityFromXmlFile(ce, xmlFile));
        }

        /// <summary>
        /// Returns the removed element's Connection, or null, for a camera written again.
        /// </summary>
        private XElement removeCameraEntityFromXmlFile(CameraEntity ce, string xmlfile)
        {
            XElement emap = XmlFileHandler.GetCurrentMapFromXmlFile(xmlfile, this, backupSavedXmlFile);

            // Matches AddedCam elements at any depth whose Channel attribute equals the camera's
            // channel as text. Every AddedCam must carry a Channel attribute for this lookup to
            // work.
            var cams = emap.Descendants("AddedCam").Where(cam => cam.Attribute("Channel").Value == ce.CameraBasicInfo.Channel.ToString());
            // If several elements match, only the first Connection found among them is kept.
            XElement connection = cams.Elements("Connection").FirstOrDefault();
            // All matching elements are removed, so duplicates for the channel disappear together.
            cams.Remove();

            updateMapElementInXmlFile(xmlfile, emap);
            return connection;
        }

        /// <summary>
        /// Asks for a JPEG path, with the map name as the default file name, and renders the layout
        /// canvas into it. Cancelling the dialog writes nothing.
        /// </summary>
        private void SaveMapToImageFile()
        {
            var dlg = new Microsoft.Win32.SaveFileDialog();

            // Set filter for file extension and default file extension
            dlg.FileName = this.tbMapName.Text;
            dlg.DefaultExt = ".jpg";
            dlg.Filter = "JPEG Image (*.jpg)|*.jpg";

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                SaveCanvasViewToImageFile(cvLayoutPane, dlg.FileName);
            }

        }
        
        /// <summary>
        /// Lets the user choose a target file and copies every file in savedFilePath into that
        /// file's folder.
        /// </summary>
        private void SaveEMapToXmlFile(string filename)
        {
            // Configure save file dialog box
            var dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.FileName = filename;    // Default file name
            dlg.DefaultExt = ".xml"; // Default file extension
            dlg.Filter = "XML File (*.xml)|*.xml"; // Filter files by extension

            // The start folder is the last folder used for saving. Before the first save it is the
            // map's original folder when a map is loaded, otherwise the user's documents folder.
            if (string.IsNullOrEmpty(lastUsedFolderToSave))
            {
                if (!isMapLoaded)
                {
                    dlg.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                }
                else
                { 
                    dlg.InitialDirectory = originalMapDirectory;
                }
            }
            else
            {
                dlg.InitialDirectory = lastUsedFolderToSave;
            }

            // Show save file dialog box
            bool? result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                // Save document
                string fileName = dlg.FileName;
                string filePathName = string.Empty;
                string filePath = string.Empty;
                // GetMapFileInfo splits the chosen path into a file name and a folder. Both are
                // kept as the defaults for the next save.
                Utilities.GetMapFileInfo(fileName, out filePathName, out filePath);

                lastUsedFolderToSave = filePath;
                lastUsedFileNameToSave = filePathName;

                // Files whose names start with savedEmapXmlPrefix are copied under the chosen file
                // name. Other files keep their own names. Existing files at the target are
                // overwritten.
                DirectoryInfo dir = new DirectoryInfo(savedFilePath);
                // Get all files in the directory
                foreach (FileInfo file in dir.GetFiles())
                {
                    // Takes the part of the full name after the directory and its separator. For
                    // example, "C:\a\x.xml" in directory "C:\a" gives "x.xml".
                    string tempFilename = file.FullName.Substring(file.DirectoryName.Length + 1, file.FullName.Length - file.DirectoryName.Length - 1);

                    string currentXMLFile = string.Empty;
                    if (tempFilename.StartsWith(this.savedEmapXmlPrefix))
                    {
                        currentXMLFile = filePathName;
                    }
                    else
                    {
                        currentXMLFile = tempFilename;
                    }
                  
                    string currentOperation = "Copying with new file name";
                    string destinationfilepath = lastUsedFolderToSave + currentXMLFile;
                    // A failed copy goes to the restart routine with the backup file, once for
                    // each file that fails.
                    try { file.CopyTo(destinationfilepath, true); }
                    catch (Exception ex)
                    {
                        currentOperation = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, currentOperation) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                        Utilities.RestartEmapForXmlFileExceptions(this, currentOperation, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK,
                            MessageBoxImage.Error, this.backupSavedXmlFile);
                    }
                }

            }
        }

        /// <summary>
        /// Renders the canvas at its set Width and Height and encodes it as JPEG. The canvas is
        /// laid out at the origin for the capture and then arranged centred in the pan-zoom pane
        /// again.
        /// </summary>
        private void SaveCanvasViewToImageFile(Canvas cv, string fileName)
        {
            double width = cv.Width;
            double height = cv.Height;

            Size cvSize = new Size(width, height);

            double dpiX = SYSTEMDISPLAY_DPI;
            double dpiY = SYSTEMDISPLAY_DPI;

            // The pan offset is reset to zero so the bitmap captures the canvas from its origin
            // rather than from the panned view, and put back after rendering. This assumes
            // RenderTransform is a TransformGroup that holds a TranslateTransform, and the cast or
            // First throws otherwise.
            TranslateTransform translate = null;
            Point pan = new Point(0, 0);
            if (cv.RenderTransform != null)
            {
                translate = (TranslateTransform)((TransformGroup)cv.RenderTransform).Children.First(tr => tr is TranslateTransform);
                pan = new Point(translate.X, translate.Y);
                translate.X = 0;
                translate.Y = 0;
            }

            Rect rect = new Rect(cvSize);

            // The bitmap is sized from the canvas Width and Height cast to int, so fractional
            // sizes are truncated.
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)rect.Width, (int)rect.Height, dpiX, dpiY, PixelFormats.Default);

            // Measuring and arranging at (0, 0) makes the render start at the canvas origin rather
            // than at its place in the window.
            cv.Measure(cvSize);
            cv.Arrange(rect);

            rtb.Render(cv);
            if (translate != null)
            {
                translate.X = pan.X;
                translate.Y = pan.Y;
            }

            // The canvas is centred in the pane again after the capture. For example, a pane 1000
            // wide with a canvas 800 wide gives x = 100.
            double x = (this.bdPanZoomPane.ActualWidth - width) / 2;
            double y = (this.bdPanZoomPane.ActualHeight - height) / 2;
            Point position = new Point(x, y);
            Rect rectZeroPos = new Rect(position, cvSize);
            cv.Arrange(rectZeroPos);


            // The image is encoded fully into memory first, so the target file is written only
            // after encoding succeeds.
            JpegBitmapEncoder pngEncoder = new JpegBitmapEncoder();
            pngEncoder.Frames.Add(BitmapFrame.Create(rtb));
            string currentOperation = "Writing to image file";
            try
            {
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    pngEncoder.Save(ms);
                    ms.Close();
                    File.WriteAllBytes(fileName, ms.ToArray());
                }
            }
            catch (Exception ex)
            {
                currentOperation = String.Format(Utilities.MISSING_VALID_INFO_IN_XMLFILE, currentOperation) + "\n" + Utilities.PROGRAM_RESTART_MESSAGE;
                Utilities.RestartEmapForXmlFileExceptions(this, currentOperation, Utilities.CAPTION_FOR_EXCEPTION_IN_XMLFILE, MessageBoxButton.OK,
                            MessageBoxImage.Error, this.backupSavedXmlFile);
            }
        }

        /// <summary>
        /// Takes every camera of the current map off the layout canvas. The map's camera list
        /// itself is left as it is.
        /// </summary>
        private void removeCameraEntityFromLayoutCanvas()
        {
            if (currentMap.ListOfCamera.Count > 0)
            {
                foreach (var oneCam in currentMap.ListOfCamera)
                {
                  removeCameraEntityFromCanvas(oneCam, cvLayoutPane);
                }
            }
        }

        /// <summary>
        /// Takes every network node of the current map off the layout canvas, leaving the map's
        /// list unchanged.
        /// </summary>
        private void removeNetNodeEntityFromLayoutCanvas()
        {
            if (currentMap.ListOfNetNode.Count > 0)
            {
                foreach (var oneCam in currentMap.ListOfNetNode)
                {
                    removeNetNodeEntityFromCanvas(oneCam, cvLayoutPane);
                }
            }
        }

        #region "EMAP change textbox appearance when getting mouse capture"

        /// <summary>
        /// Clicking the name box moves the caret to the start and tints the text. tbMapName_KeyDown
        /// uses that caret position to clear the box.
        /// </summary>
        private void tbMapName_GotMouseCapture(object sender, MouseEventArgs e)
        {
            tbMapName.SelectionStart = 0;
            tbMapName.Foreground = new SolidColorBrush(Colors.Salmon);
        }

        private void tbMapName_KeyDown(object sender, KeyEventArgs e)
        {
            // Any key pressed while the caret is at the start clears the whole name, so the first
            // keystroke after a click replaces the old name instead of adding to it.
            if (this.tbMapName.SelectionStart == 0)
                this.tbMapName.Text = "";
        }

        private void tbMapName_GotFocus(object sender, RoutedEventArgs e)
        {
            this.tbMapName.SelectAll();
        }
        #endregion "Emap change textbox appearance when getting mouse capture"

      

        /// <summary>
        /// Removes the tree entry whose Tag equals the given map uid. When the tree holds only one
        /// item, that item is removed without checking its tag and replaced by the NO_MAP_IN_TREE
        /// placeholder, so the tree is never left empty.
        /// </summary>
        private void removeOneMapFromTree(string mapUidStr)
        {
            bool isLastOne = false;

            if (MapInfoTree.Items.Count == 1)
            {
                isLastOne = true;
            }

            if (isLastOne)
            {
                MapInfoTree.Items.RemoveAt(0);
                TreeViewItem item = new TreeViewItem();
                item.Header = NO_MAP_IN_TREE;
                MapInfoTree.Items.Add(item);
            }
            else
            {
                // Items are compared by their Tag string with an ordinal, case-sensitive
                // comparison.
                foreach (TreeViewItem map in MapInfoTree.Items)
                {
                    if (string.Compare(map.Tag.ToString(), mapUidStr) == 0)
                    {
                        MapInfoTree.Items.Remove(map);
                        // The loop stops right after the removal, because going on with the
                        // foreach after changing Items would throw.
                        break;
                    }

                }
            }
        }

        /// <summary>
        /// Removes the switch and antenna tree entries whose tag holds the given map's uid. An
        /// emptied tree gets a placeholder item, and a tree with entries left is sorted again.
        /// </summary>
        private void removeAllNetNodesInOneMapFromTree(MapEntity map)
        {
            var numberOfNetNode = map.ListOfNetNode.Count;
            // The early return is based on the map's net-node count, so with an empty list no tree
            // entries are removed even if some carry this map's uid.
            if (numberOfNetNode == 0) return;

            //SwitchInfoTree
            int switchInfoTreeChildrenCount = SwitchInfoTree.Items.Count;
            if (switchInfoTreeChildrenCount > 0)
            {
                // The items are copied to a list first, so entries can be removed from the tree
                // while looping.
                foreach (TreeViewItem oneSwitchItem in SwitchInfoTree.Items.Cast<TreeViewItem>().ToList())
                {
                    AddedNetNodeTag tag = oneSwitchItem.Tag as AddedNetNodeTag;
                    // Items without an AddedNetNodeTag, such as the placeholder, are skipped. Uids
                    // are compared without regard to case.
                    if (tag != null && string.Compare(tag.MapUidStr, map.MapUid.ToString(), true) == 0)
                    {
                        SwitchInfoTree.Items.Remove(oneSwitchItem);
                    }
                }
                // An emptied tree gets the placeholder item; otherwise the entries left are
                // sorted.
                if (SwitchInfoTree.Items.Count == 0)
                {
                    TreeViewItem item = new TreeViewItem();
                    item.Header = NO_SWITCH_IN_TREE;
                    SwitchInfoTree.Items.Add(item);
                }
                else
                {
                    sortAddedEntityInfoTree(SwitchInfoTree, true);
                }
            }

            //AntennaInfoTree
            int antennaInfoTreeChildrenCount = AntennaInfoTree.Items.Count;
            if (antennaInfoTreeChildrenCount > 0)
            {
                foreach (TreeViewItem oneAntNodeItem in AntennaInfoTree.Items.Cast<TreeViewItem>().ToList())
                {
                    AddedNetNodeTag tag = oneAntNodeItem.Tag as AddedNetNodeTag;
                    if (tag != null && string.Compare(tag.MapUidStr, map.MapUid.ToString(), true) == 0)
                    {
                        AntennaInfoTree.Items.Remove(oneAntNodeItem);
                    }
                }

                if (AntennaInfoTree.Items.Count == 0)
                {
                    TreeViewItem item = new TreeViewItem();
                    item.Header = NO_ANTENNA_IN_TREE;
                    AntennaInfoTree.Items.Add(item);
                }
                else
                {
                    sortAddedEntityInfoTree(AntennaInfoTree, true);
                }
            }
        }
    }
}
