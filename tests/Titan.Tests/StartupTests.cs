using System.Net;
using Microsoft.EntityFrameworkCore;
using MQTTnet;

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
        Assert.All(mapped, table => Assert.Contains(table, tables));

        using var client = new MqttClientFactory().CreateMqttClient();
        var result = await client.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", 1883).Build());
        Assert.Equal(MqttClientConnectResultCode.Success, result.ResultCode);
    }

    [Fact]
    public async Task Licence_check_redirects_until_the_settings_are_saved()
    {
        app.Unregister();
        var response = await app.Client().GetAsync("/");
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Equal("/UtilitySettings/Register", response.Headers.Location?.OriginalString);

        app.Register();
        response = await app.Client().GetAsync("/");
        Assert.NotEqual(HttpStatusCode.Redirect, response.StatusCode);
    }
}
