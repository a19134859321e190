/*
 * Serves the SEC report page and its data endpoints, handing all data work to the SEC repository
 * and all workbook building to ExcelHelper with the SEC report type. Index fills the year and
 * month dropdowns and passes the equipment dropdown as the page model. The page then fetches a
 * yearly report either page by page as a shared partial or whole as an Excel export, using the
 * same year and search text. It can also download a template workbook for chosen equipment and
 * months, and it sends an uploaded file back to the repository for import.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Titan_Core.Helpers;
using Titan_Core.Interfaces;
using Titan_Core.Models.Enums;
using Titan_Core.Models.ViewModels;

namespace Titan_Web.Controllers;

public class SECReportController : Controller
{
    private readonly IEquipmentRepository _equipmentRepository;
    private readonly ISECRepository _secRepository;

    /// <summary>
    /// Both repositories come from ASP.NET Core dependency injection and are only read after
    /// construction.
    /// </summary>
    public SECReportController(IEquipmentRepository equipmentRepository,
        ISECRepository secRepository)
    {
        _equipmentRepository = equipmentRepository;
        _secRepository = secRepository;
    }

    [HttpGet]
    public async Task<IActionResult> Index()
    {
        var equipmentList = await _equipmentRepository.GetEquipmentDropdown();
        // The year list is bounded by the year of the configured registration date and the current
        // year, so it grows by itself as years pass.
        var utilitySettings = UtilitySettingHelper.GetUtilitySettings();
        // DateTime.Now follows the server's local clock, so the default year changes at the
        // server's midnight, not the user's.
        var currentYear = DateTime.Now.Year;
        // Years (using existing helper)
        ViewBag.YearList = DateDropdownHelper.GetYearDropdown(utilitySettings.REGISTRATION_DATE.Year, currentYear);
        // Months (using existing helper)
        ViewBag.MonthList = DateDropdownHelper.GetMonthDropdown();
        // Set defaults
        ViewBag.SelectedYear = currentYear;
        
        // The equipment dropdown is the model, while the year and month lists travel through
        // ViewBag.
        return View(equipmentList);
    }

    [HttpGet]
    public async Task<IActionResult> GetAvailableSECReports(int year)
    {
        try
        {
            // The list is returned as JSON through Ok, and any exception becomes a 500 whose text
            // carries the exception message.
            var list = await _secRepository.GetAvailableSECReports(year);
            
            return Ok(list);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error in GetAvailableSECReports: {ex.Message}");
            return StatusCode(500, "An error occurred: " + ex.Message);
        }
    }

    [HttpGet]
    public async Task<IActionResult> GetYearlySECReport(int year, int pageNumber = 1, int pageSize = 12, string searchText = "")
    {
        try
        {
            // When the caller omits paging, the first page of 12 rows is requested, and an empty
            // searchText is passed on as is.
            var paginatedList = await _secRepository.GetYearlySECReport(year, pageNumber, pageSize, searchText);
            
            // Both a null result and an empty page set the message, but the partial is still
            // rendered with that result, so the shared view must cope with a null model.
            if (paginatedList == null || !paginatedList.Items.Any())
            {
                ViewBag.ErrorMessage = "No data found for the selected criteria";
            }
            
            ViewBag.StaticColumnCount = 0;
            // The view is addressed by full path because it lives in Shared and is reused by other
            // reports.
            return PartialView("~/Views/Shared/_ReportData.cshtml", paginatedList);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error in GetMonthSECReport: {ex.Message}");
            return StatusCode(500, "An error occurred: " + ex.Message);
        }
    }
    
    [HttpGet]
    public async Task<IActionResult> ExportYearlySECReport(int year, string searchText = "")
    {
        try
        {
            // Get all trends data without pagination
            var exportResult = await _secRepository.ExportYearlySECReport(year, searchText);
            

            // Create Excel file
            var stream = ExcelHelper.CreateExcelReport(exportResult, $"SEC Report {year}", ReportType.SEC);
            // Unlike the trends export, an empty result still yields a workbook. The name carries
            // the year and a timestamp with hyphens in place of colons, since colons are not valid
            // in file names.
            return File(stream, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                $"SEC_Report_{year}_{DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss")}.xlsx");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error in ExportMonthSECReport: {ex.Message}");
            return StatusCode(500, "An error occurred: " + ex.Message);
        }
    }
    
    /// <summary>
    /// Binding into HashSet drops repeated equipment ids or months from the form, and the year is
    /// passed through without a range check.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> GenerateSampleExcel(HashSet<int> equipmentIds, HashSet<int> months, int year)
    {
        try
        {
            // Validate input
            if (equipmentIds == null || equipmentIds.Count == 0)
            {
                return BadRequest("Please select at least one equipment.");
            }

            if (months == null || months.Count == 0)
            {
                return BadRequest("Please select at least one month.");
            }

            // Create request DTO for the repository
            var request = new Titan_Core.Models.Dto.SECSampleExcelRequestDto
            {
                EquipmentIds = equipmentIds,
                Months = months,
                Year = year
            };

            // Generate sample data from repository
            var sampleData = await _secRepository.GenerateSampleExcelData(request);
            
            
            // Create Excel file

            var stream = ExcelHelper.CreateExcelReport(sampleData, "SEC Sample Template", ReportType.SEC);
            
            // The template name uses a compact yyyyMMdd_HHmmss stamp, which differs from the
            // export's stamp format.
            return File(stream, 
                "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", 
                $"SEC_Template_{year}_{DateTime.Now:yyyyMMdd_HHmmss}.xlsx");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error in GenerateSampleExcel: {ex.Message}");
            return StatusCode(500, "An error occurred: " + ex.Message);
        }
    }
    
    [HttpPost]
    public async Task<IActionResult> ImportSECData(IFormFile file)
    {
        // The repository returns a pair of success flag and message, and that message is shown to
        // the user either way. Nothing is caught here, so an exception thrown by the import
        // reaches the framework pipeline.
        var result = await _secRepository.ImportSECData(file);
        if (result.Item1)
        {
            return Ok(new { success = true, message = result.Item2 });
        }

        return BadRequest(new { success = false, message = result.Item2 });
    }
}
