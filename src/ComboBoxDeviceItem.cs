/*
 * Declares the tab, device, map, node, entity and hidden-entity enums, and a combo box item that
 * stores a device type and id. The constructor builds the display label once, and ToString returns
 * it, so a list showing these items displays that label.
 */
using System;

namespace EMapCamCoverage
{
    public enum TabGroupIndex { MapTab = 0, CamTab = 1, NetNodeTab = 2 };
    public enum DeviceType { None=0, Antenna, Camera, Switch };
    public enum MapType {None, SatelliteView, FloorplanView, HandDrawing };
    public enum NetNodeType {None, SwitchNode, AntennaNode};
    public enum EntityType { None = 0, MapEntity = 1, CamEntity = 2, NetNodeEntity = 3 };
    public enum HiddenEntity { None = 0, CircleSector = 1, CameraEntity = 2, NetworkNodeEntity = 3 };

    //make this an object that store the object specific info.
    public class ComboBoxDeviceItem
    {
        DeviceType deviceType;
        int deviceId;
        string deviceLabel;

        #region Getters & Setters

        public int DeviceID
        {
            get { return deviceId; }
        }

        public int DeviceTypeInt
        {
            // Converts the enum to its underlying value: None 0, Antenna 1, Camera 2, Switch 3.
            get { return Convert.ToInt32(deviceType); }
        }

        #endregion Getters & Setters

        #region Public Methods

        public override string ToString()
        {
            return deviceLabel;
        }

        public ComboBoxDeviceItem(DeviceType deviceType, int deviceId)
        {
            this.deviceId = deviceId;
            this.deviceType = deviceType;

            switch (this.deviceType)
            {
                case DeviceType.Antenna:
                    this.deviceLabel = "Antenna";
                    break;

                case DeviceType.Camera:
                    this.deviceLabel = "Camera";
                    break;

                case DeviceType.Switch:
                    this.deviceLabel = "Switch";
                    break;
            }

            // Camera with id 7 gives "Camera #7". For DeviceType.None no case matches, so the
            // label is still null and concatenation yields " #7".
            this.deviceLabel += " #" + this.deviceId.ToString();
        }
        #endregion Public Methods
    }
}
