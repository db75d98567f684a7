using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EMapCamCoverage
{
    public partial class SwitchIcon : UserControl
    {
        private Double iconWidth, iconHeight;
        private Point locOnCanvas;
        /// <summary>
        /// To identify whether this is the one on which the mouse clicks
        /// </summary>
        private bool isClicked;
        /// <summary>
        /// Show the degree to which the size of this network node icon have been enlarged or shorten.
        /// </summary>
        private double scaleFactor;
        // to decide whether a network node icon is a currenlty selected icon.
        private Boolean isCurrent;

        public bool IsCurrent
        {
            get { return isCurrent; }
        }

        public double ScaleFactor
        {
            get { return scaleFactor; }
            set { scaleFactor = value; }
        }

        public bool IsClicked
        {
            get { return isClicked; }
            set { isClicked = value; }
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
        /// This is the minimum size of the switch control.
        /// The actual size is this value multiplied by the scale factor.
        /// </summary>
        public readonly Double minSwitchWidth = 54;
        public readonly Double minSwitchHeight = 18;

        /// <summary>
        /// Constructor for  SwitchIcon class.
        /// </summary>
        public SwitchIcon()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Constructor for   SwitchIcon class
        /// </summary>
        public SwitchIcon(Point pointOnCanvas, double scaleFactor, Boolean current)
        {
            this.InitializeComponent();
            this.scaleFactor = scaleFactor;
            // Width and height scale by the same factor, so the 54:18 ratio holds; with a factor
            // of 2 the icon is 108 by 36.
            iconWidth = minSwitchWidth * scaleFactor;
            iconHeight = minSwitchHeight * scaleFactor;
            // X is moved left by half the width so the icon is centred on the given point; Y is
            // not moved, so the point marks the top edge.
            locOnCanvas.X = pointOnCanvas.X - iconWidth / 2;
            locOnCanvas.Y = pointOnCanvas.Y;

            cvSwitchIconControl.Width = iconWidth;
            cvSwitchIconControl.Height = iconHeight;

            isCurrent = current;
            // The selection colour is fixed at construction; IsCurrent has no setter, so a change
            // of selection means building a new icon.
            if (current)
                cvSwitchIconControl.Background = (System.Windows.Media.DrawingBrush)this.FindResource("switchInSalmon");
            else
                cvSwitchIconControl.Background = (System.Windows.Media.DrawingBrush)this.FindResource("switchInBlue");

            // IsClicked is true only between a left press and the pointer leaving the icon, so
            // reading it later says whether this icon took the last press.
            cvSwitchIconControl.MouseLeftButtonDown += new MouseButtonEventHandler(cvSwitchIconControl_MouseLeftButtonDown);
            cvSwitchIconControl.MouseLeave += new MouseEventHandler(cvSwitchIconControl_MouseLeave);
        }

        private void cvSwitchIconControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isClicked = true;
        }

        private void cvSwitchIconControl_MouseLeave(object sender, MouseEventArgs e)
        {
            isClicked = false;
        }
    }
}
