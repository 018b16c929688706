/*
 * Declares the Native Wifi entry points of wlanapi.dll and sequential-layout structs that mirror
 * the native records they return, so managed code can read interface, available-network,
 * connection and BSS data out of unmanaged buffers. A session starts with WlanOpenHandle. Its
 * client handle is passed to the enumerate, query and list calls and is released with
 * WlanCloseHandle. Each list or query call hands back an API-allocated buffer through an out
 * IntPtr, which the caller marshals into these structs and must release with WlanFreeMemory. The
 * list header structs let a caller read the item count first and then step through the records
 * that follow it.
 */
using System;
using System.Runtime.InteropServices;

namespace ContactTechnicalSupport.Model
{
    /// <summary>
    /// The Native Wifi API (wlanapi.dll) that ManagedWlan calls
    /// </summary>
    internal static class Wlan
    {
        /// <summary>
        /// Returns a Win32 error code, zero on success; clientVersion asks for an API version and
        /// negotiatedVersion reports the one granted.
        /// </summary>
        [DllImport("wlanapi.dll")]
        public static extern uint WlanOpenHandle(uint clientVersion, IntPtr pReserved, out uint negotiatedVersion, out IntPtr clientHandle);

        [DllImport("wlanapi.dll")]
        public static extern uint WlanCloseHandle(IntPtr clientHandle, IntPtr pReserved);

        /// <summary>
        /// The returned buffer starts with WlanInterfaceInfoListHeader, 8 bytes, followed directly
        /// by numberOfItems WlanInterfaceInfo records.
        /// </summary>
        [DllImport("wlanapi.dll")]
        public static extern uint WlanEnumInterfaces(IntPtr clientHandle, IntPtr pReserved, out IntPtr ppInterfaceList);

        [DllImport("wlanapi.dll")]
        public static extern void WlanFreeMemory(IntPtr pMemory);

