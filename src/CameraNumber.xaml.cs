using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EMapCamCoverage
{
    public partial class CameraNumber : UserControl
    {
        private double controlWidth;
        private double controlHeight;
        private Point pointClickedOnCanvas;

        // To set the rotation center of the textBlock which indicates the channel number of camera at the icon from other part of the program
        private Point rotationCenter;
        private Point locOnCanvas;

        // To record the circle's radius
        private double circleRadius;

        private readonly Color colorCurrentCameraIcon = Colors.Salmon;
        private readonly Brush brushCurrentCameraIcon = Brushes.Purple;
        private readonly Color colorOtherCameraIcon = Color.FromArgb(0xff, 0, 128, 0xff);
        private readonly Brush brushOtherCameraIcon = Brushes.Green;
        private readonly Double minGapFromCameraIcon = 5;   // gap from camera icon to camera number control
        public readonly Double minBodyWidth = 9;    // minBodyWidth for camera icon control
        public readonly Double camIconRadiusRatio = 2; // cameraIconHeight / circleRadius

        private double rotationDegree;


        /// <summary>
        /// MinGapFromCameraIcon
        /// </summary>
        public Double MinGapFromCameraIcon
        {
            get { return minGapFromCameraIcon; }
        }

        /// <summary>
        /// RotationDegree
        /// </summary>
        public double RotationDegree
        {
            get { return rotationDegree; }
            set { rotationDegree = value; }
        }

        public Double LocOnCanvasX
        {
            get { return locOnCanvas.X; }
            set { locOnCanvas.X = value; }
        }

        public Double LocOnCanvasY
        {
            get { return locOnCanvas.Y; }
            set { locOnCanvas.Y = value; }
        }

        /// <summary>
        /// RotationCenter
        /// </summary>
        public Point RotationCenter
        {
            get { return rotationCenter; }
            set { rotationCenter = value; }
        }

        /// <summary>
        /// PointClickedOnCanvas
        /// </summary>
        public Point PointClickedOnCanvas
        {
            get { return pointClickedOnCanvas; }
            set { pointClickedOnCanvas = value; }
        }

        /// <summary>
        /// Radius of the circle.
        /// </summary>
        public double CircleRadius
        {
            get { return circleRadius; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CameraNumber()
        {
            InitializeComponent();
        }

        // comment: this functino is invoked whenever a camera icon is to be drawn on canvas.
        // when a camera icon is drawn it works as renderer. receives user's input,, pointClickedOnCanvas.
        public CameraNumber(int channel, Point pointClickedOnCanvas, double camIconWidth, double camIconHeight, bool current, double rotationDegree)
        {
            InitializeComponent();

            // Setting the width and height of whatever is detected this time
            circleRadius = camIconHeight / camIconRadiusRatio;
            controlWidth = circleRadius * 2;
            controlHeight = circleRadius * 2;

            cvCameraNumber.Width = controlWidth;
            cvCameraNumber.Height = controlHeight;

            // The rotation centre lies below the control, at the gap distance from its bottom, so
            // a rotation swings the number around that point rather than its own middle.
            rotationCenter.X = controlWidth / 2;
            rotationCenter.Y = controlHeight + minGapFromCameraIcon;

                // The control sits centred above the clicked point with minGapFromCameraIcon
                // between them; for a 20 wide control clicked at (100,100) the top left is
                // (90,75).
                locOnCanvas.X = pointClickedOnCanvas.X - controlWidth / 2;
                locOnCanvas.Y = pointClickedOnCanvas.Y - controlHeight - minGapFromCameraIcon;

                // drawing circular path by using two arcs from two half circle and place on the canvas
                Point q = new Point(controlWidth / 2, 0);
                Point r = new Point(controlWidth / 2, controlHeight);

                PathFigure pf = new PathFigure();
                // starting from q
                pf.StartPoint = q;
                pf.IsFilled = true;
                PathSegmentCollection psc = new PathSegmentCollection();

                // configuration preset for circle
                Size size = new Size(circleRadius, circleRadius);
                // A single arc cannot close a full circle because its start and end points
                // coincide, so two half arcs from top to bottom and back are used.
                ArcSegment arcsA = new ArcSegment(r, size, 0, true, SweepDirection.Clockwise, true);
                psc.Add(arcsA);

                // completing half of the circle
                ArcSegment arcsB = new ArcSegment(q, size, 0, true, SweepDirection.Clockwise, true);
                psc.Add(arcsB);

                pf.Segments = psc;

                PathFigureCollection pfc = new PathFigureCollection();
                pfc.Add(pf);
                PathGeometry pg = new PathGeometry();
                pg.Figures = pfc;
                pg.FillRule = FillRule.Nonzero;

                Path p = new Path();
                if (current)
                    p.Stroke = Brushes.Purple;
                else
                    p.Stroke = new SolidColorBrush(colorOtherCameraIcon);

                p.StrokeThickness = 1;
                p.Data = pg;
                if (current)
                    p.Fill = new SolidColorBrush(colorCurrentCameraIcon);
                else
                    p.Fill = new SolidColorBrush(colorOtherCameraIcon);
                cvCameraNumber.Children.Add(p);

                // textblock

                TextBlock tblockNum = new TextBlock();
                // The side of a square inscribed in the circle is diameter over root 2, so the
                // number stays inside; a radius of 10 gives about 14.1.
                double tblockSize = circleRadius * 2 / Math.Sqrt(2);
                tblockNum.Width = tblockSize;
                tblockNum.Height = tblockSize;
                tblockNum.Text = channel.ToString();
                tblockNum.FontFamily = new FontFamily("Arial");
                tblockNum.Foreground = Brushes.White;
                tblockNum.FontWeight = FontWeights.Bold;
                tblockNum.FontSize = tblockSize * 0.9;
                tblockNum.TextAlignment = TextAlignment.Center;
                tblockNum.HorizontalAlignment = HorizontalAlignment.Center;
                tblockNum.VerticalAlignment = VerticalAlignment.Center;

                // putting the textBlock in the canvas
                double xOfTBlock = (controlWidth - tblockNum.Width) / 2;
                double yOfTBlock = (controlHeight - tblockNum.Height) / 2;

                cvCameraNumber.Children.Add(tblockNum);
                // The text is turned by the negative angle about its own centre so it stays
                // upright when the icon is rotated by rotationDegree.
                if (rotationDegree != 0)
                {
                    RotateTransform myRotateTransform = new RotateTransform(-rotationDegree, tblockNum.Width / 2, tblockNum.Height / 2);
                    tblockNum.RenderTransform = myRotateTransform;
                }
                Canvas.SetLeft(tblockNum, xOfTBlock);
                Canvas.SetTop(tblockNum, yOfTBlock);
        }
    }
}
