/*
 * Serves the live equipment log report. Index renders the selection page with an equipment
 * dropdown and a default time window. GetReportData returns one page of log rows for a single
 * equipment item and date range, as the shared report partial view. ExportReportData sends the
 * whole range back as an Excel workbook. Both data actions pass the querying to the report
 * repository, log any exception to the console and return it as a 500 response carrying the
 * exception message.
 */
using Microsoft.AspNetCore.Mvc;
using Titan_Core.Interfaces;
using Titan_Core.Models.Enums;
using Titan_Core.Helpers;
using Titan_Core.Models.Property;

namespace Titan_Web.Controllers;

public class LiveReportController : Controller
{
    private readonly IEquipmentRepository _equipmentRepository;
    private readonly IReportRepository _reportRepository;

    public LiveReportController(
        IEquipmentRepository equipmentRepository,
        IReportRepository reportRepository
        )
    {
        _equipmentRepository = equipmentRepository;
        _reportRepository = reportRepository;
    }

    public async Task<IActionResult> Index()
    {
        var equipmentDropdown = await _equipmentRepository.GetEquipmentDropdown();

        // Set default dates
        ViewBag.StartDate = DateTime.Now.AddDays(-2).ToString("yyyy-MM-ddTHH:mm");
        // The default window runs from two days back to one hour ahead, formatted to the minute
        // with no seconds or offset.
        ViewBag.EndDate = DateTime.Now.AddHours(1).ToString("yyyy-MM-ddTHH:mm");
        ViewBag.DataRetentionDays = UtilitySettingHelper.GetDataRetentionDays();

        return View(equipmentDropdown);
    }

    [HttpPost]
    public async Task<IActionResult> GetReportData(int equipmentId, DateTime startDate, DateTime endDate, int pageNumber = 1, int pageSize = 10)
    {
        try
        {
            var reportData = await _reportRepository.GetEquipmentLogReport(
                equipmentId,
                startDate,
                endDate,
                pageNumber,
                pageSize
                );                    

            // An empty or null result still renders the partial with a message instead of
            // returning an error status, so a successful call always returns HTML.
            if (reportData == null || !reportData.Items.Any())
                ViewBag.ErrorMessage = "No data found for the selected criteria";

            // The shared partial reads this count; the monthly controller sets the same value.
            ViewBag.StaticColumnCount = 4;
            return PartialView("~/Views/Shared/_ReportData.cshtml", reportData);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error in GetReportData: " + ex.Message);
            return StatusCode(500, "An error occurred: " + ex.Message);
        }
    }

    [HttpPost]
    public async Task<IActionResult> ExportReportData(int equipmentId, DateTime startDate, DateTime endDate)
    {
        try
        {
            var data = await _reportRepository.ExportEquipmentLogReport(equipmentId, startDate, endDate);

            // Unlike the paged view, an empty export returns 404 and no workbook is built.
            if (data == null || !data.Any())
            {
                return StatusCode(404, "No data found for the selected criteria");
            }

            // Generate Excel file
            var excelFile = ExcelHelper.CreateExcelReport(data,
                                                          "Live Report",
                                                          ReportType.Live);

            // The local time in the file name has hyphens in place of colons and is precise to the
            // second.
            return File(
                excelFile,
                "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                $"Live_Report_{DateTime.Now:yyyy-MM-dd HH-mm-ss}.xlsx"
            );
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error in ExportReportData: " + ex.Message);
            return StatusCode(500, "An error occurred: " + ex.Message);
        }
    }

    /// <summary>
    /// Doubles each double quote, as CSV quoting requires, but adds no surrounding quotes; null or
    /// empty input gives an empty string.
    /// </summary>
    private static string EscapeCsvField(string field)
    {
        if (string.IsNullOrEmpty(field))
            return string.Empty;

        return field.Replace("\"", "\"\"");
    }

    /// <summary>
    /// Uses at most two decimals and drops trailing zeros: 3.50 gives "3.5", 2.456 gives "2.46",
    /// 4.0 gives "4"; null gives "N/A".
    /// </summary>
    private static string FormatNullableDecimal(double? value)
    {
        return value.HasValue ? value.Value.ToString("0.##") : "N/A";
    }
}