        /// <summary>
        /// LPStruct marshals the Guid as a pointer to the interface GUID, matching the native
        /// parameter.
        /// </summary>
        [DllImport("wlanapi.dll")]
        public static extern uint WlanGetAvailableNetworkList(IntPtr clientHandle, [MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid, uint flags, IntPtr pReserved, out IntPtr ppAvailableNetworkList);

        /// <summary>
        /// With opCode CurrentConnection, ppData points to a record read as
        /// WlanConnectionAttributes and dataSize gives its byte size.
        /// </summary>
        [DllImport("wlanapi.dll")]
        public static extern uint WlanQueryInterface(IntPtr clientHandle, [MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid, WlanIntfOpcode opCode, IntPtr pReserved, out int dataSize, out IntPtr ppData, out WlanOpcodeValueType wlanOpcodeValueType);

        /// <summary>
        /// Passing IntPtr.Zero for dot11Ssid asks for every BSS the interface sees rather than
        /// those of one network.
        /// </summary>
        [DllImport("wlanapi.dll")]
        public static extern uint WlanGetNetworkBssList(IntPtr clientHandle, [MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid, IntPtr dot11Ssid, Dot11BssType dot11BssType, bool securityEnabled, IntPtr pReserved, out IntPtr ppWlanBssList);

        // DOT11_BSS_TYPE
        public enum Dot11BssType
        {
        }

        // WLAN_OPCODE_VALUE_TYPE
        public enum WlanOpcodeValueType
        {
        }

        // WLAN_INTF_OPCODE
        public enum WlanIntfOpcode
        {
            /// <summary>
            /// Opcode of the current-connection query, used with WlanQueryInterface.
            /// </summary>
            CurrentConnection = 7
        }

        [Flags]
        public enum WlanAvailableNetworkFlags
        {
            /// <summary>
            /// Set on an available-network entry when the interface is connected to that network;
            /// test it with flags &amp; Connected.
            /// </summary>
            Connected = 0x00000001
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Dot11Ssid
        {
            /// <summary>
            /// Only the first SSIDLength bytes of SSID hold the name; the rest of the 32-byte array
            /// is padding.
            /// </summary>
            public uint SSIDLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] SSID;
        }

        // WLAN_INTERFACE_INFO_LIST without its items
        [StructLayout(LayoutKind.Sequential)]
        public struct WlanInterfaceInfoListHeader
        {
            /// <summary>
            /// Count of WlanInterfaceInfo records that follow this 8-byte header in the buffer.
            /// </summary>
            public uint numberOfItems;
            public uint index;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanInterfaceInfo
        {
            public Guid interfaceGuid;
            /// <summary>
            /// A fixed inline buffer of 256 UTF-16 characters as in the native record; the string
            /// ends at the first null.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string interfaceDescription;
            public int isState;
        }

        // WLAN_AVAILABLE_NETWORK_LIST without its items
        [StructLayout(LayoutKind.Sequential)]
        public struct WlanAvailableNetworkListHeader
        {
            /// <summary>
            /// Count of WlanAvailableNetwork records that follow this 8-byte header.
            /// </summary>
            public uint numberOfItems;
            public uint index;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanAvailableNetwork
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string profileName;
            public Dot11Ssid dot11Ssid;
            public Dot11BssType dot11BssType;
            public uint numberOfBssids;
            /// <summary>
            /// A native BOOL is 4 bytes, which matches default bool marshaling inside a struct, so
            /// the offsets of later fields stay right.
            /// </summary>
            public bool networkConnectable;
            public uint wlanNotConnectableReason;
            public uint numberOfPhyTypes;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public int[] dot11PhyTypes;
            public bool morePhyTypes;
            /// <summary>
            /// Signal quality in the range 0 to 100.
            /// </summary>
            public uint wlanSignalQuality;
            public bool securityEnabled;
            public int dot11DefaultAuthAlgorithm;
            public int dot11DefaultCipherAlgorithm;
            public WlanAvailableNetworkFlags flags;
            public uint reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WlanAssociationAttributes
        {
            public Dot11Ssid dot11Ssid;
            public Dot11BssType dot11BssType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] dot11Bssid;
            public int dot11PhyType;
            public uint dot11PhyIndex;
            public uint wlanSignalQuality;
            public uint rxRate;
            public uint txRate;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WlanSecurityAttributes
        {
            public bool securityEnabled;
            public bool oneXEnabled;
            public int dot11AuthAlgorithm;
            public int dot11CipherAlgorithm;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanConnectionAttributes
        {
            public int isState;
            public int wlanConnectionMode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string profileName;
            public WlanAssociationAttributes wlanAssociationAttributes;
            public WlanSecurityAttributes wlanSecurityAttributes;
        }

        // WLAN_BSS_LIST without its entries
        [StructLayout(LayoutKind.Sequential)]
        public struct WlanBssListHeader
        {
            /// <summary>
            /// Size in bytes of the whole buffer, header plus entries; numberOfItems WlanBssEntry
            /// records follow the header.
            /// </summary>
            public uint totalSize;
            public uint numberOfItems;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WlanRateSet
        {
            public uint rateSetLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 126)]
            public ushort[] rateSet;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WlanBssEntry
        {
            public Dot11Ssid dot11Ssid;
            public uint phyId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] dot11Bssid;
            public Dot11BssType dot11BssType;
            public int dot11BssPhyType;
            /// <summary>
            /// Received signal strength in dBm, normally a negative number.
            /// </summary>
            public int rssi;
            public uint linkQuality;
            /// <summary>
            /// A native BOOLEAN is one byte, so U1 is needed here; the default 4-byte bool would
            /// shift every field after it.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public bool inRegDomain;
            public ushort beaconPeriod;
            public ulong timestamp;
            public ulong hostTimestamp;
            public ushort capabilityInformation;
            public uint chCenterFrequency;
            public WlanRateSet wlanRateSet;
            /// <summary>
            /// Information elements lie outside the struct: ieOffset counts from the start of this
            /// entry and ieSize gives their length.
            /// </summary>
            public uint ieOffset;
            public uint ieSize;
        }
    }
}
