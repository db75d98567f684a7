/*
 * Holds the stroke settings for a connection from a network node to an end point on the map: dash
 * value, colour and thickness, plus visibility and off-map flags. Every property reads and writes
 * its field directly. The parameterless constructor leaves all fields at their defaults, including
 * a null origin node and a fully transparent zero Color.
 */
using System.Windows;
using System.Windows.Media;

namespace EMapCamCoverage
{
    /// <summary>
    /// Class entity for representing connection info between two network nodes within a map
    /// </summary>
    public class NetworkConnection
    {
        private NetNodeEntity originalNetNode;
        private Point endPoint; //  the end location on the map where the connection ends
        private double strokeDashValue;
        private Color strokeColor;
        private double strokeThickness;
        /// <summary>
        /// Both flags start false from either constructor and change only through their setters.
        /// </summary>
        private bool isVisible;
        private bool isOffMap;

        public NetNodeEntity OriginalNetNode
        {
            get { return originalNetNode; }
            set { originalNetNode = value; }
        }

        public Point EndPoint
        {
            get { return endPoint; }
            set { endPoint = value; }
        }

        public double StrokeDashValue
        {
            get { return strokeDashValue; }
            set { strokeDashValue = value; }
        }

        public Color StrokeColor
        {
            get { return strokeColor; }
            set { strokeColor = value; }
        }

        public double StrokeThickness
        {
            get { return strokeThickness; }
            set { strokeThickness = value; }
        }

        public bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; }
        }

        public bool IsOffMap
        {
            get { return isOffMap; }
            set { isOffMap = value; }
        }

        /// <summary>
        /// Constructor for NetworkConnection
        /// </summary>
        public NetworkConnection() { }

        /// <summary>
        /// Stores the origin, end point and stroke values exactly as given; nothing is checked or
        /// clamped, so a strokeThickness of 0 stays 0.
        /// </summary>
        public NetworkConnection(NetNodeEntity originNode, Point endPoint, double strokeDashValue, Color strokeColor, double strokeThickness)
        {
            this.originalNetNode = originNode;
            this.endPoint = endPoint;
            this.strokeDashValue = strokeDashValue;
            this.strokeColor = strokeColor;
            this.strokeThickness = strokeThickness;
        }
    }
}
