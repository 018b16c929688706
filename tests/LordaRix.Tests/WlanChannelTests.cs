using System.Text;
using ContactTechnicalSupport.Model;
using Xunit;

namespace LordaRix.Tests
{
    // A BSS entry's centre frequency, in kHz, gives its channel on either band
    public class WlanChannelTests
    {
        [Fact]
        public void ChannelIsNumberedWithinItsBand()
        {
            // On 2.4 GHz, (2437 − 2407) / 5 = 6. The value 2484 MHz is channel 14, outside that
            // step. On 5 GHz, (5180 − 5000) / 5 = 36.
            Assert.Equal(6UL, ManagedWlan.GetChannelByFrequency(2437000));
            Assert.Equal(14UL, ManagedWlan.GetChannelByFrequency(2484000));
            Assert.Equal(36UL, ManagedWlan.GetChannelByFrequency(5180000));
        }

        // An SSID's bytes are UTF-8, so a non-ASCII network name reads as it was set
        [Fact]
        public void SsidKeepsItsNonAsciiCharacters()
        {
            byte[] name = Encoding.UTF8.GetBytes("Caf\u00e9 Wi-Fi");
            // The buffer holds 32 bytes, but SSIDLength limits the read to the 11 UTF-8 bytes of
            // the name, where é takes 2.
            Wlan.Dot11Ssid ssid = new Wlan.Dot11Ssid { SSIDLength = (uint)name.Length, SSID = new byte[32] };
            name.CopyTo(ssid.SSID, 0);

            Assert.Equal("Caf\u00e9 Wi-Fi", ManagedWlan.GetStringForSSID(ssid));
        }
    }
}
