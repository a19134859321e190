/*
 * Sets up and runs the web program: it registers MVC, the SQLite context, one shared
 * UtilitySettings, scoped repositories and the MQTT, broker and log-cleanup services, then builds
 * the app. Before any request is served it creates the database schema. Each request then passes,
 * in order, through exception handling, status-code re-execution, static files, the licence gate
 * and controller routing.
 */
using Titan_Core.Data;
using Titan_Core.Helpers;
using Titan_Core.Interfaces;
using Titan_Core.Models.Property;
using Titan_Core.Repositories;
using Titan_Core.Services;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllersWithViews();
// ApplicationDbContext configures SQLite itself, at ../Data/titan_equipments.db.
builder.Services.AddDbContext<ApplicationDbContext>();
// The settings are read once at startup. A null result is replaced by a default UtilitySettings,
// so the container never hands out null.
builder.Services.AddSingleton(UtilitySettingHelper.GetUtilitySettings() ?? new UtilitySettings());

builder.Services.AddScoped<IEquipmentRepository, EquipmentRepository>();
builder.Services.AddScoped<IEquipmentDataRepository, EquipmentDataRepository>();
builder.Services.AddScoped<IEquipmentLogRepository, EquipmentLogRepository>();
builder.Services.AddScoped<IReportRepository, ReportRepository>();
builder.Services.AddScoped<ISECRepository, SECRepository>();
builder.Services.AddScoped<ITrendsRepository, TrendsRepository>();

builder.Services.AddSingleton<IMqttBrokerService, MqttBrokerService>();
builder.Services.AddSingleton<IMqttService, MqttService>();
builder.Services.AddHostedService<MqttBrokerBackgroundService>();
builder.Services.AddHostedService<MqttBackgroundService>();
// All three registrations resolve to this one instance. A manual cleanup through
// ILogCleanupService therefore acts on the same object the host runs.
// AddHostedService<LogCleanupBackgroundService>() on its own would create a second, separate
// instance.
builder.Services.AddSingleton<LogCleanupBackgroundService>();
builder.Services.AddSingleton<ILogCleanupService>(sp => sp.GetRequiredService<LogCleanupBackgroundService>());
builder.Services.AddHostedService(sp => sp.GetRequiredService<LogCleanupBackgroundService>());

var app = builder.Build();

// There are no migrations: the schema is created from the model.
using (var scope = app.Services.CreateScope())
{
    // EnsureCreated builds the tables only when the database has none, so model changes are not
    // applied to an existing file.
    scope.ServiceProvider.GetRequiredService<ApplicationDbContext>().Database.EnsureCreated();
}

app.UseExceptionHandler("/Error");
// Responses without a body, such as 404, are re-run at /Error/{code}. The gate below lets them
// through because they begin with the /Error segment.
app.UseStatusCodePagesWithReExecute("/Error/{0}");
app.UseStaticFiles();

// Licence check: an unregistered utility, or one whose licence has expired, only reaches the
// error pages and the registration flow.
string[] registrationPaths =
[
    "/Error", "/UtilitySettings/Register", "/UtilitySettings/RegisterUserAndGenerateLicenseKey",
    "/UtilitySettings/IsLicenceExpiryKeyValid", "/UtilitySettings/SaveSettings",
    "/UtilitySettings/ResendLicenseKey", "/UtilitySettings/RegenerateLicenseKey"
];
// Static files come before this gate, so scripts and styles still load on the registration page.
app.Use(async (context, next) =>
{
    // StartsWithSegments compares whole segments, ignoring case. "/error/404" is open;
    // "/ErrorPage" is not.
    var isOpen = registrationPaths.Any(p => context.Request.Path.StartsWithSegments(p, StringComparison.OrdinalIgnoreCase));
    if (!isOpen && (!UtilitySettingHelper.IsUtilityRegistered() || UtilitySettingHelper.IsLicenseKeyExpired()))
    {
        // Returning without calling next stops the request here, so routing and controllers never
        // run for it.
        context.Response.Redirect("/UtilitySettings/Register");
        return;
    }
    await next();
});

// Routing comes after the gate, so the gate tests the raw path before any endpoint is chosen.
app.UseRouting();
app.MapControllerRoute(
    name: "default",
    pattern: "{controller=Dashboard}/{action=Index}/{id?}");

app.Run();
