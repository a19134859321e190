/*
 * Wraps an MQTTnet server as an in-process broker with start and stop control, connection tracking
 * and traffic counters. StartAsync builds a server on the configured port and backlog, attaches
 * four event handlers, starts it and resets the counters. StopAsync detaches the handlers, stops
 * the server and drops it, so a later start builds a fresh one. The connect and disconnect
 * handlers keep a concurrent set of client IDs that feeds the client count, and the publish
 * handler updates the shared BrokerStatistics object that GetStatistics returns.
 */
using Microsoft.Extensions.Logging;
using MQTTnet;
using MQTTnet.Server;
using System.Collections.Concurrent;
using Titan_Core.Interfaces;
using Titan_Core.Models.Property;

namespace Titan_Core.Services {
    public class MqttBrokerService : IMqttBrokerService {
        private readonly ILogger<MqttBrokerService> _logger;
        private MqttServer _mqttServer;
        private readonly BrokerStatistics _statistics = new BrokerStatistics();
        /// <summary>
        /// Used as a concurrent set keyed by client ID; the bool value carries no meaning.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _connectedClients = new ConcurrentDictionary<string, bool>();

        public MqttBrokerService(ILogger<MqttBrokerService> logger) {
            _logger = logger;
        }

        /// <summary>
        /// False both before the first start and after StopAsync, when the server reference is
        /// null.
        /// </summary>
        public bool IsRunning => _mqttServer?.IsStarted ?? false;
        public int Port { get; private set; }

        public async Task StartAsync() {
            if ( IsRunning ) {
                _logger.LogWarning("MQTT broker is already running");
                return;
            }

            try {
                // Get port from settings
                var settings = new UtilitySettings();
                // Unlike the client service, no default is applied here: the port is used exactly
                // as the setting holds it.
                Port = settings.MQTT_BROKER_PORT;

                // Create and configure the server
                var mqttFactory = new MqttServerFactory();
                var mqttServerOptions = new MqttServerOptionsBuilder()
                    .WithDefaultEndpoint()
                    .WithDefaultEndpointPort(Port)
                    .WithConnectionBacklog(settings.MQTT_CONNECTION_BACKLOG_SIZE)
                    .Build();

                // Handlers are attached before the server starts, so connections and publishes
                // from the first moment are seen.
                _mqttServer = mqttFactory.CreateMqttServer(mqttServerOptions);

                // Register event handlers
                _mqttServer.ClientConnectedAsync += OnClientConnected;
                _mqttServer.ClientDisconnectedAsync += OnClientDisconnected;
                _mqttServer.InterceptingPublishAsync += OnInterceptingPublish;
                _mqttServer.InterceptingSubscriptionAsync += OnInterceptingSubscription;

                // Start the server
                await _mqttServer.StartAsync();

                // Reset statistics
                _statistics.StartTime = DateTime.Now;
                // Counters reset only after a successful start; StopAsync leaves them as they
                // were, so they stay readable until the next start.
                _statistics.MessagesProcessed = 0;
                _statistics.BytesReceived = 0;
                _statistics.BytesSent = 0;

                _logger.LogInformation($"MQTT broker started successfully on port {Port}");
            }
            catch (Exception ex) {
                _logger.LogError(ex, $"Error starting MQTT broker: {ex.Message}");
                // The exception is rethrown after logging so the caller sees the failure.
                throw;
            }
        }

        public async Task StopAsync() {
            if ( !IsRunning || _mqttServer == null ) {
                _logger.LogWarning("MQTT broker is not running");
                return;
            }

            try {
                // Remove event handlers
                _mqttServer.ClientConnectedAsync -= OnClientConnected;
                _mqttServer.ClientDisconnectedAsync -= OnClientDisconnected;
                _mqttServer.InterceptingPublishAsync -= OnInterceptingPublish;
                _mqttServer.InterceptingSubscriptionAsync -= OnInterceptingSubscription;

                // Stop the server
                await _mqttServer.StopAsync();
                // Clearing the reference makes IsRunning false and lets the next StartAsync create
                // a new server instance.
                _mqttServer = null;

                // Clear client tracking
                _connectedClients.Clear();

                _logger.LogInformation("MQTT broker stopped successfully");
            }
            catch (Exception ex) {
                _logger.LogError(ex, $"Error stopping MQTT broker: {ex.Message}");
                throw;
            }
        }

        public int GetConnectedClientCount() {
            return _connectedClients.Count;
        }

        public BrokerStatistics GetStatistics() {
            // Returns the shared instance rather than a copy, so callers see later counter
            // changes; the client count is refreshed on each call.
            _statistics.ConnectedClientCount = _connectedClients.Count;
            return _statistics;
        }

        #region Event Handlers

        private Task OnClientConnected(ClientConnectedEventArgs args) {
            // TryAdd keeps a single entry if a client ID connects twice; TryRemove below ignores
            // IDs that are not present.
            _connectedClients.TryAdd(args.ClientId, true);
            _logger.LogInformation($"MQTT client connected: {args.ClientId}, Endpoint: {args.Endpoint}");
            return Task.CompletedTask;
        }

        private Task OnClientDisconnected(ClientDisconnectedEventArgs args) {
            _connectedClients.TryRemove(args.ClientId, out _);
            _logger.LogInformation($"MQTT client disconnected: {args.ClientId}, Reason: {args.DisconnectType}");
            return Task.CompletedTask;
        }

        private Task OnInterceptingPublish(InterceptingPublishEventArgs args) {
            // Count statistics
            
            lock (_statistics) {
                // Only inbound publishes are counted here: each adds one message and its payload
                // length in bytes.
                _statistics.MessagesProcessed++;
                _statistics.BytesReceived += args.ApplicationMessage.Payload.Length;
            }

            // Log publish message at debug level
            _logger.LogDebug($"MQTT message published - Client: {args.ClientId}, " +
                                     $"Topic: {args.ApplicationMessage.Topic}, " +
                                     $"QoS: {args.ApplicationMessage.QualityOfServiceLevel}, " +
                                     $"Retained: {args.ApplicationMessage.Retain}");

            // Returning without changing args lets the broker process the publish normally.
            return Task.CompletedTask;
        }

        private Task OnInterceptingSubscription(InterceptingSubscriptionEventArgs args) {
            // Log subscription at debug level
            _logger.LogDebug($"MQTT subscription - Client: {args.ClientId}, " +
                                     $"Topic: {args.TopicFilter.Topic}, " +
                                     $"QoS: {args.TopicFilter.QualityOfServiceLevel}");

            return Task.CompletedTask;
        }

        #endregion
    }
}
