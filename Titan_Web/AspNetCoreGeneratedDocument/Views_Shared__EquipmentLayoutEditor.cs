/*
 * Renders a modal dialog for laying out a meter card: on the left, an SVG preview with five rows
 * of empty name and unit text slots; on the right, a form with five select lists that all offer
 * the same five parameter options. ExecuteAsync writes the static markup and stamps the current
 * server time into the preview. It then builds the form through the tag-helper pipeline: the
 * form's body is a callback that loops i from 1 to 5, and for each select it runs one option tag
 * helper per entry in the options list. The index i is the only link between a select
 * (parameterKey_i, data-param=i) and its preview row (preview-parami-displayName /
 * preview-parami-unit). Each option carries its key as value and its display name and unit as data
 * attributes. The dynamic page model is never read.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Collections.Generic;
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
    /// The Identifier metadata ties this class to the view path
    /// "/Views/Shared/_EquipmentLayoutEditor.cshtml", which is the name callers use to render it as
    /// a partial. CreateNewOnMetadataUpdate makes a hot-reload edit produce a new type rather than
    /// patch this one.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/_EquipmentLayoutEditor.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared__EquipmentLayoutEditor : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<
#nullable restore
#line (1,1)-(1,13) "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\Shared\_EquipmentLayoutEditor.cshtml"
dynamic

#line default
#line hidden
#nullable disable
    >
    {
        /// <summary>
        /// Holds the context of the tag helper being built right now. The nested Begin calls (form,
        /// then each option) replace it, and each End call restores the enclosing one. That restore
        /// is what puts the form's context back in place before the form helpers are added after
        /// the body.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// Scratch buffer for one attribute value captured between BeginWriteTagHelperAttribute and
        /// EndWriteTagHelperAttribute. Every capture overwrites it, so it is read straight after
        /// each capture.
        /// </summary>
        private global::System.String __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created lazily on first use, with the page's own writing-scope delegates, so each page
        /// instance gets its own stack of tag-helper contexts.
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
        /// <summary>
        /// Tag helper instances are reassigned on every use: the option helper field is replaced 25
        /// times per render (5 selects × 5 options), and only the latest instance is kept here.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper;
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // Static head of the modal. The CSS caps the body at the viewport height minus 150px
            // and keeps the preview sticky while the form column scrolls. The SVG's 550×550
            // viewBox is scaled into a 400px-high area, and xMidYMid meet keeps its aspect ratio.
            WriteLiteral("\r\n<!-- Equipment Layout Editor Modal -->\r\n<div id=\"equipmentLayoutModal\" class=\"layout-editor-" +
                "modal\">\r\n    <div class=\"layout-editor-content\">\r\n        <div class=\"layout-editor-header" +
                "\">\r\n            <h4>Meter Card Layout Editor</h4>\r\n            <button type=\"but" +
                "ton\" class=\"layout-editor-close\" id=\"closeLayoutEditor\">\r\n                <i class=\"fa" +
                "s fa-times\"></i>\r\n            </button>\r\n        </div>\r\n        <style>\r\n      " +
                "      .layout-editor-body {\r\n                overflow: hidden;\r\n                " +
                "max-height: calc(100vh - 150px);\r\n            }\r\n\r\n            .card-preview-conta" +
                "iner {\r\n                position: sticky;\r\n                top: 0;\r\n            }" +
                "\r\n        </style>\r\n        <div class=\"layout-editor-body\">\r\n            <div" +
                " class=\"row gx-4\" style=\"height: 500px;\">\r\n                <div class=\"col-lg-7\" sty" +
                "le=\"position: sticky; top: 0; align-self: flex-start;\">\r\n                    <!-- Eq" +
                "uipment Card Preview -->\r\n                    <div class=\"card-preview-container\">\r\n   " +
                "                     <h5 class=\"mb-3\">Card Preview</h5>\r\n                        <sv" +
                "g width=\"100%\" height=\"400\" viewBox=\"0 0 550 550\" xmlns=\"http://www.w3.org/2000/svg" +
                "\"\r\n                            preserveAspectRatio=\"xMidYMid meet\">\r\n               " +
                "             <image x=\"0\" y=\"0\" width=\"100%\" height=\"100%\" href=\"assets/titan-real.s" +
                "vg\" />\r\n                            <image x=\"430\" y=\"30\" width=\"50\" height=\"50\" h" +
                "ref=\"assets/titan-on.svg\" />\r\n\r\n                            <!-- Display segments f" +
                "or preview with editable fields -->\r\n                            <g fill=\"#111111\"" +
                " font-family=\"Lato\" font-weight=\"bold\">\r\n                                <text x=\"16" +
                "5\" y=\"80\" font-size=\"22\">");
#nullable restore
#line 52 "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\Shared\_EquipmentLayoutEditor.cshtml"
                                       // Write HTML-encodes the string. The time is taken on the
                                       // server, in its local zone, at render time, and does not
                                       // change afterwards in the browser.
                                       Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

#line default
#line hidden
#nullable disable
            // The five preview rows sit 60 units apart at y = 160, 220, 280, 340 and 400. Each row
            // has a name slot at x=120, a fixed "000.0" placeholder at x=195 and a unit slot at
            // x=310. The name and unit slots start empty and are found by their ids. The row for
            // parameter 4 continues in the next literal, and the output is one continuous string.
            WriteLiteral(@"</text>
                                <text x=""120"" y=""160"" font-size=""40"" id=""preview-param1-displayName""></text>
                                <text x=""195"" y=""160"" font-size=""40"">000.0</text>
                                <text x=""310"" y=""160"" font-size=""35"" id=""preview-param1-unit""></text>
                                <text x=""120"" y=""220"" font-size=""40"" id=""preview-param2-displayName""></text>
                                <text x=""195"" y=""220"" font-size=""40"">000.0</text>
                                <text x=""310"" y=""220"" font-size=""35"" id=""preview-param2-unit""></text>
                                <text x=""120"" y=""280"" font-size=""40"" id=""preview-param3-displayName""></text>
                                <text x=""195"" y=""280"" font-size=""40"">000.0</text>
                                <text x=""310"" y=""280"" font-size=""35"" id=""preview-param3-unit""></text>
                                <text x=""120"" y=""340"" font-size=""40"" id=""preview-param4-displayName""></text>
                 ");
            // Finishes rows 4 and 5 and closes the text group. The two white texts and the
            // right-hand column of the layout are fixed and do not depend on any parameter.
            WriteLiteral(@"               <text x=""195"" y=""340"" font-size=""40"">000.0</text>
                                <text x=""310"" y=""340"" font-size=""35"" id=""preview-param4-unit""></text>
                                <text x=""120"" y=""400"" font-size=""40"" id=""preview-param5-displayName""></text>
                                <text x=""195"" y=""400"" font-size=""40"">000.0</text>
                                <text x=""310"" y=""400"" font-size=""35"" id=""preview-param5-unit""></text>
                            </g>

                            <text x=""405"" y=""200"" font-family=""Lato"" font-size=""25"" fill=""white"" font-weight=""500"">Titan
                                312</text>
                            <text x=""400"" y=""240"" font-family=""Lato"" font-size=""20"" fill=""white""
                                font-weight=""300"">1000000000</text>
                        </svg>
                    </div>
                </div>
                <div class=""col-lg-5"" style=""overflow-y: auto; max-height: 500px;"">
                    <!-- Layout Parameters Form -->
                    <h5 class=""mb-3"">Layout Parameters</h5>
");
#nullable restore
#line 89 "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\Shared\_EquipmentLayoutEditor.cshtml"
                     // Built anew on every render and shared by all five selects, so every select
                     // lists the same five options in this order. The PF entry has an empty unit,
                     // so its data-unit attribute renders as an empty string.
                     List<EquipmentCardLayoutItemDto> paramaterOptions = new List<EquipmentCardLayoutItemDto>{
                        new EquipmentCardLayoutItemDto { ParameterDisplayName = "V_{L-L}", ParameterKey = "Voltage_Vphase_phase", ParameterUnit = "V" },
                        new EquipmentCardLayoutItemDto { ParameterDisplayName = "I_Avg", ParameterKey = "Current_I_average", ParameterUnit = "A" },
                        new EquipmentCardLayoutItemDto { ParameterDisplayName = "P_Tot", ParameterKey = "Power_Stot", ParameterUnit = "W" },
                        new EquipmentCardLayoutItemDto { ParameterDisplayName = "PF", ParameterKey = "PF_PFsystem", ParameterUnit = "" },
                        new EquipmentCardLayoutItemDto { ParameterDisplayName = "En", ParameterKey = "Energy_KWHtot", ParameterUnit = "kWh" }};

#line default
#line hidden
#nullable disable
            WriteLiteral("                    ");
            // Opens the form tag helper. The lambda is the form's body, and it does not run here:
            // it runs when the helpers below ask for child content, during RunAsync or
            // SetOutputContentAsync.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "1fd020f6e59ff328d15227882b95fcf49986d5183c5c0869c3cd62d7c01a905c9809", async() => {
                WriteLiteral("\r\n                        <div class=\"accordion\" id=\"parametersAccordion\">\r\n");
#nullable restore
#line 104 "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\Shared\_EquipmentLayoutEditor.cshtml"
                             // Runs exactly five times, i = 1 to 5, and i is the number used in
                             // every id and data-param written inside the loop.
                             for (var i = 1; i <= 5; i++)
                            {

#line default
#line hidden
#nullable disable
                WriteLiteral("                                <!-- Parameter 1 -->\r\n                      " +
                "          <div class=\"mb-2\">\r\n                                    <div");
                // The id attribute is assembled from two parts, the literal "parameter_" and the
                // value of i, and the final argument is that part count. For example, i = 3 gives
                // id="parameter_3".
                BeginWriteAttribute("id", " id=\"", 5165, "\"", 5182, 2);
                WriteAttributeValue("", 5170, "parameter_", 5170, 10, true);
#nullable restore
#line 109 "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\Shared\_EquipmentLayoutEditor.cshtml"
// false marks this part as an expression rather than literal text, so it passes through the HTML
// encoder. For an integer that changes nothing.
WriteAttributeValue("", 5180, i, 5180, 2, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">\r\n                                        <div class=\"mb-2\">\r\n            " +
                "                                <label class=\"form-label fw-bold\">Parameter ");
#nullable restore
#line 111 "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\Shared\_EquipmentLayoutEditor.cshtml"
                                                                                    // Produces the visible label, e.g. "Parameter 3"
                                                                                    // when i is 3.
                                                                                    Write(i);

#line default
#line hidden
#nullable disable
                WriteLiteral("</label>\r\n                                            <select class=\"fo" +
                "rm-select form-select-sm parameter-key\"");
                // Same two-part pattern as above: i = 3 gives id="parameterKey_3". The shared
                // parameter-key class lets all five selects be selected as a group.
                BeginWriteAttribute("id", " id=\"", 5446, "\"", 5466, 2);
                WriteAttributeValue("", 5451, "parameterKey_", 5451, 13, true);
#nullable restore
#line 112 "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\Shared\_EquipmentLayoutEditor.cshtml"
WriteAttributeValue("", 5464, i, 5464, 2, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" data-param=\"");
#nullable restore
#line 112 "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\Shared\_EquipmentLayoutEditor.cshtml"
                                                                                                                                 // Writes i inside the data-param quotes opened by
                                                                                                                                 // the literal above, e.g. data-param="3".
                                                                                                                                 Write(i);

#line default
#line hidden
#nullable disable
                WriteLiteral("\">\r\n");
#nullable restore
#line 113 "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\Shared\_EquipmentLayoutEditor.cshtml"
                                                  // Inner loop: five options per select, so 25 option
                                                  // elements in all.
                                                  foreach (var option in paramaterOptions)
                                                {

#line default
#line hidden
#nullable disable
                WriteLiteral("                                                    ");
                // Opens one option tag helper. Its body lambda writes the option's visible text
                // and runs when the output content is requested below.
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "1fd020f6e59ff328d15227882b95fcf49986d5183c5c0869c3cd62d7c01a905c12892", async() => {
                    WriteLiteral("\r\n                                                       " +
                    " ");
#nullable restore
#line 115 "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\Shared\_EquipmentLayoutEditor.cshtml"
                                                               // The visible option text is the raw key, e.g.
                                                               // "Current_I_average", not the display name.
                                                               Write(option.ParameterKey);

#line default
#line hidden
#nullable disable
                    WriteLiteral("\r\n                                                    ");
                }
                );
                // A fresh OptionTagHelper for each option. The enclosing select is plain markup
                // rather than a select tag helper, so the option has no selected values to match
                // against.
                __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
                BeginWriteTagHelperAttribute();
#nullable restore
#line 114 "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\Shared\_EquipmentLayoutEditor.cshtml"
                                                       // WriteLiteral puts the key into the capture buffer
                                                       // without encoding, and the buffer then becomes the
                                                       // value attribute below.
                                                       WriteLiteral(option.ParameterKey);

#line default
#line hidden
#nullable disable
                __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
                // Setting Value on the helper is what its selection logic reads. The same string
                // is also registered as the rendered value attribute.
                __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = __tagHelperStringValueBuffer;
                __tagHelperExecutionContext.AddTagHelperAttribute("value", __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                BeginWriteTagHelperAttribute();
#nullable restore
#line 117 "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\Shared\_EquipmentLayoutEditor.cshtml"
                                                     Write(option.ParameterDisplayName);

#line default
#line hidden
#nullable disable
                __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
                // The buffer was filled by Write, so it is already HTML-encoded. Html.Raw stops it
                // from being encoded a second time. Html must have been injected before
                // ExecuteAsync runs.
                __tagHelperExecutionContext.AddHtmlAttribute("data-displayname", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                BeginWriteTagHelperAttribute();
#nullable restore
#line 118 "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\Shared\_EquipmentLayoutEditor.cshtml"
                                                   Write(option.ParameterUnit);

#line default
#line hidden
#nullable disable
                __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
                // Same capture-then-raw pattern for the unit. For the PF option this yields
                // data-unit="".
                __tagHelperExecutionContext.AddHtmlAttribute("data-unit", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
                // Runs the option helper. If it left the content untouched, SetOutputContentAsync
                // executes the body lambda so the key text becomes the option's content.
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                // Pops back to the form's context. Without this, the next iteration's Begin and
                // the form-helper Add calls below would attach to the wrong element.
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                WriteLiteral("\r\n");
#nullable restore
#line 119 "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\Shared\_EquipmentLayoutEditor.cshtml"
                                                }

#line default
#line hidden
#nullable disable
                // Closes the select and the two wrapping divs for this index, after all five
                // options.
                WriteLiteral("                                            </select>\r\n            " +
                "                            </div>\r\n                                    </div>\r" +
                "\n                                </div>\r\n");
#nullable restore
#line 125 "D:\DRAVEVIO\Titan_Demo\titan-web\src\Views\Shared\_EquipmentLayoutEditor.cshtml"
                            }

#line default
#line hidden
#nullable disable
                WriteLiteral("                        </div>\r\n                    ");
            }
            );
            // The form helpers are created only after the body lambda is registered.
            // RenderAtEndOfFormTagHelper writes any content queued for the end of the form just
            // before its closing tag.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            // Adds the fixed id="layoutParametersForm" from the shared static attribute declared
            // at the bottom of the class.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            // Running the form helpers is the point at which the five-select body above is
            // executed and collected.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // Restores the outermost context, so the markup that follows is written outside any
            // tag helper.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The footer buttons come after the form closes and are type="button". Clicking them
            // submits nothing on its own; they are reached through their ids.
            WriteLiteral(@"
                </div>
            </div>
        </div>
        <div class=""layout-editor-footer"">
            <button type=""button"" id=""saveLayoutChanges"" class=""btn btn-success"">Save Layout</button>
            <button type=""button"" id=""cancelLayoutChanges"" class=""btn btn-secondary"">Cancel</button>
        </div>
    </div>
</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Injected by the view activator before ExecuteAsync runs. Of these injected helpers, only
        /// Html is used in this view.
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
        /// <summary>
        /// One runner per page instance, used for both the form run and every option run.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// Static and shared by all instances. It is wrapped in HtmlString so the id value is
        /// written as is, without encoding.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("layoutParametersForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
    }
}
#pragma warning restore 1591
