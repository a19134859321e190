/*
 * Declares the asynchronous equipment report queries. A log report covers one equipment over a
 * date range, while the daily and monthly reports cover a set of equipment ids for a month or a
 * year. Each report has a paged query and an unpaged export.
 */
using Titan_Core.Helpers;
using Titan_Core.Models.Dto;
namespace Titan_Core.Interfaces
{
    public interface IReportRepository
    {
        Task<PagedList<ReportDto>> GetEquipmentLogReport(int equipmentId, DateTime startDate, DateTime endDate, int pageNumber = 1, int pageSize = 10);
        Task<List<ReportDto>> ExportEquipmentLogReport(int equipmentId, DateTime startDate, DateTime endDate);

        /// <summary>
        /// A HashSet means each equipment id is passed only once.
        /// </summary>
        Task<PagedList<ReportDto>> GetEquipmentDailyReport(HashSet<int> equipmentIds, int month, int year, int pageNumber = 1, int pageSize = 10);
        Task<List<ReportDto>> ExportEquipmentDailyReport(HashSet<int> equipmentIds, int month, int year);

        Task<PagedList<ReportDto>> GetEquipmentMonthlyReport(HashSet<int> equipmentIds, int year, int pageNumber = 1, int pageSize = 10);
        Task<List<ReportDto>> ExportEquipmentMonthlyReport(HashSet<int> equipmentIds, int year);
    }
}
