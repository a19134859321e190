/*
 * Exercises meter configuration, trend queries and the SEC import and report through the program's
 * HTTP endpoints, seeding meters with the fixture's AddMeter and checking both the answers and the
 * database rows. The readings are chosen so that derived figures can be traced: a daily total is
 * the day's largest kWh minus its smallest, and the SEC figure is the month's kWh divided by the
 * product quantity. The SEC test builds each upload by copying the downloaded template and editing
 * its data rows with Fill and Set, then posts it with Upload. Every rejected upload must leave the
 * product table's row count unchanged before the valid upload is tried.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Extensions.DependencyInjection;
using Titan_Core.Interfaces;
using Titan_Core.Models.Dto;
using Titan_Core.Models.Enums;
using Titan_Core.Models.Master;

namespace Titan.Tests;

/// <summary>Meter configuration, trends and the SEC report, through the program's pages.</summary>
[Collection("program")]
public class SetupTrendsSecTests(TitanApp app)
{
    [Fact]
    public async Task Configuring_a_meter_names_it_and_renumbers_the_configured_meters()
    {
        app.Register();
        var first = app.AddMeter("6001", "Titan 211", (DateTime.Now, 1));
        EquipmentMaster waiting;
        using (var scope = app.Factory.Services.CreateScope())
        {
            // This meter is added through the repository rather than AddMeter, so it is stored as
            // receiving data but not configured, the state the configuration page works on.
            waiting = (await scope.ServiceProvider.GetRequiredService<IEquipmentRepository>()
                .AddUpdateEquipment(new EquipmentDto { HWID = "6002", Status = EquipmentStatus.EquipmentDataReceiving }))!;
        }
        var client = app.Client();

        var details = await client.GetFromJsonAsync<JsonElement>("/EquipmentConfig/GetEquipmentDetailsByHWID?hwid=6002");
        Assert.True(details.GetProperty("success").GetBoolean());
        // A meter that is not yet configured is offered the sequence number after the highest
        // configured one.
        Assert.Equal(app.Scoped(db => db.EquipmentMaster.Where(e => e.IsConfigured).Max(e => e.SequenceNo)) + 1, details.GetProperty("data").GetProperty("sequenceNo").GetInt32());
        Assert.False((await client.GetFromJsonAsync<JsonElement>("/EquipmentConfig/GetEquipmentDetailsByHWID?hwid=nope")).GetProperty("success").GetBoolean());

        // Before the name is taken the endpoint answers true, and after configuring it answers
        // false unless excludeId names the meter holding the name, so true here means the name can
        // be used.
        Assert.True(await client.GetFromJsonAsync<bool>("/EquipmentConfig/IsEquipmentNameExists?name=Boiler%206002"));
        (string, object)[] fields = [("equipmentId", waiting.EquipmentId), ("hwid", "6002"), ("name", "Boiler 6002"), ("sequenceNo", 1)];
        // Without a description the configuration is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/EquipmentConfig/ConfigureDevice", TitanApp.Form(fields))).StatusCode);
        var saved = await client.PostAsync("/EquipmentConfig/ConfigureDevice", TitanApp.Form([.. fields, ("description", "Boiler house")]));
        Assert.True((await saved.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("success").GetBoolean());

        var configured = app.Scoped(db => db.EquipmentMaster.Where(e => e.IsConfigured).OrderBy(e => e.SequenceNo).ToList());
        // Configuring with sequence number 1 moves the others down, so the configured meters are
        // numbered 1 to n with no gaps and meter 6001 ends up after the new one.
        Assert.Equal(Enumerable.Range(1, configured.Count), configured.Select(e => e.SequenceNo));
        Assert.Equal(("Boiler 6002", "Boiler house", EquipmentStatus.EquipmentConnected), (configured[0].Name, configured[0].Description, configured[0].Status));
        Assert.True(configured.FindIndex(e => e.HWID == "6001") > 0);
        Assert.False(await client.GetFromJsonAsync<bool>("/EquipmentConfig/IsEquipmentNameExists?name=Boiler%206002"));
        Assert.True(await client.GetFromJsonAsync<bool>($"/EquipmentConfig/IsEquipmentNameExists?name=Boiler%206002&excludeId={waiting.EquipmentId}"));

        var found = await client.GetStringAsync("/EquipmentConfig/ConfiguredDevices?searchPagination=Boiler%206002");
        Assert.Contains("<td>Boiler house</td>", found);
        Assert.DoesNotContain(first.Name, found);
        // With a page size of one, page two holds the second meter in sequence order.
        var secondPage = await client.GetStringAsync("/EquipmentConfig/ConfiguredDevices?searchPagination=&pageNumber=2&pageSize=1");
        Assert.Contains($"<td>{configured[1].Name}</td>", secondPage);
        Assert.DoesNotContain("Boiler 6002", secondPage);
    }

    [Fact]
    public async Task Trends_give_one_series_per_parameter_and_export_them()
    {
        app.Register();
        var start = new DateTime(2025, 2, 3, 9, 0, 0);
        // Two readings on each of two days: 10 and 12 on the first day, 20 and 26 on the second.
        var meter = app.AddMeter("6101", "Titan 313", (start, 10), (start.AddHours(1), 12), (start.AddDays(1), 20), (start.AddDays(1).AddHours(2), 26));
        var client = app.Client();
        Assert.Contains("Meter 6101 (6101)", await client.GetStringAsync("/Trends"));
        (string, object)[] span = [("equipmentId", meter.EquipmentId), ("startDate", start.Date.ToString("s")), ("endDate", start.AddDays(2).ToString("s"))];

        // Each requested parameter becomes one series, in the order the parameters were posted.
        var live = await (await client.PostAsync("/Trends/GetTrendsData", TitanApp.Form([.. span, ("trendMode", "live"), ("parameters", "Energy_KWHtot"), ("parameters", "PF_PFsystem")]))).Content.ReadFromJsonAsync<JsonElement>();
        var series = live.GetProperty("seriesData").EnumerateArray().ToList();
        Assert.Equal(["Energy_KWHtot", "PF_PFsystem"], series.Select(s => s.GetProperty("parameterId").GetString()));
        Assert.Equal([10.0, 12, 20, 26], series[0].GetProperty("dataPoints").EnumerateArray().Select(p => p.GetProperty("value").GetDouble()));

        var daily = await (await client.PostAsync("/Trends/GetTrendsData", TitanApp.Form([.. span, ("trendMode", "daily"), ("parameters", "TotalKwH")]))).Content.ReadFromJsonAsync<JsonElement>();
        // Daily mode reads the daily rows: 12 − 10 = 2 for the first day and 26 − 20 = 6 for the
        // second.
        Assert.Equal([2.0, 6], daily.GetProperty("seriesData")[0].GetProperty("dataPoints").EnumerateArray().Select(p => p.GetProperty("value").GetDouble()));

        var export = await client.PostAsync("/Trends/ExportTrendsData", TitanApp.Form([.. span, ("trendMode", "live"), ("parameters", "Energy_KWHtot")]));
        var sheet = TitanApp.ReadSheet(await export.Content.ReadAsByteArrayAsync());
        // The export lists readings newest first below the header row that names the parameter,
        // with the value in the fifth column.
        Assert.Equal(["26", "20", "12", "10"], sheet.SkipWhile(r => !r.Contains("Energy_KWHtot")).Skip(1).Select(r => r[4]));

        // A request with no parameters is refused, and so is an export of four parameters.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/Trends/GetTrendsData", TitanApp.Form([.. span, ("trendMode", "live")]))).StatusCode);
        (string, object)[] four = [.. span, ("trendMode", "live"), ("parameters", "Frequency"), ("parameters", "PF_PFR"), ("parameters", "PF_PFY"), ("parameters", "PF_PFB")];
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/Trends/ExportTrendsData", TitanApp.Form(four))).StatusCode);
    }

    /// <summary>The template with each data row passed through the edit (cells: month, meter, product, unit, quantity).</summary>
    private static byte[] Fill(byte[] template, Action<SheetData, List<Cell>> edit)
    {
        // A growable stream is needed because the package is edited and saved back into it; a
        // stream wrapping the template array would be fixed in size.
        var stream = new MemoryStream();
        stream.Write(template);
        using (var document = SpreadsheetDocument.Open(stream, true))
        {
            var sheetData = document.WorkbookPart!.WorksheetParts.First().Worksheet.GetFirstChild<SheetData>()!;
            // Rows from index 5 on are the data rows; the list is taken first because an edit may
            // append rows, which would disturb enumerating the sheet.
            foreach (var row in sheetData.Elements<Row>().Where(r => r.RowIndex?.Value >= 5).ToList())
                edit(sheetData, row.Elements<Cell>().ToList());
        }
        // The array is read only after the document is disposed, because disposing is what writes
        // the edits into the stream.
        return stream.ToArray();
    }

    private static void Set(Cell cell, string text)
    {
        // With the type set to String, the text is stored in the cell itself and needs no shared
        // string entry.
        cell.DataType = CellValues.String;
        cell.CellValue = new CellValue(text);
    }

    /// <summary>
    /// The workbook goes in a multipart field named file.
    /// </summary>
    private static Task<(HttpStatusCode, string?)> Upload(HttpClient client, byte[] xlsx) =>
        TitanApp.Answer(client.PostAsync("/SECReport/ImportSECData", new MultipartFormDataContent { { new ByteArrayContent(xlsx), "file", "sec.xlsx" } }));

    [Fact]
    public async Task Sec_template_filled_in_imports_and_shows_the_months_kwh_per_unit()
    {
        app.Register();
        var day = new DateTime(2025, 1, 6, 7, 0, 0);
        // Day one goes from 100 to 130 kWh (30) and day two from 140 to 150 kWh (10), giving 40
        // kWh for the month.
        var meter = app.AddMeter("6201", "Titan 313", (day, 100), (day.AddHours(4), 130), (day.AddDays(1), 140), (day.AddDays(1).AddHours(4), 150));
        var client = app.Client();
        Assert.Contains("secEquipmentSelect", await client.GetStringAsync("/SECReport"));

        var template = await (await client.PostAsync("/SECReport/GenerateSampleExcel", TitanApp.Form(("equipmentIds", meter.EquipmentId), ("months", 1), ("year", 2025)))).Content.ReadAsByteArrayAsync();
        // A template row holds the month as the OLE Automation number of its first day, then the
        // meter name, a blank product and unit, and quantity 0.
        Assert.Contains(TitanApp.ReadSheet(template), r => r.SequenceEqual([$"{new DateTime(2025, 1, 1).ToOADate()}", "Meter 6201", "", "", "0"]));
        // Fills in a product, its unit and a quantity of 8 on a data row.
        void Product(SheetData _, List<Cell> cells) { Set(cells[2], "Steel"); Set(cells[3], "t"); Set(cells[4], "8"); }
        // Counted before the bad uploads so the later check can show that none of them stored
        // anything.
        var count = app.Scoped(db => db.SECProductData.Count());

        var unknown = await Upload(client, Fill(template, (sheet, cells) => { Product(sheet, cells); Set(cells[1], "No such meter"); }));
        Assert.Equal((HttpStatusCode.BadRequest, "Equipment <b>'No such meter'</b> not found or not configured."), unknown);
        // A blank cell left out of the row XML (here Product UOM), and a blank Quantity, are missing data.
        var noUnit = await Upload(client, Fill(template, (sheet, cells) => { Product(sheet, cells); cells[3].Remove(); }));
        var noQuantity = await Upload(client, Fill(template, (sheet, cells) => { Product(sheet, cells); Set(cells[4], ""); }));
        Assert.All([noUnit.Item2, noQuantity.Item2], message => Assert.StartsWith("One or more rows contain invalid or missing data.", message));
        // Appending a copy of the data row as row 6 makes two identical entries.
        var duplicate = await Upload(client, Fill(template, (sheet, cells) => { Product(sheet, cells); sheet.Append(new Row(cells.Select(c => c.CloneNode(true))) { RowIndex = 6 }); }));
        Assert.Contains("Duplicate entries", duplicate.Item2);
        // The month cell is given as text naming next month.
        var future = await Upload(client, Fill(template, (sheet, cells) => { Product(sheet, cells); Set(cells[0], DateTime.Now.AddMonths(1).ToString("MMMM yyyy")); }));
        Assert.Contains("future months", future.Item2);
        Assert.Equal(count, app.Scoped(db => db.SECProductData.Count()));

        Assert.Equal((HttpStatusCode.OK, "SEC data imported successfully."), await Upload(client, Fill(template, Product)));
        var months = await client.GetFromJsonAsync<JsonElement>("/SECReport/GetAvailableSECReports?year=2025");
        // The months come back as serialized tuples whose third item is the month label.
        Assert.Contains(months.EnumerateArray(), m => m.GetProperty("item3").GetString() == "January 2025");

        var report = await client.GetStringAsync("/SECReport/GetYearlySECReport?year=2025&searchText=Steel");
        Assert.Contains("<td>Meter 6201</td>", report);
        // The row ends with 40 kWh / 8 = 5; spaces and newlines are stripped first so the markup's
        // layout does not affect the match.
        Assert.Contains("<td>5</td></tr>", report.Replace(" ", "").Replace("\n", ""));
        var sheet = TitanApp.ReadSheet(await client.GetByteArrayAsync("/SECReport/ExportYearlySECReport?year=2025&searchText=6201"));
        // The export row carries the month, meter, product, unit, quantity 8 and the same figure
        // of 5.
        Assert.Contains(sheet, r => r.SequenceEqual([$"{new DateTime(2025, 1, 1).ToOADate()}", "Meter 6201", "Steel", "t", "8", "5"]));
    }
}
