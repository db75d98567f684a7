/*
 * Checks the label that ComboBoxDeviceItem gives each device type and id.
 */
using EMapCamCoverage;
using Xunit;

namespace EMapCamCoverage.Tests
{
    public class ComboBoxDeviceItemTests
    {
        // The connect dialog lists each device by this label.
        [Theory]
        [InlineData(DeviceType.Camera, 3, "Camera #3")]
        [InlineData(DeviceType.Switch, 12, "Switch #12")]
        [InlineData(DeviceType.Antenna, 1, "Antenna #1")]
        [InlineData(DeviceType.None, 5, " #5")]
        public void LabelNamesTheDeviceTypeAndId(DeviceType deviceType, int id, string label)
        {
            // With DeviceType.None the type part is empty, so the label is only a space, a hash
            // and the id.
            Assert.Equal(label, new ComboBoxDeviceItem(deviceType, id).ToString());
        }
    }
}
