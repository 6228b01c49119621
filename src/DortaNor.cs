/*
 * Finds the COM port, and for Elatec also the firmware, of attached USB devices picked by hardware
 * ID. Each lookup method builds a temporary cDortaNor, passes a list of IDs to Scan, and copies
 * results from its DevicesFound dictionary into this instance's port and firmware fields. It then
 * disposes the temporary scanner and returns how many entries were found. Disposal only clears
 * collections and sets a flag, so repeated Dispose calls are harmless.
 */
using System;
using System.Collections.Generic;

namespace DortaNor
{
    /// <summary>
    /// Plain record of one scanned device's properties; disposing it only marks it disposed and
    /// releases nothing.
    /// </summary>
    public class cELLATECDeviceUSBPORT : IDisposable
    {
        private bool m_isDisposed;
        public string DeviceInstanceID;
        public string BusReportedDeviceDesc;
        public string Device_Manufacturer;
        public string Device_FriendlyName;
        public string DeviceDisplay_Category;
        public string Hardware_ID;
        public string PortName;
        public string Firmware;

        public cELLATECDeviceUSBPORT()
        {
            m_isDisposed = false;
        }

        private void OnDispose()
        {
            if (!m_isDisposed)
            {
                m_isDisposed = true;
            }
        }

        private void OnFinalize()
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                OnDispose();
            }
            else
            {
                OnFinalize();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}

namespace DortaNor
{
    public partial class cDortaNor : IDisposable
    {
        private bool m_isDisposed;
        /// <summary>
        /// Hardware IDs in the Windows USB form with vendor and product parts, used as the filters
        /// passed to Scan.
        /// </summary>
        public const string fElatec = "USB\\VID_09D8&PID_0420";
        public const string fEdos = "USB\\VID_0EBB&PID_0340";
        public const string fOmnikey5021CL = "USB\\VID_076B&PID_5340";
        public List<cELLATECDeviceUSBPORT> DeviceList;
        /// <summary>
        /// Stays null until Scan fills it; it is keyed by int rather than by hardware ID.
        /// </summary>
        public Dictionary<int, cELLATECDeviceUSBPORT> DevicesFound;
        public string eDosPort;
        public string ElatecPort;
        public string ElatecFirmware;

        public cDortaNor()
        {
            m_isDisposed = false;
            DeviceList = new List<cELLATECDeviceUSBPORT>();
            DevicesFound = null;
            eDosPort = null;
            ElatecPort = null;
            ElatecFirmware = null;
        }

        private void OnDispose()
        {
            if (!m_isDisposed)
            {
                DeviceList.Clear();
                if (DevicesFound != null)
                {
                    DevicesFound.Clear();
                }
                m_isDisposed = true;
            }
        }

        private void OnFinalize()
        {
        }

        /// <summary>
        /// Uses a separate scanner so this instance's own DeviceList and DevicesFound are left
        /// untouched. With a single ID, the only key read is 0.
        /// </summary>
        public int GetComPortElatec()
        {
            List<string> hardwareIds = new List<string>();
            hardwareIds.Add(fElatec);
            cDortaNor devices = new cDortaNor();
            devices.Scan(0, hardwareIds);
            if (devices.DevicesFound.ContainsKey(0))
            {
                ElatecPort = devices.DevicesFound[0].PortName;
                ElatecFirmware = devices.DevicesFound[0].Firmware;
            }
            else
            {
                ElatecPort = null;
                ElatecFirmware = null;
            }
            // Read before Dispose, because Dispose clears DevicesFound and the count would then
            // always be 0.
            int count = devices.DevicesFound.Count;
            devices.Dispose();
            return count;
        }

        /// <summary>
        /// The return value counts entries across both IDs, so 1 can mean either device was found
        /// alone.
        /// </summary>
        public int GetComPortEdosElatec()
        {
            List<string> hardwareIds = new List<string>();
            hardwareIds.Add(fEdos);
            hardwareIds.Add(fElatec);
            cDortaNor devices = new cDortaNor();
            devices.Scan(0, hardwareIds);
            int count = devices.DevicesFound.Count;
            // Key 0 is taken as the eDos device and key 1 as the Elatec device, matching the order
            // the IDs were added above.
            if (devices.DevicesFound.ContainsKey(0))
            {
                eDosPort = devices.DevicesFound[0].PortName;
            }
            else
            {
                eDosPort = null;
            }
            if (devices.DevicesFound.ContainsKey(1))
            {
                ElatecPort = devices.DevicesFound[1].PortName;
                ElatecFirmware = devices.DevicesFound[1].Firmware;
            }
            else
            {
                ElatecFirmware = null;
                ElatecPort = null;
            }
            devices.Dispose();
            return count;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                OnDispose();
            }
            else
            {
                OnFinalize();
            }
        }

        public void Dispose()
        {
            // Only the first call clears the collections; later calls find m_isDisposed set and do
            // nothing.
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
