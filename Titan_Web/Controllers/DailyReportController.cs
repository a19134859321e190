/*
 * Serves the daily equipment report page. Index loads the equipment picker and the month and year
 * dropdowns. The two POST actions take the chosen equipment ids with a month and year.
 * GetReportData fetches one page from the report repository and renders it into a shared partial.
 * ExportReportData fetches the rows without paging and returns them as an Excel workbook. Nothing
 * is kept between requests apart from the two injected repositories.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Titan_Core.Helpers;
using Titan_Core.Interfaces;
using Titan_Core.Models.Enums;
using Titan_Core.Models.Dto;
using Titan_Core.Models.Master;
using Titan_Core.Models.Property;

namespace Titan_Web.Controllers
{
    public class DailyReportController : Controller
    {
        private readonly IEquipmentRepository _equipmentRepository;
        private readonly IReportRepository _reportRepository;

        public DailyReportController(IEquipmentRepository equipmentRepository, IReportRepository reportRepository)
        {
            _equipmentRepository = equipmentRepository;
            _reportRepository = reportRepository;
        }

        public async Task<IActionResult> Index()
        {
            List <EquipmentDto> equipments = await _equipmentRepository.GetEquipmentDropdown();

            // The dropdowns default to the server's local current month and year, and these values
            // are also passed to the view as the initial selection.
            int currentMonth = DateTime.Now.Month;
            int currentYear = DateTime.Now.Year;
            var settings = UtilitySettingHelper.GetUtilitySettings();

            ViewBag.MonthList = DateDropdownHelper.GetMonthDropdown(currentMonth);
            // The year list starts at the year of REGISTRATION_DATE from the utility settings and
            // ends at the current year.
            ViewBag.YearList = DateDropdownHelper.GetYearDropdown(settings.REGISTRATION_DATE.Year, currentYear, true);
            ViewBag.SelectedMonth = currentMonth;
            ViewBag.SelectedYear = currentYear;

            return View(equipments);
        }

        [HttpPost]
        public async Task<IActionResult> GetReportData(HashSet<int> equipmentIds, int month, int year, int pageNumber = 1, int pageSize = 10)
        {
            try
            {
                var reportData = await _reportRepository.GetEquipmentDailyReport(equipmentIds, month, year, pageNumber, pageSize);

                // A null or empty result still renders the same partial, with ErrorMessage set for
                // the view. When reportData is null, the partial receives a null model.
                if (reportData == null || !reportData.Items.Any())
                {
                    ViewBag.ErrorMessage = "No data found for the selected criteria";
                    // StaticColumnCount is set on both branches, so the partial sees the same
                    // value whether or not rows came back.
                    ViewBag.StaticColumnCount = 5;
                    return PartialView("~/Views/Shared/_ReportData.cshtml", reportData);
                }

                ViewBag.StaticColumnCount = 5;
                return PartialView("~/Views/Shared/_ReportData.cshtml", reportData);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in GetReportData: " + ex.Message);
                // The exception message is copied into the 500 response body as well as being
                // written to the console.
                return StatusCode(500, "An error occurred: " + ex.Message);
            }
        }

        [HttpPost]
        public async Task<IActionResult> ExportReportData(HashSet<int> equipmentIds, int month, int year)
        {
            try
            {
                var exportData = await _reportRepository.ExportEquipmentDailyReport(equipmentIds, month, year);

                // Unlike GetReportData, an empty export gets a 404 text response instead of a
                // rendered view.
                if (exportData == null || !exportData.Any())
                {
                    return StatusCode(404, "No data found for the selected criteria");
                }

                var excelFile = ExcelHelper.CreateExcelReport(exportData, "Daily Report", ReportType.Daily);
                // The file name uses server local time with hyphens in the time part, so an export
                // at 14:05:09 ends in 14-05-09.xlsx.
                return File(excelFile, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", $"Daily_Report_{DateTime.Now:yyyy-MM-dd HH-mm-ss}.xlsx");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in ExportReportData: " + ex.Message);
                return StatusCode(500, "An error occurred: " + ex.Message);
            }
        }
    }
}
