namespace Titan_Core.Interfaces
{
    /// <summary>
    /// Counters of the embedded MQTT broker since it was last started.
    /// </summary>
    public class BrokerStatistics
    {
        public DateTime StartTime { get; set; }
        public long MessagesProcessed { get; set; }
        public long BytesReceived { get; set; }
        public long BytesSent { get; set; }
        public int ConnectedClientCount { get; set; }
        public TimeSpan Uptime => DateTime.Now - StartTime;
    }
}
