/*
 * Builds three tabular equipment reports from the EF Core context: a raw reading log for one
 * device, daily summaries for a month, and monthly summaries for a year. Each report has a private
 * method that builds an unexecuted query, a static formatter that turns its rows into ReportDto
 * rows with a header row first, and two public entry points. The paged entry point runs the query
 * through PagedList.CreateAsync, formats only the fetched page and copies its paging metadata. The
 * export entry point loads the whole query. The header is added after paging, so a formatted page
 * holds one item more than its data rows, and an empty page has no header at all.
 */
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using System.Text.Json;
using Titan_Core.Data;
using Titan_Core.Helpers;
using Titan_Core.Interfaces;
using Microsoft.EntityFrameworkCore;
using Titan_Core.Models.Dto;
using Titan_Core.Models.Master;

namespace Titan_Core.Repositories
{
    public class ReportRepository : IReportRepository
    {
        private readonly ApplicationDbContext _context;
        public ReportRepository(ApplicationDbContext context)
        {
            _context = context;
        }
        /// <summary>
        /// TotalCount and TotalPages describe data rows only, so with pageSize 10 a full page
        /// returns 11 items: the header plus 10 rows.
        /// </summary>
        public async Task<PagedList<ReportDto>> GetEquipmentLogReport(int equipmentId, DateTime startDate, DateTime endDate, int pageNumber = 1, int pageSize = 10)
        {
            PagedList<HistoryDataDto> paginatedData = await PagedList<HistoryDataDto>.CreateAsync(EquipmentLogData(equipmentId, startDate, endDate), pageNumber, pageSize);
            List<ReportDto> formattedData = FormatHistoryReportData([.. paginatedData.Items]);
            return new PagedList<ReportDto>
            {
                Items = formattedData,
                CurrentPage = paginatedData.CurrentPage,
                TotalPages = paginatedData.TotalPages,
                PageSize = paginatedData.PageSize,
                TotalCount = paginatedData.TotalCount,
            };
        }
        public async Task<List<ReportDto>> ExportEquipmentLogReport(int equipmentId, DateTime startDate, DateTime endDate)
        {
            // Runs the same newest-first query without Skip or Take, so the export holds every
            // matching reading in one list.
            return FormatHistoryReportData(await EquipmentLogData(equipmentId, startDate, endDate).ToListAsync());
        }
        /// <summary>
        /// Columns are not fixed here: the numeric columns come from EnergyMeterModel's numeric
        /// properties, and each row reads those same names by reflection from its Data object, so
        /// header and cells stay aligned.
        /// </summary>
        private static List<ReportDto> FormatHistoryReportData(List<HistoryDataDto> data)
        {
            if (data == null || !data.Any())
            {
                return [];
            }
            // These names are removed from the numeric column set that ModelHelper returns, so
            // they never get their own report column.
            List<string> excludedProperties = ["DateStamp", "TimeStamp", "EquipmentId", "WiFi_RSSI"];
            List<string> numericHeaders = ModelHelper.GetModelNumericProperties<EnergyMeterModel>(excludedProperties);
            List<string> columnHeaders = new List<string> { "Date Time", "Name", "Description", "HWID" }.Concat(numericHeaders).ToList();
            // Status goes after the numeric columns, giving 4 fixed columns, then one per numeric
            // property, then Status, which is the order each row is filled in below.
            columnHeaders.Add("Status");
            List<ReportDto> reportData = new List<ReportDto>
            {
                new ReportDto(columnHeaders)
            };
            foreach (HistoryDataDto item in data)
            {
                List<string> rowData =
                [
                    item.DeviceDate.ToString("yyyy-MM-dd HH:mm:ss"),
                    item.Name,
                    item.Description,
                    item.HWID
                ];
                foreach (string header in numericHeaders)
                {
                    // Uses the runtime type of item.Data; if Data is null or lacks the property,
                    // value is null and the cell is left empty, so the column count stays the
                    // same.
                    object? value = item.Data?.GetType().GetProperty(header)?.GetValue(item.Data);
                    // Convert.ToDecimal followed by Math.Round(…, 2) uses midpoint-to-even
                    // rounding, so 12.3456 becomes 12.35 and 12.345 becomes 12.34.
                    rowData.Add(value == null ? "" : Math.Round(Convert.ToDecimal(value), 2).ToString());
                }
                // A true IsLiveData flag is reported as Live and any other value as Buffer.
                rowData.Add(item.Data.IsLiveData ? "Live" : "Buffer");
                reportData.Add(new ReportDto(rowData));
            }
            return reportData;
        }
        /// <summary>
        /// Inner-joins log rows to equipment master rows, so a reading is kept only when its
        /// equipment is configured and matches equipmentId. Both date bounds are inclusive, so an
        /// endDate at midnight leaves out later readings on that day. Nothing runs until the caller
        /// pages or lists the query.
        /// </summary>
        private IQueryable<HistoryDataDto> EquipmentLogData(int equipmentId, DateTime startDate, DateTime endDate)
        {
            return _context.EquipmentDataLog.Join(_context.EquipmentMaster, 
                data => data.EquipmentId, eq => eq.EquipmentId, (data, eq) => new { data, eq })
                .Where(h => h.eq.IsConfigured == true && h.eq.EquipmentId == equipmentId  && h.data.DeviceDate >= startDate && h.data.DeviceDate <= endDate)
                .OrderByDescending(h => h.data.DeviceDate)
                .Select(h => new HistoryDataDto(h.data.DeviceDate, h.eq.EquipmentId, h.eq.HWID, h.eq.Name, h.eq.Description, h.data.EquipmentData))
                .AsQueryable();
        }
        public async Task<PagedList<ReportDto>> GetEquipmentDailyReport(HashSet<int> equipmentIds, int month, int year, int pageNumber = 1, int pageSize = 10)
        {
            // Paging happens on the database query before formatting, so only one page of daily
            // rows is loaded.
            PagedList<DailyDataDto> paginatedData = await PagedList<DailyDataDto>.CreateAsync(EquipmentDailyData(equipmentIds, month, year), pageNumber, pageSize);
            List<ReportDto> formattedData = FormatDailyReportData([.. paginatedData.Items]);
            return new PagedList<ReportDto>
            {
                Items = formattedData,
                CurrentPage = paginatedData.CurrentPage,
                TotalPages = paginatedData.TotalPages,
                PageSize = paginatedData.PageSize,
                TotalCount = paginatedData.TotalCount,
            };
        }

