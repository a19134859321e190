/*
 * Runs a daily log purge at 12:01 local time as a hosted loop, and exposes the same purge for
 * on-demand calls. ExecuteAsync works out the wait until the next 12:01, sleeps, then calls
 * CleanupOldLogs. CleanupOldLogs opens a DI scope, resolves the equipment log repository, deletes
 * data logs older than a configured number of days, and then deletes error logs older than five
 * days. Cleanup failures are logged inside CleanupOldLogs, so the loop's error branch handles
 * scheduling faults and waits an hour before computing the next slot.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Titan_Core.Interfaces;

namespace Titan_Core.Services {
    public class LogCleanupBackgroundService : BackgroundService, ILogCleanupService {
        private readonly ILogger<LogCleanupBackgroundService> _logger;
        private readonly IServiceProvider _serviceProvider;

        public LogCleanupBackgroundService(ILogger<LogCleanupBackgroundService> logger, IServiceProvider serviceProvider) {
            _logger = logger;
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Runs the purge at once, outside the schedule; because CleanupOldLogs catches its own
        /// exceptions, the returned task completes normally even when deletion fails.
        /// </summary>
        public Task TriggerCleanupNow() => CleanupOldLogs();

        protected override async Task ExecuteAsync(CancellationToken stoppingToken) {
            _logger.LogInformation("Log Cleanup Background Service started.");

            while (!stoppingToken.IsCancellationRequested) {
                try {
                    var now = DateTime.Now;
                    var targetTime = new DateTime(now.Year, now.Month, now.Day, 12, 1, 0); // 12:01 PM

                    // If current time is past 12:01 PM today, schedule for tomorrow
                    if (now > targetTime) targetTime = targetTime.AddDays(1);

                    // Example: at 15:00 the target moves to tomorrow 12:01, a delay of 21h01m; at
                    // 09:00 it stays today, a delay of 3h01m. At exactly 12:01:00 the comparison
                    // is false, so the delay is zero and cleanup runs at once.
                    var delay = targetTime - now;
                    _logger.LogInformation($"Next log cleanup scheduled at: {targetTime}");

                    await Task.Delay(delay, stoppingToken);
                    await CleanupOldLogs();
                }
                catch (OperationCanceledException) {
                    // Cancelling stoppingToken during the delay raises this exception, which ends
                    // the loop instead of being logged as an error.
                    break;
                }
                catch (Exception ex) {
                    _logger.LogError(ex, "Error occurred in log cleanup background service.");
                    // Wait 1 hour before retrying on error
                    await Task.Delay(TimeSpan.FromHours(1), stoppingToken);
                }
            }

            _logger.LogInformation("Log Cleanup Background Service stopped.");
        }

        private async Task CleanupOldLogs() {
            _logger.LogInformation("Starting daily log cleanup process...");

            try {
                // The scope lets a scoped repository be resolved from this long-running service
                // and disposes it when the run ends.
                using var scope = _serviceProvider.CreateScope();
                var logRepository = scope.ServiceProvider.GetRequiredService<IEquipmentLogRepository>();
                var dataRetentionDays = Helpers.UtilitySettingHelper.GetDataRetentionDays();
                var errorRetentionDays = 5; // delete error logs after 5 days

                // Get configurable retention period
                var dataLogsResult = await logRepository.DeleteOldDataLogs(dataRetentionDays);
                // Deletions run in sequence; if DeleteOldDataLogs throws, the catch below is
                // reached and error logs are left for the next run.
                _logger.LogInformation("Log cleanup completed: {Message}", dataLogsResult.Message);

                // Get error log retention period (hardcoded to 5 days)
                var errorLogsResult = await logRepository.DeleteOldErrorLogs(errorRetentionDays);
                _logger.LogInformation("Error log cleanup completed: {Message}", errorLogsResult.Message);

            }
            catch (Exception ex) {
                _logger.LogError(ex, "Failed to execute log cleanup");
            }
        }
    }
}
