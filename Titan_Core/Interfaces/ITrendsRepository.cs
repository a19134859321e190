/*
 * Declares trend operations: a synchronous list of selectable parameters, and asynchronous
 * time-series retrieval and export for one equipment by date range, mode and parameters.
 */
using Titan_Core.Models;
using Titan_Core.Models.Dto;
using Titan_Core.Models.ViewModels;
namespace Titan_Core.Interfaces
{
    public interface ITrendsRepository
    {
        List<ParameterDropdownDto> GetTrendParameters();
        Task<List<TimeSeriesData>> GetTrendsData(int equipmentId, DateTime startDate, DateTime endDate, string trendMode, List<string> parameters);
        Task<List<ReportDto>> ExportTrendsData(int equipmentId, DateTime startDate, DateTime endDate, string trendMode, List<string> parameters);
    }
}
