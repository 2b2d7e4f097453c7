/*
 * Checks that setting Version updates KernelVersion only when the new text yields a number, and
 * that BufToMAC needs six bytes from its index.
 */
using CalteDor;
using Xunit;

namespace CalteDor.Tests
{
    public class WBAControllerTests
    {
        [Fact]
        public void VersionSetsKernelVersionAndKeepsItWhenTheNextDoesNotParse()
        {
            WBAController c = new WBAController { Version = "v2.35 rc" };
            Assert.Equal(2.35, c.KernelVersion);

            c.Version = "1.2.3";
            Assert.Equal("1.2.3", c.Version);
            Assert.Equal(2.35, c.KernelVersion);
        }

        [Fact]
        public void BufToMACFormatsSixBytesAtIndexOrGivesEmptyWhenShort()
        {
            byte[] buf = { 0xFF, 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E };

            Assert.Equal("00:1A:2B:3C:4D:5E", WBAController.BufToMAC(buf, 1));
            // From index 2 only five bytes remain, so the result is empty instead of a partial
            // address.
            Assert.Equal("", WBAController.BufToMAC(buf, 2));
        }
    }
}
