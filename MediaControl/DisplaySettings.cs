/*
 * Reads the display adapters and their supported modes through the Win32 EnumDisplayDevices and
 * EnumDisplaySettings calls, and switches the primary adapter to another refresh rate at the same
 * resolution and colour depth. Each public entry point first calls enumDevices, which rebuilds
 * displayDevices from scratch. For every adapter index it lists all modes with enumModes, finds
 * which listed mode is the one in use, and records the adapter carrying the primary flag in
 * mainDevice. setRefreshRate then asks that device's findSimilarMode for a matching mode and
 * applies it with ChangeDisplaySettings. Errors are logged through the static logger and reported
 * as false or an empty device rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using log4net;
using log4net.Config;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Microsoft.MediaCenter;

namespace MediaControl
{

    public class DisplaySettings
    {
        /// <summary>
        /// Managed mirror of the Win32 DEVMODE, passed by reference to EnumDisplaySettings and
        /// ChangeDisplaySettings; field order matters because a C# struct is laid out sequentially
        /// by default.
        /// </summary>
        public struct DEVMODE
        {
            /// <summary>
            /// ByValTStr with SizeConst 32 marshals the name as a fixed 32-character inline buffer,
            /// matching the native fixed-size array.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public short dmOrientation;
            public short dmPaperSize;
            public short dmPaperLength;
            public short dmPaperWidth;
            public short dmScale;
            public short dmCopies;
            public short dmDefaultSource;
            public short dmPrintQuality;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string dmFormName;
            public short dmUnusedPadding;
            public short dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
        }

        /// <summary>
        /// Mirror of the Win32 DISPLAY_DEVICE that EnumDisplayDevices fills for one adapter index.
        /// </summary>
        public struct DISPLAY_DEVICE
        {
            public int cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString;
            public int StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceKey;
			
            public DISPLAY_DEVICE(int flags)
            {
                // cb gets a placeholder first because a struct constructor cannot use this until
                // every field is assigned; the real size is set last with Marshal.SizeOf(this), as
                // EnumDisplayDevices reads cb as the structure size.
                cb = 0;
                StateFlags = flags;
                // Strings are pre-filled to their buffer sizes; callers Trim the names they read
                // back.
                DeviceName = new string(' ', 32);
                DeviceString = new string(' ', 128);
                DeviceID = new string(' ', 128);
                DeviceKey = new string(' ', 128);
                cb = Marshal.SizeOf(this);
            }
        }

        /// <summary>
        /// Pairs a mode's readable label with its native settings.
        /// </summary>
        public struct DeviceMode : IComparable<DeviceMode>
        {
            public string deviceModeName;
            public DEVMODE deviceMode;

            public DeviceMode(string deviceModeName)
            {
                this.deviceModeName = deviceModeName;
                deviceMode = new DEVMODE();
            }

            /// <summary>
            /// Returns only 0 or -1, so it tells equal from unequal but gives no ordering; equal
            /// means same width, height, colour depth and frequency.
            /// </summary>
            public int CompareTo(DeviceMode other)
            {
                if (deviceMode.dmPelsWidth == other.deviceMode.dmPelsWidth
                    && deviceMode.dmPelsHeight == other.deviceMode.dmPelsHeight
                    && deviceMode.dmBitsPerPel == other.deviceMode.dmBitsPerPel
                    && deviceMode.dmDisplayFrequency == other.deviceMode.dmDisplayFrequency)
                    return 0;
                return -1;
            }

            /// <summary>
            /// Same test with the frequency ignored; findSimilarMode uses it to keep resolution and
            /// depth unchanged.
            /// </summary>
            public int CompareWithoutRefreshRateTo(DeviceMode other)
            {
                if (deviceMode.dmPelsWidth == other.deviceMode.dmPelsWidth
                    && deviceMode.dmPelsHeight == other.deviceMode.dmPelsHeight
                    && deviceMode.dmBitsPerPel == other.deviceMode.dmBitsPerPel)
                    return 0;
                return -1;
            }
        }

        /// <summary>
        /// One adapter: its description text, the key of the mode in use, and all its modes keyed
        /// by mode index.
        /// </summary>
        public struct DisplayDevice
        {
            public string deviceName;
            public int currentMode;
            /// <summary>
            /// Null until enumDevices assigns the result of enumModes; both find methods iterate it
            /// and would throw while it is null.
            /// </summary>
            public Dictionary<int, DeviceMode> deviceModes;

            public DisplayDevice(string deviceName)
            {
                this.deviceName = deviceName;
                this.currentMode = 0;
                this.deviceModes = null;
            }

            /// <summary>
            /// Returns the key of the first listed mode equal to mode under CompareTo, or 0 when
            /// none matches, which is also the key of the first listed mode.
            /// </summary>
            public int findCurrentMode(DEVMODE mode)
            {
                DeviceMode compMode = new DeviceMode("compare");
                compMode.deviceMode = mode;

                foreach (KeyValuePair<int, DeviceMode> pair in deviceModes)
                {
                    if (pair.Value.CompareTo(compMode) == 0)
                        return pair.Key;
                }
                return 0;
            }

            /// <summary>
            /// Returns the first key whose frequency equals refreshRate exactly and whose
            /// resolution and depth match the current mode, or -1. Example: current mode 1920 x
            /// 1080, 32 bit, 60 Hz and refreshRate 50 gives the key of a 1920 x 1080, 32 bit, 50 Hz
            /// mode if one is listed; asking for 60 returns the current mode or an equal one.
            /// </summary>
            public int findSimilarMode(int refreshRate)
            {
                foreach (KeyValuePair<int, DeviceMode> pair in deviceModes)
                {
                    if (pair.Value.deviceMode.dmDisplayFrequency == refreshRate)
                    {
                        logger.Log(Level.Debug, "Found mode with same frequency : " + pair.Value.deviceModeName, null);
                        // Throws KeyNotFoundException when currentMode is not a key, as for a
                        // device with no listed modes; setRefreshRate catches it.
                        if (pair.Value.CompareWithoutRefreshRateTo(deviceModes[currentMode]) == 0)
                        {
                            logger.Log(Level.Debug, "Found device mode to set : " + pair.Value.deviceModeName, null);
                            return pair.Key;
                        }
                    }
                }
                return -1;
            }
        }

        /// <summary>
        /// Passing IntPtr.Zero as lpDevice enumerates adapters rather than the monitors of one
        /// adapter.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern bool EnumDisplayDevices(IntPtr lpDevice, int iDevNum,
            ref DISPLAY_DEVICE lpDisplayDevice, int dwFlags);

        [DllImport("User32.dll")]
        private static extern bool EnumDisplaySettings(string devName, int modeNum, ref DEVMODE devMode);

        [DllImport("user32.dll")]
        public static extern int ChangeDisplaySettings(ref DEVMODE devMode, int flags);

        /// <summary>
        /// Keyed by EnumDisplayDevices index; cleared and refilled by every enumDevices call.
        /// </summary>
        private Dictionary<int, DisplayDevice> displayDevices;
        /// <summary>
        /// Key in displayDevices of the adapter with the primary flag; starts at 0 and is changed
        /// only by enumDevices.
        /// </summary>
        private int mainDevice;

        public DisplaySettings()
        {
            displayDevices = new Dictionary<int, DisplayDevice>();
        }

        /// <summary>
        /// Re-enumerates on every call so the result reflects the present hardware; on any failure
        /// returns a device with an empty name and null deviceModes.
        /// </summary>
        public DisplayDevice getDefaultDevice()
        {
            try
            {
                enumDevices();
                return displayDevices[mainDevice];
            }
            catch (Exception e)
            {
                logger.Log(Level.Error, "Error while retrieving default display device", e);
                return new DisplayDevice("");
            }
        }

        public bool setRefreshRate(int refreshRate)
        {
            try
            {
                enumDevices();
                DisplayDevice mainDevice = displayDevices[this.mainDevice];
                DeviceMode currentDevice = mainDevice.deviceModes[mainDevice.currentMode];
                // -1 means no listed mode has that frequency at the current resolution and depth.
                int newDeviceMode = mainDevice.findSimilarMode(refreshRate);
                if (newDeviceMode == -1)
                {
                    logger.Log(Level.Warn, "No compatible mode with same resolution found for refresh rate "
                        + refreshRate + " Hz", null);
                    return false;
                }
                // DEVMODE is a struct, so this local is a copy that can be passed by reference
                // without touching the stored mode.
                DEVMODE devMode = mainDevice.deviceModes[newDeviceMode].deviceMode;
                // Flags 0 applies the mode to the current session without storing it in the
                // registry. Any result but 0 (DISP_CHANGE_SUCCESSFUL) leaves the mode unchanged.
                int result = ChangeDisplaySettings(ref devMode, 0);
                if (result != 0)
                {
                    logger.Log(Level.Warn, "Device mode not changed for refresh rate " + refreshRate + " Hz : " + result, null);
                    return false;
                }
                logger.Log(Level.Debug, "Changed device mode", null);
                return true;
            }
            catch (Exception e)
            {
                logger.Log(Level.Error, "Error while setting new refresh rate " + refreshRate + " Hz", e);
                return false;
            }
        }

        /// <summary>
        /// Asks EnumDisplaySettings for mode indices 0, 1, 2 and onward until a call fails; each
        /// success is stored under its index, so keys run from 0 without gaps. If the first call
        /// fails the dictionary is empty.
        /// </summary>
        private Dictionary<int, DeviceMode> enumModes(int devNum)
        {
            // Resolved once per call through a fresh EnumDisplayDevices lookup; for an index that
            // lookup rejects this is the "#error#" text.
            string deviceName = getDeviceName(devNum);
            Dictionary<int, DeviceMode> modes = new Dictionary<int, DeviceMode>();
            int modeNum = 0;
            bool success = true;
            do
            {
                DEVMODE devMode = new DEVMODE();
                success = EnumDisplaySettings(deviceName, modeNum, ref devMode);
                if (success)
                {
                    string modeName = DevmodeToString(devMode);
                    DeviceMode modeDesc = new DeviceMode(modeName);
                    modeDesc.deviceMode = devMode;
                    modes[modeNum] = modeDesc;
                }
                modeNum++;
            }
            while (success);
            return modes;
        }

        /// <summary>
        /// enumDevices passes -1 (ENUM_CURRENT_SETTINGS) to get the settings in use rather than a
        /// listed mode; the result of the call is not checked.
        /// </summary>
        private DEVMODE GetDevmode(int devNum, int modeNum)
        {
            DEVMODE devMode = new DEVMODE();
            string deviceName = getDeviceName(devNum);
            EnumDisplaySettings(deviceName, modeNum, ref devMode);

            return devMode;
        }

        /// <summary>
        /// Builds the label stored as deviceModeName and written to the log: width, height, colour
        /// depth and frequency in that order.
        /// </summary>
        private string DevmodeToString(DEVMODE devMode)
        {
            return devMode.dmPelsWidth.ToString() + " x " +
                devMode.dmPelsHeight.ToString() + ", " +
                devMode.dmBitsPerPel.ToString() + " 位, " +
                devMode.dmDisplayFrequency.ToString() + " Hz";
        }

        /// <summary>
        /// Rebuilds displayDevices from scratch, reusing one DISPLAY_DEVICE for every index, and
        /// stops at the first index EnumDisplayDevices rejects.
        /// </summary>
        private void enumDevices()
        {
            displayDevices.Clear();
            DISPLAY_DEVICE dd = new DISPLAY_DEVICE(0);
            int devId = 0;
            bool success;
            do
            {
                success = EnumDisplayDevices(IntPtr.Zero, devId, ref dd, 0);
                if (success)
                {
                    string deviceString = dd.DeviceString.Trim();
                    // Flag 4 of StateFlags (primary device) picks the adapter kept as mainDevice. If
                    // no adapter sets it, the index from the previous enumeration stays.
                    if ((dd.StateFlags & 4) != 0)
                    {
                        mainDevice = devId;
                    }
                    DisplayDevice device = new DisplayDevice(deviceString);
                    device.deviceModes = enumModes(devId);
                    // Only an adapter with listed modes gets its current mode looked up; otherwise
                    // currentMode stays 0.
                    if (device.deviceModes.Count > 0)
                    {
                        DEVMODE devMode = GetDevmode(devId, -1);
                        device.currentMode = device.findCurrentMode(devMode);
                    }
                    // Stored only after currentMode is set because DisplayDevice is a struct: the
                    // dictionary holds a copy, and later changes to the local would not reach it.
                    displayDevices[devId] = device;
                }
                devId += 1;
            }
            while (success);
        }

        /// <summary>
        /// Returns the adapter's trimmed DeviceName, which EnumDisplaySettings uses to address it,
        /// or "#error#" when EnumDisplayDevices fails for that index.
        /// </summary>
        private string getDeviceName(int devNum)
        {
            DISPLAY_DEVICE dd = new DISPLAY_DEVICE(0);
            bool success = EnumDisplayDevices(IntPtr.Zero, devNum, ref dd, 0);
            if (!success)
            {
                return "#error#";
            }
            return dd.DeviceName.Trim();
        }

        /// <summary>
        /// True only when the adapter at devNum exists and carries the same primary flag that
        /// enumDevices checks.
        /// </summary>
        private bool isMainDevice(int devNum)
        {
            DISPLAY_DEVICE dd = new DISPLAY_DEVICE(0);
            return (EnumDisplayDevices(IntPtr.Zero, devNum, ref dd, 0)
                && ((dd.StateFlags & 4) != 0));
        }

        /// <summary>
        /// Shared by all instances and the nested structs; every log call in this file goes through
        /// it.
        /// </summary>
        public static Logger logger;

    }
}
