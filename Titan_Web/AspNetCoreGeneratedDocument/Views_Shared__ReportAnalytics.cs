/*
 * Writes no markup of its own. It only defines a "Scripts" section holding one inline script, so
 * the layout must render that section: ASP.NET Core raises an error for a defined section that is
 * never rendered or ignored. The page title from ViewData["Title"] is trimmed, JavaScript-encoded
 * and embedded as the report page name, with browser-side fallbacks to the body's data-page-name
 * and then 'Report'. The script waits for a firebaseAnalyticsReady event and checks that analytics
 * initialized. It then attaches listeners that log report generation, exports, filter changes and
 * view duration through firebaseAnalytics.logCustomEvent, each wrapped in try/catch so a failure
 * only reaches the console.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
#nullable restore
#line 1 "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\_ViewImports.cshtml"
using System.Threading.Tasks;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.Rendering;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.ViewFeatures;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\_ViewImports.cshtml"
using Titan_Core.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\_ViewImports.cshtml"
using Titan_Core.Models.Dto;

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
    /// <summary>
    /// Maps this class to "/Views/Shared/_ReportAnalytics.cshtml" for view lookup, and requests a
    /// new type on hot-reload edits.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/_ReportAnalytics.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared__ReportAnalytics : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<
#nullable restore
#line (1,1)-(1,13) "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\Shared\_ReportAnalytics.cshtml"
dynamic

#line default
#line hidden
#nullable disable
    >
    {
        #pragma warning disable 1998
        /// <summary>
        /// Only registers the section. Its body runs later, when the layout renders "Scripts", and
        /// it reads pageTitle through the closure.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 2 "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\Shared\_ReportAnalytics.cshtml"
 // The null-conditional calls make a missing Title give null instead of throwing. A
 // whitespace-only title trims to "".
 string pageTitle = ViewData["Title"]?.ToString()?.Trim();

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\Shared\_ReportAnalytics.cshtml"
// The lambda is stored, not executed here. Its output appears wherever the layout places the
// "Scripts" section.
DefineSection("Scripts", async() => {
                WriteLiteral(@"
    <script>
    (function() {
        'use strict';
        
        // Get page name - prefer server-side value, fallback to body attribute or default
        const reportPageName = '");
#nullable restore
#line 8 "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\Shared\_ReportAnalytics.cshtml"
                          Write(Html.Raw(global::System.Text.Encodings.Web.JavaScriptEncoder.Default.Encode(pageTitle ?? "")));

#line default
#line hidden
#nullable disable
                // Listeners are attached only when the ready event fires, and only to matching
                // elements present at that moment. The event must be dispatched after this script
                // has run. If the event detail is missing, or initialization failed, nothing is
                // tracked.
                WriteLiteral(@"'.trim() || document.body.getAttribute('data-page-name') || 'Report';
        
        window.addEventListener('firebaseAnalyticsReady', (event) => {
            // Check if Firebase initialized successfully
            if (!event.detail || !event.detail.initialized || !window.firebaseAnalytics || !window.firebaseAnalytics.isReady()) {
                console.warn('Firebase Analytics not ready, skipping report analytics tracking');
                return;
            }
            
            // Track report generation
            document.querySelectorAll('.generate-report-btn').forEach(btn => {
                btn.addEventListener('click', () => {
                    try {
                        firebaseAnalytics.logCustomEvent('report_generation', {
                            pageName: reportPageName,
                            reportType: btn.dataset.reportType,
                            dateRange: document.querySelector('#dateRange')?.value,
                            equipmentId:");
                // equipmentId is undefined when no #equipmentSelect exists, because the optional
                // chaining stops at the missing element.
                WriteLiteral(@" document.querySelector('#equipmentSelect')?.value
                        });
                    } catch (error) {
                        console.error('Error logging report generation:', error);
                    }
                });
            });

            // Track report exports
            document.querySelectorAll('.export-report-btn').forEach(btn => {
                btn.addEventListener('click', () => {
                    try {
                        firebaseAnalytics.logCustomEvent('report_export', {
                            pageName: reportPageName,
                            reportType: btn.dataset.reportType,
                            exportFormat: btn.dataset.format,
                            dateRange: document.querySelector('#dateRange')?.value
                        });
                    } catch (error) {
                        console.error('Error logging report export:', error);
                    }
                });
            });

       ");
                // The view timer starts when the ready event is handled, not at page load, and
                // duration is reported in seconds. For example, 90500 ms gives 90.5. Report type
                // comes from the first element with data-report-type.
                WriteLiteral(@"     // Track report view duration
            let reportViewStartTime = Date.now();
            window.addEventListener('beforeunload', () => {
                try {
                    const viewDuration = (Date.now() - reportViewStartTime) / 1000;
                    firebaseAnalytics.logCustomEvent('report_view_duration', {
                        pageName: reportPageName,
                        reportType: document.querySelector('[data-report-type]')?.dataset.reportType,
                        durationSeconds: viewDuration
                    });
                } catch (error) {
                    console.error('Error logging report view duration:', error);
                }
            });

            // Track report filter changes
            document.querySelectorAll('.report-filter').forEach(filter => {
                filter.addEventListener('change', () => {
                    try {
                        firebaseAnalytics.logCustomEvent('report_filter_change', {
        ");
                // One event per change on each .report-filter element, carrying that control's
                // name and current value.
                WriteLiteral("                    pageName: reportPageName,\r\n                            " +
                "filterType: filter.name,\r\n                            filterValue: filter.value\r" +
                "\n                        });\r\n                    } catch (error) {\r\n           " +
                "             console.error(\'Error logging report filter change:\', error);\r\n       " +
                "             }\r\n                });\r\n            });\r\n        });\r\n    })();\r\n    <" +
                "/script>\r\n");
            }
            );
        }
        #pragma warning restore 1998
        /// <summary>
        /// Injected by the view activator. Of these helpers, only Html is used, to emit the encoded
        /// title.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
