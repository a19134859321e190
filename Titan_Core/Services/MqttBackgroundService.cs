/*
 * Keeps a local MQTT client connection alive for the host's lifetime. After a two-second startup
 * pause, ExecuteAsync connects to localhost on the configured port and subscribes to the
 * configured topic. It then polls IsConnected every 30 seconds and reconnects and resubscribes
 * when the link drops. StopAsync disconnects the client before letting the base class cancel and
 * await the loop.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Titan_Core.Interfaces;
using Titan_Core.Models.Property;

namespace Titan_Core.Services {
    public class MqttBackgroundService : BackgroundService {
        private readonly ILogger<MqttBackgroundService> _logger;
        private readonly IMqttService _mqttService;

        public MqttBackgroundService(ILogger<MqttBackgroundService> logger, IMqttService mqttService) {
            _logger = logger;
            _mqttService = mqttService;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken) {
            try {
                // Wait 2 seconds for all services to initialize completely
                await Task.Delay(TimeSpan.FromSeconds(2), stoppingToken);

                // Get MQTT settings directly for faster startup
                var settings = new UtilitySettings();
                var brokerAddress = "localhost";
                // A port of 0 counts as unset and falls back to 1883; a null or empty topic
                // setting falls back to TITAN/PAYLOAD, so exactly one topic is subscribed either
                // way.
                var brokerPort = settings.MQTT_BROKER_PORT != 0 ? settings.MQTT_BROKER_PORT : 1883;
                var topics = string.IsNullOrEmpty(settings.MQTT_SUBSCRIBE_TOPIC)
                    ? new[] { "TITAN/PAYLOAD" }
                    : new[] { settings.MQTT_SUBSCRIBE_TOPIC };

                // Connect directly; a failure here is left to the monitor loop below to retry
                _logger.LogInformation($"Connecting to MQTT broker at {brokerAddress}:{brokerPort}");
                try {
                    // A failed connect is only logged here; the loop below checks IsConnected on
                    // its first pass without waiting, so a retry follows straight away.
                    await _mqttService.ConnectAsync(brokerAddress, brokerPort);

                    // Subscribe to configured topics
                    foreach (var topic in topics) {
                        await _mqttService.SubscribeAsync(topic);
                    }

                    _logger.LogInformation($"MQTT Background Service started. Connected to {brokerAddress}:{brokerPort}");
                }
                catch (Exception connectEx) {
                    _logger.LogError("Failed to connect to MQTT broker: " + connectEx.Message);
                }

                // Keep the service running and monitor connection
                while (!stoppingToken.IsCancellationRequested) {
                    // Monitor connection status and reconnect if needed
                    if (!_mqttService.IsConnected) {
                        _logger.LogWarning("MQTT client disconnected. Attempting to reconnect...");
                        try {
                            await _mqttService.ConnectAsync(brokerAddress, brokerPort);
                            // Every successful reconnect repeats the subscriptions made at
                            // startup.
                            foreach (var topic in topics) {
                                await _mqttService.SubscribeAsync(topic);
                            }
                            _logger.LogInformation("Successfully reconnected to MQTT broker");
                        }
                        catch (Exception reconnectEx) {
                            _logger.LogError("Failed to reconnect to MQTT broker: " + reconnectEx.Message);
                        }
                    }
                    // Cancelling stoppingToken during this wait throws, which ends the loop
                    // through the outer catch, and that catch logs the message as an error.
                    await Task.Delay(TimeSpan.FromSeconds(30), stoppingToken);
                }
            }
            catch (Exception ex) {
                _logger.LogError("MQTT Background Service error: " + ex.Message);
            }
        }


        public override async Task StopAsync(CancellationToken cancellationToken) {
            _logger.LogInformation("MQTT Background Service stopping");
            // Disconnecting comes before base.StopAsync, which cancels stoppingToken and waits for
            // ExecuteAsync to finish.
            await _mqttService.DisconnectAsync();
            await base.StopAsync(cancellationToken);
        }
    }
}
