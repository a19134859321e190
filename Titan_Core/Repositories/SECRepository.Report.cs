using Titan_Core.Models.Dto;

namespace Titan_Core.Repositories
{
    public partial class SECRepository
    {
        /// <summary>
        /// The year's product rows whose equipment or product name contains searchText (all rows
        /// when it is empty), by month and then the equipment's SequenceNo. SECValue is the
        /// equipment's kWh over the month's daily rows divided by the quantity, 0 when it is 0.
        /// </summary>
        private IQueryable<SECEntryDto> GetMonthSECReportData(int year, string searchText)
        {
            var query = _context.SECProductData.Where(s => s.Year == year);
            if (!string.IsNullOrEmpty(searchText))
            {
                query = query.Where(s => s.Equipment.Name.Contains(searchText) || s.SECProductName.Contains(searchText));
            }

            return query
                .OrderBy(s => s.Month)
                .ThenBy(s => s.Equipment.SequenceNo)
                .Select(s => new SECEntryDto
                {
                    ID = s.ID,
                    Year = s.Year,
                    Month = s.Month,
                    EquipmentId = s.EquipmentId,
                    EquipmentName = s.Equipment.Name,
                    SequenceNo = s.Equipment.SequenceNo,
                    ProductName = s.SECProductName,
                    ProductUOM = s.SECProductUOM,
                    ProductQuantity = s.ProductQuantity,
                    SECValue = s.ProductQuantity == 0 ? 0 : Math.Round(_context.EquipmentDailyData
                        .Where(d => d.EquipmentId == s.EquipmentId && d.Date.Year == s.Year && d.Date.Month == s.Month)
                        .Sum(d => d.TotalKwH) / s.ProductQuantity, 2)
                });
        }
    }
}
