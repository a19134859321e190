namespace Titan_Core.Interfaces
{
    /// <summary>
    /// Service interface for cleaning up old log files from the filesystem.
    /// </summary>
    public interface ILogCleanupService
    {
        /// <summary>
        /// Triggers the cleanup process immediately on demand.
        /// </summary>
        Task TriggerCleanupNow();
    }
}
