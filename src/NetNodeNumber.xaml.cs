/*
 * Builds a labelled network-node marker for the canvas. The parameterized constructor sizes the
 * inner canvas from a fixed base height and a scale factor. It then writes a "SW" or "ANT" label
 * with the node id into an outlined text element, whose outline colour marks whether this is the
 * current node. Finally it computes a top-left location that centres the marker on the clicked
 * point. The id and location live in fields behind the public properties, and the default
 * constructor only loads the XAML, leaving them at their zero defaults.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EMapCamCoverage
{
    public partial class NetNodeNumber : UserControl
    {
        //UI dimension related variables
        private double controlWidth;
        private double controlHeight;

        private Point pointClickedOnCanvas;//Point on canvas at which user has clicked to select the icon

        private Point locOnCanvas;

        private int netNodeId;

        private readonly Color colorCurrentNetNodeIcon = Colors.Salmon;
        private readonly Brush brushCurrentNetNodeIcon = Brushes.Purple;

        private readonly Color colorOtherNetNodeIcon = Color.FromArgb(0xFF, 00, 0x80, 0xFF);
        private readonly Brush brushOtherNetNodeIcon = Brushes.Green;

        /// <summary>
        /// Base height in pixels at scale factor 1; the width is this times widthHeightRatio, so
        /// scale 1 gives a 54 by 18 marker.
        /// </summary>
        public readonly double minNetNodeHeight = 18;
        public readonly double widthHeightRatio = 3;
        public readonly double textControlRatio = 0.8;
        #region Public Properties

        public int NetNodeID
        {
            get { return netNodeId; }
            set { netNodeId = value; }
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
        public NetNodeNumber()
        {
            InitializeComponent();
        }

        public Point PointClickedOnCanvas
        {
            get { return pointClickedOnCanvas; }
            set { pointClickedOnCanvas = value; }
        }

        public NetNodeNumber(int netNodeId, Point pointClickedOnCanvas, double scaleFactor, bool current,NetNodeType nnt)
        {
            InitializeComponent();
            this.netNodeId = netNodeId;
            
            // Width and height scale together and keep the 3:1 ratio; with scaleFactor 2 the
            // canvas is 108 wide and 36 high.
            controlWidth = minNetNodeHeight*scaleFactor*widthHeightRatio;
            controlHeight = minNetNodeHeight*scaleFactor;

            cvNetNodeNumber.Width = controlWidth;
            cvNetNodeNumber.Height = controlHeight;

            double font_Size = controlHeight/3;
            TextBlock netNodeNumber = new TextBlock();
            OutlineTextControl netNodeNumber2 = new OutlineTextControl();
            // Only SwitchNode and AntennaNode set a label, so any other NetNodeType leaves both
            // Text values unset.
            switch (nnt)
            {
                case NetNodeType.SwitchNode:
                    netNodeNumber.Text = "SW" + netNodeId;
                    netNodeNumber2.Text = "SW" + netNodeId;
                    break;
                case NetNodeType.AntennaNode:
                    netNodeNumber.Text = "ANT" + netNodeId;
                    netNodeNumber2.Text = "ANT" + netNodeId;
                    break;
            }
            
            netNodeNumber.FontWeight = FontWeights.Bold;

            // The outlined text is sized to the full control height and drawn as white glyphs with
            // a coloured outline.
            netNodeNumber2.FontSize = controlHeight;
            netNodeNumber2.Fill = Brushes.White;

            // Only the outline colour differs between the current node and the others; the
            // TextBlock foreground is white either way.
            if (current)
            {
                netNodeNumber.Foreground = Brushes.White;
                netNodeNumber2.Stroke = new SolidColorBrush(colorCurrentNetNodeIcon);
            }
            else
            {
                netNodeNumber.Foreground = Brushes.White;
                netNodeNumber2.Stroke = new SolidColorBrush(colorOtherNetNodeIcon);
            }

            // Subtracting half the size centres the marker on the clicked point: at scale 1, a
            // click at (100, 50) gives a top-left of (73, 41).
            locOnCanvas.X = pointClickedOnCanvas.X - controlWidth / 2;
            locOnCanvas.Y = pointClickedOnCanvas.Y - controlHeight / 2;

            // Adds the outlined label to the inner canvas declared in XAML, which draws it inside
            // the area sized above.
            cvNetNodeNumber.Children.Add(netNodeNumber2);
            
        }
    }
}
