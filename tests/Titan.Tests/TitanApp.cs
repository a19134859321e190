using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Titan_Core.Data;
using Titan_Core.Helpers;
using Titan_Core.Models.Dto;
using Titan_Core.Models.Enums;
using Titan_Core.Models.Master;
using Titan_Core.Models.Property;

namespace Titan.Tests;

/// <summary>
/// The program as it starts itself (its own Program and wiring), in a fresh working folder so that
/// ../Data is new, with the licence stand-in from stubs/Apollo behind APOLLO_API_ENDPOINT.
/// </summary>
public sealed class TitanApp : IDisposable
{
    public static readonly string RepoRoot = FindRepoRoot();
    private readonly List<Process> _standIns = new();

    public WebApplicationFactory<Program> Factory { get; }
    public string DataDirectory { get; }

    public TitanApp()
    {
        var work = Directory.CreateTempSubdirectory("titan-tests-").FullName;
        Directory.CreateDirectory(Path.Combine(work, "run"));
        Directory.SetCurrentDirectory(Path.Combine(work, "run"));
        DataDirectory = Path.Combine(work, "Data");

        var apolloPort = FreePort();
        StartStandIn("Apollo", "--urls", $"http://127.0.0.1:{apolloPort}");
        Environment.SetEnvironmentVariable("APOLLO_API_ENDPOINT", $"http://127.0.0.1:{apolloPort}");

        Environment.SetEnvironmentVariable("ASPNETCORE_TEST_CONTENTROOT_TITAN_WEB", Path.Combine(RepoRoot, "Titan_Web"));
        Factory = new WebApplicationFactory<Program>();
        // The program's MQTT client connects and subscribes two seconds after the start.
        var mqtt = Factory.Services.GetRequiredService<Titan_Core.Interfaces.IMqttService>();
        Eventually(() => mqtt.IsConnected, connected => connected).Wait();
        Thread.Sleep(500);
    }

    public HttpClient Client() => Factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

    public T Scoped<T>(Func<ApplicationDbContext, T> use)
    {
        using var scope = Factory.Services.CreateScope();
        return use(scope.ServiceProvider.GetRequiredService<ApplicationDbContext>());
    }

    /// <summary>Saves the settings file as a registration would, with a licence valid for a year.</summary>
    public UtilitySettings Register()
    {
        var settings = Factory.Services.GetRequiredService<UtilitySettings>();
        settings.EXPIRY_KEY = UtilitySettingHelper.GenerateExpiryLicenseKey(12);
        UtilitySettingHelper.SaveUtilitySettings(settings);
        return settings;
    }

    public void Unregister() => File.Delete(Path.Combine(DataDirectory, "key.enc"));

    /// <summary>
    /// Stores a configured, connected meter with one log row per reading (kWh and kVAh counters,
    /// 3 kVAh apart) and one daily row per day of readings, as ingestion would leave them.
    /// </summary>
    public EquipmentMaster AddMeter(string hwid, string sku, params (DateTime When, double Kwh)[] readings)
    {
        var meter = new EquipmentMaster
        {
            HWID = hwid, Name = "Meter " + hwid, Description = "Line " + hwid, DeviceSKU = sku, IsConfigured = true,
            Status = EquipmentStatus.EquipmentConnected, SequenceNo = int.Parse(hwid), CreatedDate = DateTime.Now
        };
        string Payload((DateTime When, double Kwh) r) => JsonSerializer.Serialize(new EnergyMeterModel
        {
            HWID = hwid, Energy_KWHtot = r.Kwh, Energy_KVAHtot = r.Kwh + 3, PF_PFsystem = 0.9, Voltage_Vphase_phase = 410, IsLiveData = true,
            AnalogIP_1 = new AnalogInput { tag = "AI1", value = 7 }, AnalogIP_2 = new AnalogInput { tag = "AI2", value = 9 }, HRM1_V = 7200
        });
        Scoped(db =>
        {
            db.Add(meter);
            db.SaveChanges();
            var last = readings.MaxBy(r => r.When);
            db.Add(new EquipmentUpdatedData { EquipmentId = meter.EquipmentId, UpdatedData = Payload(last), LastUpdateTime = last.When, EntryDate = last.When });
            db.AddRange(readings.Select(r => new EquipmentDataLog { EquipmentId = meter.EquipmentId, DeviceDate = r.When, EntryDate = r.When, EquipmentData = Payload(r) }));
            db.AddRange(readings.GroupBy(r => r.When.Date).Select(day => new EquipmentDailyData
            {
                EquipmentId = meter.EquipmentId, Date = day.Key, MinKwH = day.Min(r => r.Kwh), MaxKwH = day.Max(r => r.Kwh),
                TotalKwH = day.Max(r => r.Kwh) - day.Min(r => r.Kwh), MinKVAH = day.Min(r => r.Kwh) + 3, MaxKVAH = day.Max(r => r.Kwh) + 3,
                TotalKVAH = day.Max(r => r.Kwh) - day.Min(r => r.Kwh), MaxDemand = 12, AveragePowerFactor = 0.9
            }));
            return db.SaveChanges();
        });
        return meter;
    }

