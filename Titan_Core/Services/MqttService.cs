/*
 * Connects an MQTT client to a local broker, starting that broker first if it is not running, and
 * turns each energy-meter message on the subscribed topic into stored data. Callers await
 * ConnectAsync, then SubscribeAsync; HandleMessageReceived then runs per message. It decodes the
 * JSON, converts the meter's clock to local time, resolves the device's EquipmentId by HWID,
 * registering new equipment when none exists, then logs the raw payload and updates the daily
 * aggregates. An HWID-to-EquipmentId dictionary, filled in the constructor and extended per new
 * device, lets repeat messages skip the database lookup.
 */
using Microsoft.Extensions.Hosting;
using MQTTnet;
using MQTTnet.Protocol;
using System.Buffers;
using System.Text;
using Titan_Core.Interfaces;
using Titan_Core.Data;
using Titan_Core.Models.Property;
using System.Text.Json;
using Titan_Core.Models.Dto;
using Titan_Core.Helpers;
using Titan_Core.Models.Enums;
using Titan_Core.TitanSKU;

namespace Titan_Core.Services;

public class MqttService : IMqttService, IDisposable
{
    private readonly ILogger<MqttService> _logger;
    private readonly IMqttBrokerService _mqttBrokerService;
    private readonly IServiceProvider _serviceProvider;
    private IMqttClient _mqttClient;
    private bool _disposed = false;

    public bool IsConnected => _mqttClient?.IsConnected ?? false;

    #region - Cache Data -
    /// <summary>
    /// Filled once from the database in the constructor and added to whenever a message's ID had to
    /// be looked up or created; entries are never removed.
    /// </summary>
    private Dictionary<String,int> _cacheConnectedDevices = new();
    #endregion

    /// <summary>
    /// Reads every EquipmentMaster row, deleted ones included since there is no filter, through a
    /// short-lived scope so no DbContext outlives construction.
    /// </summary>
    public MqttService(
        ILogger<MqttService> logger,
        IMqttBrokerService mqttBrokerService,
        IServiceProvider serviceProvider)
    {
        _logger = logger;
        _mqttBrokerService = mqttBrokerService;
        _serviceProvider = serviceProvider;

        using var scope = _serviceProvider.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
        foreach (var device in dbContext.EquipmentMaster.Select(x => Tuple.Create(x.EquipmentId, x.HWID)).ToHashSet())
        {
            // If two rows share an HWID, the pair the set yields last wins.
            _cacheConnectedDevices[device.Item2] = device.Item1;
        }
    }

