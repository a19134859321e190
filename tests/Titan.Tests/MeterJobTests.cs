using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MQTTnet;
using Titan_Core.Interfaces;
using Titan_Core.Models.Dto;
using Titan_Core.Models.Enums;
using Titan_Core.Models.Master;

namespace Titan.Tests;

/// <summary>The meters' jobs against the meter stand-in, inside the stand-in plant network.</summary>
[Collection("program")]
public class MeterJobTests(TitanApp app)
{
    [Fact]
    public async Task Ingestion_stores_the_meter_its_readings_and_its_shift_and_logs_a_malformed_payload()
    {
        app.Register();
        var errorsBefore = app.Scoped(db => db.EquipmentErrorLog.Count());
        using (app.StartStandIn("Meter", "--hwid", "3001", "--broker", "127.0.0.1", "--interval", "1", "--malformed"))
        {
            await TitanApp.Eventually(() => app.Scoped(db => db.EquipmentDataLog.Count(l => l.Equipment.HWID == "3001")), n => n >= 3);
        }

        var equipment = app.Scoped(db => db.EquipmentMaster.Include(e => e.UpdatedData).Include(e => e.DailyData).Single(e => e.HWID == "3001"));
        Assert.Equal("Titan 313", equipment.DeviceSKU);
        Assert.Equal(EquipmentStatus.EquipmentDataReceiving, equipment.Status);
        Assert.Equal("3001", JsonSerializer.Deserialize<EnergyMeterModel>(equipment.UpdatedData.UpdatedData)!.HWID);
        var logs = app.Scoped(db => db.EquipmentDataLog.Where(l => l.EquipmentId == equipment.EquipmentId).ToList());
        Assert.True(logs.Count >= 3);
        // The equipment's last update time must equal the newest logged device date.
        Assert.Equal(logs.Max(l => l.DeviceDate), equipment.UpdatedData.LastUpdateTime);

        var shift = Assert.Single(equipment.DailyData);
        var readings = logs.Select(l => JsonSerializer.Deserialize<EnergyMeterModel>(l.EquipmentData)!).ToList();
        var offset = app.Factory.Services.GetRequiredService<Titan_Core.Models.Property.UtilitySettings>().ORGANIZATION_SHIFT_START_MINUTES_OFFSET;
        // The shift row's Date is its start, at the configured offset in minutes after midnight.
        // The first reading must fall within the 1440 minutes that follow. For example, an offset
        // of 360 starts the shift at 06:00, and a reading at 09:15 lies 195 minutes in.
        Assert.InRange((logs[0].DeviceDate - shift.Date).TotalMinutes, 0, 1440);
        Assert.Equal(offset, (int)shift.Date.TimeOfDay.TotalMinutes);
        Assert.True(shift.MinKwH <= readings.Min(r => r.Energy_KWHtot) && shift.MaxKwH >= readings.Max(r => r.Energy_KWHtot));
        // Shift totals are max minus min, compared to 6 decimal places, for both kWh and kVAh.
        Assert.Equal(shift.MaxKwH - shift.MinKwH, shift.TotalKwH, 6);
        Assert.Equal(shift.MaxKVAH - shift.MinKVAH, shift.TotalKVAH, 6);
        Assert.True(shift.TotalKwH > 0 && shift.MaxDemand > 0 && shift.AveragePowerFactor > 0.8);

        var error = app.Scoped(db => db.EquipmentErrorLog.OrderBy(e => e.ID).Skip(errorsBefore).ToList());
        // The truncated payload is kept as its raw string, with a message starting "Failed to
        // deserialize".
        Assert.Contains(error, e => e.PayloadString!.StartsWith("{\"HWID\":\"3001\"") && e.ErrorMessage.StartsWith("Failed to deserialize"));

        // Three readings in one shift with power factors 0.5, 0.5 and 0.8: the shift keeps their average.
        using var publisher = new MqttClientFactory().CreateMqttClient();
        await publisher.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", 1883).Build());
        // These readings carry only HWID, RTCDate and PF_PFsystem, for a meter nobody registered.
        // A running average of pairs would give 0.65 here: first 0.5, then (0.5 + 0.8) / 2. So 0.6
        // shows all three readings are averaged.
        foreach (var pf in new[] { 0.5, 0.5, 0.8 })
            await publisher.PublishStringAsync("TITAN/PAYLOAD", JsonSerializer.Serialize(new { HWID = "3005", RTCDate = DateTime.UtcNow.ToString("yyyy/MM/dd HH:mm:ss"), PF_PFsystem = pf }));
        var average = await TitanApp.Eventually(() => app.Scoped(db => db.EquipmentDailyData.Where(d => d.Equipment.HWID == "3005").Select(d => d.AveragePowerFactor).ToList()), a => a.Count == 1 && Math.Abs(a[0] - 0.6) < 1e-9, 10);
        Assert.Equal(0.6, Assert.Single(average), 9);
    }

