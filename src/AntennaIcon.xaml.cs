/*
 * Sizes and places an antenna icon on a canvas and tracks whether it is being clicked. The
 * constructor scales a fixed base size, shifts the stored position so the icon is centered
 * horizontally on the given point, and picks one of two resource brushes by whether the antenna is
 * current. The mouse handlers keep IsClicked true from a left press until the pointer leaves, so
 * callers can poll it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EMapCamCoverage
{
    /// <summary>
    /// Interaction logic for AntennaIcon.xaml
    /// </summary>
    public partial class AntennaIcon : UserControl
    {
        private double iconWidth;
        private double iconHeight;

        /// <summary>
        /// Top-left corner the caller should use when placing the icon; only the constructor
        /// derives it, and LocOnCanvasX/Y expose it.
        /// </summary>
        private Point locOnCanvas;
        private bool isClicked;       
        private double scaleFactor;

        private bool isCurrent;
        public bool IsCurrent
        {
            get
            {
                return isCurrent;
            }
        }

        /// <summary>
        /// Only the stored value changes; the icon's size is computed once in the constructor and
        /// is not redone on set.
        /// </summary>
        public double ScaleFactor
        {
            get
            {
                return scaleFactor;
            }
            set
            {
                scaleFactor = value;
            }
        }

        public bool IsClicked
        {
            get
            {
                return isClicked;
            }
            set
            {
                isClicked = value;
            }
        }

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

        public readonly double minAntennaWidth = 54;    
        public readonly double minAntennaHeight = 18; 

        /// <summary>
        /// Leaves size, position and scale at zero and hooks no mouse handlers, so IsClicked stays
        /// false unless set from outside.
        /// </summary>
        public AntennaIcon()
        {
             InitializeComponent();
        }

        public AntennaIcon(Point pointOnCanvas, double scaleFactor, bool current)
        {
            InitializeComponent();

            this.scaleFactor = scaleFactor;           

            iconWidth = minAntennaWidth * scaleFactor;
            iconHeight = minAntennaHeight * scaleFactor;

            // Shifting left by half the width puts the given point at the icon's top-center; e.g.
            // scale 2 gives 108 by 36, and point (200, 50) stores (146, 50).
            locOnCanvas.X = pointOnCanvas.X - iconWidth / 2;
            locOnCanvas.Y = pointOnCanvas.Y;

            cvAntennaIconControl.Width = iconWidth;
            cvAntennaIconControl.Height = iconHeight;

            isCurrent = current;

            if (current)
            {
                  cvAntennaIconControl.Background = (DrawingBrush)FindResource("switchInSalmon");
            }
            else
            {
                  cvAntennaIconControl.Background = (DrawingBrush)FindResource("switchInBlue");
            }

            cvAntennaIconControl.MouseLeftButtonDown += new MouseButtonEventHandler(cvAntennaIconControl_MouseLeftButtonDown);
            cvAntennaIconControl.MouseLeave += new MouseEventHandler(cvAntennaIconControl_MouseLeave);
        }

        private void cvAntennaIconControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
              // Releasing the button does not reset this; only leaving the icon does.
              isClicked = true;
        }

        private void cvAntennaIconControl_MouseLeave(object sender, MouseEventArgs e)
        {
              isClicked = false;
        }
  }
}
