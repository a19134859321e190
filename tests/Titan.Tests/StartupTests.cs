/*
 * Checks what the program sets up at start: the database file with a table for every mapped
 * entity, an MQTT broker on local port 1883, and a background service that retries a failed first
 * connection before subscribing. It also checks that requests are redirected to registration until
 * the settings key exists.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using MQTTnet;
using Titan_Core.Interfaces;
using Titan_Core.Services;

namespace Titan.Tests;

[Collection("program")]
public class StartupTests(TitanApp app)
{
    [Fact]
    public async Task Program_creates_the_database_and_the_broker_accepts_mqtt_clients()
    {
        Assert.True(File.Exists(Path.Combine(app.DataDirectory, "titan_equipments.db")));
        var (tables, mapped) = app.Scoped(db => (
            db.Database.SqlQueryRaw<string>("SELECT name AS Value FROM sqlite_master WHERE type = 'table'").ToList(),
            db.Model.GetEntityTypes().Select(e => e.GetTableName()).ToList()));
        // Every table in the EF model must be present in SQLite's catalogue.
        Assert.All(mapped, table => Assert.Contains(table, tables));

        using var client = new MqttClientFactory().CreateMqttClient();
        var result = await client.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", 1883).Build());
        Assert.Equal(MqttClientConnectResultCode.Success, result.ResultCode);

        // A first connection that fails at the start is retried by the monitor, which then subscribes.
        var flaky = new FirstConnectFails();
        var service = new MqttBackgroundService(NullLogger<MqttBackgroundService>.Instance, flaky);
        await service.StartAsync(CancellationToken.None);
        // Polls for up to 10 seconds until the retry has subscribed.
        await TitanApp.Eventually(() => flaky.Topics.Count, n => n > 0, 10);
        await service.StopAsync(CancellationToken.None);
        // A single subscription, to this topic, shows that the service subscribed once after the
        // second connect succeeded.
        Assert.Equal(["TITAN/PAYLOAD"], flaky.Topics);
    }

    private sealed class FirstConnectFails : IMqttService
    {
        public List<string> Topics { get; } = [];
        public bool IsConnected { get; private set; }
        private int _attempts;

        public Task ConnectAsync(string brokerAddress, int port) =>
            ++_attempts == 1 ? throw new TimeoutException("Connection to MQTT broker timed out") : Task.FromResult(IsConnected = true);

        public Task SubscribeAsync(string topic)
        {
            Topics.Add(topic);
            return Task.CompletedTask;
        }

        public Task DisconnectAsync() => Task.CompletedTask;
    }

    [Fact]
    public async Task Licence_check_redirects_until_the_settings_are_saved()
    {
        app.Unregister();
        var response = await app.Client().GetAsync("/");
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        // Without the key file even the home page redirects to the register page.
        Assert.Equal("/UtilitySettings/Register", response.Headers.Location?.OriginalString);

        app.Register();
        response = await app.Client().GetAsync("/");
        Assert.NotEqual(HttpStatusCode.Redirect, response.StatusCode);
    }
}
