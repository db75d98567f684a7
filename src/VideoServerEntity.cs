using System;
using System.Collections.Generic;
namespace EMapCamCoverage
{
    /// <summary>
    /// Class where the Video server information is stored.
    /// </summary>
    public class VideoServerEntity
    {
        /// <summary>
        /// Holds the server identity and its maps; the name, IP and hostname stay null until they
        /// are set.
        /// </summary>
        private Guid vServerUid;
        private String vServerName;
        private String vServerIp;
        private String vServerHostname;
        private List<MapEntity> listOfMapEntity;   // list of maps

        /// <summary>
        /// Unique id of the video server
        /// </summary>
        public Guid VServerUid
        {
            get
            {
                return vServerUid;
            }
            set
            {
                vServerUid = value;
            }
        }

        /// <summary>
        /// Video Server name.
        /// </summary>
        public String VServerName
        {
            get
            {
                return vServerName;
            }
            set
            {
                vServerName = value;
            }
        }

        /// <summary>
        /// Video Server IP address
        /// </summary>
        public String VServerIP
        {
            get
            {
                return vServerIp;
            }
            set
            {
                vServerIp = value;
            }
        }

        /// <summary>
        /// HostName of the Video server.
        /// </summary>
        public string VServerHostname
        {
            get
            {
                return vServerHostname;
            }
            set
            {
                vServerHostname = value;
            }
        }

        /// <summary>
        /// the list of maps which contain map informations.
        /// </summary>
        public List<MapEntity> ListOfMap
        {
            get
            {
                return listOfMapEntity;
            }
            set
            {
                listOfMapEntity = value;
            }
        }

        /// <summary>
        /// Constructor for VideoServerEndity
        /// </summary>
        public VideoServerEntity()
        {
            // A fresh Guid is assigned on every construction, so any code that restores a saved
            // server must overwrite VServerUid afterwards to keep its identity.
            vServerUid = Guid.NewGuid();
            // The map list starts empty rather than null, so callers can add maps right away; only
            // the ListOfMap setter can make it null.
            listOfMapEntity = new List<MapEntity>();
        }
    }
}
