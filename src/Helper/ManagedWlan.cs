/*
 * Wraps the native WLAN client API. OpenHandle stores a client handle in m_hClient, and every
 * later query passes that handle, so OpenHandle must succeed before EnumInterfaces,
 * GetAvailableNetworkList, GetCurrentConnection or GetNetworkFrequency are called; CloseHandle
 * releases it. Each list query reads a native block made of a header followed by an array: it
 * steps a pointer past the header, copies one struct per item into a managed array, then frees the
 * native block. The static helpers turn a center frequency into a channel number and an SSID byte
 * buffer into text.
 */
using System;
using System.Runtime.InteropServices;

namespace ContactTechnicalSupport.Model
{
    internal class ManagedWlan
    {   
        
        /// <summary>
        /// Native client handle. IntPtr.Zero means no handle is open; CloseHandle tests for it and
        /// restores it.
        /// </summary>
        private IntPtr m_hClient = IntPtr.Zero;
        public ManagedWlan()
        { 
        }

        public Boolean OpenHandle()
        {
            // Requests client version 2. The negotiated version is received but not used further.
            // Returns true only when the call returns zero.
            UInt32 negotiatedVersion = 0;
            uint res = Wlan.WlanOpenHandle(
                2, // Client version for Windows Vista and Windows Server 2008
                IntPtr.Zero, // reserved
                out negotiatedVersion,
                out m_hClient);
            if (res == 0)
            {
                return true;
            }
            else
            {
                return false;
            }            
        }


        public void CloseHandle()
        {
            // Resetting the field to IntPtr.Zero makes a second CloseHandle call a no-op.
            if (m_hClient != IntPtr.Zero)
            {
                Wlan.WlanCloseHandle(m_hClient, IntPtr.Zero);
                m_hClient = IntPtr.Zero;
            }
        }

        public Wlan.WlanInterfaceInfo[] EnumInterfaces()
        {
            IntPtr ifListPtr;
            if (Wlan.WlanEnumInterfaces(m_hClient, IntPtr.Zero, out ifListPtr) != 0)
            {
                Wlan.WlanFreeMemory(ifListPtr);
                return null;
            }

            Wlan.WlanInterfaceInfoListHeader ifHeader = (Wlan.WlanInterfaceInfoListHeader)Marshal.PtrToStructure(ifListPtr, typeof(Wlan.WlanInterfaceInfoListHeader));
            // Items start right after the header, so item i sits at base + header size + i ×
            // struct size.
            long listOffset = ifListPtr.ToInt64() + Marshal.SizeOf(ifHeader);
            Wlan.WlanInterfaceInfo[] infos = new Wlan.WlanInterfaceInfo[(int)ifHeader.numberOfItems];
            for (int i = 0; i < ifHeader.numberOfItems; i++)
            {
                infos[i] = (Wlan.WlanInterfaceInfo)Marshal.PtrToStructure(new IntPtr(listOffset), typeof(Wlan.WlanInterfaceInfo));
                listOffset += Marshal.SizeOf(typeof(Wlan.WlanInterfaceInfo));
            }

            // The array holds copies made by PtrToStructure, so the native block can be freed
            // before the array is returned.
            Wlan.WlanFreeMemory(ifListPtr);
            return infos;
        }

        /// <summary>
        /// Returns null on any failure. wifiPowerOff is set true only for one specific error code
        /// and false on success; other errors leave it as passed in.
        /// </summary>
        public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(Guid interfaceGuid, ref bool wifiPowerOff)
        {
            IntPtr availableNetworkListPtr;

            uint unRes = Wlan.WlanGetAvailableNetworkList(m_hClient, interfaceGuid, 0, IntPtr.Zero, out availableNetworkListPtr);
            if (unRes != 0)
            {


                if (unRes == 0x80342002)
                {
                    wifiPowerOff = true;

                }
                Wlan.WlanFreeMemory(availableNetworkListPtr);
                return null;

            }
            else
            {
                wifiPowerOff = false;
            }


            Wlan.WlanAvailableNetworkListHeader availableNetworkListHeader = (Wlan.WlanAvailableNetworkListHeader)Marshal.PtrToStructure(availableNetworkListPtr, typeof(Wlan.WlanAvailableNetworkListHeader));
            long listOffset = availableNetworkListPtr.ToInt64() + Marshal.SizeOf(availableNetworkListHeader);
            Wlan.WlanAvailableNetwork[] availableNetworkList = new Wlan.WlanAvailableNetwork[(int)availableNetworkListHeader.numberOfItems];
            for (int i = 0; i < availableNetworkListHeader.numberOfItems; i++)
            {
                availableNetworkList[i] = (Wlan.WlanAvailableNetwork)Marshal.PtrToStructure(
                    new IntPtr(listOffset), typeof(Wlan.WlanAvailableNetwork));

                listOffset += Marshal.SizeOf(typeof(Wlan.WlanAvailableNetwork));
            }

            Wlan.WlanFreeMemory(availableNetworkListPtr);

            return availableNetworkList;
        }

