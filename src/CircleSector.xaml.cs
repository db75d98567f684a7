using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EMapCamCoverage
{
    //CircleSector is an object that represents FOV (or circle sector) of a camera and get added to Canvas.
    public partial class CircleSector : UserControl
    {
        //Constant values DEGREES_IN_HALF_CIRCLE is used to convert degrees in radians used in formulae
        private const double DEGREES_IN_HALF_CIRCLE = 180;

        //UI dimension related variables
        private double controlWidth;
        private double controlHeight;

        //Points representing circle sector
        private Point pointOnArcLeft;
        private Point pointOnArcRight;
        private Point pointAtBottom;

        private Point locOnCanvas;

        private double aov;//Angle of View of camera OR FOV Angle
        private double reach;//Depth OR Reach of camera OR FOV Depth

        private Point pointClickedOnCanvas;//Point on canvas at which user has clicked to DROP / SELECT FOV

        private Point rotationCenter;//Whenever this FOV object is ROTATED, ROTATE around this Rotation Center
        private bool isClicked;//Has mouse Left click event happened on this FOV object
        private bool isHidden;//Is this Fov object hidden, if this FOV object of required due to intersection of another FOV object then it may be hidden

        #region Public Properties

        public bool IsHidden
        {
            get { return isHidden; }
            set { isHidden = value; }
        }

        public bool IsClicked
        {
            get { return isClicked; }
            set { isClicked = value; }
        }

        public double Aov
        {
            get { return aov; }
            set { aov = value; }
        }

        public double Reach
        {
            get { return reach; }
            set { reach = value; }
        }

        public Point PointClickedOnCanvas
        {
            get { return pointClickedOnCanvas; }
            set { pointClickedOnCanvas = value; }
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

        #endregion

        //Constructor with default values - Same as that of source EMap program
        public CircleSector()
        {
            InitializeComponent();
        }

        //Constructor with parameters based on input values of Angle Of View and Depth of Camera (FOV)
        public CircleSector(double aov, double reach, Point pointClickedOnCanvas)
        {
            InitializeComponent();
            isHidden = false;
            this.aov = aov;
            this.reach = reach;
            this.pointClickedOnCanvas = pointClickedOnCanvas;

            // Half the angle of view in radians, because each edge of the sector lies at aov/2
            // from the centre line. For example, aov 90 gives 45 degrees, which is about 0.785.
            double angleInRadian = ((aov / 2) * Math.PI) / DEGREES_IN_HALF_CIRCLE;

            double xValueFromAov = Math.Sin(angleInRadian);
            double yValueFromAov = Math.Cos(angleInRadian);

            //Dimensions of UserControl
            controlWidth = xValueFromAov * reach * 2;
            controlHeight = reach;

            cvCoverageControl.Width = controlWidth;
            cvCoverageControl.Height = controlHeight;

            //Calculate points for Circle Sector to be drawn on Canvas of UserControl
            pointOnArcLeft = new Point(0, reach * (1 - yValueFromAov));

            pointOnArcRight = new Point(controlWidth, reach * (1 - yValueFromAov));
            
            pointAtBottom = new Point((controlWidth / 2), reach);
            
            // Rotation pivots on the apex, the camera position, so turning the sector keeps the
            // camera in place.
            rotationCenter.X = controlWidth / 2;
            rotationCenter.Y = controlHeight;

            //Create PathFigure for Circle Sector
            PathFigure pathFigure = new PathFigure();
            pathFigure.StartPoint = pointOnArcLeft;
            pathFigure.IsFilled = true;

            //Create PathSegment for Arc and two lines
            PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();
            
            Size archCurveSize = new Size(reach, reach);//Dimensions of ARC
            // A radius of reach from both ends, as a small arc swept clockwise, bulges the arc
            // toward the top edge and away from the apex.
            ArcSegment archSegment = new ArcSegment(pointOnArcRight, archCurveSize, 0, false, SweepDirection.Clockwise, true);
            pathSegmentCollection.Add(archSegment);
            
            LineSegment lineToBottom = new LineSegment(pointAtBottom, true);
            pathSegmentCollection.Add(lineToBottom);
            
            LineSegment lineToOrigin = new LineSegment(pointOnArcLeft, true);
            pathSegmentCollection.Add(lineToOrigin);

            pathFigure.Segments = pathSegmentCollection;

            //Create PathFigureCollection with all PathFigures
            PathFigureCollection pathFigureCollection = new PathFigureCollection();
            pathFigureCollection.Add(pathFigure);

            //Create PathGeometry
            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures = pathFigureCollection;

            pathGeometry.FillRule = FillRule.Nonzero;

            //Create Path
            Path pathCircleSector = new Path();
            pathCircleSector.Stroke = Brushes.Yellow;
            pathCircleSector.StrokeThickness = 1;
            pathCircleSector.Data = pathGeometry;
            // Alpha 35 of 255 keeps the fill see-through, so the floorplan and overlapping sectors
            // stay visible.
            pathCircleSector.Fill = new SolidColorBrush(Color.FromArgb(35, 0, 99, 255));

            //Finally Add Path to Canvas of this UserControl
            cvCoverageControl.Children.Add(pathCircleSector);

            //Initial locations of the circle sector on the canvas
            locOnCanvas.X = pointClickedOnCanvas.X - controlWidth / 2;
            locOnCanvas.Y = pointClickedOnCanvas.Y - controlHeight;
        }
    }
}
