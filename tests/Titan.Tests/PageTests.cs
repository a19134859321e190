/*
 * Exercises the dashboard, the live, daily and monthly reports and the error pages through HTTP,
 * as a browser would. Each test seeds meters with timed readings through app.AddMeter. It then
 * checks rendered HTML, JSON and exported sheets against values traced from those readings. For
 * the live report, the page's own date-limit script is run in Node.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Titan.Tests;

/// <summary>The dashboard, the three reports and the error pages, through the program's pages.</summary>
[Collection("program")]
public class PageTests(TitanApp app)
{
    [Fact]
    public async Task Dashboard_shows_cards_filters_them_and_serves_a_meters_inputs()
    {
        app.Register();
        var meter = app.AddMeter("4101", "Titan 313", (DateTime.Now.AddMinutes(-1), 50));
        app.AddMeter("4102", "Titan 211", (DateTime.Now.AddMinutes(-1), 60));
        var client = app.Client();

        var page = await client.GetStringAsync("/");
        Assert.Contains("Meter 4101", page);
        Assert.Contains("jquery.min.js", page);
        var cards = await client.GetStringAsync("/Dashboard/_EquipmentCards?searchTerm=4102");
        Assert.Contains("Meter 4102", cards);
        Assert.DoesNotContain("Meter 4101", cards);
        // The filter by 4102 hides 4101's card. The 4102 card, of SKU Titan 211, has no
        // detailed-view button, while the Titan 313 card does.
        Assert.DoesNotContain("detailed-view-btn", cards);
        Assert.Contains("detailed-view-btn", await client.GetStringAsync("/Dashboard/_EquipmentCards?searchTerm=4101"));

        var details = await client.GetFromJsonAsync<JsonElement>($"/Dashboard/GetEquipmentDetailedData?equipmentId={meter.EquipmentId}");
        Assert.Equal(("On", 7, 2.0), (details.GetProperty("status").GetString(), details.GetProperty("analogIP_1_Value").GetInt32(), details.GetProperty("power_On_Run_Hours").GetDouble()));
        // An unknown equipment id gives 404 rather than an empty JSON body.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/Dashboard/GetEquipmentDetailedData?equipmentId=999999")).StatusCode);
    }

    [Fact]
    public async Task Live_report_pages_the_readings_of_a_meter_and_exports_them()
    {
        app.Register();
        var now = DateTime.Now;
        var meter = app.AddMeter("4201", "Titan 313", (now.AddMinutes(-30), 10), (now.AddMinutes(-20), 11), (now.AddMinutes(-10), 12.5));
        var client = app.Client();
        var page = await client.GetStringAsync("/LiveReport");
        Assert.Contains("Meter 4201 (4201)", page);
        // The page's own date limits, run in Node in a zone east of UTC: the latest time allowed is the local now.
        var limits = Regex.Match(page, @"function setupDateConstraints\(\) \{.*?\n            \}", RegexOptions.Singleline).Value;
        // The regex takes setupDateConstraints up to its closing brace at 12 spaces of indent.
        // Node supplies a $ whose attr records its argument, and the script prints the max it set.
        // TZ Asia/Kolkata is UTC+5:30, so max must lie within 2 minutes below UtcNow + 5.5 h. That
        // means local time, not UTC.
        var node = new ProcessStartInfo("node", ["-e", $"let set; const $ = () => ({{ attr: a => set = a }}), maxDateRangeDays = 90; {limits} setupDateConstraints(); console.log(set.max)"])
            { RedirectStandardOutput = true, Environment = { ["TZ"] = "Asia/Kolkata" } };
        var max = DateTime.Parse(Process.Start(node)!.StandardOutput.ReadToEnd());
        Assert.InRange(DateTime.UtcNow.AddHours(5.5) - max, TimeSpan.Zero, TimeSpan.FromMinutes(2));

        (string, object)[] span = [("equipmentId", meter.EquipmentId), ("startDate", now.AddHours(-1).ToString("s")), ("endDate", now.ToString("s"))];
        // With three readings and a page size of 2, page 2 holds one row, and the page count is 2.
        var html = await (await client.PostAsync("/LiveReport/GetReportData", TitanApp.Form([.. span, ("pageNumber", 2), ("pageSize", 2)]))).Content.ReadAsStringAsync();
        Assert.Contains("Energy_KWHtot", html);
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(html, "<td>Meter 4201</td>"));
        Assert.Contains("Page 2 of 2, 3 records", html);

        var sheet = TitanApp.ReadSheet(await (await client.PostAsync("/LiveReport/ExportReportData", TitanApp.Form(span))).Content.ReadAsByteArrayAsync());
        var header = sheet.FindIndex(r => r.Contains("Energy_KWHtot"));
        var column = sheet[header].IndexOf("Energy_KWHtot");
        // The export lists the readings newest first.
        Assert.Equal(["12.5", "11", "10"], sheet.Skip(header + 1).Select(r => r[column]));

        (string, object)[] empty = [("equipmentId", meter.EquipmentId), ("startDate", now.AddDays(-9).ToString("s")), ("endDate", now.AddDays(-8).ToString("s"))];
        Assert.Contains("No data found for the selected criteria", await (await client.PostAsync("/LiveReport/GetReportData", TitanApp.Form(empty))).Content.ReadAsStringAsync());
        // The same empty span gives a message in the HTML view but 404 from the export.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync("/LiveReport/ExportReportData", TitanApp.Form(empty))).StatusCode);
    }

    [Fact]
    public async Task Daily_report_lists_a_row_per_meter_and_shift_and_exports_them()
    {
        app.Register();
        var day = new DateTime(2025, 3, 10, 8, 0, 0);
        // The 08:00 and 13:00 readings fall in the 10 March shift, giving 130 − 100 = 30. The next
        // day's 08:00 and 11:00 readings fall in the 11 March shift, giving 145 − 140 = 5.
        var meter = app.AddMeter("4301", "Titan 313", (day, 100), (day.AddHours(5), 130), (day.AddDays(1), 140), (day.AddDays(1).AddHours(3), 145));
        var client = app.Client();
        Assert.Contains("Meter 4301 (4301)", await client.GetStringAsync("/DailyReport"));

        (string, object)[] march = [("equipmentIds[]", meter.EquipmentId), ("month", 3), ("year", 2025)];
        var html = await (await client.PostAsync("/DailyReport/GetReportData", TitanApp.Form(march))).Content.ReadAsStringAsync();
        Assert.Contains("<td>2025-03-10 00:00</td>", html);
        Assert.Contains("<td>30</td>", html);
        Assert.Contains("<td>2025-03-11 00:00</td>", html);

        var sheet = TitanApp.ReadSheet(await (await client.PostAsync("/DailyReport/ExportReportData", TitanApp.Form(march))).Content.ReadAsByteArrayAsync());
        // Dates are exported as OLE Automation serial numbers: the 11 March shift starts on the
        // 11th and ends on the 12th. Then come kWh min, max and total (140, 145, 5) and kVAh (143,
        // 148, 5).
        Assert.Contains(sheet, r => r.SequenceEqual([$"{new DateTime(2025, 3, 11).ToOADate()}", $"{new DateTime(2025, 3, 12).ToOADate()}", "Meter 4301", "Line 4301", "4301", "140", "145", "5", "143", "148", "5", "12", "0.9"]));
        // march[..2] keeps the equipment and the month; 2019 has no readings.
        Assert.Contains("No data found for the selected criteria", await (await client.PostAsync("/DailyReport/GetReportData", TitanApp.Form([.. march[..2], ("year", 2019)]))).Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync("/DailyReport/ExportReportData", TitanApp.Form([.. march[..2], ("year", 2019)]))).StatusCode);
    }

    [Fact]
    public async Task Monthly_report_sums_a_meters_shifts_by_month_and_exports_them()
    {
        app.Register();
        var day = new DateTime(2024, 5, 10, 8, 0, 0);
        var meter = app.AddMeter("4401", "Titan 313", (day, 100), (day.AddHours(5), 130), (day.AddDays(1), 140), (day.AddDays(1).AddHours(3), 145), (day.AddMonths(1), 150), (day.AddMonths(1).AddHours(1), 151));
        var client = app.Client();
        Assert.Contains("Meter 4401 (4401)", await client.GetStringAsync("/MonthlyReport"));

        (string, object)[] year = [("equipmentIds[]", meter.EquipmentId), ("year", 2024)];
        var html = await (await client.PostAsync("/MonthlyReport/GetReportData", TitanApp.Form(year))).Content.ReadAsStringAsync();
        Assert.Contains("May 2024", html);
        Assert.Contains("June 2024", html);

        var sheet = TitanApp.ReadSheet(await (await client.PostAsync("/MonthlyReport/ExportReportData", TitanApp.Form(year))).Content.ReadAsByteArrayAsync());
        // May's min 100 and max 145 would differ by 45, yet the total is 35 = 30 + 5. The month
        // therefore sums its shift totals rather than taking max minus min. June's readings (150,
        // 151) stay in their own row.
        Assert.Contains(sheet, r => r.SequenceEqual([$"{new DateTime(2024, 5, 1).ToOADate()}", "Meter 4401", "Line 4401", "4401", "100", "145", "35", "103", "148", "35", "12", "0.9"]));
        // A form with only a year and no equipment ids gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync("/MonthlyReport/ExportReportData", TitanApp.Form(("year", 2019)))).StatusCode);
    }

    [Fact]
    public async Task Error_pages_answer_an_unknown_page_a_missing_file_and_an_exception()
    {
        app.Register();
        var client = app.Client();
        var missingPage = await client.GetAsync("/NoSuchPage/Anywhere");
        Assert.Equal(HttpStatusCode.NotFound, missingPage.StatusCode);
        Assert.Contains("Sorry, the resource you requested could not be found", await missingPage.Content.ReadAsStringAsync());

        var missingFile = await client.GetAsync("/css/missing.css");
        Assert.Equal(HttpStatusCode.NotFound, missingFile.StatusCode);
        // A missing static file is expected to give 404 with an empty body, unlike the error page
        // served for an unknown route.
        Assert.Equal("", await missingFile.Content.ReadAsStringAsync());

        // A POST with no body is expected to make the action throw. The exception handler answers
        // with 500 and the error page.
        var failure = await client.PostAsync("/Version/StartUpgradeProcess", null);
        Assert.Equal(HttpStatusCode.InternalServerError, failure.StatusCode);
        Assert.Contains("An error occurred while processing your request.", await failure.Content.ReadAsStringAsync());
    }
}
