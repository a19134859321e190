/*
 * Exposes the running application version and drives the upgrade flow: IsUpgradeAvailable reports
 * the latest version, StartUpgradeDownloadProcess fetches the package, and StartUpgradeProcess
 * launches the upgrade.
 */
using Microsoft.AspNetCore.Mvc;
using Titan_Core.AppVersions;
using Titan_Core.Helpers;

namespace Titan_Web.Controllers
{
    public class VersionController : Controller
    {
        [HttpGet]
        public IActionResult GetCurrentAppVersion()
        {
            var version = AppVersion.GetCurrentVersion();
            return Ok(new { version = version.VERSION });
        }

        [HttpGet]
        public async Task<IActionResult> IsUpgradeAvailable()
        {
            var result = await UpgradeHelper.IsUpgradeAvailable();
            return Ok(new { success = result.Item1, latestVersion = result.Item2 });
        }

        [HttpPost]
        public async Task<IActionResult> StartUpgradeDownloadProcess()
        {
            var result = await UpgradeHelper.DownloadLatestUpgradePackage();
            return Ok(new { success = result });
        }

        [HttpPost]
        public IActionResult StartUpgradeProcess()
        {
            // Returns success true whenever the call returns without throwing.
            UpgradeHelper.StartUpgradeProcess();
            return Ok(new { success = true });
        }
    }
}