        public async Task<List<ReportDto>> ExportEquipmentDailyReport(HashSet<int> equipmentIds, int month, int year)
        {
            return FormatDailyReportData(await EquipmentDailyData(equipmentIds, month, year).ToListAsync());
        }
        /// <summary>
        /// The 13 headers are fixed, and each row below adds its cells in exactly this order.
        /// </summary>
        private static List<ReportDto> FormatDailyReportData(List<DailyDataDto> data)
        {
            if (data == null || !data.Any())
            {
                return [];
            }
            List<ReportDto> reportData = new List<ReportDto>();
            List<string> headers = 
            [
                "Shift Start",
                "Shift End",
                "Name",
                "Description",
                "HWID",
                "Min kWh",
                "Max kWh",
                "Total kWh",
                "Min kVAh",
                "Max kVAh",
                "Total kVAh",
                "Max Demand",
                "Average Power Factor"
            ];
            reportData.Add(new ReportDto(headers));
            foreach (DailyDataDto item in data)
            {
                // Shift times are formatted to the minute, and every numeric value is rounded to 2
                // decimal places the same midpoint-to-even way.
                reportData.Add(new ReportDto(new List<string>
                {
                    item.ShiftStartTime.ToString("yyyy-MM-dd HH:mm"),
                    item.ShiftEndTime.ToString("yyyy-MM-dd HH:mm"),
                    item.Name,
                    item.Description,
                    item.HWID,
                    Math.Round(item.MinKwH, 2).ToString(),
                    Math.Round(item.MaxKwH, 2).ToString(),
                    Math.Round(item.TotalKwH, 2).ToString(),
                    Math.Round(item.MinKVAH, 2).ToString(),
                    Math.Round(item.MaxKVAH, 2).ToString(),
                    Math.Round(item.TotalKVAH, 2).ToString(),
                    Math.Round(item.MaxDemand, 2).ToString(),
                    Math.Round(item.AveragePowerFactor, 2).ToString()
                }));
            }
            return reportData;
        }
        private IQueryable<DailyDataDto> EquipmentDailyData(HashSet<int> equipmentIds, int month, int year)
        {
            // Keeps rows for configured equipment whose Date falls in the given month and year.
            // ShiftEndTime is always Date plus 24 hours, so each row covers one day from its
            // stored Date. Rows are ordered by start time and then by the equipment's SequenceNo.
            IQueryable<DailyDataDto> reportData = _context.EquipmentDailyData.Include(x => x.Equipment).Where(data => data.Equipment.IsConfigured && data.Date.Month == month && data.Date.Year == year)
                .Select(data => new DailyDataDto
                {
                    SequenceNo = data.Equipment.SequenceNo,
                    EquipmentId = data.EquipmentId,
                    ShiftStartTime = data.Date,
                    ShiftEndTime = data.Date.AddHours(24),
                    Name = data.Equipment.Name,
                    Description = data.Equipment.Description,
                    HWID = data.Equipment.HWID,
                    MinKwH = data.MinKwH,
                    MaxKwH = data.MaxKwH,
                    TotalKwH = data.TotalKwH,
                    MinKVAH = data.MinKVAH,
                    MaxKVAH = data.MaxKVAH,
                    TotalKVAH = data.TotalKVAH,
                    MaxDemand = data.MaxDemand,
                    AveragePowerFactor = data.AveragePowerFactor,
                })
                .OrderBy(x => x.ShiftStartTime).ThenBy(x => x.SequenceNo).AsQueryable();

            // A null or empty set means no equipment filter, so every configured device is
            // included. The filter is added after OrderBy, and the order still applies.
            equipmentIds ??= [];
            if (equipmentIds.Count > 0)
            {
                reportData = reportData.Where(x => equipmentIds.Contains(x.EquipmentId));
            }

            return reportData;
        }
        public async Task<PagedList<ReportDto>> GetEquipmentMonthlyReport(HashSet<int> equipmentIds, int year, int pageNumber = 1, int pageSize = 10)
        {
            // Paging runs over grouped monthly rows, so TotalCount counts equipment-month pairs,
            // not daily records.
            PagedList<MonthlyDataDto> paginatedData = await PagedList<MonthlyDataDto>.CreateAsync(EquipmentMonthlyData(equipmentIds, year), pageNumber, pageSize);
            List<ReportDto> formattedData = FormatMonthlyReportData([.. paginatedData.Items]);
            return new PagedList<ReportDto>
            {
                Items = formattedData,
                CurrentPage = paginatedData.CurrentPage,
                TotalPages = paginatedData.TotalPages,
                PageSize = paginatedData.PageSize,
                TotalCount = paginatedData.TotalCount,
            };
        }

