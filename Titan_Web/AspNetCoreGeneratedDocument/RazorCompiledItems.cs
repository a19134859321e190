// Registers the precompiled view classes in this folder with MVC, as the Razor compiler does for
// the views it compiles.
using Microsoft.AspNetCore.Razor.Hosting;

[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_DailyReport_Index), "mvc.1.0.view", "/Views/DailyReport/Index.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_LiveReport_Index), "mvc.1.0.view", "/Views/LiveReport/Index.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_MonthlyReport_Index), "mvc.1.0.view", "/Views/MonthlyReport/Index.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Shared__EquipmentLayoutEditor), "mvc.1.0.view", "/Views/Shared/_EquipmentLayoutEditor.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_Shared__ReportAnalytics), "mvc.1.0.view", "/Views/Shared/_ReportAnalytics.cshtml")]
