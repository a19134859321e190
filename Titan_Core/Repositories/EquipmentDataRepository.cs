/*
 * Maintains one EquipmentDailyData row per equipment and shift start, folding each energy meter
 * reading into its kWh and kVAh min/max and span, its peak demand and a running power-factor mean.
 * AddUpdateEquipmentDailyData works out the shift start from the reading time and the configured
 * offset. It then looks for the row's ID first in a static in-memory cache and then in the
 * database, and either inserts a new row or updates the one it found. The cache and the per-row
 * reading counts are static, so every instance shares them. Both are emptied when the settings'
 * shift timestamp changes, and a timer prunes old cache entries every 24 hours.
 */
using System.Collections.Concurrent;
using Microsoft.EntityFrameworkCore;
using Titan_Core.Data;
using Titan_Core.Helpers;
using Titan_Core.Interfaces;
using Titan_Core.Models.Dto;
using Titan_Core.Models.Master;

namespace Titan_Core.Repositories;

public class EquipmentDataRepository : IEquipmentDataRepository, IDisposable
{
    private readonly ApplicationDbContext _context;
    /// <summary>
    /// Last SHIFT_UPDATE_TIMESTAMP seen. It starts at MinValue, so the first call that reads a real
    /// timestamp clears the cache and records it.
    /// </summary>
    private static DateTime _lastShiftUpdateTimestamp = DateTime.MinValue;
    /// <summary>
    /// Maps equipment ID to shift start time to the EquipmentDailyData row ID. Every access locks
    /// this object.
    /// </summary>
    private static Dictionary<int, Dictionary<DateTime, int>> _cache = new Dictionary<int, Dictionary<DateTime, int>>();
    // Readings counted so far per daily data row, for the shift's average power factor.
    private static ConcurrentDictionary<int, int> _readingCounts = new ConcurrentDictionary<int, int>();
    /// <summary>
    /// Static, so only the first repository constructed in the process creates the timer.
    /// </summary>
    private static bool _monitoringStarted = false;
    private static System.Threading.Timer? _cacheMonitoringTimer;
    /// <summary>
    /// 1440 minutes is 24 hours. The timer first fires 24 hours after start and then every 24
    /// hours.
    /// </summary>
    private const int CACHE_CHECK_INTERVAL_MINUTES = 1440;

    public EquipmentDataRepository(ApplicationDbContext context)
    {
        _context = context;
        StartCacheMonitoring();
    }


    /// <summary>
    /// Clears both the ID cache and the reading counts, so the next reading of each shift looks its
    /// row up in the database again and recounts from the log.
    /// </summary>
    public bool ClearCache()
    {
        lock (_cache)
        {
            _cache.Clear();
        }
        _readingCounts.Clear();
        return true;
    }

    private void StartCacheMonitoring()
    {
        if (_monitoringStarted)
            return;

        _monitoringStarted = true;
        _cacheMonitoringTimer = new System.Threading.Timer(_ =>
        {
            CheckAndClearCacheIfNeeded();
        }, null, TimeSpan.FromMinutes(CACHE_CHECK_INTERVAL_MINUTES), TimeSpan.FromMinutes(CACHE_CHECK_INTERVAL_MINUTES));
    }

