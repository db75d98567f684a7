/*
 * Draws a camera icon as WPF Paths inside cvCameraIconControl: a lens rectangle centred on top of
 * a wider body rectangle, both sized from a CamIconSize in the full constructor. The colours
 * depend on whether the camera is current and whether its mic is on. The constructor also works
 * out where the icon's top-left corner should go so that its top centre sits on a given canvas
 * point. Left presses and pointer leaves on the Paths set and clear a clicked flag that callers
 * read through IsClicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EMapCamCoverage
{
    /// <summary>
    /// Interaction logic for CameraIcon.xaml
    /// </summary>
    public partial class CameraIcon : UserControl
    {
        /// <summary>
        /// Fill and stroke used when the constructor's current flag is true; the next pair is used
        /// for every other camera, including the body of a non-current camera whose mic is on.
        /// </summary>
        private readonly System.Windows.Media.Color colorCurrentCameraIcon = Colors.Salmon;
        private readonly System.Windows.Media.Brush brushCurrentCameraIcon = Brushes.Purple;

        private readonly System.Windows.Media.Color colorOtherCameraIcon = Color.FromArgb(0xff, 0x00, 0x80, 0xff);
        private readonly System.Windows.Media.Brush brushOtherCameraIcon = Brushes.Green;

        /// <summary>
        /// Fill for the separate lens Path, which is drawn only when the mic is on and the camera
        /// is not current; that Path has no stroke.
        /// </summary>
        private readonly System.Windows.Media.Color colorCameraIconMicOn = Colors.Red;

        private bool toggleColor = false;

        private double camBodyWidth;
        private double camBodyHeight;

        private double camLensWidth;
        private double camLensHeight;

        private double controlWidth; //Control's width to width of camera body
        private double controlHeight; //Control's height to height of (camera body + lens)

        Point pointOnCamBodyA;
        Point pointOnCamBodyB;
        Point pointOnCamBodyC;
        Point pointOnCamBodyD;

        Point pointOnCamLensA;
        Point pointOnCamLensB;
        Point pointOnCamLensC;
        Point pointOnCamLensD;

        /// <summary>
        /// Top-left position the icon should take on its parent, computed at the end of the full
        /// constructor and changeable through LocOnCanvasX and LocOnCanvasY; nothing in this class
        /// moves the control itself.
        /// </summary>
        Point locOnCanvas;
        /// <summary>
        /// Pivot in the control's own coordinates: the middle of the top edge, which is also the
        /// centre of the lens's outer side.
        /// </summary>
        Point rotationCenter;

        /// <summary>
        /// Set by a left press on any wired Path and cleared when the pointer leaves one; callers
        /// can also write it through IsClicked.
        /// </summary>
        bool isClicked = false;

        public double CamIconWidth
        {
            get { return controlWidth; }
        }

        public double CamIconHeight
        {
            get { return controlHeight; }
        }

        public bool IsClicked
        {
            get { return isClicked; }
            set { isClicked = value; }
        }

        public Point RotationCenter
        {
            get { return rotationCenter; }
            set { rotationCenter = value; }
        }

        public double LocOnCanvasX
        {
            get { return locOnCanvas.X; }
            set { locOnCanvas.X = value; }
        }

        public double LocOnCanvasY
        {
            get { return locOnCanvas.Y; }
            set { locOnCanvas.Y = value; }
        }

        /// <summary>
        /// Leaves every size and point at zero and adds no Path, so CamIconWidth and CamIconHeight
        /// return 0.
        /// </summary>
        public CameraIcon()
        {
            InitializeComponent();
        }


        public CameraIcon(System.Windows.Point pointOnCanvas, CamIconSize camIconSize, bool current, bool isMicOn)
        {
            InitializeComponent();

            camBodyWidth = camIconSize.CamBodyWidth;
            camBodyHeight = camIconSize.CamBodyHeight;

            camLensWidth = camIconSize.CamLensWidth;
            camLensHeight = camIconSize.CamLensHeight;

            controlWidth = camBodyWidth;
            controlHeight = camBodyHeight + camLensHeight;

            // These must be set before the body points below, because corners C and D are read
            // back from cvCameraIconControl's Width and Height.
            cvCameraIconControl.Width = controlWidth;
            cvCameraIconControl.Height = controlHeight;

            // The lens occupies y from 0 to camLensHeight and the body sits below it down to
            // controlHeight; e.g. a 20 by 30 body and a 10 by 8 lens give a 20 by 38 control with
            // body corners (0,8), (20,8), (20,38), (0,38).
            pointOnCamBodyA = new Point(0, camLensHeight);
            pointOnCamBodyB = new Point(camBodyWidth, camLensHeight);

            pointOnCamBodyC = new Point(cvCameraIconControl.Width, cvCameraIconControl.Height);

            pointOnCamBodyD = new Point(0, cvCameraIconControl.Height);
            
            rotationCenter.X = controlWidth /2;
            rotationCenter.Y = 0;

            // Horizontal slack between body and lens; putting half on each side centres the lens,
            // so widths 20 and 10 give a lens from x 5 to 15. A lens wider than the body makes
            // this negative and pushes the lens past the left edge.
            double znak = camBodyWidth - camLensWidth;

            pointOnCamLensA = new Point(znak / 2, 0);
            pointOnCamLensB = new Point(znak / 2 + camLensWidth, 0);
            pointOnCamLensC = new Point(znak / 2 + camLensWidth, camLensHeight);
            pointOnCamLensD = new Point(znak / 2, camLensHeight);


            PathSegmentCollection myPathSegmentCollection = new PathSegmentCollection();
            PathFigureCollection myPathFigureCollection = new PathFigureCollection();
            PathGeometry myPathGeometry = new PathGeometry();
            System.Windows.Shapes.Path cameraIcon = new System.Windows.Shapes.Path();

            PathFigure myPathFigureBody = new PathFigure();
            myPathFigureBody.StartPoint = pointOnCamBodyA;
            myPathFigureBody.IsFilled = true;

            LineSegment myLineSegmentB = new LineSegment(pointOnCamBodyB, true);
            myPathSegmentCollection.Add(myLineSegmentB);

            LineSegment myLineSegmentC = new LineSegment(pointOnCamBodyC, true);
            myPathSegmentCollection.Add(myLineSegmentC);

            LineSegment myLineSegmentD = new LineSegment(pointOnCamBodyD, true);
            myPathSegmentCollection.Add(myLineSegmentD);

            LineSegment myLineSegmentA = new LineSegment(pointOnCamBodyA, true);
            myPathSegmentCollection.Add(myLineSegmentA);

            myPathFigureBody.Segments = myPathSegmentCollection;

            // A fresh collection is required because the body figure's Segments now refers to the
            // old one, and adding the lens segments to it would put them in the body figure.
            myPathSegmentCollection = new PathSegmentCollection();

            PathFigure myPathFigureLens = new PathFigure();
            myPathFigureLens.StartPoint = pointOnCamLensA;
            myPathFigureLens.IsFilled = true; 
            LineSegment myLineSegmentLensB = new LineSegment(pointOnCamLensB, true);
            myPathSegmentCollection.Add(myLineSegmentLensB);
            LineSegment myLineSegmentLensC = new LineSegment(pointOnCamLensC, true);
            myPathSegmentCollection.Add(myLineSegmentLensC);
            LineSegment myLineSegmentLensD = new LineSegment(pointOnCamLensD, true);
            myPathSegmentCollection.Add(myLineSegmentLensD);
            LineSegment myLineSegmentLensA = new LineSegment(pointOnCamLensA, true);
            myPathSegmentCollection.Add(myLineSegmentLensA);
            myPathFigureLens.Segments = myPathSegmentCollection;

            // Mic off, or current camera: one Path holds both figures in one colour. Only a
            // non-current camera with its mic on reaches the else branch and gets a red lens, so a
            // current camera never shows the mic colour.
            if (!isMicOn || current)
            {
                myPathFigureCollection.Add(myPathFigureBody);
                myPathFigureCollection.Add(myPathFigureLens);

                myPathGeometry.Figures = myPathFigureCollection;
                // The two rectangles only share the edge at y = camLensHeight and do not overlap,
                // so the fill rule makes no visible difference.
                myPathGeometry.FillRule = FillRule.Nonzero;

                if (current)
                {
                    toggleColor = true;
                    cameraIcon.Stroke = brushCurrentCameraIcon;
                }
                else
                {
                    toggleColor = false;
                    cameraIcon.Stroke = brushOtherCameraIcon;
                }

                cameraIcon.StrokeThickness = 1;
                cameraIcon.Data = myPathGeometry;

                if (current)
                    cameraIcon.Fill = new SolidColorBrush(colorCurrentCameraIcon);
                else
                    cameraIcon.Fill = new SolidColorBrush(colorOtherCameraIcon);

                cvCameraIconControl.Children.Add(cameraIcon);
            }
            else
            {
                toggleColor = false;
                cameraIcon.Stroke = brushOtherCameraIcon;
                cameraIcon.StrokeThickness = 1;

                myPathFigureCollection.Add(myPathFigureBody);
                myPathGeometry.Figures = myPathFigureCollection;
                myPathGeometry.FillRule = FillRule.Nonzero;
                cameraIcon.Data = myPathGeometry;
                cameraIcon.Fill = new SolidColorBrush(colorOtherCameraIcon);
                cvCameraIconControl.Children.Add(cameraIcon);
                cameraIcon.MouseLeftButtonDown += new MouseButtonEventHandler(ciPath_MouseLeftButtonDown);
                cameraIcon.MouseLeave += new MouseEventHandler(ciPath_MouseLeave);

                // A new Path is needed for the lens so it can carry the red fill. The body Path
                // gets its mouse handlers just above and the lens Path those wired at the end. The
                // lens Path has no Stroke, so it is drawn without an outline.
                cameraIcon = new System.Windows.Shapes.Path();
                myPathFigureCollection = new PathFigureCollection();
                myPathGeometry = new PathGeometry();

                myPathFigureCollection.Add(myPathFigureLens);
                myPathGeometry.Figures = myPathFigureCollection;
                myPathGeometry.FillRule = FillRule.Nonzero;
                cameraIcon.Data = myPathGeometry;
                cameraIcon.Fill = new SolidColorBrush(colorCameraIconMicOn);
                cvCameraIconControl.Children.Add(cameraIcon);
            }

            // Shifting left by half the width puts the rotation centre on pointOnCanvas; e.g.
            // point (100,50) with width 20 gives (90,50).
            locOnCanvas.X = pointOnCanvas.X - (controlWidth / 2);
            locOnCanvas.Y = pointOnCanvas.Y;
            // In the first branch this is the only Path, so its handlers are wired only here.
            cameraIcon.MouseLeftButtonDown += new MouseButtonEventHandler(ciPath_MouseLeftButtonDown);
            cameraIcon.MouseLeave += new MouseEventHandler(ciPath_MouseLeave);
        }

        /// <summary>
        /// Any left press on a wired Path marks the icon as clicked.
        /// </summary>
        private void ciPath_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isClicked = true;
        }

        private void ciPath_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isClicked = false;
        }

        /// <summary>
        /// Leaving any wired Path clears the clicked state, even if the button is still held.
        /// </summary>
        private void ciPath_MouseLeave(object sender, MouseEventArgs e)
        {
            isClicked = false;
        }

    }
}
