/*
 * MQTT client contract: connect to a broker address and port, subscribe to topics, disconnect.
 */
using System.Threading.Tasks;

namespace Titan_Core.Interfaces
{
    public interface IMqttService
    {
        Task ConnectAsync(string brokerAddress, int port);
        Task SubscribeAsync(string topic);
        Task DisconnectAsync();
        bool IsConnected { get; }
    }
}
