using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace ContactTechnicalSupport.Model
{
    /// <summary>
    /// The antivirus products that Windows Security Center reports
    /// </summary>
    internal class McAfeeAPI
    {
        public enum AVStatus
        {
            Off,
            On
        }

        public class McAfeeStatusInfo
        {
            public bool IsActive { get; set; }
            public int DaysLeft { get; set; }
            public int DaysSinceExpiry { get; set; }
        }

        public class AVProduct
        {
            public string Name { get; set; }
            public AVStatus Status { get; set; }
            // the subscription comes with the warranty receipt, Security Center does not give it
            public McAfeeStatusInfo McAfeeStatus { get; set; }
        }

        public AVProduct[] GetAVProducts()
        {
            List<AVProduct> avProducts = new List<AVProduct>();
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\SecurityCenter2", "SELECT * FROM AntiVirusProduct"))
            {
                foreach (ManagementObject item in searcher.Get())
                {
                    // the second byte of productState holds the enabled bits
                    uint productState = Convert.ToUInt32(item["productState"]);
                    avProducts.Add(new AVProduct()
                    {
                        Name = Convert.ToString(item["displayName"]),
                        Status = (productState & 0x1000) != 0 ? AVStatus.On : AVStatus.Off
                    });
                }
            }

            return avProducts.ToArray();
        }

        public McAfeeStatusInfo GetMcAfeeStatus()
        {
            // Security Center gives no subscription days: -1 is no result
            return new McAfeeStatusInfo()
            {
                IsActive = GetAVProducts().Any(e => e.Name.Contains("McAfee") && e.Status == AVStatus.On),
                DaysLeft = -1,
                DaysSinceExpiry = -1
            };
        }
    }
}
