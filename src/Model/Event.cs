namespace ContactTechnicalSupport.Model
{
    /// <summary>
    /// A battery or storage health event of Events.json
    /// </summary>
    public class Event
    {
        public string Category { get; set; }
        public string Value { get; set; }
        public string EventDate { get; set; }
        public string ErrorId { get; set; }
        public string FailureId { get; set; }
        public string ComponentSN { get; set; }
        public string Index { get; set; }
        public string Data { get; set; }
    }
}
