/*
 * Stores equipment readings and error records through an Entity Framework context, and purges old
 * rows in batches. A reading first overwrites the equipment's single snapshot row, then is
 * appended as a history row, with each step saved on its own. The purge methods call private batch
 * helpers over and over. Each helper loads at most a batch of expired rows, removes them, saves,
 * and returns a (done, rows) tuple that decides whether the loop goes on.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Titan_Core.Data;
using Titan_Core.Interfaces;
using Titan_Core.Models.Dto;
using Titan_Core.Models.Master;

namespace Titan_Core.Repositories
{
    public class EquipmentLogRepository(ApplicationDbContext context) : IEquipmentLogRepository
    {
        private readonly ApplicationDbContext _context = context;

        /// <summary>
        /// Returns the first snapshot row for the equipment, or null when none exists. The caller
        /// treats null as unknown equipment.
        /// </summary>
        private async Task<EquipmentUpdatedData?> GetEquipmentLastUpdateDataById(int equipmentId)
        {
            return await _context.EquipmentUpdatedData.FirstOrDefaultAsync(x => x.EquipmentId == equipmentId);
        }

        public async Task<ResponseStatusDto> AddEquipmentDataLog(EquipmentDto _equipment, DateTime deviceDate, string data)
        {
            var lastUpdateData = await GetEquipmentLastUpdateDataById(_equipment.EquipmentId);
            // No snapshot row is created here, so equipment without one gets neither an update nor
            // a history entry.
            if (lastUpdateData == null)
            {
                return new ResponseStatusDto
                {
                    ResponseStatus = false,
                    Message = "Equipment not found."
                };
            }
            lastUpdateData.UpdatedData = data;
            // Keeps the later of the two times. With a stored 10:00 and a device time of 09:30,
            // LastUpdateTime stays 10:00 while UpdatedData still takes the new payload.
            lastUpdateData.LastUpdateTime = deviceDate > lastUpdateData.LastUpdateTime ? deviceDate : lastUpdateData.LastUpdateTime;
            // Uses the server's local clock, not the device time.
            lastUpdateData.EntryDate = DateTime.Now;

            // Marking the whole entity Modified makes the save write every column, not only the
            // changed ones.
            _context.Entry(lastUpdateData).State = EntityState.Modified;
            // The snapshot is committed before the history row is built. If the second save
            // throws, the snapshot update stays in place.
            await _context.SaveChangesAsync();
            var equipmentDataLog = new EquipmentDataLog
            {
                EquipmentId = _equipment.EquipmentId,
                EquipmentData = data,
                EntryDate = DateTime.Now,
                DeviceDate = deviceDate
            };

            _context.EquipmentDataLog.Add(equipmentDataLog);
            await _context.SaveChangesAsync();
            return new ResponseStatusDto
            {
                ResponseStatus = true,
                Message = "Equipment data log added successfully."
            };
        }

        /// <summary>
        /// Appends an error row without any equipment lookup. Exceptions from the save reach the
        /// caller instead of becoming a failed status.
        /// </summary>
        public async Task<ResponseStatusDto> AddEquipmentErrorLog(string errorMessage, string payloadString)
        {
            var equipmentErrorLog = new EquipmentErrorLog
            {
                ErrorMessage = errorMessage,
                PayloadString = payloadString,
                Timestamp = DateTime.Now
            };

            _context.EquipmentErrorLog.Add(equipmentErrorLog);
            await _context.SaveChangesAsync();

            return new ResponseStatusDto
            {
                ResponseStatus = true,
                Message = "Equipment error log added successfully."
            };
        }

        /// <summary>
        /// ResponseStatus is true only when the last batch found no expired rows left.
        /// </summary>
        public async Task<ResponseStatusDto> DeleteOldDataLogs(int daysToKeep = 91)
        {

            int rowsAffected;
            bool isAllLogsDeleted;

            // Repeats while a batch deletes rows; stops when a batch query finds no old rows
            // (true, 0) or a batch fails (false, 0). Each pass deletes at most 100 rows.
            do
            {
                (isAllLogsDeleted, rowsAffected) = await DeleteDataLogsByBatch(100, daysToKeep);
            } while (!isAllLogsDeleted && rowsAffected != 0);

            return new ResponseStatusDto
            {
                ResponseStatus = isAllLogsDeleted,
                Message = isAllLogsDeleted ? "Old data logs deleted successfully." : "Failed to delete old data logs."
            };
        }

        private async Task<Tuple<bool, int>> DeleteDataLogsByBatch(int batchSize = 100, int daysToKeep = 91)
        {
            try
            {
                // The cutoff is recomputed on each batch from the local clock. With 91 days, it
                // keeps rows whose DeviceDate is within the last 91 days, measured by device time
                // rather than entry time.
                var cutoffDate = DateTime.Now.AddDays(-daysToKeep);
                // There is no ordering, so which expired rows fall into a batch is unspecified.
                // This does not matter because every matching row is removed in the end.
                var logsToDelete = await _context.EquipmentDataLog
                    .Where(log => log.DeviceDate < cutoffDate)
                    .Take(batchSize)
                    .ToListAsync();

                // If no more logs to delete, return true to indicate completion
                if (logsToDelete.Count == 0)
                {
                    return new Tuple<bool, int>(true, 0);
                }

                _context.EquipmentDataLog.RemoveRange(logsToDelete);
                // SaveChangesAsync reports the number of rows it wrote. A result of 0 here ends
                // the caller's loop with a failed status.
                var rowsAffected = await _context.SaveChangesAsync();

                // Return false if there are still more logs to delete
                return new Tuple<bool, int>(false, rowsAffected);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error occurred while deleting logs: {ex.Message}");

                // Reports the batch as failed, (false, 0), which ends the purge, after writing the
                // message to the console.
                return new Tuple<bool, int>(false, 0);
            }
        }

        /// <summary>
        /// Same batch loop as the data-log purge, but it filters on the error row's Timestamp and
        /// keeps 5 days by default.
        /// </summary>
        public async Task<ResponseStatusDto> DeleteOldErrorLogs(int daysToKeep = 5)
        {
            int rowsAffected;
            bool isAllLogsDeleted;

            // Repeats while a batch deletes rows; stops when a batch query finds no expired rows
            // (true, 0) or a batch fails (false, 0). Each pass deletes at most 100 rows.
            do
            {
                (isAllLogsDeleted, rowsAffected) = await DeleteErrorLogsByBatch(100, daysToKeep);
            } while (!isAllLogsDeleted && rowsAffected != 0);

            return new ResponseStatusDto
            {
                ResponseStatus = isAllLogsDeleted,
                Message = isAllLogsDeleted ? "Old data logs deleted successfully." : "Failed to delete old error logs."
            };
        }

        private async Task<Tuple<bool, int>> DeleteErrorLogsByBatch(int batchSize = 100, int daysToKeep = 5)
        {
            try
            {
                // With the default of 5, rows stamped more than five days before this call are
                // expired.
                var cutoffDate = DateTime.Now.AddDays(-daysToKeep);
                var logsToDelete = await _context.EquipmentErrorLog
                    .Where(log => log.Timestamp < cutoffDate)
                    .Take(batchSize)
                    .ToListAsync();

                // If no more logs to delete, return true to indicate completion
                if (logsToDelete.Count == 0)
                {
                    return new Tuple<bool, int>(true, 0);
                }

                _context.EquipmentErrorLog.RemoveRange(logsToDelete);
                var rowsAffected = await _context.SaveChangesAsync();

                // Return false if there are still more logs to delete
                return new Tuple<bool, int>(false, rowsAffected);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error occurred while deleting logs: {ex.Message}");

                // Reports the batch as failed with (false, 0), which ends the purge and returns a
                // failed status.
                return new Tuple<bool, int>(false, 0);
            }
        }
    }
}
