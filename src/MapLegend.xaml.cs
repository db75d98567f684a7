/*
 * Builds a small legend panel that shows each map icon beside a bold label, and lets a click
 * reopen it after it has been collapsed. The constructor lays the icons out in a Grid inside a
 * StackPanel, adds the two network-node rows only when noNetNodes is false, and makes that
 * StackPanel the content of tabItemLegend. The StackPanel is kept in spMapLegend so the click
 * handler can put it back as content after a collapse. Collapsing happens only through the
 * IsCollapsed setter; the handler only expands the legend and records the click in IsClicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace EMapCamCoverage
{
    /// <summary>
    /// Interaction logic for MapLegend.xaml
    /// </summary>
    public partial class MapLegend : UserControl
    {
        /// <summary>
        /// Row count of the legend grid: two camera rows plus two network-node rows, which stay
        /// empty when noNetNodes is true.
        /// </summary>
        private const int COUNT_ICONS = 4;
        private const int COUNT_COLUMN = 3;

        private const double LEFT_MARGIN = 20;
        private const double TOP_MARGIN = 20;

        private const double COLUMN_PADDING = 5;
        private const double ROW_PADDING = 5;

        private const double COLUMN_SEPARATOR_WIDTH = 20;
        private const double FIRST_COLUMN_MAX_WIDTH = 30;
        private const double SECOND_COLUMN_MAX_WIDTH = 100;


        private const string LEGEND_TITLE = "Map Legend";

        private const string CAM_ICON_REGULAR = "Cam icon";
        private const string CAM_ICON_HIGHLIGHTED = "Selected cam";
        private const string CAM_ICON_MIC_ON = "Cam w/ Mic";
        private const string SW_ICON_REGULAR = "Switch icon";
        private const string SW_ICON_SELECTED = "Selected switch";
        private const string ANT_ICON_REGULAR = "Antenna icon";
        private const string ANT_ICON_SELECTED = "Selected antenna";

        /// <summary>
        /// Canvas right and bottom offsets applied on expand; the smaller NONETNODE pair is used
        /// when the two network-node rows are left out.
        /// </summary>
        private const double MAPLEGEND_DIMS_WIDTH_FULL = 152;
        private const double MAPLEGEND_DIMS_HEIGHT_FULL = 140;

        private const double MAPLEGEND_DIMS_WIDTH_FULL_NONETNODE = 126;
        private const double MAPLEGEND_DIMS_HEIGHT_FULL_NONETNODE = 99;

        /// <summary>
        /// Reused in the constructor as the mic flag for the two camera icons: false for the
        /// regular row, then true for the mic row.
        /// </summary>
        private bool isMicOn;
        private Point locOnCanvas;
        private bool isClicked;

        private bool isCurrent;

        private StackPanel spMapLegend;

        private bool isCollapsed;

        private bool noNetNodes;



        public bool IsCurrent
        {
            get { return isCurrent; }
        }

        public bool IsClicked
        {
            get { return isClicked; }
            set { isClicked = value; }
        }

        /// <summary>
        /// Writes the X of the Point field in place; this works because locOnCanvas is a field,
        /// whereas a Point returned by a property would be a copy.
        /// </summary>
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
       
        public double LegendWidth
        {
            get
            {
                return 0.0;
            }
        }

        public StackPanel StackPanelMapLegend
        {
            get { return spMapLegend; }
            set { spMapLegend = value; }
        }

        public bool IsCollapsed
        {
            get { return isCollapsed; }
            set { isCollapsed = value; }
        }

        /// <summary>
        /// noNetNodes is stored before the layout is built because both this constructor and the
        /// click handler branch on it.
        /// </summary>
        public MapLegend(bool noNetNodes)
        {
            InitializeComponent();

            this.noNetNodes = noNetNodes;

            spMapLegend = new StackPanel();
            spMapLegend.Orientation = Orientation.Vertical;
            //legend label
            TextBlock tbLegendTitle = new TextBlock();
            tbLegendTitle.Text = LEGEND_TITLE;
            tbLegendTitle.FontSize = 12;
            tbLegendTitle.FontWeight = FontWeights.Bold;
            tbLegendTitle.Margin = new Thickness(0, -5, 0, 5);

            Grid gridMapLegendCanvas = new Grid();
            
            // Each row is a fixed 30 units high, reusing FIRST_COLUMN_MAX_WIDTH as the height, so
            // four rows give 120.
            for(int ii=0; ii < COUNT_ICONS; ii++)
            {
                RowDefinition rdIcon = new RowDefinition();
                rdIcon.Height = new GridLength(FIRST_COLUMN_MAX_WIDTH);
                gridMapLegendCanvas.RowDefinitions.Add(rdIcon);
            }

            // Three columns: icons go in column 0 and labels in column 2, while column 1 holds
            // nothing and acts as a gap at least 8 wide.
            for (int ii = 0; ii < COUNT_COLUMN; ii++)
            {
                ColumnDefinition icon = new ColumnDefinition();               
                icon.MinWidth = 8;
                gridMapLegendCanvas.ColumnDefinitions.Add(icon);
            }

            CamIconSize cis = new CamIconSize();
            // One location and one default CamIconSize are shared by every icon built here; the
            // grid cell each icon lands in is set separately through Grid.SetRow and
            // Grid.SetColumn.
            Point loc = new Point(40, 25);

            //camera icon
            isMicOn = false;
            CameraIcon ciRegular = new CameraIcon(loc, cis, false, isMicOn);
            TextBlock tbCamReg = new TextBlock();
            tbCamReg.Text = CAM_ICON_REGULAR;
            tbCamReg.FontSize = 11; tbCamReg.FontWeight = FontWeights.Bold;
            tbCamReg.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetRow(ciRegular, 0); Grid.SetColumn(ciRegular, 0);
            Grid.SetRow(tbCamReg, 0); Grid.SetColumn(tbCamReg, 2);
            gridMapLegendCanvas.Children.Add(ciRegular);
            gridMapLegendCanvas.Children.Add(tbCamReg);

            //cameral icon mic on
            isMicOn = true;
            CameraIcon ciMic = new CameraIcon(loc, cis, false, isMicOn);
            TextBlock tbCamMic = new TextBlock();
            tbCamMic.Text = CAM_ICON_MIC_ON;
            tbCamMic.FontSize = 11; tbCamMic.FontWeight = FontWeights.Bold;
            tbCamMic.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetRow(ciMic, 1); Grid.SetColumn(ciMic, 0);
            Grid.SetRow(tbCamMic, 1); Grid.SetColumn(tbCamMic, 2);
            gridMapLegendCanvas.Children.Add(ciMic);
            gridMapLegendCanvas.Children.Add(tbCamMic);            


            // Switch and antenna rows are added only when network nodes exist; otherwise rows 2
            // and 3 keep their height but hold nothing.
            if (!noNetNodes)
            {
                double dim = 0.6;
                //switch icon regular
                NetNodeIcon niSwitchRegular = new NetNodeIcon(loc, dim, false, NetNodeType.SwitchNode);
                TextBlock tbSwitchReg = new TextBlock();
                tbSwitchReg.Text = SW_ICON_REGULAR;
                tbSwitchReg.FontSize = 11; tbSwitchReg.FontWeight = FontWeights.Bold;
                tbSwitchReg.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetRow(niSwitchRegular, 2); Grid.SetColumn(niSwitchRegular, 0);
                Grid.SetRow(tbSwitchReg, 2); Grid.SetColumn(tbSwitchReg, 2);
                gridMapLegendCanvas.Children.Add(niSwitchRegular);
                gridMapLegendCanvas.Children.Add(tbSwitchReg);


                //antenna icon regular
                NetNodeIcon niAntennaRegular = new NetNodeIcon(loc, dim, false, NetNodeType.AntennaNode);
                TextBlock tbAntennaReg = new TextBlock();
                tbAntennaReg.Text = ANT_ICON_REGULAR;
                tbAntennaReg.FontSize = 11; tbAntennaReg.FontWeight = FontWeights.Bold;
                tbAntennaReg.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetRow(niAntennaRegular, 3); Grid.SetColumn(niAntennaRegular, 0);
                Grid.SetRow(tbAntennaReg, 3); Grid.SetColumn(tbAntennaReg, 3);
                gridMapLegendCanvas.Children.Add(niAntennaRegular);
                gridMapLegendCanvas.Children.Add(tbAntennaReg);
            }

            spMapLegend.Children.Add(gridMapLegendCanvas);

            
            StackPanelMapLegend = spMapLegend;

            // tabItemLegend is created by InitializeComponent from the XAML; its content is this
            // StackPanel, which the click handler restores after a collapse.
            tabItemLegend.Content = spMapLegend;
            tabItemLegend.Visibility = Visibility.Visible;

            // MouseLeftButtonUp bubbles, so a release over the legend content inside the tab item
            // also reaches the handler.
            this.tabItemLegend.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(cvMapLegend_MouseLeftButtonUp);
        }

       
       
        /// <summary>
        /// When collapsed, a click expands the legend: it sets IsClicked, clears IsCollapsed, puts
        /// spMapLegend back as content, restores full opacity and sets the right and bottom canvas
        /// offsets. When already expanded, the click only clears IsClicked, so IsClicked is true
        /// just after an expanding click.
        /// </summary>
        void cvMapLegend_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (isCollapsed)
            {
                isClicked = true;
                isCollapsed = false;
                tabItemLegend.Content = spMapLegend;
                this.Opacity = 1.0;

                // Canvas.SetRight and SetBottom take effect only when the parent is a Canvas; with
                // net nodes the offsets are 152 from the right and 140 from the bottom, without
                // them 126 and 99.
                if (!noNetNodes)
                {
                    Canvas.SetRight(this, MAPLEGEND_DIMS_WIDTH_FULL);
                    Canvas.SetBottom(this, MAPLEGEND_DIMS_HEIGHT_FULL);
                }
                else
                {
                    Canvas.SetRight(this, MAPLEGEND_DIMS_WIDTH_FULL_NONETNODE);
                    Canvas.SetBottom(this, MAPLEGEND_DIMS_HEIGHT_FULL_NONETNODE);
                }
            }
            else
            {
                isClicked = false;
            }
        }
    }
}
