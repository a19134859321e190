#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    #line 1 "D:\Project\Titan v2\Titan\titan-web\Views\_ViewImports.cshtml"

    #line default
    #line hidden
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using Titan_Core.Models.Dto;
    using System.Linq;
#nullable restore
    #line 1 "D:\Project\Titan v2\Titan\titan-web\Views\LiveReport\Index.cshtml"
    using Titan_Core.Models.ViewModels;

#line default
#line hidden
#nullable disable
    // Live report page for one meter over a date-time range. A script fetches report pages via
    // AJAX and exports via a form POST.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/LiveReport/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_LiveReport_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<List<EquipmentDto>>
    #nullable disable
    {
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("reportFilterForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created lazily and kept per page instance. It keeps Begin and End scopes paired for
        /// nested tag content.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Renders the page. Model must not be null, because Model.Select would throw. StartDate,
        /// EndDate and DataRetentionDays come from ViewBag.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 3 "D:\Project\Titan v2\Titan\titan-web\Views\LiveReport\Index.cshtml"
  
    ViewData["Title"] = "Live Report";
    
    // Single-select meter dropdown with no preset selection. Its ContainerId, equipmentSelect, is
    // the key the script polls for in window.commonDropdownInstances.
    var equipmentSingleSelectViewModel = new CommonDropdownViewModel
    {
        ContainerId = "equipmentSelect",
        SearchInputId = "equipmentSearch",
        SelectedChipsId = "selectedChip",
        OptionsContainerId = "equipmentOptions",
        CheckboxIdPrefix = "option",
        HiddenInputId = "equipmentId",
        HiddenInputName = "equipmentId",
        Placeholder = "Search meter...",
        IsMultiSelect = false,
        MaxHeight = "300px",
        CssClass = "equipment-dropdown-single",
        Items = Model.Select(e => new global::Titan_Core.Models.ViewModels.SelectListItem()
        {
            // Builds "Name (HWID)" by concatenation, where a null part becomes empty; for example,
            // HWID null gives "Meter A ()".
            Text = e.Name + " (" + e.HWID + ")",
            Value = e.EquipmentId.ToString()
        }).ToList()
    };

#line default
#line hidden
#nullable disable
            WriteLiteral(@"


<div class=""container-fluid"">
    <div class=""row"">
        <!-- Filters - Left side -->
        <div class=""filter-panel"">
            <div class=""card"">
                <div class=""card-header"">
                    <h5 class=""mb-0"">Filters</h5>
                </div>
                <div class=""card-body"">
                    ");
            // The content lambda runs when the runner requests child content. The id string must
            // stay unique per tag occurrence.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "c7c449e70fca8f593660424a960ed34cd9a158cdc3d161bacbe929ac3c3018cd5168", async() => {
                WriteLiteral(@"
                        <div class=""mb-3"">
                            <label for=""equipmentId"" class=""form-label"">Meters</label>
                            ");
#nullable restore
#line 38 "D:\Project\Titan v2\Titan\titan-web\Views\LiveReport\Index.cshtml"
                       // The ContainerId and hidden input name (equipmentId) of this dropdown are
                       // what the script and the form rely on.
                       Write(await Html.PartialAsync("_CommonDropdown", equipmentSingleSelectViewModel));

#line default
#line hidden
#nullable disable
                WriteLiteral(@"
                        </div>

                        <div class=""mb-3"">
                            <label for=""startDate"" class=""form-label"">Start Date &amp; Time</label>
                            <div class=""d-flex justify-content-between p-2 border rounded""> 
                                <span id=""startDateDisplayValue""></span> 
                                <input type=""datetime-local"" class=""date-picker-icon-only"" id=""startDate"" name=""startDate"" class=""form-control""");
                // The prefix carries the line break and indent, so value starts on its own line in
                // the rendered tag.
                BeginWriteAttribute("value", "\r\n                                    value=\"", 2074, "\"", 2137, 1);
#nullable restore
#line 47 "D:\Project\Titan v2\Titan\titan-web\Views\LiveReport\Index.cshtml"
// When ViewBag.StartDate is null, Razor drops the whole value attribute, so the input starts empty
// and the span shows "Select start date". Non-null values are HTML-encoded. The browser shows a
// value only if it is in datetime-local format.
WriteAttributeValue("", 2119, ViewBag.StartDate, 2119, 18, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(@" required />
                            </div>
                        </div>

                        <div class=""mb-1"">
                            <label for=""endDate"" class=""form-label"">End Date &amp; Time</label>
                            <div class=""d-flex justify-content-between p-2 border rounded""> 
                                <span id=""endDateDisplayValue""></span> 
                                <input type=""datetime-local"" class=""date-picker-icon-only"" id=""endDate"" name=""endDate"" class=""form-control""");
                BeginWriteAttribute("value", "\r\n                                    value=\"", 2669, "\"", 2730, 1);
#nullable restore
#line 56 "D:\Project\Titan v2\Titan\titan-web\Views\LiveReport\Index.cshtml"
// Same rule as the start date: a null ViewBag.EndDate omits the value attribute.
WriteAttributeValue("", 2714, ViewBag.EndDate, 2714, 16, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(@" required />
                            </div>
                        </div>
                        <div class=""mb-3"">
                            <small class=""text-muted""><i class=""fas fa-info-circle me-1""></i>Only past ");
#nullable restore
#line 60 "D:\Project\Titan v2\Titan\titan-web\Views\LiveReport\Index.cshtml"
                                                                                                   // This shows the retention days from the server. The
                                                                                                   // picker limit is a separate, fixed 90 days in the
                                                                                                   // script, so changing one does not move the other.
                                                                                                   Write(ViewBag.DataRetentionDays);

#line default
#line hidden
#nullable disable
                // Both buttons are type="button", so only the script acts on clicks.
                WriteLiteral(@" days data is available</small>
                        </div>

                        <div class=""d-grid"">
                            <button type=""button"" id=""filterLiveReport"" class=""btn btn-primary generate-report-btn"">
                                <i class=""fas fa-search me-2""></i>Filter
                            </button>
                        </div>

                        <div class=""d-grid mt-2"">
                            <button type=""button"" id=""exportLiveReport"" class=""btn btn-outline-success export-report-btn"">
                                <i class=""fas fa-file-export me-2""></i>Export
                            </button>
                        </div>
                    ");
            }
            );
            // The form helpers must be added before the run, and End must pair with the Begin
            // above.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(@"
                </div>
            </div>
        </div>

        <!-- Report - Right side -->
        <div style=""width: 80%;"">
            <div class=""card"">
                <div class=""card-header d-flex justify-content-between align-items-center"">
                    <h5 class=""mb-0"">");
#nullable restore
#line 93 "D:\Project\Titan v2\Titan\titan-web\Views\LiveReport\Index.cshtml"
                                Write(ViewData["Title"]);

#line default
#line hidden
#nullable disable
            // reportContainer is replaced by each response, and the reportLoading spinner is
            // toggled around each request.
            WriteLiteral(@"</h5>
                    <div id=""reportLoading"" class=""spinner-border spinner-border-sm text-light d-none"" role=""status"">
                        <span class=""visually-hidden"">Loading...</span>
                    </div>
                </div>
                <div class=""card-body"">
                    <div id=""reportContainer"">
                        <!-- Report data will be loaded here -->
                        <div class=""text-center text-muted my-5"">
                            <i class=""fas fa-chart-line fa-3x mb-3""></i>
                            <p>Select filters and click ""Filter"" to view live report data</p>
                        </div>
                    </div>
                </div>
            </div>
        </div>
    </div>
</div>

");
            // The layout must render or ignore the Scripts section, or the request fails after
            // rendering.
            DefineSection("Scripts", async() => {
                // setupDateConstraints is called above its definition, which works because
                // function declarations are hoisted. The display spans show "YYYY-MM-DD HH:mm" in
                // local time, or a prompt when an input is empty. The auto-hide uses one timer
                // shared by both inputs. Leaving an input starts a 100 ms timer; entering either
                // input or changing a value cancels it. When it fires, it blurs the input and
                // dispatches a synthetic mousedown on the body. The equipment dropdown is polled
                // every 50 ms for up to 2000 ms, about 40 checks.
                WriteLiteral(@"
    <script>
        $(document).ready(function () {
            let currentPage = 1;
            const pageSize = 10;
            const maxDateRangeDays = 90;
            let datePickerTimeout = null;
            let isMouseOverPicker = false;

            function formatDate(date) {
                const pad = n => n.toString().padStart(2, '0');

                return date.getFullYear() + '-' +
                    pad(date.getMonth() + 1) + '-' +
                    pad(date.getDate()) + ' ' +
                    pad(date.getHours()) + ':' +
                    pad(date.getMinutes());
            }

            function updateFilterDateDisplay() {
                const endDateVal = $('#endDate').val();
                const startDateVal = $('#startDate').val();
                if (endDateVal) {
                    const endDate = new Date(endDateVal);
                    $('#endDateDisplayValue').text(formatDate(endDate));
                } else {
                    $('#endDateDisplayValue').text('Select end date');
                }

                if (startDateVal) {
                    const startDate = new Date(startDateVal);
                    $('#startDateDisplayValue').text(formatDate(startDate));
                } else {
                    $('#startDateDisplayValue').text('Select start date');
                }
            }

            updateFilterDateDisplay();
            
            // Setup date picker auto-hide on blur
            function setupDatePickerAutoHide() {
                $('#startDate, #endDate').on('mouseenter', function() {
                    isMouseOverPicker = true;
                    if (datePickerTimeout) {
                        clearTimeout(datePickerTimeout);
                        datePickerTimeout = null;
                    }
                });
                
                $('#startDate, #endDate').on('mouseleave', function() {
                    isMouseOverPicker = false;
                    const input = this;
                    datePickerTimeout = setTimeout(function() {
                        if (!isMouseOverPicker) {
                            input.blur();
                            // Trigger a click outside to close the picker
                            const clickEvent = new MouseEvent('mousedown', {
                                bubbles: true,
                                cancelable: true,
                                view: window
                            });
                            document.body.dispatchEvent(clickEvent);
                        }
                    }, 100);
                });
                
                $('#startDate, #endDate').on('change', function() {
                    if (datePickerTimeout) {
                        clearTimeout(datePickerTimeout);
                        datePickerTimeout = null;
                    }
                    updateFilterDateDisplay();
                });
            }
            
            // Setup date constraints
            setupDateConstraints();
            setupDatePickerAutoHide();
            
            // Get or wait for the dropdown instance from the partial view
            let equipmentSelect = window.commonDropdownInstances && window.commonDropdownInstances['equipmentSelect'];
            
            // If not yet initialized, wait a bit and try again
            if (!equipmentSelect) {
                // Wait for the partial view's initialization to complete
                const checkInterval = setInterval(function() {
                    if (window.commonDropdownInstances && window.commonDropdownInstances['equipmentSelect']) {
                        equipmentSelect = window.commonDropdownInstances['equipmentSelect'];
                        clearInterval(checkInterval);
                    }
                }, 50);
                
                // Fallback timeout after 2 seconds
                setTimeout(function() {
                    if (!equipmentSelect) {
                        clearInterval(checkInterval);
                        console.error('CommonDropdown instance not found for equipmentSelect');
                    }
                }, 2000);
            }

            // Get Report function
            function loadReportData(page = 1) {
                currentPage = page;
                const equipmentId = equipmentSelect.getSelectedValues()[0]; // Get first (only) selected value
                const startDate = $('#startDate').val();
                const endDate = $('#endDate').val();

                if (!equipmentId || !startDate || !endDate) {
                    alert('Please select all required filters');
                    return;
                }

                // Show loading spinner
                $('#reportLoading').removeClass('d-none');

                $.ajax({
                    url: '");
#nullable restore
#line 210 "D:\Project\Titan v2\Titan\titan-web\Views\LiveReport\Index.cshtml"
                     // The server-resolved URL is embedded in a single-quoted JS string and shared
                     // with the export probe.
                     Write(Url.Action("GetReportData", "LiveReport"));

#line default
#line hidden
#nullable disable
                // The minimum is maxDateRangeDays (90) before now, and the maximum is now. The
                // local-time shift subtracts getTimezoneOffset minutes times 60000; for example,
                // an offset of -120 adds 7,200,000 ms, so toISOString prints local wall-clock
                // time. slice(0, 16) keeps "YYYY-MM-DDTHH:mm", the format datetime-local accepts.
                // validateDateRange allows equal start and end. Empty inputs give Invalid Date,
                // which compares false, so Filter shows the range alert before any required-field
                // check.
                WriteLiteral(@"',
                    type: 'POST',
                    data: {
                        equipmentId: equipmentId,
                        startDate: startDate,
                        endDate: endDate,
                        pageNumber: page,
                        pageSize: pageSize
                    },
                    success: function (response) {
                        $('#reportContainer').html(response);
                        $('#reportLoading').addClass('d-none');
                    },
                    error: function (xhr, status, error) {
                        $('#reportContainer').html('<div class=""alert alert-danger"">Error loading report: ' + error + '</div>');
                        $('#reportLoading').addClass('d-none');
                    }
                });
            }

            // Function to set date constraints
            function setupDateConstraints() {
                const currentDate = new Date();
                const ninetyDaysAgo = new Date();
                ninetyDaysAgo.setDate(currentDate.getDate() - maxDateRangeDays);

                // Format dates for datetime-local input, in the browser's local time
                const formatDate = (date) => {
                    return new Date(date.getTime() - date.getTimezoneOffset() * 60000).toISOString().slice(0, 16);
                };
                
                // Set min/max constraints for both date inputs
                $('#startDate, #endDate').attr({
                    'min': formatDate(ninetyDaysAgo),
                    'max': formatDate(currentDate)
                });
            }
            
            // Function to validate date range
            function validateDateRange() {
                const startDate = new Date($('#startDate').val());
                const endDate = new Date($('#endDate').val());
                return startDate <= endDate;
            }
            
            // Event handler for Get Report button
            $('#filterLiveReport').click(function () {
                // Validate date range for export
                if (!validateDateRange()) {
                    alert('End date must be after start date');
                    return;
                }
                
                loadReportData(1); // Reset to first page
                
            });

            // Event delegation for pagination clicks
            $(document).on('click', '.page-link', function (e) {
                e.preventDefault();
                const page = $(this).data('page');
                if (page) {
                    loadReportData(page);
                }
            });

            // Export report
            $('#exportLiveReport').click(function () {
                const equipmentId = equipmentSelect.getSelectedValues()[0]; // Get first (only) selected value
                const equipmentName = equipmentSelect.getSelectionDisplayName();
                const startDate = $('#startDate').val();
                const endDate = $('#endDate').val();

                if (!equipmentId || !startDate || !endDate) {
                    alert('Please select all required filters');
                    return;
                }
                
                // Validate date range for export
                if (!validateDateRange()) {
                    alert('End date must be after start date');
                    return;
                }

                // First check if data exists
                $('#reportLoading').removeClass('d-none');
                
                $.ajax({
                    url: '");
#nullable restore
#line 313 "D:\Project\Titan v2\Titan\titan-web\Views\LiveReport\Index.cshtml"
                     Write(Url.Action("GetReportData", "LiveReport"));

#line default
#line hidden
#nullable disable
                // Export is allowed only when the probe's HTML lacks the exact phrase "No data
                // found for the selected criteria". That text must match the server output; if it
                // differs, exports run for empty ranges.
                WriteLiteral(@"',
                    type: 'POST',
                    data: {
                        equipmentId: equipmentId,
                        startDate: startDate,
                        endDate: endDate,
                        pageNumber: 1,
                        pageSize: 1  // We just need to know if any data exists
                    },
                    success: function (response) {
                        $('#reportLoading').addClass('d-none');
                        
                        // Check if the response contains the ""No data found"" message
                        if (response.includes('No data found for the selected criteria')) {
                            alert('No data available to export for the selected criteria.');
                            return;
                        }
                        
                        // If we got here, data exists, so proceed with export
                        const url = `");
#nullable restore
#line 338 "D:\Project\Titan v2\Titan\titan-web\Views\LiveReport\Index.cshtml"
                               // This is the real export endpoint, submitted as a normal form POST
                               // so the browser handles the download.
                               Write(Url.Action("ExportReportData", "LiveReport"));

#line default
#line hidden
#nullable disable
                // The filters go into both the query string and the hidden inputs with identical
                // values, so binding gets the same result from either source. Each value is
                // inserted into the query string exactly as read from its input.
                WriteLiteral(@"?equipmentId=${equipmentId}&startDate=${startDate}&endDate=${endDate}`;

                        // Create a form to submit the export request
                        const form = $('<form>', {
                            'method': 'POST',
                            'action': url
                        });

                        $('<input>').attr({
                            'type': 'hidden',
                            'name': 'equipmentId',
                            'value': equipmentId
                        }).appendTo(form);
                        
                        // Add equipment name as a custom parameter for the export filename
                        $('<input>').attr({
                            'type': 'hidden',
                            'name': 'equipmentName',
                            'value': equipmentName.trim()
                        }).appendTo(form);

                        $('<input>').attr({
                            'type': 'hidden',
                            'name': 'startDate',
                            'value': startDate
                        }).appendTo(form);

                        $('<input>').attr({
                            'type': 'hidden',
                            'name': 'endDate',
                            'value': endDate
                        }).appendTo(form);

                        // Add form to body, submit it, and then remove it
                        $('body').append(form);
                        form.submit();
                        form.remove();
                    },
                    error: function (xhr, status, error) {
                        $('#reportLoading').addClass('d-none');
                        alert('Error checking data availability: ' + error);
                    }
                });
            });
        });
    </script>
");
            }
            );
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        /// <summary>
        /// Url resolves the embedded action URLs and is set before ExecuteAsync runs.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Html renders the dropdown partial.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<List<EquipmentDto>> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
