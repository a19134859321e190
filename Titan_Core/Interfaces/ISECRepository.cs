/*
 * Declares the asynchronous SEC report operations: listing a year's available reports, yearly
 * paged and export queries with search text, sample Excel generation and file import.
 */
using Microsoft.AspNetCore.Http;
using Titan_Core.Helpers;
using Titan_Core.Models;
using Titan_Core.Models.Dto;
using Titan_Core.Models.Enums;
namespace Titan_Core.Interfaces
{
    public interface ISECRepository
    {
        Task<List<Tuple<int, int, string>>> GetAvailableSECReports(int year);
        /// <summary>
        /// Page size defaults to 12 here, and search text defaults to empty.
        /// </summary>
        Task<PagedList<ReportDto>> GetYearlySECReport(int year,int pageNumber = 1,int pageSize = 12,string searchText = "");
        Task<List<ReportDto>> ExportYearlySECReport(int year, string searchText = "");
        Task<List<ReportDto>> GenerateSampleExcelData(SECSampleExcelRequestDto request);
        Task<Tuple<bool, string>> ImportSECData(IFormFile file);

    }
}
