/*
 * Wraps one report row of string cells.
 */
using System.Collections.Generic;
using Titan_Core.Models.Enums;

namespace Titan_Core.Models.Dto
{
    public class ReportDto
    {
        public List<string> ReportRow { get; set; }

        public ReportDto(List<string> reportRow)
        {
            // Stores the passed list itself rather than a copy.
            ReportRow = reportRow;
        }
    }
}
