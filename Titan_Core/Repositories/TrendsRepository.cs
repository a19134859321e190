/*
 * Serves one equipment's trend data in two modes, both for charts and for tabular export: "live"
 * reads individual log readings, and "daily" reads per-day rows. GetTrendsData and
 * ExportTrendsData pick a private reader from the mode string. Each reader queries one equipment
 * over an inclusive date range, then reads each requested parameter from the row objects by
 * reflection, using the parameter name as a property name. GetTrendParameters builds the
 * selectable names from ModelHelper's results for EnergyMeterModel and EquipmentDailyData, minus
 * listed exclusions, and tags each name with its mode. The injected database context is the only
 * shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Titan_Core.Data;
using Titan_Core.Helpers;
using Titan_Core.Interfaces;
using Titan_Core.Models.Dto;
using Titan_Core.Models.Master;
using Titan_Core.Models.ViewModels;

namespace Titan_Core.Repositories
{
    public class TrendsRepository : ITrendsRepository
    {
        /// <summary>
        /// All queries in this class run through this one context, which the constructor receives
        /// and never replaces.
        /// </summary>
        private readonly ApplicationDbContext _context;

        public TrendsRepository(ApplicationDbContext context)
        {
            _context = context;
        }

        public async Task<List<TimeSeriesData>> GetTrendsData(
            int equipmentId,
            DateTime startDate,
            DateTime endDate,
            string trendMode,
            List<string> parameters)
        {
            // The comparison is exact and case-sensitive, so "Live", "LIVE" or null all fall
            // through to the ArgumentException.
            if (trendMode == "live")
            {
                return await GetLiveParameterData(equipmentId, startDate, endDate, parameters);
            }
            else if (trendMode == "daily")
            {
                return await GetDailyParameterData(equipmentId, startDate, endDate, parameters);
            }
            else
            {
                throw new ArgumentException("Invalid trend mode. Must be 'live' or 'daily'.");
            }
        }

        /// <summary>
        /// Live entries come first, then daily ones. ParameterId and DisplayName both hold the raw
        /// property name. A name returned for both models appears twice, once with each Mode value.
        /// </summary>
        public List<ParameterDropdownDto> GetTrendParameters()
        {
            // Names in this list are kept out of the live dropdown entries even if ModelHelper
            // would otherwise return them.
            List<string> liveExclusions = new()
            {
                "DateStamp",
                "TimeStamp",
                "EquipmentId",
                "WiFi_RSSI"
            };

            var liveParameters = ModelHelper.GetModelNumericProperties<EnergyMeterModel>(liveExclusions);

            // The daily list drops its own key and equipment fields plus the Min/Max energy
            // columns, so none of these are offered as daily series.
            List<string> dailyExclusions = new()
            {
                "ID",
                "EquipmentId",
                "MinKwH",
                "MaxKwH",
                "MinKVAH",
                "MaxKVAH"
            };

            var dailyParameters = ModelHelper.GetModelNumericProperties<EquipmentDailyData>(dailyExclusions);

            var trendParameters = new List<ParameterDropdownDto>();
            trendParameters.AddRange(liveParameters.Select(p => new ParameterDropdownDto
            {
                ParameterId = p,
                DisplayName = p,
                Mode = "live"
            }));
            trendParameters.AddRange(dailyParameters.Select(p => new ParameterDropdownDto
            {
                ParameterId = p,
                DisplayName = p,
                Mode = "daily"
            }));

            return trendParameters;
        }

        /// <summary>
        /// Rows are read in ascending DeviceDate order, and both bounds are inclusive. The result
        /// has one series per requested parameter, in request order. Each series has exactly one
        /// point per log row, so all series share the same timestamps and the same count.
        /// </summary>
        private async Task<List<TimeSeriesData>> GetLiveParameterData(
            int equipmentId,
            DateTime startDate,
            DateTime endDate,
            List<string> parameters)
        {
            // Filter equipment data
            var data = await _context.EquipmentDataLog
                .Include(e => e.Equipment)
                .Where(data => data.EquipmentId == equipmentId &&
                               data.DeviceDate >= startDate &&
                               data.DeviceDate <= endDate)
                .OrderBy(data => data.DeviceDate)
                .Select(data => new HistoryDataDto(
                    data.DeviceDate,
                    data.EquipmentId,
                    data.Equipment.HWID,
                    data.Equipment.Name,
                    data.Equipment.Description,
                    data.EquipmentData
                ))
                .ToListAsync();

            List<TimeSeriesData> timeSeriesDataList = new List<TimeSeriesData>();

            foreach (var param in parameters)
            {
                timeSeriesDataList.Add(new()
                {
                    ParameterId = param,
                    DisplayName = param,
                    Unit = "",

                    DataPoints = data
                        .Select(d => new DataPoint
                        {
                            Timestamp = d.DeviceDate,
                            Value = Math.Round(Convert.ToDouble(d.Data?.GetType().GetProperty(param)?.GetValue(d.Data) ?? 0), 2)
                        })
                        .ToList(),
                });
            }
            return timeSeriesDataList;
        }

        /// <summary>
        /// This mirrors the live reader, but it reflects over the daily row entity itself rather
        /// than a nested Data object, and it filters on Date.
        /// </summary>
        private async Task<List<TimeSeriesData>> GetDailyParameterData(
            int equipmentId,
            DateTime startDate,
            DateTime endDate,
            List<string> parameters)
        {
            // Filter equipment daily data
            var data = await _context.EquipmentDailyData
                .Where(data => data.EquipmentId == equipmentId &&
                               data.Date >= startDate &&
                               data.Date <= endDate)
                .OrderBy(data => data.Date)
                .ToListAsync();

            List<TimeSeriesData> timeSeriesDataList = new List<TimeSeriesData>();

            foreach (var param in parameters)
            {
                timeSeriesDataList.Add(new()
                {
                    ParameterId = param,
                    DisplayName = param,
                    Unit = "",

                    DataPoints = data
                        .Select(d => new DataPoint
                        {
                            Timestamp = d.Date,
                            Value = Math.Round(Convert.ToDouble(d?.GetType()?.GetProperty(param)?.GetValue(d) ?? 0), 2)
                        })
                        .ToList(),
                });
            }
            return timeSeriesDataList;
        }

        /// <summary>
        /// The mode dispatch matches GetTrendsData, including the case-sensitive match and the same
        /// exception for any other value.
        /// </summary>
        public async Task<List<ReportDto>> ExportTrendsData(int equipmentId, DateTime startDate, DateTime endDate, string trendMode, List<string> parameters)
        {
            if (trendMode == "live")
            {
                return await ExportLiveTrendsData(equipmentId, startDate, endDate, parameters);
            }
            else if (trendMode == "daily")
            {
                return await ExportDailyTrendsData(equipmentId, startDate, endDate, parameters);
            }
            else
            {
                throw new ArgumentException("Invalid trend mode. Must be 'live' or 'daily'.");
            }
        }

        /// <summary>
        /// Unlike the chart reader, export rows are newest first. The first returned element is
        /// always the header row, so an empty range yields a list holding only the header.
        /// </summary>
        private async Task<List<ReportDto>> ExportLiveTrendsData(int equipmentId, DateTime startDate, DateTime endDate, List<string> parameters)
        {
            // The header row holds four fixed columns, then the parameter names in the order
            // requested, then Status for each row's Live or Buffer marker.
            var headers = new List<string>
            {
                "Date Time",
                "Name",
                "Description",
                "HWID",
            }.Concat(parameters).Append("Status").ToList();

            // This is an inner join, so log rows with no matching EquipmentMaster record are left
            // out. The equipment filter is applied on the master side of the join.
            var data = await _context.EquipmentDataLog
                .Join(_context.EquipmentMaster, 
                    data => data.EquipmentId,
                    eq => eq.EquipmentId,
                    (data, eq) => new { data, eq })
                .Where(h => h.eq.EquipmentId == equipmentId &&
                            h.data.DeviceDate >= startDate &&
                            h.data.DeviceDate <= endDate)
                .OrderByDescending(h => h.data.DeviceDate)
                .Select(h => new HistoryDataDto(
                    h.data.DeviceDate,
                    h.eq.EquipmentId,
                    h.eq.HWID,
                    h.eq.Name,
                    h.eq.Description,
                    h.data.EquipmentData
                ))
                .ToListAsync();

            var formattedData = new List<ReportDto>();

            formattedData.Add(
                new(headers)
            );

            foreach (var item in data)
            {
                // These first four cells follow the fixed header order. The time uses a 24-hour
                // clock, for example 2:05 PM prints as 14:05:00.
                var row = new List<string>
                {
                    item.DeviceDate.ToString("yyyy-MM-dd HH:mm:ss"),
                    item.Name,
                    item.Description,
                    item.HWID
                };

                foreach (var param in parameters)
                {
                    // A missing property or a null value gives an empty cell here, not the 0 the
                    // chart path uses. Decimal rounding keeps the value's own scale, so 3.14159
                    // prints "3.14" and 5.1 prints "5.1", not "5.10". ToString uses the current
                    // culture, so the decimal separator can be a comma.
                    object? value = item.Data?.GetType().GetProperty(param)?.GetValue(item.Data);
                    row.Add(value == null ? "" : Math.Round(Convert.ToDecimal(value), 2).ToString());
                }

                // Each data row also ends with a Live or Buffer marker, under the Status header.
                row.Add(item.Data.IsLiveData ? "Live" : "Buffer");

                formattedData.Add(
                    new(row)
                );
            }

            return formattedData;
        }

        /// <summary>
        /// Daily export has no Description or Status column, and its date has no time part. Its
        /// columns are Date, Name, HWID, then the parameters.
        /// </summary>
        private async Task<List<ReportDto>> ExportDailyTrendsData(int equipmentId, DateTime startDate, DateTime endDate, List<string> parameters)
        {
            var headers = new List<string>
            {
                "Date",
                "Name",
                "HWID",
            }.Concat(parameters).ToList();

            // The whole daily entity is projected, so the reflection below can reach any of its
            // properties by name. Rows are ordered newest day first.
            var data = await _context.EquipmentDailyData
                .Join(_context.EquipmentMaster, 
                    data => data.EquipmentId,
                    eq => eq.EquipmentId,
                    (data, eq) => new { data, eq })
                .Where(h => h.eq.EquipmentId == equipmentId &&
                            h.data.Date >= startDate &&
                            h.data.Date <= endDate)
                .OrderByDescending(h => h.data.Date)
                .Select(h => new
                {
                    h.eq.HWID,
                    h.eq.Name,
                    h.data
                })
                .ToListAsync();

            var formattedData = new List<ReportDto>();

            formattedData.Add(
                new(headers)
            );

            foreach (var item in data)
            {
                var row = new List<string>
                {
                    item.data.Date.ToString("yyyy-MM-dd"),
                    item.Name,
                    item.HWID
                };

                foreach (var param in parameters)
                {
                    // This follows the same empty-cell and rounding rules as the live export,
                    // applied to the daily entity.
                    object? value = item.data?.GetType()?.GetProperty(param)?.GetValue(item.data);
                    row.Add(value == null ? "" : Math.Round(Convert.ToDecimal(value), 2).ToString());
                }

                formattedData.Add(
                    new(row)
                );
            }

            // The list holds the header row plus one row per matched day. Every data row has
            // exactly as many cells as the header.
            return formattedData;
        }

    }
}
