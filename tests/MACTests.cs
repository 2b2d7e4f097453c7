/*
 * Checks MAC.GetMACFromNetworkComputer against a neighbour entry that the test adds with the ip
 * tool on a temporary veth pair, and removes the pair afterwards even when an assertion fails.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using CalteDor;
using Xunit;

namespace CalteDor.Tests
{
    public class MACTests
    {
        private static void Ip(string args)
        {
            // Any nonzero exit fails the test, and the message names the ip command that failed.
            using (Process p = Process.Start(new ProcessStartInfo("ip", args) { UseShellExecute = false }))
            {
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, "ip " + args);
            }
        }

        [Fact]
        public void GetsMACOfNeighbourAndThrowsForUnknownOrIPv6Address()
        {
            // A neighbour entry on a veth pair of the test's own; nothing is sent to the address.
            Ip("link add cdtest0 type veth peer name cdtest1");

            try
            {
                Ip("link set cdtest0 up");
                Ip("neigh replace 198.51.100.7 lladdr 02:00:5e:aa:bb:cc dev cdtest0 nud permanent");

                Assert.Equal(new byte[] { 0x02, 0x00, 0x5E, 0xAA, 0xBB, 0xCC }, MAC.GetMACFromNetworkComputer(IPAddress.Parse("198.51.100.7")));
                Assert.Equal(67, Assert.Throws<Win32Exception>(() => MAC.GetMACFromNetworkComputer(IPAddress.Parse("198.51.100.8"))).NativeErrorCode);
                Assert.Throws<ArgumentException>(() => MAC.GetMACFromNetworkComputer(IPAddress.IPv6Loopback));
            }
            finally
            {
                // Deleting one end of a veth pair removes its peer cdtest1 too.
                Ip("link del cdtest0");
            }
        }
    }
}
