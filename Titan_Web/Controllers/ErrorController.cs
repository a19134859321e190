/*
 * Handles the two error routes. HttpStatusCodeHandler renders pages for status codes re-executed
 * by ASP.NET Core's status-code middleware, and Error renders the page for unhandled exceptions
 * caught by the exception handler middleware. Each reads the request feature its middleware sets
 * and still works when that feature is absent. Static asset paths get a bare 404 without a page.
 * Other 404s get the NotFound view. Any other code gets the Error view with a request id.
 */
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Mvc;
using Titan_Core.Models.Dto;

namespace Titan_Web.Controllers
{
    public class ErrorController : Controller
    {
        private readonly ILogger<ErrorController> _logger;
        
        public ErrorController(ILogger<ErrorController> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Matches by file extension, ignoring case. A null or empty path counts as not static, so
        /// "/css/site.CSS" matches and "/Home" does not.
        /// </summary>
        private bool IsStaticFile(string? path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            
            var staticExtensions = new[] { ".css", ".js", ".png", ".jpg", ".jpeg", ".gif", ".ico", 
                                         ".svg", ".woff", ".woff2", ".ttf", ".eot", ".map" };
            return staticExtensions.Any(ext => path.EndsWith(ext, StringComparison.OrdinalIgnoreCase));
        }

        [Route("Error/{statusCode}")]
        public IActionResult HttpStatusCodeHandler(int statusCode)
        {
            var statusCodeData = HttpContext.Features.Get<IStatusCodeReExecuteFeature>();
            // The re-execute feature is absent when the route is requested directly. The path then
            // becomes empty and falls through to the view handling below.
            var originalPath = statusCodeData?.OriginalPath ?? "";

            // Don't show view for static files
            if (IsStaticFile(originalPath))
            {
                _logger.LogDebug("Static file 404 occurred. Path = {Path}", originalPath);
                // A static path gets a bare NotFound result with no view body.
                return NotFound();
            }

            if (statusCode == 404)
            {
                ViewBag.ErrorMessage = "Sorry, the resource you requested could not be found";
                _logger.LogWarning("404 error occurred. Path = {Path}", 
                    originalPath);
                    
                return View("NotFound");
            }

            // Any code other than 404 shows the generic Error view. The status code itself is not
            // passed to the model.
            return View("Error", new ErrorViewModel 
            { 
                RequestId = System.Diagnostics.Activity.Current?.Id ?? HttpContext.TraceIdentifier 
            });
        }

        [Route("Error")]
        [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
        public IActionResult Error()
        {
            var exceptionHandlerPathFeature = 
                HttpContext.Features.Get<IExceptionHandlerPathFeature>();

            // The feature is present only when the exception handler re-executed the request, so a
            // direct visit logs nothing.
            if (exceptionHandlerPathFeature != null)
            {
                _logger.LogError(exceptionHandlerPathFeature.Error,
                    "Error occurred at {Path}",
                    exceptionHandlerPathFeature.Path);
            }
            
            return View(new ErrorViewModel 
            { 
                RequestId = System.Diagnostics.Activity.Current?.Id ?? HttpContext.TraceIdentifier 
            });
        }
    }
}
