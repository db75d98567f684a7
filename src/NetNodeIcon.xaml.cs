/*
 * Draws a switch or antenna network node as a scaled canvas whose background is a drawing brush
 * chosen by node type and by whether the node is the current one. The constructor sizes the canvas
 * from the minimum dimensions times the scale factor, stores a location centred horizontally on
 * the given point, and hooks two mouse handlers. Those handlers keep IsClicked true from a
 * left-button press until the pointer leaves the canvas.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EMapCamCoverage
{
    public partial class NetNodeIcon : UserControl
    {
        /// <summary>
        /// Scaled size of the icon; both stay zero when the node type is neither SwitchNode nor
        /// AntennaNode, and then no background is set either.
        /// </summary>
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
        // to decide whether a network node icon is a currently selected icon.
        private Boolean isCurrent;

        /// <summary>
        /// Fixed by the constructor, as is the background brush chosen from it.
        /// </summary>
        public bool IsCurrent
        {
            get { return isCurrent; }
        }

        /// <summary>
        /// Setting this only stores the value; the canvas size computed in the constructor does not
        /// change.
        /// </summary>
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
        /// Minimum sizes of the network node icons; the actual size is multiplied by the scale factor.
        /// </summary>
        public readonly Double minSwitchWidth = 54;
        public readonly Double minSwitchHeight = 18;
        public readonly Double minAntennaWidth = 30;
        public readonly Double minAntennaHeight = 30;

        /// <summary>
        /// Constructor for NetNodeIcon class.
        /// </summary>
        public NetNodeIcon()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Constructor for NetNodeIcon class
        /// </summary>
        public NetNodeIcon(Point pointOnCanvas, double scaleFactor, Boolean current, NetNodeType nnt)
        {
            this.InitializeComponent();
            this.scaleFactor = scaleFactor;
            // Example: a switch at scale 1.5 is 54 × 1.5 = 81 wide and 18 × 1.5 = 27 high; an
            // antenna at scale 2 is 60 × 60.
            switch (nnt)
            {
                case NetNodeType.SwitchNode:
                    iconWidth = minSwitchWidth * scaleFactor;
                    iconHeight = minSwitchHeight * scaleFactor;
                    break;
                case NetNodeType.AntennaNode:
                    iconWidth = minAntennaWidth * scaleFactor;
                    iconHeight = minAntennaHeight * scaleFactor;
                    break;
            }

            isCurrent = current;
            // FindResource throws if a brush key is not found in the resources reachable from this
            // control, so all four keys used below must exist there.
            if (current)
            {
                switch (nnt)
                {
                    case NetNodeType.SwitchNode:
                        cvNetNodeIconControl.Background = (System.Windows.Media.DrawingBrush)this.FindResource("switchInSalmon");
                        break;
                    case NetNodeType.AntennaNode:
                        cvNetNodeIconControl.Background = (System.Windows.Media.DrawingBrush)this.FindResource("antennaInSalmon");
                        break;
                }
            }
            else
            {
                switch (nnt)
                {
                    case NetNodeType.SwitchNode:
                        cvNetNodeIconControl.Background = (System.Windows.Media.DrawingBrush)this.FindResource("switchInBlue");
                        break;
                    case NetNodeType.AntennaNode:
                        cvNetNodeIconControl.Background = (System.Windows.Media.DrawingBrush)this.FindResource("antennaInBlue");
                        break;
                }
            }

            // Centres the icon horizontally on the point but keeps its top edge at the point, so
            // the icon hangs below it. For the 81-wide switch at x = 200, the left edge is 200 −
            // 40.5 = 159.5. The values are only stored; nothing in this class places the control
            // on a canvas.
            locOnCanvas.X = pointOnCanvas.X - iconWidth / 2;
            locOnCanvas.Y = pointOnCanvas.Y;

            cvNetNodeIconControl.Width = iconWidth;
            cvNetNodeIconControl.Height = iconHeight;

            // Only presses inside the inner canvas set IsClicked.
            cvNetNodeIconControl.MouseLeftButtonDown += new MouseButtonEventHandler(cvNetNodeIconControl_MouseLeftButtonDown);
            cvNetNodeIconControl.MouseLeave += new MouseEventHandler(cvNetNodeIconControl_MouseLeave);
        }

        private void cvNetNodeIconControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isClicked = true;
        }

        /// <summary>
        /// Releasing the button does not clear the flag; only leaving the canvas does, so IsClicked
        /// stays true while the pointer rests on the icon after a press.
        /// </summary>
        private void cvNetNodeIconControl_MouseLeave(object sender, MouseEventArgs e)
        {
            isClicked = false;
        }
    }
}
