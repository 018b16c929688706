/*
 * Checks the two inputs that are read beside the battery results. The BCROut XML is turned by
 * EventRecords.GetBCROutAttributes into one dictionary per battery. Events.json is deserialized by
 * SerializeUtil into BatteryHDDEvents. The edge cases are covered too: a missing XML file gives an
 * empty list, and truncated JSON gives null instead of an exception. The XML test creates its own
 * temp file and deletes it in finally.
 */
using System.IO;
using ContactTechnicalSupport.Model;
using IXVEVO.SupportAssistant.Engine.Utils;
using ProductConfig;
using Xunit;

namespace LordaRix.Tests
{
    // /launchhphwdiagshortdst reads the battery results and the previous Events.json
    public class BatteryEventsTests
    {
        [Fact]
        public void BCROutGivesEachBattery()
        {
            // GetTempFileName creates an empty file on disk, so the finally block must delete it
            // even when an assertion fails.
            string bcrOut = Path.GetTempFileName();
            File.WriteAllText(bcrOut,
                "<BatteryTest>" +
                "<Result instance=\"0\"><ResultCode>0h</ResultCode><SerialNumber>SN0</SerialNumber><FailureID>OK</FailureID></Result>" +
                "<Result instance=\"1\"><ResultCode>41h</ResultCode><SerialNumber>SN1</SerialNumber><FailureID>7Y2K4B</FailureID></Result>" +
                "</BatteryTest>");
            try
            {
                // Each Result element becomes one dictionary. It holds the instance attribute plus
                // the text of each child element, keyed by the element name.
                var batteries = EventRecords.GetBCROutAttributes(bcrOut);

                // There are two Result elements, so there are two entries, in document order.
                // Values stay raw text, so "41h" is not parsed as a hex number.
                Assert.Equal(2, batteries.Count);
                Assert.Equal("0", batteries[0]["instance"]);
                Assert.Equal("0h", batteries[0]["ResultCode"]);
                Assert.Equal("SN0", batteries[0]["SerialNumber"]);
                Assert.Equal("OK", batteries[0]["FailureID"]);
                Assert.Equal("1", batteries[1]["instance"]);
                Assert.Equal("41h", batteries[1]["ResultCode"]);
                Assert.Equal("SN1", batteries[1]["SerialNumber"]);
                Assert.Equal("7Y2K4B", batteries[1]["FailureID"]);
            }
            finally
            {
                File.Delete(bcrOut);
            }
        }

        [Fact]
        public void MissingBCROutGivesNoBattery()
        {
            // The file sits under a folder that does not exist, and the call must return an empty
            // collection rather than throw.
            Assert.Empty(EventRecords.GetBCROutAttributes(Path.Combine(Path.GetTempPath(), "no-such-dir", "BCROut.xml")));
        }

        [Fact]
        public void EventsJsonGivesThePreviousEvents()
        {
            // All fields come back as strings. For example, the health Value "65" and the Index
            // "1" are not converted to numbers.
            var events = SerializeUtil.Deserialize<BatteryHDDEvents>(
                "{\"Events\":[{\"Category\":\"Battery.Health\",\"Value\":\"65\",\"EventDate\":\"2026-12-01T10:00:00Z\",\"ErrorId\":\"602\",\"FailureId\":\"7Y2K4B\",\"ComponentSN\":\"SN1\",\"Index\":\"1\"}," +
                "{\"Category\":\"Storage.Health\",\"Value\":\"0\",\"EventDate\":\"2026-12-01T10:00:00Z\",\"ErrorId\":\"0\",\"FailureId\":\"0\",\"ComponentSN\":\"HDD0\",\"Index\":\"0\"}]}").Events;

            Assert.Equal(2, events.Count);
            Assert.Equal("Battery.Health", events[0].Category);
            Assert.Equal("602", events[0].ErrorId);
            Assert.Equal("7Y2K4B", events[0].FailureId);
            Assert.Equal("SN1", events[0].ComponentSN);
            Assert.Equal("1", events[0].Index);
            Assert.Equal("Storage.Health", events[1].Category);
            Assert.Equal("HDD0", events[1].ComponentSN);
        }

        [Fact]
        public void MalformedEventsJsonGivesNull()
        {
            // The JSON ends in the middle of an object, and Deserialize returns null. Callers must
            // therefore check for null before reading Events.
            Assert.Null(SerializeUtil.Deserialize<BatteryHDDEvents>("{\"Events\":[{\"Category\":"));
        }
    }
}
