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
            Assert.Equal(6UL, ManagedWlan.GetChannelByFrequency(2437000));
            Assert.Equal(14UL, ManagedWlan.GetChannelByFrequency(2484000));
            Assert.Equal(36UL, ManagedWlan.GetChannelByFrequency(5180000));
        }
    }
}
