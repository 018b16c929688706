/*
 * Reads Windows event log records and simulated test files and flattens their XML into name/value
 * dictionaries. For an event record, the XML payload sits in its second property. The private
 * GetCEEmentAttributes overload turns that payload into a dictionary built from every attribute
 * element. Simulated input comes from fixed files under the common application data folder. It is
 * either two event files parsed the same way or a battery result file, which GetBCROutAttributes
 * turns into one dictionary per result.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;

namespace ProductConfig
{
    public class EventRecords
    {
        /// <summary>
        /// This is an iterator: the reader is created only when enumeration starts. It is disposed
        /// when enumeration ends or the enumerator is disposed. Records are yielded until ReadEvent
        /// returns null.
        /// </summary>
        public static IEnumerable<EventRecord> GetEventRecords(string logName, string query)
        {
            EventLogQuery eventLogQuery = new EventLogQuery(logName, PathType.LogName, query);
            using (EventLogReader reader = new EventLogReader(eventLogQuery))
            {
                EventRecord eventInstance;
                while ((eventInstance = reader.ReadEvent()) != null)
                    yield return eventInstance;
            }
        }

        public static Dictionary<string, string> GetCEEmentAttributes(EventRecord eventRecord)
        {
            // Returns an empty dictionary for a null record or one with fewer than two properties.
            // A second property that is not a string becomes null through as, which also yields an
            // empty dictionary.
            if (eventRecord == null || eventRecord.Properties.Count < 2)
            {
                return new Dictionary<string, string>();
            }
            return GetCEEmentAttributes(eventRecord.Properties[1].Value as string);
        }
        /// <summary>
        /// isBattery selects the battery file. Otherwise each event file that exists adds one
        /// dictionary, so the list holds zero to two items. Missing files are skipped without
        /// notice.
        /// </summary>
        public static IList<Dictionary<string,string>> GetSimulateCEEmentAttributes(bool isBattery = false)
        {
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MellaDor\\HP Support Framework\\Devices\\";
            string storageDataPath = "BCROut.xml";
            string storageCevent1  = "HDDSimulateEvent.xml";
            string storageCevent2 = "HDDSimulateEvent1.xml";
            IList<Dictionary<string, string>> attributes = new List<Dictionary<string, string>>();
            if (isBattery)
            {
                var batSimulateFilePath = folderPath + storageDataPath;
                if (System.IO.File.Exists(batSimulateFilePath))
                {
                    var document = XDocument.Load(batSimulateFilePath);
                    attributes = GetBCROutAttributes(batSimulateFilePath);
                }
            }
            else
            {
                var ceventFilePath = folderPath + storageCevent1;
                if (System.IO.File.Exists(ceventFilePath))
                {
                    var document = XDocument.Load(ceventFilePath);
                    // The loaded document is turned back into text with ToString so it can go
                    // through the string-based parser.
                    Dictionary<string, string> attribute = GetCEEmentAttributes(document.ToString());
                    attributes.Add(attribute);
                }
                var ceventFilePath2 = folderPath + storageCevent2;
                if (System.IO.File.Exists(ceventFilePath2))
                {
                    var document = XDocument.Load(ceventFilePath2);
                    Dictionary<string, string> attribute = GetCEEmentAttributes(document.ToString());
                    attributes.Add(attribute);
                }
            }
            

            return attributes;
        }

        private static Dictionary<string,string> GetCEEmentAttributes(string xml)
        {
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(xml)) return attributes;
            var document = XDocument.Parse(xml);
            // Descendants finds attribute elements at any depth below the root.
            var attributeTags = document.Root.Descendants("attribute");
            foreach (var attribute in attributeTags)
            {
                string name = attribute.Attribute("name").Value;
                string value = attribute.Attribute("value").Value;
                // When names repeat, the first value is kept. An element missing its name or value
                // attribute throws.
                if (!attributes.ContainsKey(name))
                {
                    attributes.Add(name, value);
                }
            }
            return attributes;
        }

        /// <summary>
        /// Returns one dictionary per Result element under a BatteryTest root. instance is always
        /// added; ResultCode, SerialNumber and FailureID are added only when their element exists.
        /// A missing file gives an empty list. Any exception is logged, and entries added before it
        /// are returned.
        /// </summary>
        public static IList<Dictionary<string, string>> GetBCROutAttributes(string bcrOutXml)
        {
            IList<Dictionary<string, string>> batteryList = new List<Dictionary<string, string>>();
            try
            {
                if (!File.Exists(bcrOutXml))
                {
                    if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                    {
                        IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("no bcroutxml generated", IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                    }
                    return batteryList;
                }

                var document = XDocument.Load(bcrOutXml);
                // If the root is not BatteryTest this is null, and the next line throws into the
                // catch, which yields an empty list.
                var batteryTestNode=  document.Element("BatteryTest");
                var attributeTags = batteryTestNode.Descendants("Result");
                foreach (var attribute in attributeTags)
                {
                    Dictionary<string, string> batterys = new Dictionary<string, string>();
                    // add Instance #
                    string instanceKey = "instance";
                    // A Result without an instance attribute throws here and ends the loop.
                    string instanceValue = attribute.Attribute("instance").Value;
                    batterys.Add(instanceKey, instanceValue);
                    
                    // add ResultCode
                    if (attribute.Element("ResultCode") != null)
                    {
                        string resultCodeKey = "ResultCode";
                        string resultCodeValue = attribute.Element("ResultCode").Value;
                        batterys.Add(resultCodeKey, resultCodeValue);
                    }
                    

                    // add SerialNumber
                    if (attribute.Element("SerialNumber") != null)
                    {
                        string serialNumberKey = "SerialNumber";
                        string serialNumberValue = attribute.Element("SerialNumber").Value;
                        batterys.Add(serialNumberKey, serialNumberValue);
                    }
                  

                    // add FailureID
                    if (attribute.Element("FailureID") != null)
                    {
                        string failureIdKey = "FailureID";
                        string failureIdValue = attribute.Element("FailureID").Value;
                        batterys.Add(failureIdKey, failureIdValue);
                    }
                    

                    batteryList.Add(batterys);
                }

            }
            catch (System.Exception ex)
            {
                if (IXVEVO.SupportFramework.Common.Utilities.DebugLog.IsDebug)
                {
                    IXVEVO.SupportFramework.Common.Utilities.DebugLog.LogDebugMessage("exception inGetBCROutAttributes" + ex.Message, IXVEVO.SupportFramework.Common.Utilities.DebugLog.IndentType.None);
                }
            }

            return batteryList;
        }
    }
}
