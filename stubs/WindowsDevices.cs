// Stand-in for the Windows Runtime's Windows.Devices.Sensors and Windows.Devices.Enumeration, which
// no package registry serves here. This machine has no light sensor and no camera:
// LightSensor.GetDefault returns null and DeviceInformation.FindAllAsync finds no device.
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Devices.Sensors
{
    public sealed class LightSensorReading
    {
        public float IlluminanceInLux { get; set; }
    }

    public sealed class LightSensorReadingChangedEventArgs
    {
        public LightSensorReading Reading { get; set; }
    }

    public sealed class LightSensor
    {
        public uint ReportInterval { get; set; }

        public event TypedEventHandler<LightSensor, LightSensorReadingChangedEventArgs> ReadingChanged;

        public static LightSensor GetDefault()
        {
            return null;
        }
    }
}

namespace Windows.Devices.Enumeration
{
    public enum DeviceClass
    {
        VideoCapture = 4
    }

    public sealed class DeviceInformation
    {
        public string Id { get; set; }
        public string Name { get; set; }

        public static Task<IReadOnlyList<DeviceInformation>> FindAllAsync(DeviceClass deviceClass)
        {
            return Task.FromResult<IReadOnlyList<DeviceInformation>>(new List<DeviceInformation>());
        }
    }
}
