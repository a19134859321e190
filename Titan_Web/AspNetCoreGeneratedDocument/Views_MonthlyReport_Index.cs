#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    #nullable restore
using Titan_Web;

#line default
#line hidden
    #nullable disable
    #nullable restore
using Titan_Web.Controllers;

#line default
#line hidden
    #nullable disable
    #nullable restore
using Titan_Core.Models.Enums;

#line default
#line hidden
    #nullable disable
    #nullable restore
using Titan_Core.Models.Dto;

#line default
#line hidden
    #nullable disable
    #nullable restore
using Titan_Core.Models.ViewModels;

#line default
#line hidden
    #nullable disable
    #nullable restore

#line default
#line hidden
    #nullable disable
    // This identifier ties the class to the Index view under Views/MonthlyReport.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/MonthlyReport/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_MonthlyReport_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<List<Titan_Core.Models.Dto.EquipmentDto>>
    #nullable disable
    {
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("reportFilterForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // The scope manager is created on first use and then reused for every tag helper
                // block on the page.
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
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
  
    // The same title is written again as the report card heading further down.
    ViewData["Title"] = "Monthly Report";

    // The two ContainerId values, customEquipmentSelect and yearlyReportYearSelect, are the keys
    // the script looks up in window.commonDropdownInstances. Renaming one here without changing
    // the script leaves that dropdown unreachable from the Filter and Export handlers.
    var equipmentMultiSelectViewModel = new CommonDropdownViewModel
    {
        ContainerId = "customEquipmentSelect",
        SearchInputId = "equipmentSearch",
        SelectedChipsId = "selectedChips",
        OptionsContainerId = "equipmentOptions",
        CheckboxIdPrefix = "option",
        HiddenInputId = "equipmentIds",
        HiddenInputName = "equipmentIds",
        Placeholder = "Search meters...",
        IsMultiSelect = true,
        ShowAllOption = true,
        AllOptionText = "All",
        MaxHeight = "300px",
        CssClass = "equipment-dropdown",
        Items = Model.Select(e => new Titan_Core.Models.ViewModels.SelectListItem
        {
            Text = e.Name + " (" + e.HWID + ")",
            Value = e.EquipmentId.ToString()
        }).ToList()
    };

    // ViewBag.YearList must hold a List of MVC SelectListItem. If it is missing, Select throws
    // ArgumentNullException. If it holds another type, the cast throws InvalidCastException. Items
    // marked Selected become the initial SelectedValues, so the year dropdown opens on the year
    // the controller chose.
    var reportYearSingleSelectViewModel = new CommonDropdownViewModel
    {
        ContainerId = "yearlyReportYearSelect",
        SearchInputId = "yearlyReportYearSearch",
        SelectedChipsId = "selectedYearlyReportYearChips",
        OptionsContainerId = "yearlyReportYearOptions",
        CheckboxIdPrefix = "yearlyReportYearOption",
        HiddenInputId = "yearlyReportYearIds",
        HiddenInputName = "yearlyReportYearIds",
        Placeholder = "Select year...",
        IsMultiSelect = false,
        MaxHeight = "300px",
        CssClass = "equipment-dropdown-single",
        Items = ((List<global::Microsoft.AspNetCore.Mvc.Rendering.SelectListItem>)ViewBag.YearList).Select(m => new Titan_Core.Models.ViewModels.SelectListItem
        {
            Text = m.Text,
            Value = m.Value
        }).ToList(),
        SelectedValues = ((List<global::Microsoft.AspNetCore.Mvc.Rendering.SelectListItem>)ViewBag.YearList).Where(y => y.Selected == true).Select(y => y.Value).ToList()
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
            // The form body is rendered through this callback. It only runs when the tag helpers
            // ask for child content, or through SetOutputContentAsync below.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "ef4dcc1397e7c1cacb44d0d1128d9725e15146036d0a63106ee7a2910deda16e6273", async() => {
                WriteLiteral(@"
                        <div class=""mb-3"">
                            <label for=""equipmentIds"" class=""form-label"">Meters</label>
                            ");
#nullable restore
                       // The shared _CommonDropdown partial renders each dropdown. The script
                       // depends on it registering an instance under the model's ContainerId.
                       Write(await Html.PartialAsync("_CommonDropdown", equipmentMultiSelectViewModel));

#line default
#line hidden
#nullable disable
                WriteLiteral(@"
                        </div>

                        <div class=""mb-3"">
                            <label for=""yearlyReportYearSelect"" class=""form-label"">Year</label>
                            ");
#nullable restore
                       Write(await Html.PartialAsync("_CommonDropdown", reportYearSingleSelectViewModel));

#line default
#line hidden
#nullable disable
                WriteLiteral(@"
                        </div>

                        <div class=""d-grid"">
                            <button type=""button"" id=""filterMonthlyReport"" class=""btn btn-primary generate-report-btn"">
                                <i class=""fas fa-search me-2""></i>Filter
                            </button>
                        </div>

                        <div class=""d-grid mt-2"">
                            <button type=""button"" id=""exportMonthlyReport"" class=""btn btn-outline-success export-report-btn"">
                                <i class=""fas fa-file-export me-2""></i>Export
                            </button>
                        </div>
                    ");
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            // The static id attribute gives the rendered form the id reportFilterForm.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If neither tag helper replaced the form's content, the child markup from the
            // callback is rendered as the content.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // End must pair with the Begin above to restore the enclosing tag helper scope.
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
                                Write(ViewData["Title"]);

#line default
#line hidden
#nullable disable
            WriteLiteral(@"</h5>
                    <div id=""reportLoading"" class=""spinner-border spinner-border-sm text-light d-none"" role=""status"">
                        <span class=""visually-hidden"">Loading...</span>
                    </div>
                </div>
                <div class=""card-body"">
                    <div id=""reportContainer"">
                        <!-- Report data will be loaded here -->
                        <div class=""text-center text-muted my-5"">
                            <i class=""fas fa-chart-bar fa-3x mb-3""></i>
                            <p>Select filters and click ""Filter"" to view monthly report data</p>
                        </div>
                    </div>
                </div>
            </div>
        </div>
    </div>
</div>

");
            DefineSection("Scripts", async() => {
                // The dropdown instance is polled every 50 ms. A timeout stops polling after 2000
                // ms, that is about 40 checks, and logs an error if the instance never appeared.
                WriteLiteral(@"
    <script>
        $(document).ready(function () {
            let currentPage = 1;
            const pageSize = 10;
            
            // Get or wait for the dropdown instance from the partial view
            let equipmentSelect = window.commonDropdownInstances && window.commonDropdownInstances['customEquipmentSelect'];
            
            // If not yet initialized, wait a bit and try again or initialize it
            if (!equipmentSelect) {
                // Wait for the partial view's initialization to complete
                const checkInterval = setInterval(function() {
                    if (window.commonDropdownInstances && window.commonDropdownInstances['customEquipmentSelect']) {
                        equipmentSelect = window.commonDropdownInstances['customEquipmentSelect'];
                        clearInterval(checkInterval);
                    }
                }, 50);
                
                // Fallback timeout after 2 seconds
                set");
                // This text continues the previous literal in the middle of a word. The two are
                // written back to back, so the script reads "setTimeout". The same holds for the
                // later splits inside "for", "removeClass", "'action': '" and "Add form to body".
                WriteLiteral(@"Timeout(function() {
                    if (!equipmentSelect) {
                        clearInterval(checkInterval);
                        console.error('CommonDropdown instance not found for customEquipmentSelect');
                    }
                }, 2000);
            }

            // Get Report function
            function loadReportData(page = 1) {
                currentPage = page;
                const equipmentIds = equipmentSelect.getSelectedValuesAsNumbers();
                const year = window.commonDropdownInstances['yearlyReportYearSelect'].getSelectedValuesAsNumbers()[0];

                if (!year) {
                    alert('Please select all required filters');
                    return;
                }

                // Show loading spinner
                $('#reportLoading').removeClass('d-none');

                $.ajax({
                    url: '");
#nullable restore
                     // The action URL is written inside a single-quoted JavaScript string, so the
                     // route must not contain a single quote.
                     Write(Url.Action("GetReportData", "MonthlyReport"));

#line default
#line hidden
#nullable disable
                // The Filter button always asks for page 1 with 10 rows. The year is required,
                // while an empty meter selection is still sent.
                WriteLiteral(@"',
                    type: 'POST',
                    data: {
                        equipmentIds: equipmentIds,
                        year: year,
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
            
            // Event handler for Get Report button
            $('#filterMonthlyReport').click(function () {
                loadReportData(1); // Reset to first page
            });

            // Event delegation fo");
                // The click handler is bound on document because the pagination links arrive
                // inside reportContainer's replaced HTML. A missing or zero data-page value
                // triggers no request.
                WriteLiteral(@"r pagination clicks
            $(document).on('click', '.page-link', function (e) {
                e.preventDefault();
                const page = $(this).data('page');
                if (page) {
                    loadReportData(page);
                }
            });

            // Export report
            $('#exportMonthlyReport').click(function () {
                const equipmentIds = equipmentSelect.getSelectedValuesAsNumbers();
                const year = window.commonDropdownInstances['yearlyReportYearSelect'].getSelectedValuesAsNumbers()[0];
                
                // Get equipment name for display using the helper method
                const equipmentName = equipmentSelect.getSelectionDisplayName() + "" Equipment"";

                if (!year) {
                    alert('Please select all required filters');
                    return;
                }
                
                // First check if data exists
                $('#reportLoading').removeCl");
                WriteLiteral(@"ass('d-none');
                
                $.ajax({
                    url: '");
#nullable restore
                     Write(Url.Action("GetReportData", "MonthlyReport"));

#line default
#line hidden
#nullable disable
                // Export first requests page 1 with one row, only to find out whether any data
                // exists. It then searches the returned HTML for the exact text "No data found for
                // the selected criteria". If the server's wording changes, this check stops
                // matching and the export goes ahead.
                WriteLiteral(@"',
                    type: 'POST',
                    data: {
                        equipmentIds: equipmentIds,
                        year: year,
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
                        const form = $('<form>', {
                            'method': 'POST',
                            'action");
                WriteLiteral("\': \'");
#nullable restore
                                                       // The export posts to ExportReportData, while the
                                                       // availability check before it uses GetReportData.
                                                       Write(Url.Action("ExportReportData", "MonthlyReport"));

#line default
#line hidden
#nullable disable
                // Each id gets an indexed name, such as equipmentIds[0] and equipmentIds[1], so
                // the server can bind them as one collection. With no meters selected, no
                // equipmentIds inputs are added at all.
                WriteLiteral(@"'
                        });

                        // Add each equipment ID as a separate input for the HashSet
                        equipmentIds.forEach(function(id, index) {
                            $('<input>').attr({
                                'type': 'hidden',
                                'name': 'equipmentIds[' + index + ']',
                                'value': id
                            }).appendTo(form);
                        });
                        
                        $('<input>').attr({
                            'type': 'hidden',
                            'name': 'equipmentName',
                            'value': equipmentName.trim()
                        }).appendTo(form);

                        $('<input>').attr({
                            'type': 'hidden',
                            'name': 'year',
                            'value': year
                        }).appendTo(form);

                        // Add form to ");
                // The temporary form is attached to body before submit and removed right after.
                // The download then happens as a normal form post rather than through ajax.
                WriteLiteral(@"body, submit it, and then remove it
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
        /// <summary>
        /// These helpers are injected when the page is activated, so they are only set once
        /// rendering begins.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<List<Titan_Core.Models.Dto.EquipmentDto>> Html { get; private set; } = default!;
        #nullable disable
    }
}
#pragma warning restore 1591
