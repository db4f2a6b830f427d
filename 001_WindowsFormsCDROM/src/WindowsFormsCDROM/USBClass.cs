using System;
using System.Management;

namespace WindowsFormsCDROM
{
    /// <summary>
    /// Looks up attached USB devices through WMI (Win32_PnPEntity).
    /// </summary>
    public class USBClass
    {
        public struct DeviceProperties
        {
            public uint VID;
            public uint PID;
            public string DeviceID;
            public string Description;
        }

        /// <summary>
        /// True when a device whose DeviceID starts with USB\VID_xxxx&amp;PID_yyyy is attached. With
        /// GetDeviceDescription, its description is filled in too.
        /// </summary>
        public static bool GetUSBDevice(uint VID, uint PID, ref DeviceProperties DP, bool GetDeviceDescription)
        {
            string prefix = string.Format("USB\\VID_{0:X4}&PID_{1:X4}", VID, PID);
            ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity");
            foreach (ManagementObject device in query.Get())
            {
                object id = device["DeviceID"];
                if (id != null && id.ToString().StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    DP.VID = VID;
                    DP.PID = PID;
                    DP.DeviceID = id.ToString();
                    if (GetDeviceDescription && device["Description"] != null)
                        DP.Description = device["Description"].ToString();
                    return true;
                }
            }
            return false;
        }
    }
}