    /// <summary>A posted form with the given fields, values in the invariant culture.</summary>
    public static FormUrlEncodedContent Form(params (string Key, object Value)[] fields) =>
        new(fields.Select(f => new KeyValuePair<string, string>(f.Key, Convert.ToString(f.Value, System.Globalization.CultureInfo.InvariantCulture)!)));

    /// <summary>An answer's status and the message of its JSON body.</summary>
    public static async Task<(HttpStatusCode, string?)> Answer(Task<HttpResponseMessage> request)
    {
        var response = await request;
        var body = await response.Content.ReadFromJsonAsync<JsonElement>();
        return (response.StatusCode, body.GetProperty("message").GetString());
    }

    /// <summary>The first sheet of an .xlsx as rows of cell texts.</summary>
    public static List<List<string>> ReadSheet(byte[] xlsx)
    {
        using var document = SpreadsheetDocument.Open(new MemoryStream(xlsx), false);
        var workbook = document.WorkbookPart!;
        return workbook.WorksheetParts.First().Worksheet.Descendants<Row>()
            .Select(row => row.Elements<Cell>().Select(cell => cell.DataType?.Value == CellValues.SharedString
                ? workbook.SharedStringTablePart!.SharedStringTable.ElementAt(int.Parse(cell.InnerText)).InnerText
                : cell.CellValue?.Text ?? "").ToList())
            .ToList();
    }

    /// <summary>Runs a stand-in from stubs/ (built beside the tests) with the given arguments.</summary>
    public StandIn StartStandIn(string name, params string[] args)
    {
        var configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent!.Name;
        var dll = Path.Combine(RepoRoot, "stubs", name, "bin", configuration, "net10.0", name + ".dll");
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        info.ArgumentList.Add(dll);
        foreach (var arg in args) info.ArgumentList.Add(arg);
        var process = Process.Start(info)!;
        process.OutputDataReceived += (_, _) => { };
        process.ErrorDataReceived += (_, e) => { if (e.Data != null) Console.Error.WriteLine($"[{name}] {e.Data}"); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        _standIns.Add(process);
        return new StandIn(process);
    }

    /// <summary>Polls until the probe's value passes the check, for up to the given seconds.</summary>
    public static async Task<T> Eventually<T>(Func<T> probe, Func<T, bool> check, int seconds = 30)
    {
        var until = DateTime.Now.AddSeconds(seconds);
        var value = probe();
        while (!check(value) && DateTime.Now < until)
        {
            await Task.Delay(250);
            value = probe();
        }
        return value;
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static string FindRepoRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Titan.slnx"))) dir = dir.Parent!;
        return dir.FullName;
    }

    public void Dispose()
    {
        // The program's own app.Run stops the host when the application stops; waiting for that
        // first keeps the factory's own stop from running the hosted services' StopAsync alongside it.
        var lifetime = Factory.Services.GetRequiredService<IHostApplicationLifetime>();
        var stopped = new TaskCompletionSource();
        lifetime.ApplicationStopped.Register(() => stopped.TrySetResult());
        lifetime.StopApplication();
        stopped.Task.Wait(TimeSpan.FromSeconds(30));
        Factory.Dispose();
        foreach (var process in _standIns)
        {
            if (!process.HasExited) process.Kill(true);
        }
    }
}

public sealed record StandIn(Process Process) : IDisposable
{
    public void Dispose()
    {
        if (!Process.HasExited) Process.Kill(true);
        Process.WaitForExit();
    }
}

[CollectionDefinition("program")]
public class ProgramCollection : ICollectionFixture<TitanApp> { }
