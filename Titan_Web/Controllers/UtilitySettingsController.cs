/*
 * Handles registration, profile and license-key maintenance, shift-start time, equipment card
 * layout and status queries for the utility settings. Write actions change the injected _settings
 * instance, and several read actions load a fresh copy through
 * UtilitySettingHelper.GetUtilitySettings instead. RegisterUserAndGenerateLicenseKey,
 * RegenerateLicenseKey and ResendLicenseKey change _settings without calling SaveUtilitySettings
 * themselves. UpdateSettings and SaveSettings push the current values through
 * ApolloHelper.UpdateUser and then persist them. SetShiftTime and SaveEquipmentCardLayout persist
 * directly.
 */
using Microsoft.AspNetCore.Mvc;
using Titan_Core.AppVersions;
using Titan_Core.Helpers;
using Titan_Core.Interfaces;
using Titan_Core.Models.Dto;
using Titan_Core.Models.Property;

namespace Titan_Web.Controllers
{
    public class UtilitySettingsController : Controller
    {
        /// <summary>
        /// Settings instance that is mutated and then saved by the POST actions;
        /// IsLicenceExpiryKeyValid also compares against its in-memory EXPIRY_KEY.
        /// </summary>
        private readonly UtilitySettings _settings;
        private readonly IEquipmentDataRepository _equipmentDataRepository;

        public UtilitySettingsController(UtilitySettings settings, IEquipmentDataRepository equipmentDataRepository)
        {
            _settings = settings;
            _equipmentDataRepository = equipmentDataRepository;
        }

        [HttpGet]
        public IActionResult Register()
        {
            // Renders the registration view with an empty model, so no stored values are
            // prefilled.
            return View(new UtilitySettings());
        }

        [HttpGet]
        public IActionResult GetSettingsPopup()
        {
            // Loads a fresh copy and replaces its IP_ADDRESS with the machine's current static
            // IPv4 address before rendering, so the popup shows the live address rather than a
            // stored one.
            var settings = UtilitySettingHelper.GetUtilitySettings();
            settings.IP_ADDRESS = NetworkHelper.GetStaticIPv4Address();
            ViewBag.APP_VERSION = AppVersion.GetCurrentVersion().VERSION;
            return PartialView("_UtilitySettingsPopup", settings);
        }

        [HttpGet]
        public IActionResult GetUserDetails()
        {
            var settings = UtilitySettingHelper.GetUtilitySettings();
            return Ok(new
            {
                userId = settings.USER_ID,
                organizationName = settings.ORGANIZATION_NAME,
                firstName = settings.USER_FIRST_NAME,
                lastName = settings.USER_LAST_NAME,
                email = settings.USER_EMAIL,
                phoneNumber = settings.USER_PHONE_NUMBER
            });
        }

        [HttpPost]
        public async Task<IActionResult> RegisterUserAndGenerateLicenseKey(UtilitySettings model, int shiftStartHour, int shiftStartMinute)
        {
            _settings.ORGANIZATION_NAME = model.ORGANIZATION_NAME;
            _settings.USER_FIRST_NAME = model.USER_FIRST_NAME;
            _settings.USER_LAST_NAME = model.USER_LAST_NAME;
            _settings.USER_EMAIL = model.USER_EMAIL;
            _settings.USER_PHONE_NUMBER = model.USER_PHONE_NUMBER;
            // Folds the shift start into minutes after midnight, e.g. hour 6 and minute 15 give
            // 375; unlike SetShiftTime, no 0–23 or 0–59 check is applied here.
            _settings.ORGANIZATION_SHIFT_START_MINUTES_OFFSET = (shiftStartHour * 60) + shiftStartMinute;
            _settings.SHIFT_UPDATE_TIMESTAMP = DateTime.Now;
            _settings.REGISTRATION_DATE = DateTime.Now;

            // Item1 of the returned tuple is the success flag; on success Item2 becomes USER_ID
            // and Item3 becomes EXPIRY_KEY.
            var registerUserResult = await ApolloHelper.RegisterUser(_settings.ORGANIZATION_NAME, _settings.USER_FIRST_NAME, _settings.USER_LAST_NAME, _settings.USER_EMAIL, _settings.USER_PHONE_NUMBER);
            if (registerUserResult.Item1)
            {
                _settings.USER_ID = registerUserResult.Item2;
                _settings.EXPIRY_KEY = registerUserResult.Item3;
            }
            else
            {
                // The profile and shift fields assigned above stay changed on _settings even when
                // registration fails.
                return BadRequest(new
                {
                    success = false,
                    message = "Failed to Generate License Key"
                });

            }

            return Ok(new
            {
                success = true,
                message = "License Key sent to email"
            });
        }