        public Wlan.WlanConnectionAttributes GetCurrentConnection(Guid interfaceGuid)
        {
            int unLength;
            Wlan.WlanOpcodeValueType opCodeValueType;
            IntPtr connectionPtr;
            // On failure a default-initialized struct is returned, not null, so a failed query
            // looks like an empty connection to the caller.
            if (Wlan.WlanQueryInterface(m_hClient, interfaceGuid, Wlan.WlanIntfOpcode.CurrentConnection, IntPtr.Zero, out unLength, out connectionPtr, out opCodeValueType) != 0)
            {
                return new Wlan.WlanConnectionAttributes();
            }

            try
            {
                // The finally block frees the native buffer only after the struct has been copied
                // out.
                return (Wlan.WlanConnectionAttributes)Marshal.PtrToStructure(connectionPtr, typeof(Wlan.WlanConnectionAttributes));
            }
            finally
            {
                Wlan.WlanFreeMemory(connectionPtr);
            }
        }

        /// <summary>
        /// Copies the network's SSID into CoTaskMem so it can be passed as a pointer. It then
        /// fetches the BSS list for that SSID, BSS type and security flag. Returns 0 on failure or
        /// when no entries come back.
        /// </summary>
        public uint GetNetworkFrequency(Guid interfaceGuid, Wlan.WlanAvailableNetwork net)
        {
            IntPtr dot11_ssid_ptr = Marshal.AllocCoTaskMem(Marshal.SizeOf(net.dot11Ssid));
            Marshal.StructureToPtr(net.dot11Ssid, dot11_ssid_ptr, false);

            IntPtr network_bss_list;
            if (Wlan.WlanGetNetworkBssList(m_hClient, interfaceGuid,
                dot11_ssid_ptr, net.dot11BssType, net.securityEnabled,
                IntPtr.Zero, out network_bss_list) != 0)
            {
                Marshal.FreeCoTaskMem(dot11_ssid_ptr);
                Wlan.WlanFreeMemory(network_bss_list);
                return 0;
            }

            try
            {
                Wlan.WlanBssListHeader bss_list_header =
                    (Wlan.WlanBssListHeader)Marshal.PtrToStructure(
                    network_bss_list, typeof(Wlan.WlanBssListHeader));
                long list_iterator_long = network_bss_list.ToInt64() +
                    Marshal.SizeOf(bss_list_header);
                Wlan.WlanBssEntry[] bss_entrys =
                    new Wlan.WlanBssEntry[(int)bss_list_header.numberOfItems];
                for (int i = 0; i < bss_list_header.numberOfItems; i++)
                {
                    bss_entrys[i] = (Wlan.WlanBssEntry)Marshal.PtrToStructure(
                        new IntPtr(list_iterator_long), typeof(Wlan.WlanBssEntry));
                    list_iterator_long += Marshal.SizeOf(typeof(Wlan.WlanBssEntry));
                }
                if (bss_entrys.Length > 0)
                {
                    // When several BSS entries share the SSID, only the last entry's frequency is
                    // used.
                    return bss_entrys[bss_entrys.Length - 1].chCenterFrequency;
                }
                else
                {
                    return 0;
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(dot11_ssid_ptr);
                Wlan.WlanFreeMemory(network_bss_list);
            }
        }

        /// <summary>
        /// Works on frequencies in kHz. Example: 2412000 % 2407000 = 5000, /1000 = 5, /5 gives
        /// channel 1. For 5 GHz, 5180000 % 5000000 = 180000, /1000 = 180, /5 gives channel 36.
        /// 2484000 is checked first because the formula would give 15 for it, not 14.
        /// </summary>
        public static ulong GetChannelByFrequency(uint frequency)
        {
            if (frequency == 2484000)
            {
                return 14;
            }
            return (frequency % (frequency < 5000000 ? 2407000u : 5000000u)) / 1000 / 5;
        }

        public static string GetStringForSSID(Wlan.Dot11Ssid ssid)
        {
            // Decodes only the first SSIDLength bytes as UTF-8; the rest of the fixed buffer is
            // ignored.
            return System.Text.Encoding.UTF8.GetString(ssid.SSID, 0, (int)ssid.SSIDLength);
        }
    }   
}
