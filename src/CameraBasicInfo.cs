/*
 * Carries a camera's identity and placement details: its channel number, its name, type, model and
 * IP address as text, whether and on which map it is placed, and whether its microphone is on.
 * Every property is a plain get/set over its own field with no validation. Instances can therefore
 * be filled either through the nine-argument constructor or property by property.
 */
using System;

namespace EMapCamCoverage
{
    public class CameraBasicInfo
    {
        int channel;
        string name, type,model, ip;

        Guid mapGuid;
        bool isInMap;
        string mapName;
        bool isMicOn;

        public int Channel
        {
            get
            {
                return channel;
            }
            set
            {
                channel = value;
            }
        }

        public String Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public String Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        public String Model
        {
            get
            {
                return model;
            }
            set
            {
                model = value;
            }
        }

        public String IP
        {
            get
            {
                return ip;
            }
            set
            {
                ip = value;
            }
        }

        /// <summary>
        /// Exposed as MapUid although the backing field is mapGuid; it holds Guid.Empty when never
        /// set.
        /// </summary>
        public Guid MapUid
        {
            get
            {
                return mapGuid;
            }
            set
            {
                mapGuid = value;
            }
        }

        /// <summary>
        /// Nothing links this flag to MapUid or MapName; callers keep the three consistent.
        /// </summary>
        public bool IsInMap
        {
            get
            {
                return isInMap;
            }
            set
            {
                isInMap = value;
            }
        }

        public String MapName
        {
            get
            {
                return mapName;
            }
            set
            {
                mapName = value;
            }
        }

        public bool IsMicOn
        {
            get
            {
                return isMicOn;
            }
            set
            {
                isMicOn = value;
            }
        }

        /// <summary>
        /// Leaves every string null, the channel at 0, the map id at Guid.Empty and both flags
        /// false.
        /// </summary>
        public CameraBasicInfo()
        {
        }

        /// <summary>
        /// Parameter order differs from the field declarations: after the IP come the map flag, the
        /// map name and the map id, then the microphone flag.
        /// </summary>
        public CameraBasicInfo(int channel, string name, string type, string model, string ip, bool isInMap, string mapName, Guid mapGuid, bool isMicOn)
        {
            this.channel = channel;
            this.name = name;
            this.type = type;
            this.model = model;
            this.ip = ip;
            this.isInMap = isInMap;
            this.mapName = mapName;
            this.mapGuid = mapGuid;
            this.isMicOn = isMicOn;
        }
    }
}