        public async Task<List<ReportDto>> ExportEquipmentMonthlyReport(HashSet<int> equipmentIds, int year)
        {
            return FormatMonthlyReportData(await EquipmentMonthlyData(equipmentIds, year).ToListAsync());
        }
        /// <summary>
        /// Uses the same layout as the daily report, except that a single Month column holds the
        /// preformatted MonthName text in place of the two shift columns.
        /// </summary>
        private static List<ReportDto> FormatMonthlyReportData(List<MonthlyDataDto> data)
        {
            if (data == null || !data.Any())
            {
                return [];
            }
            List<ReportDto> reportData = new List<ReportDto>();
            List<string> headers = 
            [
                "Month",
                "Name",
                "Description",
                "HWID",
                "Min kWh",
                "Max kWh",
                "Total kWh",
                "Min kVAh",
                "Max kVAh",
                "Total kVAh",
                "Max Demand",
                "Average Power Factor"
            ];
            reportData.Add(new ReportDto(headers));
            foreach (MonthlyDataDto item in data)
            {
                reportData.Add(new ReportDto(new List<string>
                {
                    item.MonthName,
                    item.Name,
                    item.Description,
                    item.HWID,
                    Math.Round(item.MinKwH, 2).ToString(),
                    Math.Round(item.MaxKwH, 2).ToString(),
                    Math.Round(item.TotalKwH, 2).ToString(),
                    Math.Round(item.MinKVAH, 2).ToString(),
                    Math.Round(item.MaxKVAH, 2).ToString(),
                    Math.Round(item.TotalKVAH, 2).ToString(),
                    Math.Round(item.MaxDemand, 2).ToString(),
                    Math.Round(item.AveragePowerFactor, 2).ToString()
                }));
            }
            return reportData;
        }
        private IQueryable<MonthlyDataDto> EquipmentMonthlyData(HashSet<int> equipmentIds, int year)
        {
            // Loads the year's daily summaries for configured equipment only, and these are
            // grouped into months below.
            IQueryable<EquipmentDailyData> dailyDataQuery = _context.EquipmentDailyData.Include(x => x.Equipment).Where(data => data.Equipment.IsConfigured == true && data.Date.Year == year);
            // Groups by year, month and equipment, so each output row is one device in one month.
            var groupedData = dailyDataQuery.GroupBy(data => new
            {
                Year = data.Date.Year,
                Month = data.Date.Month,
                data.EquipmentId
            }, data => new { data });
            // Descriptive fields and Month come from the first row of each group, so Month is that
            // row's Date and not necessarily the first of the month. It is used only for ordering.
            // Minimums take the lowest daily minimum, maximums the highest daily maximum, and
            // totals sum the daily totals. AveragePowerFactor is an unweighted mean of the daily
            // averages, so days at 0.9 and 0.8 give 0.85 whatever energy each day used.
            IQueryable<MonthlyDataDto> reportData = groupedData.Select(g => new MonthlyDataDto
            {
                SequenceNo = g.First().data.Equipment.SequenceNo,
                Month = g.First().data.Date,
                MonthName = g.First().data.Date.ToString("MMMM yyyy"),
                EquipmentId = g.Key.EquipmentId,
                Name = g.First().data.Equipment.Name,
                Description = g.First().data.Equipment.Description,
                HWID = g.First().data.Equipment.HWID,
                MinKwH = g.Min(x => x.data.MinKwH),
                MaxKwH = g.Max(x => x.data.MaxKwH),
                TotalKwH = g.Sum(x => x.data.TotalKwH),
                MinKVAH = g.Min(x => x.data.MinKVAH),
                MaxKVAH = g.Max(x => x.data.MaxKVAH),
                TotalKVAH = g.Sum(x => x.data.TotalKVAH),
                MaxDemand = g.Max(x => x.data.MaxDemand),
                AveragePowerFactor = g.Average(x => x.data.AveragePowerFactor)
            })
                .OrderBy(x => x.Month).ThenBy(x => x.SequenceNo).AsQueryable();

            // Uses the same rule as the daily query: a null or empty set includes all configured
            // equipment, and a non-empty set keeps only the listed ids.
            equipmentIds ??= [];
            if (equipmentIds.Count > 0)
            {
                reportData = reportData.Where(x => equipmentIds.Contains(x.EquipmentId));
            }

            return reportData;
        }
    }
}