        [HttpPost]
        public async Task<IActionResult> UpdateSettings(UtilitySettings settings)
        {
            if (settings == null)
            {
                return BadRequest(new
                {
                    success = false,
                    message = "Invalid settings data"
                });
            }

            try
            {
                // Update the settings object with new values
                _settings.ORGANIZATION_NAME = settings.ORGANIZATION_NAME;
                _settings.USER_FIRST_NAME = settings.USER_FIRST_NAME;
                _settings.USER_LAST_NAME = settings.USER_LAST_NAME;
                _settings.USER_EMAIL = settings.USER_EMAIL;
                _settings.USER_PHONE_NUMBER = settings.USER_PHONE_NUMBER;

                // Sends the stored USER_ID and EXPIRY_KEY together with the date decrypted from
                // that key; only the five profile fields come from the request, and shift and
                // layout values are left as they are.
                var result = await ApolloHelper.UpdateUser(_settings.USER_ID, _settings.ORGANIZATION_NAME, _settings.USER_FIRST_NAME, _settings.USER_LAST_NAME, _settings.USER_EMAIL, _settings.USER_PHONE_NUMBER, _settings.EXPIRY_KEY, UtilitySettingHelper.DecryptExpiryLicenseKey(_settings.EXPIRY_KEY));
                if (!result)
                {
                    // The profile fields on _settings are already overwritten at this point, but
                    // nothing is persisted because the save below is skipped.
                    return StatusCode(500, new { success = false, message = "Failed to update user information" });
                }

                var saveResult = UtilitySettingHelper.SaveUtilitySettings(_settings);

                if (!saveResult)
                {
                    return StatusCode(500, new { success = false, message = "Failed to save settings" });
                }

                return Ok(new
                {
                    success = true,
                    message = "Settings updated successfully",
                    settings = _settings
                });
            }
            catch (Exception ex)
            {
                return StatusCode(500, new { success = false, message = "Error updating settings: " + ex.Message });
            }
        }


        [HttpPost]
        public async Task<IActionResult> RegenerateLicenseKey(UtilitySettings settings)
        {
            if (settings == null)
            {
                return BadRequest(new
                {
                    success = false,
                    message = "Invalid settings data"
                });
            }

            try
            {
                // Uses the profile values already held in _settings and passes type 1; a
                // successful result replaces EXPIRY_KEY in memory with Item2.
                var result = await ApolloHelper.ResendLicenseKey(_settings.USER_ID, _settings.ORGANIZATION_NAME, _settings.USER_FIRST_NAME, _settings.USER_LAST_NAME, _settings.USER_EMAIL, _settings.USER_PHONE_NUMBER, 1);
                if (result.Item1)
                {
                    _settings.EXPIRY_KEY = result.Item2;
                }
                else
                {
                    return StatusCode(500, new { success = false, message = "Failed to update user information" });
                }

                return Ok(new { success = true, message = "License Key sent to email" });
            }
            catch (Exception ex)
            {
                return StatusCode(500, new { success = false, message = "Error updating settings: " + ex.Message });
            }
        }

