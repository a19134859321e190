/*
 * Renders the equipment dashboard. Index sends every card, with no search filter, plus a refresh
 * interval to the view. _EquipmentCards re-renders the cards partial for an optional search term.
 * GetEquipmentDetailedData returns one equipment's details as JSON. All data comes from the
 * injected equipment repository. Both fetch actions catch their own failures: the partial falls
 * back to an empty list, and the JSON action falls back to a 500 with a generic message.
 */
using Microsoft.AspNetCore.Mvc;
using System.Diagnostics;
using Titan_Core.Interfaces;
using Titan_Core.Models.Dto;
using Titan_Core.Helpers;

namespace Titan_Web.Controllers
{
    public class DashboardController : Controller
    {
        private readonly IEquipmentRepository _equipmentRepository;
        
        public DashboardController(IEquipmentRepository equipmentRepository)
        {
            _equipmentRepository = equipmentRepository;
        }

        public async Task<IActionResult> Index()
        {
            var settings = UtilitySettingHelper.GetUtilitySettings();
            // UI_REFRESH_INTERVAL is treated as seconds and multiplied into milliseconds. Zero
            // falls back to 60 seconds, so an unset value gives 60000 and a setting of 15 gives
            // 15000.
            ViewBag.RefreshIntervalMs = (settings.UI_REFRESH_INTERVAL == 0 ? 60 : settings.UI_REFRESH_INTERVAL) * 1000;
            // Null is the same search term _EquipmentCards uses when none is supplied.
            var devices = await _equipmentRepository.GetEquipmentDashboardCards(null);
            return View(devices);
        }

        [HttpGet]
        public async Task<IActionResult> _EquipmentCards(string? searchTerm = null)
        {
            try
            {
                var equipments = await _equipmentRepository.GetEquipmentDashboardCards(searchTerm);
                // With no view name given, MVC resolves the partial by the action name,
                // _EquipmentCards.
                return PartialView(equipments);
            }
            catch (Exception ex)
            {
                // Log the error
                Console.Error.WriteLine($"Error fetching equipment data: {ex.Message}");
                
                // Return an empty list
                return PartialView(new List<EquipmentDashboardCardDto>());
            }
        }

         [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
        public IActionResult Error()
        {
            // The request id prefers the current Activity id and otherwise falls back to the
            // ASP.NET Core trace identifier.
            return View(new ErrorViewModel { RequestId = Activity.Current?.Id ?? HttpContext.TraceIdentifier });
        }

        [HttpGet]
        public async Task<IActionResult> GetEquipmentDetailedData(int equipmentId)
        {
            try
            {
                var equipmentData = await _equipmentRepository.GetEquipmentDetailedData(equipmentId);
                if (equipmentData == null)
                {
                    // A null from the repository becomes a 404 whose JSON body carries a message,
                    // rather than an empty 200.
                    return NotFound(new { message = "Equipment not found" });
                }
                return Json(equipmentData);
            }
            catch (Exception ex)
            {
                // Log the error
                Console.Error.WriteLine($"Error fetching equipment detailed data: {ex.Message}");
                return StatusCode(500, new { message = "Internal server error" });
            }
        }
    }
}