    /// <summary>
    /// Timer callback. It removes cache entries whose shift start is more than 24 hours before now,
    /// together with their reading counts. Any exception is swallowed, so a failed run waits for
    /// the next tick.
    /// </summary>
    private void CheckAndClearCacheIfNeeded()
    {
        try
        {
            var yesterday = DateTime.Now.AddDays(-1);
            
            // The cache is static and shared by every scope and this timer, so each access holds
            // its lock.
            lock (_cache)
            {
                if (_cache != null && _cache.Count > 0)
                {
                    // Remove old shift entries that are past (more than 24 hours old)
                    foreach (var equipmentEntry in _cache)
                    {
                        // Copied to a list because removing from the inner dictionary while
                        // enumerating it would throw.
                        var shiftsToRemove = equipmentEntry.Value
                            .Where(s => s.Key < yesterday)
                            .ToList();

                        foreach (var shift in shiftsToRemove)
                        {
                            _cache[equipmentEntry.Key].Remove(shift.Key);
                            // Reading counts are keyed by daily row ID, which is the cached value,
                            // not the shift time.
                            _readingCounts.TryRemove(shift.Value, out _);
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
        }
    }

    private static void AddToCache(int equipmentId, DateTime shiftStartTime, int dailyDataId)
    {
        lock (_cache)
        {
            if (!_cache.ContainsKey(equipmentId))
            {
                _cache[equipmentId] = new Dictionary<DateTime, int>();
            }

            _cache[equipmentId][shiftStartTime] = dailyDataId;
        }
    }

    /// <summary>
    /// Returns 0 when nothing is cached. The caller treats 0 as "not found", the same value
    /// FirstOrDefaultAsync gives for a missing int.
    /// </summary>
    private static int GetCachedDailyDataId(int equipmentId, DateTime shiftStartTime)
    {
        lock (_cache)
        {
            if (_cache.ContainsKey(equipmentId) && _cache[equipmentId].ContainsKey(shiftStartTime))
            {
                return _cache[equipmentId][shiftStartTime];
            }
        }

        return 0;
    }

    private async Task<int> GetDailyDataEntryID(int equipmentId, DateTime date)
    {
        // Matches Date exactly, so rows must be stored with the shift start as their Date.
        // AddDailyDataEntry does that.
        return await _context.EquipmentDailyData
            .Where(d => d.EquipmentId == equipmentId && d.Date == date)
            .Select(d => d.ID)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Returns the start of the 24-hour shift window that contains deviceDate. Example with offset
    /// 360 (06:00) and a reading at 03:00: the first start is 06:00 the same day, which is later
    /// than the reading, so the loop steps back one day and returns 06:00 of the previous day. A
    /// reading exactly at a start returns that start.
    /// </summary>
    private static DateTime GetShiftStartTime(DateTime deviceDate, int shiftStartMinutesOffset)
    {
        var start = deviceDate.Date.AddMinutes(shiftStartMinutesOffset);
        var end = start.AddHours(24);

        if (start < deviceDate && deviceDate < end)
        {
            return start;
        }

        // Also handles offsets that are negative or beyond a day by moving the whole window one
        // day at a time.
        while (deviceDate < start || deviceDate > end)
        {
            if (deviceDate < start)
            {
                start = start.AddDays(-1);
                end = end.AddDays(-1);
            }
            else
            {
                start = start.AddDays(1);
                end = end.AddDays(1);
            }
        }

        return start;
    }

    public async Task<bool> AddUpdateEquipmentDailyData(int equipmentId, EnergyMeterModel data)
    {
        DateTime deviceDate = data.DeviceDate;
        var settings = UtilitySettingHelper.GetUtilitySettings();

        // A changed shift setting can move shift starts, so cached IDs keyed by the old starts are
        // dropped.
        if (settings.SHIFT_UPDATE_TIMESTAMP != _lastShiftUpdateTimestamp)
        {
            ClearCache();
            _lastShiftUpdateTimestamp = settings.SHIFT_UPDATE_TIMESTAMP;
        }

        DateTime shiftStartTime = GetShiftStartTime(deviceDate, settings.ORGANIZATION_SHIFT_START_MINUTES_OFFSET);

        int cachedDailyDataId = GetCachedDailyDataId(equipmentId, shiftStartTime);

        // On a cache miss the database is asked, and a found ID is cached for later readings of
        // the same shift.
        if (cachedDailyDataId == 0)
        {
            int dbDailyDataId = await GetDailyDataEntryID(equipmentId, shiftStartTime);
            if (dbDailyDataId != 0)
            {
                AddToCache(equipmentId, shiftStartTime, dbDailyDataId);
                cachedDailyDataId = dbDailyDataId;
            }
        }

        if (cachedDailyDataId == 0)
        {
            return await AddDailyDataEntry(equipmentId, shiftStartTime, data);
        }
        else
        {
            return await UpdateDailyDataEntry(cachedDailyDataId, data);
        }
    }

    private async Task<bool> AddDailyDataEntry(int equipmentId, DateTime shiftStartTime, EnergyMeterModel data)
    {
        var dailyData = new EquipmentDailyData
        {
            EquipmentId = equipmentId,
            Date = shiftStartTime,
            MinKwH = data.Energy_KWHtot,
            MaxKwH = data.Energy_KWHtot,
            TotalKwH = 0,
            MinKVAH = data.Energy_KVAHtot,
            MaxKVAH = data.Energy_KVAHtot,
            TotalKVAH = 0,
            MaxDemand = data.RecordedMaxDemand,
            AveragePowerFactor = data.PF_PFsystem
        };

        _context.EquipmentDailyData.Add(dailyData);
        await _context.SaveChangesAsync();
        
        // EF Core sets dailyData.ID during SaveChangesAsync, so caching has to come after the
        // save.
        AddToCache(equipmentId, shiftStartTime, dailyData.ID);
        // The first reading of a shift counts as one toward the power-factor mean.
        _readingCounts[dailyData.ID] = 1;
        
        return true;
    }

    private async Task<bool> UpdateDailyDataEntry(int dailyDataId, EnergyMeterModel data)
    {
        var dailyData = await _context.EquipmentDailyData.FindAsync(dailyDataId);
        // No row with the cached ID gives false, and nothing is saved.
        if (dailyData == null)
            return false;

        dailyData.MaxKwH = Math.Max(dailyData.MaxKwH, data.Energy_KWHtot);
        dailyData.MinKwH = Math.Min(dailyData.MinKwH, data.Energy_KWHtot);
        // The meter totals are cumulative counters, so consumption is their span. E.g. min 1200
        // and max 1350 give TotalKwH 150.
        dailyData.TotalKwH = dailyData.MaxKwH - dailyData.MinKwH;

        dailyData.MaxKVAH = Math.Max(dailyData.MaxKVAH, data.Energy_KVAHtot);
        dailyData.MinKVAH = Math.Min(dailyData.MinKVAH, data.Energy_KVAHtot);
        dailyData.TotalKVAH = dailyData.MaxKVAH - dailyData.MinKVAH;

        dailyData.MaxDemand = Math.Max(dailyData.MaxDemand, data.RecordedMaxDemand);

        // Running mean over the shift's readings. A row not counted here yet (after a restart or
        // a shift change) is counted once from the data log, where this reading is already saved.
        var readings = _readingCounts.TryGetValue(dailyDataId, out var counted) ? counted + 1 :
            await _context.EquipmentDataLog.CountAsync(d => d.EquipmentId == dailyData.EquipmentId &&
                d.DeviceDate >= dailyData.Date && d.DeviceDate <= dailyData.Date.AddHours(24));
        _readingCounts[dailyDataId] = readings;
        // Incremental mean. With 3 readings counted, an average of 0.90 and a new PF of 0.80,
        // readings becomes 4 and the average becomes 0.90 + (0.80 − 0.90)/4 = 0.875. The divisor
        // is at least 2 when the log count is 0 or 1.
        dailyData.AveragePowerFactor += (data.PF_PFsystem - dailyData.AveragePowerFactor) / Math.Max(readings, 2);

        _context.Entry(dailyData).State = EntityState.Modified;
        await _context.SaveChangesAsync();
        
        return true;
    }

    public void Dispose()
    {
        // The timer field is static, so this disposes the one timer shared by every instance.
        _cacheMonitoringTimer?.Dispose();
    }
}
