using System.Collections.Generic;

namespace ContactTechnicalSupport.Model
{
    /// <summary>
    /// The content of Events.json
    /// </summary>
    public class BatteryHDDEvents
    {
        public IList<Event> Events { get; set; }
    }
}
