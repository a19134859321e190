/*
 * Hosts the embedded MQTT broker. ExecuteAsync starts it through IMqttBrokerService and then logs
 * its statistics every five minutes until the host stops; StopAsync shuts it down. A start
 * failure, which the broker service rethrows, is logged here and ends ExecuteAsync with no broker
 * running.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Titan_Core.Interfaces;

namespace Titan_Core.Services {
    public class MqttBrokerBackgroundService : BackgroundService {
        private readonly ILogger<MqttBrokerBackgroundService> _logger;
        private readonly IMqttBrokerService _mqttBrokerService;

        public MqttBrokerBackgroundService(ILogger<MqttBrokerBackgroundService> logger, IMqttBrokerService mqttBrokerService) {
            _logger = logger;
            _mqttBrokerService = mqttBrokerService;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken) {
            try {
                // Start the MQTT broker
                await _mqttBrokerService.StartAsync();
                _logger.LogInformation($"Local MQTT broker started on port {_mqttBrokerService.Port}");

                // Keep the service running and periodically log statistics
                var lastStats = DateTime.MinValue;
                while (!stoppingToken.IsCancellationRequested) {
                    await Task.Delay(TimeSpan.FromMinutes(5), stoppingToken);

                    // Log statistics every 5 minutes
                    if (DateTime.Now - lastStats >= TimeSpan.FromMinutes(5)) {
                        var stats = _mqttBrokerService.GetStatistics();
                        _logger.LogInformation($"MQTT Broker Stats - Uptime: {stats.Uptime}, Clients: {stats.ConnectedClientCount}, " +
                                                                $"Messages: {stats.MessagesProcessed}, Bytes Sent: {stats.BytesSent}, " +
                                                                $"Bytes Received: {stats.BytesReceived}");
                        lastStats = DateTime.Now;
                    }
                }
            }
            catch (Exception ex) {
                _logger.LogError(ex, "Error in MQTT Broker Background Service: " + ex.Message);
            }
        }


        public override async Task StopAsync(CancellationToken cancellationToken) {
            _logger.LogInformation("MQTT Broker Background Service stopping");

            // Checking IsRunning skips the broker's StopAsync when startup failed or the broker is
            // already stopped, a call that would only log a warning.
            if ( _mqttBrokerService.IsRunning ) {
                await _mqttBrokerService.StopAsync();
                _logger.LogInformation("Local MQTT broker stopped");
            }

            // base.StopAsync cancels stoppingToken, so the statistics loop exits through its catch
            // block after the broker has been stopped.
            await base.StopAsync(cancellationToken);
        }
    }
}