        /// <summary>
        /// The route segment supplies type, which is passed through unchanged to
        /// ApolloHelper.ResendLicenseKey; it is 0 when not bound.
        /// </summary>
        [HttpPost]
        [Route("UtilitySettings/ResendLicenseKey/{type}")]
        public async Task<IActionResult> ResendLicenseKey(UtilitySettings settings, int type = 0)
        {
            if (settings == null)
            {
                return BadRequest(new
                {
                    success = false,
                    message = "Invalid settings data"
                });
            }

            try
            {
                // Update the settings object with new values
                _settings.ORGANIZATION_NAME = settings.ORGANIZATION_NAME;
                _settings.USER_FIRST_NAME = settings.USER_FIRST_NAME;
                _settings.USER_LAST_NAME = settings.USER_LAST_NAME;
                _settings.USER_EMAIL = settings.USER_EMAIL;
                _settings.USER_PHONE_NUMBER = settings.USER_PHONE_NUMBER;

                var result = await ApolloHelper.ResendLicenseKey(_settings.USER_ID, _settings.ORGANIZATION_NAME, _settings.USER_FIRST_NAME, _settings.USER_LAST_NAME, _settings.USER_EMAIL, _settings.USER_PHONE_NUMBER, type);
                if (result.Item1)
                {
                    _settings.EXPIRY_KEY = result.Item2;
                }
                else
                {
                    return StatusCode(500, new { success = false, message = "Failed to update user information" });
                }

                return Ok(new { success = true, message = "License Key sent to email" });
            }
            catch (Exception ex)
            {
                return StatusCode(500, new { success = false, message = "Error updating settings: " + ex.Message });
            }
        }

        [HttpGet]
        public IActionResult IsLicenceExpiryKeyValid([FromQuery] string licenseKey)
        {
            // A null or empty key is rejected before comparison.
            if (string.IsNullOrEmpty(licenseKey))
            {
                return BadRequest(new { success = false, message = "License key is required" });
            }

            // String.Equals is an ordinal, case-sensitive match against the key held in _settings,
            // not against a freshly loaded copy.
            var isValid = licenseKey.Equals(_settings.EXPIRY_KEY);

            if (!isValid)
            {
                return BadRequest(new { success = false, message = "Invalid license key" });
            }

            return Ok(new { success = true, message = "License key is valid" });
        }

        [HttpPost]
        public async Task<IActionResult> SaveSettings()
        {
            // Pushes the current in-memory values, including any key obtained by a register or
            // resend action, and persists them only if this update succeeds.
            var updateResult = await ApolloHelper.UpdateUser(_settings.USER_ID, _settings.ORGANIZATION_NAME, _settings.USER_FIRST_NAME, _settings.USER_LAST_NAME, _settings.USER_EMAIL, _settings.USER_PHONE_NUMBER, _settings.EXPIRY_KEY, UtilitySettingHelper.DecryptExpiryLicenseKey(_settings.EXPIRY_KEY));
            if (!updateResult)
            {
                return BadRequest(new { success = false, message = "Failed to save settings" });
            }

            var result = UtilitySettingHelper.SaveUtilitySettings(_settings);
            if (!result)
            {
                return BadRequest(new { success = false, message = "Failed to save settings" });
            }

            return Ok(new { success = true, message = "Settings saved successfully" });
        }

        [HttpGet]
        public IActionResult GetShiftTime()
        {
            try
            {
                var settings = UtilitySettingHelper.GetUtilitySettings();
                // Stored as minutes after midnight; 450 splits into startHour 450 / 60 = 7 and
                // startMinute 450 % 60 = 30.
                var totalMinutes = settings.ORGANIZATION_SHIFT_START_MINUTES_OFFSET;

                var startHour = totalMinutes / 60;
                var startMinute = totalMinutes % 60;

                return Json(new
                {
                    startHour,
                    startMinute,
                    totalMinutes,
                    success = true
                });
            }
            catch (Exception)
            {
                return StatusCode(500, new { success = false, message = "Error retrieving shift time settings" });
            }
        }

        [HttpPost]
        public IActionResult SetShiftTime(int startHour, int startMinute)
        {
            try
            {
                // Range checks keep the combined offset within 0 to 1439 minutes.
                if (startHour < 0 || startHour > 23)
                {
                    return BadRequest(new { success = false, message = "Start hour must be between 0 and 23" });
                }

                if (startMinute < 0 || startMinute > 59)
                {
                    return BadRequest(new { success = false, message = "Start minute must be between 0 and 59" });
                }

                var totalMinutes = startHour * 60 + startMinute;
                _settings.ORGANIZATION_SHIFT_START_MINUTES_OFFSET = totalMinutes;
                // The timestamp is refreshed on every successful call, even when the time is
                // unchanged.
                _settings.SHIFT_UPDATE_TIMESTAMP = DateTime.Now;

                var result = UtilitySettingHelper.SaveUtilitySettings(_settings);
                // The repository cache is cleared whether or not the save succeeded.
                _equipmentDataRepository.ClearCache();

                // A failed save still returns HTTP 200, with success false and the error message,
                // so callers must check the success field.
                return Ok(new
                {
                    success = result,
                    message = result ? "Shift time settings updated successfully" : "Error updating shift time settings",
                    startHour,
                    startMinute,
                    totalOffsetMinutes = totalMinutes
                });
            }
            catch (Exception)
            {
                return StatusCode(500, new
                {
                    success = false,
                    message = "Error updating shift time settings"
                });
            }
        }

