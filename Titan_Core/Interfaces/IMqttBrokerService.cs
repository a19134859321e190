using System.Threading.Tasks;

namespace Titan_Core.Interfaces
{
    /// <summary>
    /// Interface for MQTT Broker service that manages embedded MQTT server
    /// </summary>
    public interface IMqttBrokerService
    {
        /// <summary>
        /// Start the MQTT broker server
        /// </summary>
        Task StartAsync();

        /// <summary>
        /// Stop the MQTT broker server with graceful shutdown
        /// </summary>
        Task StopAsync();

        /// <summary>
        /// Check if the broker is currently running
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// Get current status and connection information using MQTTnet API
        /// </summary>
        BrokerStatistics GetStatistics();

        /// <summary>
        /// Get the current listening port
        /// </summary>
        int Port { get; }

        /// <summary>
        /// Get count of currently connected clients
        /// </summary>
        int GetConnectedClientCount();
    }
}
