// Stands in for AdDeviceControlLayer.ARDevice.DeviceInfo of the absent AdDeviceControlLayer: the
// type of ARDeviceManager.CurrentDevice, which the program only clears; no member of it is used.
namespace AdDeviceControlLayer.ARDevice
{
    public class DeviceInfo
    {
    }
}