        [HttpGet]
        public IActionResult GetEquipmentCardLayout()
        {
            try
            {
                var settings = UtilitySettingHelper.GetUtilitySettings();
                // A null LayoutItems list is returned as an empty list; a null
                // EQUIPMENT_CARD_LAYOUT throws and ends in the 500 response below.
                return Ok(new { success = true, layoutData = settings.EQUIPMENT_CARD_LAYOUT.LayoutItems ?? new List<EquipmentCardLayoutItemDto>() });
            }
            catch (Exception ex)
            {
                return StatusCode(500, new { success = false, message = "Error retrieving equipment layout: " + ex.Message });
            }
        }

        [HttpGet]
        public IActionResult GetEquipmentLayoutEditor()
        {
            try
            {
                return PartialView("~/Views/Shared/_EquipmentLayoutEditor.cshtml");
            }
            catch (Exception ex)
            {
                return StatusCode(500, new { success = false, message = "Error retrieving equipment layout editor: " + ex.Message });
            }
        }

        [HttpPost]
        public IActionResult SaveEquipmentCardLayout([FromBody] List<EquipmentCardLayoutItemDto> layoutData)
        {
            try
            {
                // Replaces the whole item list rather than merging, and stamps LastUpdated before
                // saving.
                _settings.EQUIPMENT_CARD_LAYOUT.LayoutItems = layoutData;
                _settings.EQUIPMENT_CARD_LAYOUT.LastUpdated = DateTime.Now;
                var saveResult = UtilitySettingHelper.SaveUtilitySettings(_settings);

                // As in SetShiftTime, a failed save is reported through success false inside an
                // HTTP 200 response.
                return Ok(new
                {
                    success = saveResult,
                    message = saveResult ? "Equipment layout saved successfully" : "Error saving equipment layout",
                    layoutData = _settings.EQUIPMENT_CARD_LAYOUT.LayoutItems
                });
            }
            catch (Exception ex)
            {
                return StatusCode(500, new { success = false, message = "Error saving equipment layout: " + ex.Message });
            }
        }

        [HttpGet]
        public IActionResult HasStaticIPAddress()
        {
            return Ok(new
            {
                hasStaticIP = NetworkHelper.HasStaticIPv4Address()
            });
        }

        [HttpGet]
        public IActionResult DaysForLicenseExpiry()
        {
            var expiryKey = UtilitySettingHelper.GetUtilitySettings().EXPIRY_KEY;
            var expiryDate = UtilitySettingHelper.DecryptExpiryLicenseKey(expiryKey);

            return Ok(new
            {
                daysForLicenseExpiry = (expiryDate.Value - DateTime.Now).Days
            });
        }

        [HttpGet]
        public IActionResult GetStorageSpace()
        {
            try
            {
                var storageInfo = UtilitySettingHelper.GetStorageSpaceInfo();

                // A null result becomes a 500; the five named entries are then read directly to
                // build the response.
                if (storageInfo == null)
                {
                    return StatusCode(500, new
                    {
                        success = false,
                        message = "Unable to retrieve storage information"
                    });
                }

                return Ok(new
                {
                    success = true,
                    totalSpaceGB = storageInfo["TotalSizeGB"],
                    freeSpaceGB = storageInfo["FreeSpaceGB"],
                    usedSpaceGB = storageInfo["UsedSpaceGB"],
                    usedPercentage = storageInfo["UsedSpacePercentage"],
                    driveName = storageInfo["DriveName"]
                });
            }
            catch (Exception ex)
            {
                return StatusCode(500, new
                {
                    success = false,
                    message = "Error retrieving storage space: " + ex.Message
                });
            }
        }
    }
}
