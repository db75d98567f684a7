/*
 * Holds one map's identity, name, background image, size and type, together with the lists of
 * cameras, hidden entities, network nodes and connections placed on it. Each property reads and
 * writes its field directly, with no checks. The parameterized constructor creates empty camera,
 * hidden-entity and network-node lists. The parameterless one leaves every list null until a
 * setter assigns one.
 */
using System;
using System.Windows;
using System.Collections.Generic;

namespace EMapCamCoverage
{
    /// <summary>
    /// Class entity for representing a map
    /// </summary>
    public class MapEntity
    {
        private Guid mapUid;
        private String mapName;
        private String background;
        private Size mapSize;
        private MapType mapType;
        private List<CameraEntity> listOfCamera;
        private List<HiddenEntity> listOfHiddenEntity;
        private List<NetNodeEntity> listOfNetNode;
        private List<NetworkConnection> listOfConnections;

        public Guid MapUid
        {
            get { return mapUid; }
            set { mapUid = value; }
        }

        public String MapName
        {
            get { return mapName; }
            set { mapName = value; }
        }

        public String Background
        {
            get { return background; }
            set { background = value; }
        }

        public Size MapSize
        {
            get { return mapSize; }
            set { mapSize = value; }
        }

        public MapType MapType
        {
            get { return mapType; }
            set { mapType = value; }
        }

        public List<CameraEntity> ListOfCamera
        {
            get { return listOfCamera; }
            set { listOfCamera = value; }
        }

        public List<HiddenEntity> ListOfHiddenEntity
        {
            get { return listOfHiddenEntity; }
            set { listOfHiddenEntity = value; }
        }

        public List<NetNodeEntity> ListOfNetNode
        {
            get { return listOfNetNode; }
            set { listOfNetNode = value; }
        }

        public List<NetworkConnection> ListOfConnections
        {
            get { return listOfConnections; }
            set { listOfConnections = value; }
        }

        /// <summary>
        /// Leaves every field at its default: an empty Guid, null strings, a zero Size and null
        /// lists, so callers must assign the lists before adding to them.
        /// </summary>
        public MapEntity()
        {
        }

        public MapEntity(Guid mapGuid, String mapName, String background, Size mapSize, MapType mapType)
        {
            mapUid = mapGuid;
            this.mapName = mapName;
            this.background = background;
            this.mapSize = mapSize;
            this.mapType = mapType;

            // Starting with empty lists lets callers add cameras, hidden entities and network
            // nodes at once, without a null check.
            listOfCamera = new List<CameraEntity>();
            listOfHiddenEntity = new List<HiddenEntity>();
            listOfNetNode = new List<NetNodeEntity>();
        }

        public override string ToString()
        {
            // Returning the name makes a list or combo box that shows MapEntity objects display
            // the map name; a null MapName gives null.
            return MapName;
        }
    }
}
