/*
 * Finds the hardware address of an IPv4 host with the Windows SendARP call, and raises a
 * Win32Exception for any nonzero result.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace CalteDor
{
    public static class MAC
    {
        [DllImport("Iphlpapi.dll", EntryPoint = "SendARP")]
        internal static extern int SendArp(Int32 destIpAddress, Int32 srcIpAddress, byte[] macAddress, ref Int32 macAddressLength);

        public static byte[] GetMACFromNetworkComputer(IPAddress ipAddress)
        {
            if (ipAddress.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ArgumentException("The remote system only supports IPv4 addresses");
            }

            // Six bytes is an Ethernet address, and this same buffer is what gets returned.
            byte[] macAddress = new byte[6];
            int macAddressLength = macAddress.Length;

            int returnValue = SendArp(ConvertIPToInt32(ipAddress), 0, macAddress, ref macAddressLength);

            if (returnValue != 0)
            {
                throw new Win32Exception(returnValue);
            }

            return macAddress;
        }

        private static Int32 ConvertIPToInt32(IPAddress ipAddress)
        {
            byte[] addressBytes = ipAddress.GetAddressBytes();

            return BitConverter.ToInt32(addressBytes, 0);
        }
    }
}
