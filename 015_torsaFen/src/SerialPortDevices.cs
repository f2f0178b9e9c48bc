/*
 * Lists the serial-capable devices currently attached to the machine. On Unix it builds one Device
 * per port name the runtime reports. Otherwise, for each class GUID in SerialPortClasses,
 * getPresent opens a Setup API set of present devices and walks it by index until enumeration
 * fails. For each device it reads the description, friendly name and instance id through
 * readProperty and readInstanceId, and it destroys the set in a finally block. Only devices whose
 * caption contains "(COM" are kept, and ProvidesPort later matches a port name against that
 * parenthesised part of the caption.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace torsaFen
{
    public static class SerialPortDevices
    {
        #region Public classes

        /// <summary>
        /// Stores information about a Serial Port device.
        /// </summary>
        public class Device
        {
            //--- Fields ---
            public string Caption = "";
            public string Description = "";
            public string DeviceId = "";

            //--- Methods ---
            public bool ProvidesPort(string port)
            {
                // This is an ordinal, case-sensitive substring test that includes both
                // parentheses: port "COM3" matches caption "USB Serial Port (COM3)", but "COM1"
                // does not match "(COM10)" because the closing parenthesis must follow directly.
                return Caption.Contains("(" + port + ")");
            }
        }

        #endregion

        #region Win32 Setup API
        /// <summary>
        /// Limits the device information set to devices that are present now, leaving out installed
        /// but unplugged ones.
        /// </summary>
        private const uint DIGCF_PRESENT = 0x00000002;
        private static readonly Guid[] SerialPortClasses = new Guid[] {
            new Guid ("4d36e978-e325-11ce-bfc1-08002be10318"),              // Ports (COM & LPT)
            new Guid ("4d36e96d-e325-11ce-bfc1-08002be10318"),              // Modems
        };

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator, IntPtr hwndParent, uint flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, uint memberIndex, ref SP_DEVINFO_DATA deviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SetupDiGetDeviceRegistryProperty(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, uint property,
                    out uint propertyRegDataType, byte[] propertyBuffer, uint propertyBufferSize, out uint requiredSize);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SetupDiGetDeviceInstanceId(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData,
            StringBuilder deviceInstanceId, int deviceInstanceIdSize, out int requiredSize);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

        private const uint SPDRP_DEVICEDESC = 0x00000000;                           // Device Description
        private const uint SPDRP_FRIENDLYNAME = 0x0000000C;                         // FriendlyName

        /// <summary>
        /// SetupDiGetClassDevs returns this value on failure, and getPresent checks for it before
        /// using the handle.
        /// </summary>
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        /// <summary>
        /// readProperty retries with a larger buffer only after this error; any other failure gives
        /// null.
        /// </summary>
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        /// <summary>
        /// Field order and types must match the native structure for marshaling, and cbSize must
        /// hold the marshaled size before the first enumeration call.
        /// </summary>
        private struct SP_DEVINFO_DATA
        {
            public uint cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public IntPtr Reserved;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Enumerates the ports and returns the present ones.
        /// </summary>
        /// <returns>List of present ports</returns>
        public static List<Device> GetPresent()
        {
            var result = new List<Device>();

            // Mono on Linux has no setup API: every port the runtime lists counts as present.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                return System.IO.Ports.SerialPort.GetPortNames().Select(port => new Device { Caption = port + " (" + port + ")", Description = port, DeviceId = port }).ToList();

            // The per-class lists are concatenated in array order, so port-class devices come
            // before modem-class devices.
            foreach (var deviceClass in SerialPortClasses)
                result.AddRange(getPresent(deviceClass));

            return result;
        }

        #endregion

        #region Helper methods

        private static List<Device> getPresent(Guid deviceClass)
        {
            var result = new List<Device>();
            var deviceInfoSet = SetupDiGetClassDevs(ref deviceClass, IntPtr.Zero, IntPtr.Zero, DIGCF_PRESENT);
            // The parameterless Win32Exception takes the last Win32 error, which the runtime keeps
            // because the import sets SetLastError.
            if (deviceInfoSet == INVALID_HANDLE_VALUE)
                throw new Win32Exception();
            try
            {
                // One structure is reused for every index, and each successful enumeration call
                // overwrites it with the next device.
                var deviceInfoData = new SP_DEVINFO_DATA { cbSize = (uint)Marshal.SizeOf(typeof(SP_DEVINFO_DATA)) };
                // The loop stops at the first index where enumeration returns false, which happens
                // once the index passes the last device.
                for (uint index = 0; SetupDiEnumDeviceInfo(deviceInfoSet, index, ref deviceInfoData); index++)
                {
                    // Read relevant device information
                    var description = readProperty(deviceInfoSet, ref deviceInfoData, SPDRP_DEVICEDESC) ?? "";
                    // If there is no friendly name, the description becomes the caption, and an
                    // unreadable description becomes "".
                    var caption = readProperty(deviceInfoSet, ref deviceInfoData, SPDRP_FRIENDLYNAME) ?? description;

                    // Only relevant for devices that seem to be serial ports
                    if (caption.IndexOf("(COM", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // DeviceId is "" when the instance id can't be read, so callers can't
                        // assume it is unique.
                        result.Add(new Device
                        {
                            Caption = caption,
                            Description = description,
                            DeviceId = readInstanceId(deviceInfoSet, ref deviceInfoData),
                        });
                    }
                }
            }
            finally { SetupDiDestroyDeviceInfoList(deviceInfoSet); }
            return result;
        }

        private static string readProperty(IntPtr deviceSet, ref SP_DEVINFO_DATA data, uint property)
        {
            // 1024 bytes hold 512 UTF-16 characters, which is enough for most names on the first
            // call.
            var buf = new byte[1024];
            uint requiredSize, propertyRegDataType;
            if (!SetupDiGetDeviceRegistryProperty(deviceSet, ref data, property, out propertyRegDataType,
                        buf, (uint)buf.Length, out requiredSize))
            {
                // Errors such as a property that isn't set end here with null, and the caller then
                // substitutes its fallback.
                if (Marshal.GetLastWin32Error() != ERROR_INSUFFICIENT_BUFFER)
                    return null;
                // The first call reported the needed byte count in requiredSize, so the retry
                // allocates exactly that.
                buf = new byte[requiredSize];
                if (!SetupDiGetDeviceRegistryProperty(deviceSet, ref data, property, out propertyRegDataType,
                        buf, (uint)buf.Length, out requiredSize))
                    return null;
            }
            // Decodes requiredSize bytes as UTF-16 and strips the terminator: for example, a
            // stored "COM3" plus its null is 10 bytes and decodes to "COM3\0", then "COM3". The
            // registry data type isn't checked.
            return Encoding.Unicode.GetString(buf, 0, (int)requiredSize).TrimEnd('\0');
        }

        private static string readInstanceId(IntPtr deviceSet, ref SP_DEVINFO_DATA data)
        {
            // The builder's capacity of 1024 characters is passed as the buffer size; there is no
            // retry, so a longer id gives "".
            var buf = new StringBuilder(1024);
            int requiredSize;
            if (!SetupDiGetDeviceInstanceId(deviceSet, ref data, buf, buf.Capacity, out requiredSize))
                return "";
            return buf.ToString();
        }
        #endregion
    }
}
