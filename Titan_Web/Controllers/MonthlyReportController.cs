/*
 * Serves the monthly equipment report for a chosen year. Index builds the equipment dropdown, plus
 * a year list bounded by the registration date year in the utility settings and the current year.
 * GetReportData pages results for a set of equipment ids and one year into the shared report
 * partial. ExportReportData returns the full result set as an Excel workbook. Empty results and
 * exceptions are handled the same way as in the live report: a message on the page view, a 404 on
 * export and a 500 with the exception text.
 */
using Microsoft.AspNetCore.Mvc;
using Titan_Core.Interfaces;
using Titan_Core.Helpers;
using Titan_Core.Models.Property;

namespace Titan_Web.Controllers;

public class MonthlyReportController : Controller
{
    private readonly IEquipmentRepository _equipmentRepository;
    private readonly IReportRepository _reportRepository;

    public MonthlyReportController(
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

        // Get current year and utility settings, then generate year list
        int currentYear = DateTime.Now.Year;
        var utilitySettings = UtilitySettingHelper.GetUtilitySettings();
        
        // The first year comes from the stored registration date, so the list never reaches back
        // before that year.
        ViewBag.YearList = DateDropdownHelper.GetYearDropdown(
            utilitySettings.REGISTRATION_DATE.Year,
            currentYear,
            true
        );

        // Set default year to current year
        ViewBag.SelectedYear = currentYear;

        return View(equipmentDropdown);
    }

    /// <summary>
    /// Because the ids bind into a HashSet, a repeated id collapses to one entry; an empty set goes
    /// to the repository unchanged.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> GetReportData(HashSet<int> equipmentIds, int year, int pageNumber = 1, int pageSize = 10)
    {
        try
        {
            var reportData = await _reportRepository.GetEquipmentMonthlyReport(
                 equipmentIds,
                 year,
                 pageNumber,
                 pageSize
                 );

            // A null or empty page still renders the partial, with the message attached.
            if (reportData == null || !reportData.Items.Any())
                ViewBag.ErrorMessage = "No data found for the selected criteria";

            // This is the same static column count the live report passes to the shared partial.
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
    public async Task<IActionResult> ExportReportData(HashSet<int> equipmentIds, int year)
    {
        try
        {
            var data = await _reportRepository.ExportEquipmentMonthlyReport(equipmentIds, year);

            // An empty export returns 404 instead of an empty workbook.
            if (data == null || !data.Any())
            {
                return StatusCode(404, "No data found for the selected criteria");
            }

            // Generate Excel file
            var excelFile = ExcelHelper.CreateExcelReport(data,
                                                          "Monthly Report", 
                                                          Titan_Core.Models.Enums.ReportType.Monthly);

            // The timestamp in the file name lets exports made in different seconds get distinct
            // names.
            return File(
                excelFile,
                "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                $"Monthly_Report_{DateTime.Now:yyyy-MM-dd HH-mm-ss}.xlsx"
            );
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error in ExportReportData: " + ex.Message);
            return StatusCode(500, "An error occurred: " + ex.Message);
        }
    }
}