    /// <summary>
    /// Any failure, including the wait below running out, is logged and rethrown to the caller.
    /// </summary>
    public async Task ConnectAsync(string brokerAddress, int port)
    {
        try
        {            
            _logger.LogInformation($"Connecting to MQTT broker at {brokerAddress}:{port}");

            // First ensure the broker is running
            if (!_mqttBrokerService.IsRunning)
            {
                _logger.LogInformation("Starting local MQTT broker");
                await _mqttBrokerService.StartAsync();
            }

            // A client is built only on first use or after Dispose, so reusing the existing one
            // never attaches the three handlers twice.
            if (_mqttClient == null || _disposed)
            {
                // Create MQTT client factory
                var factory = new MqttClientFactory();
                _mqttClient = factory.CreateMqttClient();

                // Setup event handlers
                _mqttClient.ApplicationMessageReceivedAsync += HandleMessageReceived;
                _mqttClient.ConnectedAsync += HandleConnected;
                _mqttClient.DisconnectedAsync += HandleDisconnected;

                // Cleared so a later Dispose releases this new client instead of returning early.
                _disposed = false;
            }

            // Create client options
            var clientOptions = new MqttClientOptionsBuilder()
                .WithClientId($"CalreLor-Web-Utility-{Guid.NewGuid()}")
                .WithTcpServer(brokerAddress, port)
                .WithCleanSession(true)
                .Build();

            // Start the client
            await _mqttClient.ConnectAsync(clientOptions);

            // Wait briefly for connection
            var retryCount = 0;
            // Polls up to 10 times at 500 ms, so about 5 seconds at most pass before the timeout
            // below.
            while (!_mqttClient.IsConnected && retryCount < 10)
            {
                await Task.Delay(500);
                retryCount++;
            }

            if (_mqttClient.IsConnected)
            {
                _logger.LogInformation("Successfully connected to MQTT broker");
            }
            else
            {
                _logger.LogWarning("Failed to connect to MQTT broker after waiting");
                throw new TimeoutException("Connection to MQTT broker timed out");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Error connecting to MQTT broker: {ex.Message}");
            throw;
        }
    }

    /// <summary>
    /// Must follow a successful ConnectAsync: with no connected client it only logs a warning and
    /// returns without subscribing or throwing.
    /// </summary>
    public async Task SubscribeAsync(string topic)
    {
        if (_mqttClient == null || !_mqttClient.IsConnected)
        {
            _logger.LogWarning("Cannot subscribe, MQTT client not connected");
            return;
        }

        try
        {
            // AtMostOnce is MQTT QoS 0, so a message lost in transit is not redelivered.
            await _mqttClient.SubscribeAsync(topic, MqttQualityOfServiceLevel.AtMostOnce);
            _logger.LogInformation($"Subscribed to topic: {topic}");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Error subscribing to topic {topic}: {ex.Message}");
            throw;
        }
    }

    public async Task DisconnectAsync()
    {
        // A client that is not connected has nothing to disconnect.
        if (_mqttClient != null && _mqttClient.IsConnected)
        {
            try
            {
                await _mqttClient.DisconnectAsync();
                _logger.LogInformation("Disconnected from MQTT broker");
            }
            catch (Exception ex)
            {
                // Errors are logged but not rethrown, unlike ConnectAsync and SubscribeAsync.
                _logger.LogError(ex, $"Error disconnecting from MQTT broker: {ex.Message}");
            }
        }
    }

    // MqttClient event handlers
    private Task HandleConnected(MqttClientConnectedEventArgs args)
    {
        _logger.LogInformation($"MQTT client connected successfully: {args.ConnectResult.ResultCode}");
        return Task.CompletedTask;
    }

    private Task HandleDisconnected(MqttClientDisconnectedEventArgs args)
    {
        _logger.LogWarning($"MQTT client disconnected: {args.Reason}");
        return Task.CompletedTask;
    }

    /// <summary>
    /// Every exception is caught at the bottom, so a bad message is logged and dropped and never
    /// propagates into the MQTT client.
    /// </summary>
    private async Task HandleMessageReceived(MqttApplicationMessageReceivedEventArgs args)
    {
        try
        {
            // Get message components
            var topic = args.ApplicationMessage.Topic;
            var payload = args.ApplicationMessage.Payload.ToArray();
            // A fresh instance carries only the class defaults, so the topic filter and reported
            // port below are the built-in values, not saved settings.
            var utilitySettings = new UtilitySettings();

            if (payload != null && payload.Length > 0)
            {
                // Convert payload to string and parse
                var payload_string = Encoding.UTF8.GetString(payload);
                _logger.LogDebug($"Message received on topic {topic}: {payload_string}");
                                
                // StartsWith is a prefix test, so with the default topic both TITAN/PAYLOAD and
                // deeper topics such as TITAN/PAYLOAD/meter1 pass.
                if (topic.StartsWith(utilitySettings.MQTT_SUBSCRIBE_TOPIC))
                {                    
                    try
                    {
                        EnergyMeterModel? meterData = null;
                        try
                        {
                             meterData = JsonSerializer.Deserialize<EnergyMeterModel>(payload_string);
                            // RTCDate must match yyyy/MM/dd HH:mm:ss exactly; it is read as UTC
                            // and converted to local time, so 06:30:00 becomes 12:00:00 on a
                            // UTC+05:30 host. A mismatch throws FormatException, which neither
                            // JsonException handler catches, so the outer handler logs it and
                            // nothing is stored.
                            meterData.DeviceDate = DateTime.SpecifyKind(DateTime.ParseExact(meterData!.RTCDate, "yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),DateTimeKind.Utc).ToLocalTime();

                        }
                        catch (JsonException ex)
                        {
                            // The JSON error goes to the error log through its own scope;
                            // meterData stays null, so the check below ends processing.
                            _logger.LogWarning(ex, $"Failed to deserialize payload to EnergyMeterModel: {ex.Message}");
                            using var scope = _serviceProvider.CreateScope();
                            var equipmentLogRepository = scope.ServiceProvider.GetRequiredService<IEquipmentLogRepository>();
                            await equipmentLogRepository.AddEquipmentErrorLog($"Failed to deserialize payload: {ex.Message}",payload_string);
                        }

                        if (meterData == null)
                            return;

                        using var scope2 = _serviceProvider.CreateScope();
                        var equipmentRepository = scope2.ServiceProvider.GetRequiredService<IEquipmentRepository>();
                        

                        // A cached ID is used when present, with 0 marking an unknown device; the
                        // other fields are what AddUpdateEquipment receives if a new row is
                        // needed.
                        var equipment = new EquipmentDto
                        {                            
                            EquipmentId = _cacheConnectedDevices.ContainsKey(meterData.HWID) ? _cacheConnectedDevices[meterData.HWID] : 0,
                            HWID = meterData.HWID,
                            IsConfigured = false,
                            Status = EquipmentStatus.EquipmentDataReceiving,
                            ConfiguredIpAddress = NetworkHelper.GetStaticIPv4Address(),
                            ConfiguredPort = utilitySettings.MQTT_BROKER_PORT.ToString(),
                            LastConfigUpdateDate = DateTime.Now
                        };

                        if (equipment.EquipmentId == 0)
                        {
                            // A cache miss falls back to the database by HWID; 0 again is treated
                            // as no match.
                            equipment.EquipmentId = await equipmentRepository.GetEquipmentIDByHWID(equipment.HWID);
                            if (equipment.EquipmentId == 0)
                            {
                                // Only a brand-new device gets a DeviceSKU, derived from the
                                // payload's SKU code, before it is saved and its generated
                                // EquipmentId taken.
                                equipment.DeviceSKU = TitanSKUVersion.GetSKUDescription(meterData.Device_SKU);
                                var equipmentMaster = await equipmentRepository.AddUpdateEquipment(equipment);
                                equipment.EquipmentId = equipmentMaster.EquipmentId;                                
                            }
                            // Caching the resolved ID lets the next message from this HWID skip
                            // both lookups.
                            _cacheConnectedDevices[meterData.HWID] = equipment.EquipmentId;
                        }

                        //Add Payload Data
                        var logRepository = scope2.ServiceProvider.GetRequiredService<IEquipmentLogRepository>();
                        // The raw payload is logged before the daily figures are updated; both
                        // repositories come from scope2 and so share its scoped services.
                        await logRepository.AddEquipmentDataLog(equipment, meterData.DeviceDate, payload_string);

                        //Calculate And Add - EquipmentDailyData
                        var equipmentDataRepository = scope2.ServiceProvider.GetRequiredService<IEquipmentDataRepository>();
                        await equipmentDataRepository.AddUpdateEquipmentDailyData(equipment.EquipmentId, meterData);

                    }
                    catch (JsonException ex)
                    {
                        _logger.LogWarning(ex, $"Failed to parse message as energy meter data: {ex.Message}");                        
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Error processing MQTT message: {ex.Message}");
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only a disposing call releases the client; the flag is set either way so later calls return
    /// at once, and ConnectAsync takes it as a signal to build a new client.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
            return;

        if (disposing)
        {
            try
            {
                // A failure here is logged, not rethrown, so the flag below is still set.
                _mqttClient?.Dispose();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error disposing MQTT client");
            }
        }

        _disposed = true;
    }
}
