/*
 * Drives the settings and version endpoints through an HTTP client on the shared program fixture,
 * checking status codes and the JSON message texts. Every test first sets the registration state
 * itself, by deleting or saving the settings key file, because the whole collection shares one
 * running program and one data folder. The licence server started by the fixture refuses requests,
 * so registration and the upgrade check are expected to fail. Everything that works from a locally
 * saved key is expected to succeed.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Titan_Core.Helpers;
using Titan_Core.Models.Dto;

namespace Titan.Tests;

/// <summary>Registration against the refusing licence stand-in, the settings popup and the version.</summary>
[Collection("program")]
public class SettingsTests(TitanApp app)
{
    [Fact]
    public async Task Registration_is_refused_by_the_licence_server_and_saves_nothing()
    {
        // Deleting the key file makes the program treat itself as unregistered, which the register
        // page and the refused popup below depend on.
        app.Unregister();
        var client = app.Client();
        Assert.Contains("RegisterUserAndGenerateLicenseKey", await client.GetStringAsync("/UtilitySettings/Register"));

        var registration = TitanApp.Form(("ORGANIZATION_NAME", "Plant"), ("USER_FIRST_NAME", "Ada"), ("USER_LAST_NAME", "L"),
            ("USER_EMAIL", "ada@plant.test"), ("USER_PHONE_NUMBER", "123"), ("shiftStartHour", "6"), ("shiftStartMinute", "0"));
        // The refused licence call comes back as 400 with this message, and the next assertion
        // confirms no registration was saved.
        Assert.Equal((HttpStatusCode.BadRequest, "Failed to Generate License Key"),
            await TitanApp.Answer(client.PostAsync("/UtilitySettings/RegisterUserAndGenerateLicenseKey", registration)));
        Assert.False(UtilitySettingHelper.IsUtilityRegistered());

        Assert.Equal((HttpStatusCode.BadRequest, "License key is required"), await TitanApp.Answer(client.GetAsync("/UtilitySettings/IsLicenceExpiryKeyValid?licenseKey=")));
        Assert.Equal((HttpStatusCode.BadRequest, "Invalid license key"), await TitanApp.Answer(client.GetAsync("/UtilitySettings/IsLicenceExpiryKeyValid?licenseKey=wrong")));
        // The popup needs a registration, so without the key file it answers with a redirect; the
        // client does not follow redirects, so the status is seen directly.
        Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync("/UtilitySettings/GetSettingsPopup")).StatusCode);
    }

    [Fact]
    public async Task Settings_popup_keeps_the_shift_refuses_bad_times_and_reports_licence_and_storage()
    {
        var settings = app.Register();
        var client = app.Client();
        Assert.Contains("1.0.3", await client.GetStringAsync("/UtilitySettings/GetSettingsPopup"));

        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/UtilitySettings/SetShiftTime", TitanApp.Form(("startHour", "6"), ("startMinute", "30")))).StatusCode);
        var shift = await client.GetFromJsonAsync<JsonElement>("/UtilitySettings/GetShiftTime");
        // The total is hours times sixty plus minutes: 6 × 60 + 30 = 390.
        Assert.Equal((6, 30, 390), (shift.GetProperty("startHour").GetInt32(), shift.GetProperty("startMinute").GetInt32(), shift.GetProperty("totalMinutes").GetInt32()));
        // Hour 24 and, next, minute 60 are refused, and the stored offset is still 390 afterwards,
        // so a rejected request leaves the saved shift as it was.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/UtilitySettings/SetShiftTime", TitanApp.Form(("startHour", "24"), ("startMinute", "0")))).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/UtilitySettings/SetShiftTime", TitanApp.Form(("startHour", "5"), ("startMinute", "60")))).StatusCode);
        Assert.Equal(390, UtilitySettingHelper.GetUtilitySettings()!.ORGANIZATION_SHIFT_START_MINUTES_OFFSET);

        Assert.Equal((HttpStatusCode.InternalServerError, "Failed to update user information"),
            await TitanApp.Answer(client.PostAsync("/UtilitySettings/UpdateSettings", TitanApp.Form(("ORGANIZATION_NAME", "Other")))));

        var days = await client.GetFromJsonAsync<JsonElement>("/UtilitySettings/DaysForLicenseExpiry");
        // The expected count is derived the same way from the saved expiry key: the decrypted date
        // minus now, cut to whole days by TimeSpan.Days.
        Assert.Equal((UtilitySettingHelper.DecryptExpiryLicenseKey(settings.EXPIRY_KEY)!.Value - DateTime.Now).Days, days.GetProperty("daysForLicenseExpiry").GetInt32());
        var storage = await client.GetFromJsonAsync<JsonElement>("/UtilitySettings/GetStorageSpace");
        Assert.True(storage.GetProperty("success").GetBoolean() && storage.GetProperty("totalSpaceGB").GetDouble() > 0);
        Assert.True((await client.GetFromJsonAsync<JsonElement>("/UtilitySettings/HasStaticIPAddress")).GetProperty("hasStaticIP").GetBoolean());
    }

    [Fact]
    public async Task Card_layout_round_trips_and_orders_the_dashboard_cards()
    {
        app.Register();
        // A single reading of 42 kWh gives the card the value it shows with the layout's unit.
        app.AddMeter("5101", "Titan 211", (DateTime.Now, 42));
        var client = app.Client();
        Assert.Contains("equipmentLayoutModal", await client.GetStringAsync("/UtilitySettings/GetEquipmentLayoutEditor"));

        List<EquipmentCardLayoutItemDto> layout =
        [
            new() { ParameterDisplayName = "En", ParameterKey = "Energy_KWHtot", ParameterUnit = "kWh" },
            new() { ParameterDisplayName = "PF", ParameterKey = "PF_PFsystem", ParameterUnit = "" },
        ];
        // The layout is posted as a JSON list whose order is the order in which the cards show
        // their parameters.
        Assert.True((await client.PostAsJsonAsync("/UtilitySettings/SaveEquipmentCardLayout", layout)).IsSuccessStatusCode);
        var saved = await client.GetFromJsonAsync<JsonElement>("/UtilitySettings/GetEquipmentCardLayout");
        Assert.Equal(["Energy_KWHtot", "PF_PFsystem"], saved.GetProperty("layoutData").EnumerateArray().Select(i => i.GetProperty("parameterKey").GetString()));

        var cards = await client.GetStringAsync("/Dashboard/_EquipmentCards?searchTerm=5101");
        // Headers follow the saved order, and the line-to-line voltage, which is not in the
        // layout, no longer appears.
        Assert.True(cards.IndexOf("<th>En</th>") < cards.IndexOf("<th>PF</th>"));
        Assert.Contains("<td>42 kWh</td>", cards);
        Assert.DoesNotContain("V_{L-L}", cards);
    }

    [Fact]
    public async Task Version_is_the_newest_release_and_no_upgrade_is_offered_when_the_server_refuses()
    {
        app.Register();
        var client = app.Client();
        Assert.Equal("1.0.3", (await client.GetFromJsonAsync<JsonElement>("/Version/GetCurrentAppVersion")).GetProperty("version").GetString());
        // With the licence server refusing, the upgrade check reports success as false rather than
        // an error status.
        Assert.False((await client.GetFromJsonAsync<JsonElement>("/Version/IsUpgradeAvailable")).GetProperty("success").GetBoolean());
    }
}
