/*
 * Serves the trend charting page: Index prefills a view model from query values, then the page
 * posts its choices either to GetTrendsData for chart series as JSON or to ExportTrendsData for an
 * Excel file. Both post actions check the same rule: a positive equipment id and one to three
 * parameters. On export, a trend mode of exactly "live" picks the Live report type and any other
 * mode picks Trend.
 */
using Microsoft.AspNetCore.Mvc;
using Titan_Core.Interfaces;
using Titan_Core.Helpers;
using Titan_Core.Models.Enums;
using Titan_Core.Models.ViewModels;

namespace Titan_Web.Controllers;

public class TrendsController : Controller
{
    private readonly IEquipmentRepository _equipmentRepository;
    private readonly ITrendsRepository _trendsRepository;

    public TrendsController(IEquipmentRepository equipmentRepository, ITrendsRepository trendsRepository)
    {
        _equipmentRepository = equipmentRepository;
        _trendsRepository = trendsRepository;
    }
    
    /// <summary>
    /// A missing equipmentId becomes 0, meaning no selection. Parameters arrive as one
    /// comma-separated string, so "a,b" becomes ["a","b"].
    /// </summary>
    public async Task<IActionResult> Index(
        int? equipmentId = null,
        string? trendMode = "live",
        string? startDate = null, 
        string? endDate = null, 
        string? parameters = null)
    {
        // The query values only prefill the page; when they are missing or cannot be read, the
        // window runs from one day back to one hour ahead.
        var model = new TrendsViewModel
        {
            EquipmentList = await _equipmentRepository.GetEquipmentDropdown(),
            AvailableParameters = _trendsRepository.GetTrendParameters(),
            StartDate = DateTime.TryParse(startDate, out var start) ? start : DateTime.Now.AddDays(-1),
            EndDate = DateTime.TryParse(endDate, out var end) ? end : DateTime.Now.AddHours(1),
            TrendMode = trendMode ?? "live",
            SelectedEquipmentId = equipmentId ?? 0,
            SelectedParameters = parameters?.Split(',').ToList() ?? new List<string>()
        };

        return View(model);
    }

    [HttpPost]
    public async Task<IActionResult> GetTrendsData(int equipmentId, DateTime startDate, DateTime endDate, string trendMode, List<string> parameters)
    {
        // For example, equipment 5 with four parameters, or equipment 0 with any parameters, is
        // rejected with 400. The order of start and end dates is not checked here.
        if (equipmentId <= 0 || !parameters.Any() || parameters.Count > 3)
        {
            return BadRequest(new { success = false, message = "Invalid request parameters. Please select an equipment and between 1-3 parameters." });
        }

        try
        {
            var result = new TrendsDataViewModel();
            // The repository's series list is wrapped in a view model so the JSON has a SeriesData
            // property.
            result.SeriesData = await _trendsRepository.GetTrendsData(equipmentId, startDate, endDate, trendMode, parameters);
            
            // Debug log
            Console.WriteLine($"Returning {result.SeriesData.Count} series");
            // Each series' name and point count is written to the console to trace what the chart
            // receives.
            foreach (var s in result.SeriesData)
            {
                Console.WriteLine($"Series: {s.DisplayName}, Points: {s.DataPoints.Count}");
            }
            
            return Json(result);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error in GetTrendsData: {ex}");
            // The full exception goes only to the console, while the client gets a generic 400
            // message.
            return BadRequest(new { success = false, message = "An error occurred while processing the request." });
        }
    }
    
    [HttpPost]
    public async Task<IActionResult> ExportTrendsData(int equipmentId, DateTime startDate, DateTime endDate, string trendMode, List<string> parameters)
    {
        if (equipmentId <= 0 || !parameters.Any() || parameters.Count > 3)
        {
            return BadRequest(new { success = false, message = "Invalid request parameters. Please select an equipment and between 1-3 parameters." });
        }

        try
        {
            // Get all trends data without pagination
            var exportResult = await _trendsRepository.ExportTrendsData(equipmentId, startDate, endDate, trendMode, parameters);
            
            // A null or empty result answers 404 in plain text, whereas GetTrendsData returns an
            // empty series list as a normal response.
            if (exportResult == null || !exportResult.Any())
            {
                return StatusCode(404, "No data found for the selected criteria");
            }

            // Create Excel file
            var stream = ExcelHelper.CreateExcelReport(exportResult, "Trend Export", trendMode == "live" ? ReportType.Live : ReportType.Trend);
            // No download name is given, so the response carries no file name and the client must
            // name the saved file.
            return File(stream, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error in GetTrendsData: {ex}");
            return BadRequest(new { success = false, message = "An error occurred while processing the request." });
        }
    }
}
