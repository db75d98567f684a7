/*
 * Holds the state of one network node on a map: the map it belongs to, its position and type, the
 * NetNodeIcon and NetNodeNumber objects tied to it, its list of connections, and device details
 * such as IP, port count, model, description and the IsPOE and IsGigabit flags. Every property is
 * a plain get/set pair with no checks, so callers fill the object in after construction.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace EMapCamCoverage
{
    public class NetNodeEntity
    {
        /// <summary>
        /// Guid.Empty until set, because neither constructor assigns it.
        /// </summary>
        private System.Guid mapUid;
        private Point location;
        private bool showConnections = false;

        private bool isCurrent;

        private NetNodeType netNodeType;

        private NetNodeIcon netNodeIcon;
        private NetNodeNumber netNodeNumber;

        /// <summary>
        /// Null after either constructor, so code that reads NetworkConnections must assign a list
        /// first or handle null.
        /// </summary>
        private List<NetworkConnection> networkConnections;
        private string ip;
        private bool isAccessPoint;

        /// <summary>
        /// Kept as text, so no numeric range is enforced.
        /// </summary>
        private string portCount;
        private bool isPOE;
        private bool isGigabit;
        private string modelName;
        private string description;

        public bool ShowConnections
        {
            get { return showConnections; }
            set { showConnections = value; }
        }

        public Guid MapUid
        {
            get { return mapUid; }
            set { mapUid = value; }
        }
        public Point Location
        {
            get { return location; }
            set { location = value; }
        }

        public NetNodeType NetNodeType
        {
            get { return netNodeType; }
            set { netNodeType = value; }
        }

        public NetNodeIcon NetNodeIcon
        {
            get { return netNodeIcon; }
            set { netNodeIcon = value; }
        }

        public NetNodeNumber NetNodeNumber
        {
            get { return netNodeNumber; }
            set { netNodeNumber = value; }
        }

        public bool IsCurrent
        {
            get { return isCurrent; }
            set { isCurrent = value; }
        }

        public string PortCount
        {
            get { return portCount; }
            set { portCount = value; }
        }

        public bool IsPOE
        {
            get { return isPOE; }
            set { isPOE = value; }
        }

        public String IP
        {
            get { return ip; }
            set { ip = value; }
        }

        public bool IsAccessPoint
        {
            get { return isAccessPoint; }
            set { isAccessPoint = value; }
        }

        public string ModelName
        {
            get { return modelName; }
            set { modelName = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public bool IsGigabit
        {
            get { return isGigabit; }
            set { isGigabit = value; }
        }

        public List<NetworkConnection> NetworkConnections
        {
            get { return networkConnections; }
            set { networkConnections = value; }
        }


        public NetNodeEntity()
        {
        }

        /// <summary>
        /// Only the type is stored; every other field keeps its default value, with flags false and
        /// Location at (0,0).
        /// </summary>
        public NetNodeEntity(NetNodeType nnt)
        {
            this.NetNodeType = nnt;
            switch (nnt)
            {
                case NetNodeType.AntennaNode:
                    break;
                case NetNodeType.SwitchNode:
                    break;
            }
        }
    }
}
