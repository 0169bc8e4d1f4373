using UnityEngine;


// This class is intentionally designed to crash (by raising an exception) if it is
// called in the context of something other than a Nabi.
public static class NabiUtils
{
    /// <summary>
    /// Always throws, whatever the device.
    /// </summary>
    public static bool IsDeviceInNabiMode() {
        throw new System.PlatformNotSupportedException("Cannot check if the device is in Nabi mode on a non-Nabi device");
    }
}
