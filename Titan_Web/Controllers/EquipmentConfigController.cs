/*
 * Backs the equipment configuration screen. Index returns the shell view, and
 * AutoDiscoveredDevices and ConfiguredDevices fill its two partial lists. Other actions look up
 * equipment by hardware id, save a configuration, connect a meter, check whether data has arrived,
 * and test name uniqueness, all through the injected repository. Lookup and write failures come
 * back as 200 responses with a success flag and message, so callers must read success rather than
 * the status code. A missing description in ConfigureDevice is the one case that gets a 400.
 */
using Microsoft.AspNetCore.Mvc;
using Titan_Core.Helpers;
using Titan_Core.Interfaces;
using Titan_Core.Models.Dto;
using Titan_Core.Models.Enums;
using Titan_Core.Models.Master;

namespace Titan_Web.Controllers
{
    public class EquipmentConfigController : Controller
    {
        private readonly IEquipmentRepository _equipmentRepository;

        public EquipmentConfigController(IEquipmentRepository equipmentRepository)
        {
            _equipmentRepository = equipmentRepository;
        }

        public IActionResult Index()
        {
            return View();
        }

        public async Task<IActionResult> GetEquipmentDetailsByHWID(string hwid)
        {
            var equipment = await _equipmentRepository.GetEquipmentByHWIDForConfiguration(hwid);
            if (equipment == null)
            {
                // A missing device is reported inside a 200 response with success false, not as a
                // 404.
                return Ok(new { success = false, message = "Equipment not found" });
            }
            return Ok(new { success = true, data = equipment });
        }

        public async Task<IActionResult> AutoDiscoveredDevices()
        {
            var devices = await _equipmentRepository.GetAutoDiscoveredEquipments();
            return PartialView("_AutoDiscoveredDevices", devices);
        }

        public async Task<IActionResult> ConfiguredDevices(string searchPagination, int pageNumber = 1, int pageSize = 10)
        {
            // searchPagination is passed through as the search text. Paging defaults to page 1
            // with 10 items.
            var pagedEquipments = await _equipmentRepository.GetConfiguredEquipments(searchPagination,pageNumber,pageSize);
            return PartialView("_ConfiguredDevices", pagedEquipments);
        }

        [HttpPost]
        public async Task<IActionResult> ConfigureDevice(int equipmentId, string hwid, string name, string description, int? sequenceNo = null)
        {
            // Description is the only field checked here; name and hwid go to the repository
            // exactly as received.
            if (string.IsNullOrEmpty(description))
            {
                return BadRequest("Description is required");
            }

            // The DTO is always marked as configured and connected. An omitted sequenceNo becomes
            // int.MaxValue, so a device saved without one gets SequenceNo 2147483647.
            var equipment = new EquipmentDto
            {
                EquipmentId = equipmentId,
                HWID = hwid,
                Name = name,
                Description = description,
                SequenceNo = sequenceNo ?? int.MaxValue,
                IsConfigured = true,
                Status = EquipmentStatus.EquipmentConnected
            };

            // A null result from the repository is the only failure signal checked here.
            EquipmentMaster? result = await _equipmentRepository.AddUpdateEquipment(equipment);
            if (result == null)
            {
                return Ok(new { success = false, message = "Failed to configure device" });
            }
            return Ok(new { success = true, message = "Device configured successfully" });
        }

        public async Task<IActionResult> IsEquipmentNameExists(string name, int excludeId = 0)
        {
            var exists = await _equipmentRepository.EquipmentNameExists(name, excludeId);
            // The result is inverted: Json(true) means the name is free and Json(false) means it
            // is taken. The excludeId parameter defaults to 0.
            return Json(!exists);
        }

        [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
        public IActionResult Error()
        {
            return View(new ErrorViewModel { RequestId = System.Diagnostics.Activity.Current?.Id ?? HttpContext.TraceIdentifier });
        }


        [HttpPost]
        public async Task<IActionResult> ConnectMeter([FromBody] EquipmentDto device)
        {
            // ConnectEquipment returns a pair: Item1 is the success flag and Item2 is a message,
            // which is passed straight to the client on failure.
            var connectResult = await _equipmentRepository.ConnectEquipment(device);
            if (!connectResult.Item1)
            {
                return Ok(new { success = false, message = connectResult.Item2 });
            }
            return Ok(new { success = true, message = "Meter connected successfully" });
        }

        [HttpGet]
        public async Task<IActionResult> HasEquipmentSentData([FromQuery] string hwid)
        {
            // The response body has a single boolean property, hasData.
            var hasData = await _equipmentRepository.HasEquipmentSentData(hwid);
            return Ok(new { hasData });
        }
    }
}
