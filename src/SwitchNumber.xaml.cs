/*
 * Builds a switch-number label for the canvas. The parameterized constructor sizes the inner
 * canvas from a fixed base height and a scale factor. It adds a bold white "SW" plus id text sized
 * to a third of that height, and computes a top-left location that centres the label on the
 * clicked point. The id and location are kept in fields behind the public properties, and the
 * default constructor only loads the XAML, leaving them at zero.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EMapCamCoverage
{
    public partial class SwitchNumber : UserControl
    {
        //UI dimension related variables
        private double controlWidth;
        private double controlHeight;

        private Point pointClickedOnCanvas;//Point on canvas at which user has clicked to select the icon

        private Point locOnCanvas;

        private int switchId;

        private readonly Color colorCurrentSwitchIcon = Colors.Salmon;
        private readonly Brush brushCurrentSwitchIcon = Brushes.Purple;
        
        private readonly Color colorOtherSwitchIcon = Color.FromArgb(0xFF, 00, 0x80, 0xFF);
        private readonly Brush brushOtherSwitchIcon = Brushes.Green;

        public readonly double minSwitchHeight = 18;
        public readonly double widthHeightRatio = 3;
        public readonly double textControlRatio = 0.8;
        #region Public Properties

        public int SwitchID
        {
            get { return switchId; }
            set { switchId = value; }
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
        public SwitchNumber()
        {
            InitializeComponent();
        }

        public Point PointClickedOnCanvas
        {
            get { return pointClickedOnCanvas; }
            set { pointClickedOnCanvas = value; }
        }

        public SwitchNumber(int switchId, Point pointClickedOnCanvas, double scaleFactor, bool current)
        {
            InitializeComponent();
            this.switchId = switchId;
            
            // Width stays three times the height; scaleFactor 1.5 gives a canvas 81 wide and 27
            // high.
            controlWidth = minSwitchHeight*scaleFactor*widthHeightRatio;
            controlHeight = minSwitchHeight*scaleFactor;

            cvSwitchNumber.Width = controlWidth;
            cvSwitchNumber.Height = controlHeight;

            // The font size is a third of the control height, for example 6 at scale 1 and 9 at
            // scale 1.5.
            double font_Size = controlHeight/3;
            TextBlock switchNumber = new TextBlock();
            switchNumber.Text = "SW"+switchId;
            switchNumber.FontWeight = FontWeights.Bold;
            switchNumber.FontSize = font_Size;
            // The foreground is white whether or not the switch is the current one.
            if (current)
            {
                switchNumber.Foreground = Brushes.White;
            }
            else
            {
                switchNumber.Foreground = Brushes.White;
            }

            // Subtracting half the size centres the label on the click: at scale 1 (54 by 18), a
            // click at (200, 100) gives a top-left of (173, 91).
            locOnCanvas.X = pointClickedOnCanvas.X - controlWidth / 2;
            locOnCanvas.Y = pointClickedOnCanvas.Y - controlHeight / 2;

            cvSwitchNumber.Children.Add(switchNumber);
            
        }
    }
}