    [Fact]
    public async Task Discovery_lists_a_new_meter_and_marks_a_stored_one_whose_settings_differ()
    {
        app.Register();
        using var meter = app.StartStandIn("Meter", "--hwid", "3002", "--mac", "02:00:0a:63:30:02");
        using (var scope = app.Factory.Services.CreateScope())
        {
            var found = await scope.ServiceProvider.GetRequiredService<IEquipmentRepository>().GetAutoDiscoveredEquipments();
            var device = Assert.Single(found, d => d.HWID == "3002");
            Assert.Equal(("10.99.0.2", "02:00:0a:63:30:02", EquipmentStatus.EquipmentDiscovered), (device.DeviceIPAddress, device.DeviceMacAddress, device.Status));

            // The stored row has the same HWID but no IP or MAC, so the second browse finds
            // differing settings. The mismatch status is also written to the stored row, which is
            // checked after the scope ends.
            app.Scoped(db => db.Add(new EquipmentMaster { HWID = "3002", Status = EquipmentStatus.EquipmentConnected, IsConfigured = true }).Context.SaveChanges());
            found = await scope.ServiceProvider.GetRequiredService<IEquipmentRepository>().GetAutoDiscoveredEquipments();
            Assert.Equal(EquipmentStatus.EquipmentConfigMismatch, Assert.Single(found, d => d.HWID == "3002").Status);
        }
        Assert.Equal(EquipmentStatus.EquipmentConfigMismatch, app.Scoped(db => db.EquipmentMaster.Single(e => e.HWID == "3002").Status));
    }

    [Fact]
    public async Task Pairing_sends_this_servers_address_and_waits_for_the_first_payload()
    {
        app.Register();
        using var meter = app.StartStandIn("Meter", "--hwid", "3003", "--mac", "02:00:0a:63:30:03", "--sku", "TITAN_212", "--sku-id", "2", "--interval", "1");
        await TitanApp.Eventually(() => { try { using var probe = new System.Net.Sockets.TcpClient("10.99.0.2", 8080); return true; } catch { return false; } }, up => up);
        var client = app.Client();
        var response = await client.PostAsJsonAsync("/EquipmentConfig/ConnectMeter",
            new { HWID = "3003", DeviceIPAddress = "10.99.0.2", DeviceMacAddress = "02:00:0a:63:30:03" });
        // The raw response text is compared with serialized JSON, so property names, casing and
        // order must match exactly.
        Assert.Equal(JsonSerializer.SerializeToElement(new { success = true, message = "Meter connected successfully" }).ToString(), (await response.Content.ReadAsStringAsync()));

        var stored = app.Scoped(db => db.EquipmentMaster.Single(e => e.HWID == "3003"));
        Assert.Equal((EquipmentStatus.EquipmentConfigCMDSent, "Titan 212", "10.99.0.1"), (stored.Status, stored.DeviceSKU, stored.ConfiguredIpAddress));
        var hasData = await client.GetFromJsonAsync<JsonElement>("/EquipmentConfig/HasEquipmentSentData?hwid=3003");
        // The check has no retry, so the first payload must already be stored by the time
        // ConnectMeter has answered.
        Assert.True(hasData.GetProperty("hasData").GetBoolean());
    }

    [Fact]
    public async Task Log_cleanup_deletes_logs_past_their_retention_and_keeps_newer_ones()
    {
        app.Register();
        // The data logs at 11 and 9 days old straddle the 10-day retention. The error logs at 6
        // and 4 days old straddle the 5 days passed below.
        File.WriteAllText(Path.Combine(app.DataDirectory, "cleanup_config.json"), "{\"Cleanup\":{\"DataLogRetentionDays\":10}}");
        var equipment = new EquipmentMaster { HWID = "3004" };
        app.Scoped(db =>
        {
            db.Add(equipment);
            db.SaveChanges();
            db.AddRange(
                new EquipmentDataLog { EquipmentId = equipment.EquipmentId, EquipmentData = "old", DeviceDate = DateTime.Now.AddDays(-11) },
                new EquipmentDataLog { EquipmentId = equipment.EquipmentId, EquipmentData = "new", DeviceDate = DateTime.Now.AddDays(-9) },
                new EquipmentErrorLog { ErrorMessage = "3004 old", Timestamp = DateTime.Now.AddDays(-6) },
                new EquipmentErrorLog { ErrorMessage = "3004 new", Timestamp = DateTime.Now.AddDays(-4) });
            return db.SaveChanges();
        });

        // Deletes that the database keeps rejecting end the purge as a failure instead of a retry loop.
        app.Scoped(db => db.Database.ExecuteSqlRaw("CREATE TRIGGER keep_data BEFORE DELETE ON EquipmentDataLog BEGIN SELECT RAISE(ABORT, 'kept'); END; " +
            "CREATE TRIGGER keep_errors BEFORE DELETE ON EquipmentErrorLog BEGIN SELECT RAISE(ABORT, 'kept'); END;"));
        using (var scope = app.Factory.Services.CreateScope())
        {
            var logs = scope.ServiceProvider.GetRequiredService<IEquipmentLogRepository>();
            // WaitAsync throws a TimeoutException if a delete keeps running past 10 seconds, which
            // fails the test.
            Assert.False((await Task.Run(() => logs.DeleteOldDataLogs(10)).WaitAsync(TimeSpan.FromSeconds(10))).ResponseStatus);
            Assert.False((await Task.Run(() => logs.DeleteOldErrorLogs(5)).WaitAsync(TimeSpan.FromSeconds(10))).ResponseStatus);
        }
        // With the triggers dropped, the cleanup below must remove the old rows the failed deletes
        // left. This also shows those failed deletes removed nothing.
        app.Scoped(db => db.Database.ExecuteSqlRaw("DROP TRIGGER keep_data; DROP TRIGGER keep_errors;"));

        await app.Factory.Services.GetRequiredService<ILogCleanupService>().TriggerCleanupNow();

        Assert.Equal(["new"], app.Scoped(db => db.EquipmentDataLog.Where(l => l.EquipmentId == equipment.EquipmentId).Select(l => l.EquipmentData).ToList()));
        Assert.Equal(["3004 new"], app.Scoped(db => db.EquipmentErrorLog.Where(l => l.ErrorMessage.StartsWith("3004")).Select(l => l.ErrorMessage).ToList()));
    }
}
