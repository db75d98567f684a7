/*
 * Shows a bold label made of "SW" and the antenna id on a canvas sized from a scale factor. It
 * also works out the top-left position that would center the control on a clicked canvas point.
 * Size and position are computed once, in the four-argument constructor. Callers can then read or
 * overwrite that position through LocOnCanvasX and LocOnCanvasY.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace EMapCamCoverage
{
    /// <summary>
    /// Interaction logic for AntennaNumber.xaml
    /// </summary>
    public partial class AntennaNumber : UserControl
    {
        /// <summary>
        /// Canvas size in device-independent units. Only the four-argument constructor sets these,
        /// so the parameterless constructor leaves both at zero.
        /// </summary>
        double controlWidth, controlHeight;
        private Point pointClickedOnCanvas;
        /// <summary>
        /// Top-left position meant for placing the control on a parent canvas. Point is a struct
        /// held in a field, so the LocOnCanvasX and LocOnCanvasY setters change its coordinates in
        /// place.
        /// </summary>
        Point locOnCanvas;
        readonly Color colorCurrentAntennaIcon = Colors.Salmon;
        readonly Brush brushCurrentAntennaIcon = Brushes.Purple;
        readonly Color colorOtherAntennaIcon = Color.FromArgb(255,0,128,255);
        readonly Brush brushOtherAntennaIcon = Brushes.Green;

        int antennaId;
        public int AntennaID
        {
            get
            {
                return antennaId;
            }
            set
            {
                antennaId = value;
            }
        }

        /// <summary>
        /// Base height before scaling; the control's width is this height times widthHeightRatio.
        /// </summary>
        public readonly Double minAntennaHeight = 18;
        public readonly Double widthHeightRatio = 3;
        public readonly Double textControlRatio = 0.8;

        public double LocOnCanvasX
        {
            get
            {
                return locOnCanvas.X;
            }
            set
            {
                locOnCanvas.X = value;
            }
        }
        public double LocOnCanvasY
        {
            get
            {
                return locOnCanvas.Y;
            }
            set
            {
                locOnCanvas.Y = value;
            }
        }

        public AntennaNumber()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only this setter assigns the stored click point; the four-argument constructor uses its
        /// own parameter only to compute the location.
        /// </summary>
        public Point PointClickedOnCanvas
        {
            get
            {
                return pointClickedOnCanvas;
            }
            set
            {
                pointClickedOnCanvas = value;
            }
        }

        public AntennaNumber(int antennaId, Point pointClickedOnCanvas, double scaleFactor, bool current)
        {
            InitializeComponent();

            this.antennaId = antennaId;
            // Example: scaleFactor 2 gives height 18 × 2 = 36 and width 36 × 3 = 108, so a click
            // at (200, 100) puts the top-left at (200 − 54, 100 − 18) = (146, 82).
            controlWidth = minAntennaHeight * scaleFactor * widthHeightRatio;
            controlHeight = minAntennaHeight * scaleFactor;
            
            this.cvAntennaNumber.Width = controlWidth;
            this.cvAntennaNumber.Height = controlHeight;

            TextBlock tb = new TextBlock();
            tb.Text = "SW" + antennaId;
            tb.FontWeight = FontWeights.Bold;

            if (current)
            {
                tb.Foreground = Brushes.White;
            }
            else
            {
                tb.Foreground = Brushes.White;
            }

            // Adjust the location of the icon , center at the clickPoint
            locOnCanvas.X = pointClickedOnCanvas.X - controlWidth / 2;
            locOnCanvas.Y = pointClickedOnCanvas.Y - controlHeight / 2;

            // The label is given no size or canvas position, so it sits at the canvas's top-left
            // corner.
            cvAntennaNumber.Children.Add(tb);
        }
    }
}
