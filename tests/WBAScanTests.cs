/*
 * Runs WBA.Scan against the ControllerStub program on loopback and checks that a scan error
 * reaches WBA.OnMsg. BroadcastAddress and OnMsg are static, so each test sets the address it
 * needs. The error test puts back Loopback and detaches its handler when done.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CalteDor;
using Xunit;

namespace CalteDor.Tests
{
    public class WBAScanTests
    {
        [Fact]
        public void ScanReturnsEachControllerOnceForEveryLocalAddressAndNoneWhenNothingAnswers()
        {
            WBA.BroadcastAddress = IPAddress.Loopback;
            // Each controller is expected once per local IPv4 address, so with 3 such addresses
            // two controllers give 6 results.
            int local = Dns.GetHostEntry(Dns.GetHostName()).AddressList.Count(a => a.AddressFamily == AddressFamily.InterNetwork);

            // Before ControllerStub starts nothing answers, so the scan is empty.
            Assert.Empty(WBA.Scan());

            // The stub runs under mono from the test output folder and replies for two
            // controllers.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "ControllerStub.exe \"WBA-1,v2.35 rc,auto,00:1A:2B:3C:4D:5E\" \"WBA-2,v3.1,manual,02:00:5E:10:20:30\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };

            using (Process stub = Process.Start(psi))
            {
                try
                {
                    // The stand-in prints its first line once it is bound.
                    Assert.StartsWith("Listening", stub.StandardOutput.ReadLine());

                    // A second scan gives the same controllers, not twice as many.
                    for (int scan = 0; scan < 2; scan++)
                    {
                        WBAController[] found = WBA.Scan();

                        Assert.Equal(2 * local, found.Length);
                        Assert.All(found, c => Assert.Equal(new IPEndPoint(IPAddress.Loopback, 1024), c.IPA));
                        // Distinct collapses the repeats for each address, and KernelVersion shows
                        // as 2.35 and 3.1, taken from the version texts.
                        Assert.Equal(new[] { "WBA-1|v2.35 rc|2.35|auto|00:1A:2B:3C:4D:5E", "WBA-2|v3.1|3.1|manual|02:00:5E:10:20:30" },
                                     found.Select(c => string.Join("|", c.Name, c.Version, c.KernelVersion, c.Startup, c.MACAddress)).Distinct().OrderBy(s => s));
                        Assert.Equal(local, found.Count(c => c.Name == "WBA-1"));
                    }
                }
                finally
                {
                    // The stub loops forever, so it must be killed or it keeps port 1024 bound.
                    stub.Kill();
                }
            }
        }

        [Fact]
        public void ScanErrorGoesToOnMsg()
        {
            List<string> msgs = new List<string>();
            WBA.MsgDelegate handler = msgs.Add;
            WBA.OnMsg += handler;

            try
            {
                // An IPv6 target can't be sent to from an IPv4 socket, so nothing is sent.
                WBA.BroadcastAddress = IPAddress.IPv6Loopback;

                Assert.Empty(WBA.Scan());
                // The failed send must give exactly one message, and it starts with "Scan, ".
                Assert.StartsWith("Scan, ", Assert.Single(msgs));
            }
            finally
            {
                WBA.OnMsg -= handler;
                WBA.BroadcastAddress = IPAddress.Loopback;
            }
        }
    }
}
