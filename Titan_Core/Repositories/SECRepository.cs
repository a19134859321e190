/*
 * Stores, reports, templates and imports monthly product quantities for each equipment item, kept
 * in SECProductData rows keyed by equipment, year and month. Reports either page or fully load a
 * query of entries, then turn the entries into text rows that start with a heading row. The
 * template builder writes one row for each requested month and equipment, pre-filled from saved
 * data, under the same five headings that the importer looks for. The importer reads an uploaded
 * OpenXML workbook and finds the heading row. It turns each later row into an entry, checks the
 * whole set, then writes it inside one transaction through the add-or-update helper.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Titan_Core.Data;
using Titan_Core.Helpers;
using Titan_Core.Interfaces;
using Titan_Core.Models.Master;
using Titan_Core.Models.Dto;

namespace Titan_Core.Repositories
{
    public partial class SECRepository : ISECRepository
    {
        /// <summary>
        /// Shared by every method. AddUpdateSECData saves through it while
        /// ValidateAndParseSECEntries holds a transaction on it, so the saves made during an import
        /// belong to that transaction.
        /// </summary>
        private readonly ApplicationDbContext _context;

        public SECRepository(ApplicationDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns saved entries for one year whose month is in the given set. A null or empty
        /// equipment set means no equipment filter, so every equipment with data in those months
        /// comes back. EquipmentName is read through the Equipment navigation.
        /// </summary>
        private async Task<List<SECEntryDto>> GetProductMappings(HashSet<int> equipmentIds, HashSet<int> months, int year)
        {
            var query = _context.SECProductData
                .Include(p => p.Equipment)
                .Where(p => p.Year == year && months.Contains(p.Month));

            if (equipmentIds != null && equipmentIds.Count > 0)
            {
                query = query.Where(p => equipmentIds.Contains(p.EquipmentId));
            }

            return await query.Select(s => new SECEntryDto
            {
                ID = s.ID,
                Month = s.Month,
                Year = s.Year,
                EquipmentId = s.EquipmentId,
                EquipmentName = s.Equipment.Name,
                ProductName = s.SECProductName,
                ProductUOM = s.SECProductUOM,
                ProductQuantity = s.ProductQuantity
            }).ToListAsync();
        }

        /// <summary>
        /// Maps id to name for configured equipment only. A requested id that does not exist or is
        /// not configured simply has no key in the result.
        /// </summary>
        private async Task<Dictionary<int, string>> GetEquipmentNames(HashSet<int> equipmentIds)
        {
            return await _context.EquipmentMaster
                .Where(e => equipmentIds.Contains(e.EquipmentId) && e.IsConfigured)
                .ToDictionaryAsync(e => e.EquipmentId, e => e.Name);
        }

        /// <summary>
        /// Upserts one entry on the key equipment, year and month. A matching row gets the new
        /// product name, unit, quantity and an update time; otherwise a new row with a creation
        /// time is added. It saves at once, and EquipmentId must already be resolved by the caller.
        /// </summary>
        private async Task<bool> AddUpdateSECData(SECEntryDto entry)
        {
            var existingEntry = await _context.SECProductData
                .FirstOrDefaultAsync(s => s.EquipmentId == entry.EquipmentId && s.Year == entry.Year && s.Month == entry.Month);

            if (existingEntry != null)
            {
                existingEntry.SECProductName = entry.ProductName;
                existingEntry.SECProductUOM = entry.ProductUOM;
                existingEntry.ProductQuantity = entry.ProductQuantity;
                existingEntry.UpdatedDate = DateTime.Now;
                // Setting the state to Modified marks every column of the entity for writing, not
                // only the four that were assigned.
                _context.Entry(existingEntry).State = EntityState.Modified;
            }
            else
            {
                var newEntry = new SECProductData
                {
                    Year = entry.Year,
                    Month = entry.Month,
                    EquipmentId = entry.EquipmentId,
                    SECProductName = entry.ProductName,
                    SECProductUOM = entry.ProductUOM,
                    ProductQuantity = entry.ProductQuantity,
                    CreatedDate = DateTime.Now
                };
                _context.SECProductData.Add(newEntry);
            }

            await _context.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// Lists each month of the year that has saved data, as year, month and a
        /// month-name-and-year label formatted with the current culture. The DateTime and ToString
        /// sit in the final projection, which EF Core evaluates after the grouped query returns. No
        /// ordering is applied.
        /// </summary>
        public async Task<List<Tuple<int, int, string>>> GetAvailableSECReports(int year)
        {
            var query = _context.SECProductData
                .Where(sec => sec.Year == year)
                .GroupBy(sec => new { sec.Year, sec.Month })
                .Select(g => new Tuple<int, int, string>(
                    g.Key.Year,
                    g.Key.Month,
                    new DateTime(g.Key.Year, g.Key.Month, 1).ToString("MMMM yyyy")
                ));

            return await query.ToListAsync();
        }

        /// <summary>
        /// Pages the raw entry query first and formats only that page, so each page gets its own
        /// heading row and a non-empty page has one more item than it has data rows. The paging
        /// figures are copied unchanged from the entry page.
        /// </summary>
        public async Task<PagedList<ReportDto>> GetYearlySECReport(int year, int pageNumber = 1, int pageSize = 12, string searchText = "")
        {
            var reportData = await PagedList<SECEntryDto>.CreateAsync(GetMonthSECReportData(year, searchText), pageNumber, pageSize);
            var formattedData = FormatSECReportData(reportData.Items);
            return new PagedList<ReportDto>
            {
                Items = formattedData,
                CurrentPage = reportData.CurrentPage,
                TotalPages = reportData.TotalPages,
                PageSize = reportData.PageSize,
                TotalCount = reportData.TotalCount
            };
        }

        /// <summary>
        /// Uses the same query as the paged report, but loads every matching entry and formats them
        /// as one list with a single heading row.
        /// </summary>
        public async Task<List<ReportDto>> ExportYearlySECReport(int year, string searchText = "")
        {
            var reportData = GetMonthSECReportData(year, searchText);
            return FormatSECReportData(await reportData.ToListAsync());
        }

        /// <summary>
        /// Turns entries into text rows: a heading row, then one row per entry in input order. The
        /// month is written as month name and year, and the numbers use their default ToString. An
        /// empty input yields an empty list, with no heading row either.
        /// </summary>
        private static List<ReportDto> FormatSECReportData(List<SECEntryDto> data)
        {
            if (data.Count == 0)
            {
                return new List<ReportDto>();
            }

            var formattedData = new List<ReportDto>();
            formattedData.Insert(0, new ReportDto(new List<string>
            {
                // Header Row
                "Month",
                "Equipment Name",
                "Product Name",
                "Product UOM",
                "Quantity",
                "SEC Value"
            }));

            foreach (var entry in data)
            {
                formattedData.Add(new ReportDto(new List<string>
                {
                    new DateTime(entry.Year, entry.Month, 1).ToString("MMMM yyyy"),
                    entry.EquipmentName,
                    entry.ProductName,
                    entry.ProductUOM,
                    entry.ProductQuantity.ToString(),
                    entry.SECValue.ToString()
                }));
            }

            return formattedData;
        }

        /// <summary>
        /// Builds the upload template: one row for each requested month, in ascending order,
        /// crossed with each requested equipment id, in the set's enumeration order. A saved entry
        /// for that pair fills product name, unit and quantity; otherwise they are blank and 0. The
        /// headings are exactly the five the importer requires, and months use the
        /// month-name-and-year text it parses. For 2 months and 3 ids the result is 1 heading plus
        /// 6 rows.
        /// </summary>
        public async Task<List<ReportDto>> GenerateSampleExcelData(SECSampleExcelRequestDto request)
        {
            var sampleData = new List<SECEntryDto>();
            var equipmentNames = await GetEquipmentNames(request.EquipmentIds);

            var productMappings = await GetProductMappings(request.EquipmentIds, request.Months, request.Year);

            foreach (var month in request.Months.OrderBy(m => m))
            {
                foreach (var equipmentId in request.EquipmentIds)
                {
                    // Every requested id must be a configured equipment, because the dictionary
                    // indexer throws KeyNotFoundException for an id that GetEquipmentNames left
                    // out.
                    var equipmentName = equipmentNames[equipmentId];
                    // SingleOrDefault expects at most one saved entry per equipment, month and
                    // year, the same key AddUpdateSECData upserts on; more than one would throw.
                    var existingEntry = productMappings.SingleOrDefault(m => m.EquipmentId == equipmentId && m.Month == month && m.Year == request.Year);

                    if (existingEntry != null)
                    {
                        sampleData.Add(new SECEntryDto
                        {
                            ID = existingEntry.ID,
                            Year = request.Year,
                            Month = month,
                            EquipmentName = equipmentName,
                            ProductName = existingEntry.ProductName,
                            ProductUOM = existingEntry.ProductUOM,
                            ProductQuantity = existingEntry.ProductQuantity,
                            EquipmentId = equipmentId
                        });
                    }
                    else
                    {
                        sampleData.Add(new SECEntryDto
                        {
                            ID = 0, // New mapping
                            Year = request.Year,
                            Month = month,
                            EquipmentId = equipmentId,
                            EquipmentName = equipmentName,
                            ProductName = string.Empty,
                            ProductUOM = string.Empty,
                            ProductQuantity = 0
                        });
                    }
                }
            }

            // Unlike the report, the template has no SEC Value column, and its heading is written
            // even when no rows were built.
            var formattedData = new List<ReportDto>();
            formattedData.Insert(0, new ReportDto(new List<string>
            {
                // Header Row
                "Month",
                "Equipment Name",
                "Product Name",
                "Product UOM",
                "Quantity"
            }));

            foreach (var entry in sampleData)
            {
                formattedData.Add(new ReportDto(new List<string>
                {
                    new DateTime(entry.Year, entry.Month, 1).ToString("MMMM yyyy"),
                    entry.EquipmentName,
                    entry.ProductName,
                    entry.ProductUOM,
                    entry.ProductQuantity.ToString()
                }));
            }

            return formattedData;
        }

        /// <summary>
        /// Returns a success flag and a message. Messages may hold &lt;br&gt; and &lt;b&gt; tags,
        /// with equipment names HTML-encoded. Any exception thrown while reading or saving is
        /// caught below and becomes one generic failure message.
        /// </summary>
        public async Task<Tuple<bool, string>> ImportSECData(IFormFile file)
        {
            try
            {
                if (file == null || file.Length == 0)
                {
                    return new Tuple<bool, string>(false, "File is empty or null.");
                }

                // The extension check ignores case; a legacy .xls file passes this check, but
                // SpreadsheetDocument only opens OpenXML packages, so it fails inside the try and
                // returns the generic error.
                if (!file.FileName.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase) && !file.FileName.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
                {
                    return new Tuple<bool, string>(false, "Invalid file format. Please upload an Excel file.");
                }

                var secEntries = new List<SECEntryDto>();

                using (var stream = new MemoryStream())
                {
                    // The upload is copied into memory and rewound, so the package is read from
                    // its beginning.
                    await file.CopyToAsync(stream);
                    stream.Position = 0;

                    // The workbook is opened read-only, and only the rows in the SheetData of the
                    // first worksheet part are read.
                    using (var spreadsheet = SpreadsheetDocument.Open(stream, false))
                    {
                        WorkbookPart workbookPart = spreadsheet.WorkbookPart;
                        List<Row> rows = workbookPart.WorksheetParts.First().Worksheet.Elements<SheetData>().First().Elements<Row>().ToList();

                        // Fewer than two rows cannot hold both a heading and data, so this fails
                        // before the heading search begins.
                        if (rows.Count < 2)
                        {
                            return new Tuple<bool, string>(false, "The Excel file does not contain enough data.");
                        }

                        // Define required column names
                        var requiredColumns = new[] { "Month", "Equipment Name", "Product Name", "Product UOM", "Quantity" };
                        Row headerRow = null;
                        int headerRowIndex = -1;
                        Dictionary<string, string> columnMapping = null;

                        // Find the header row by checking each row for required columns
                        for (int i = 0; i < rows.Count; i++)
                        {
                            // Rows are scanned top-down. The first row whose cell texts include
                            // all five headings, matched exactly and case-sensitively, becomes the
                            // heading row, so titles or notes above it are skipped.
                            var currentRow = rows[i];
                            var currentRowCells = currentRow.Elements<Cell>().ToList();
                            var tempMapping = new Dictionary<string, string>();

                            // Build temporary mapping from column headers to column letters
                            int actualColumnIndex = 0;
                            foreach (var cell in currentRowCells)
                            {
                                string cellValue = GetCellValue(workbookPart, cell);
                                // A cell with a reference such as "C1" gives "C". A cell without
                                // one gets a letter from its position in the row; for example,
                                // position 2 gives "C".
                                string cellColumnLetter = cell.CellReference?.Value != null
                                    ? GetColumnLetter(cell.CellReference.Value)
                                    : GetColumnLetterFromIndex(actualColumnIndex);

                                if (!string.IsNullOrWhiteSpace(cellValue))
                                {
                                    // Blank cells are not mapped. If the same heading text appears
                                    // twice, the later column wins.
                                    tempMapping[cellValue] = cellColumnLetter;
                                }
                                actualColumnIndex++;
                            }

                            // Check if this row contains all required columns
                            if (requiredColumns.All(col => tempMapping.ContainsKey(col)))
                            {
                                headerRow = currentRow;
                                headerRowIndex = i;
                                columnMapping = tempMapping;
                                break;
                            }
                        }

                        // If no header row found with required columns, return error
                        if (headerRow == null || columnMapping == null)
                        {
                            return new Tuple<bool, string>(false, "Required columns are missing in the Excel file.");
                        }

                        // Ensure there are data rows after the header
                        if (headerRowIndex >= rows.Count - 1)
                        {
                            // Reached when the heading row is the last row of the sheet.
                            return new Tuple<bool, string>(false, "The Excel file does not contain any data rows.");
                        }

                        // Process data rows (starting from the row after the header row)
                        for (int i = headerRowIndex + 1; i < rows.Count; i++)
                        {
                            // Each data row is read through the mapped column letters plus the
                            // row's own RowIndex, not by cell order, so columns may be in any
                            // order and extra columns are ignored.
                            var row = rows[i];
                            var cells = row.Elements<Cell>().ToList();

                            var entry = new SECEntryDto
                            {
                                EquipmentName = GetCellValueByColumn(workbookPart, cells, columnMapping["Equipment Name"], row.RowIndex),
                                ProductName = GetCellValueByColumn(workbookPart, cells, columnMapping["Product Name"], row.RowIndex),
                                ProductUOM = GetCellValueByColumn(workbookPart, cells, columnMapping["Product UOM"], row.RowIndex),
                            };

                            // Month accepts two forms. A number is taken as an OLE Automation date
                            // serial, the way Excel stores date cells. Text is parsed with the
                            // current culture, for example "June 2023".
                            string monthValue = GetCellValueByColumn(workbookPart, cells, columnMapping["Month"], row.RowIndex);

                            if (double.TryParse(monthValue, out double serialDate))
                            {
                                // FromOADate throws for a serial outside its range, and that
                                // exception reaches the outer catch and its generic message.
                                var convertedDate = DateTime.FromOADate(serialDate);
                                // Check if the date is valid
                                try
                                {
                                    entry.Month = convertedDate.Month;
                                    entry.Year = convertedDate.Year;
                                }
                                catch
                                {
                                    if (DateTime.TryParseExact(monthValue, "MMMM yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate))
                                    {
                                        entry.Month = parsedDate.Month;
                                        entry.Year = parsedDate.Year;
                                    }
                                }

                            }
                            else if (DateTime.TryParse(monthValue, out var parsedDate))
                            {
                                entry.Month = parsedDate.Month;
                                entry.Year = parsedDate.Year;
                            }
                            else
                            {
                                // A blank or unparseable Month stops the whole import at the first
                                // such row, before any checking or saving.
                                return new Tuple<bool, string>(false, "Invalid month format detected.<br>Please ensure the 'Month' column contains valid dates in <b>'MMMM yyyy'</b> format (e.g., June 2023).");
                            }

                            // A Quantity that is blank or not an integer is marked -1, so that row
                            // fails the negative-quantity check instead of being stored as 0.
                            if (int.TryParse(GetCellValueByColumn(workbookPart, cells, columnMapping["Quantity"], row.RowIndex), out int quantity))
                            {
                                entry.ProductQuantity = quantity;
                            }
                            else
                            {
                                entry.ProductQuantity = -1;
                            }

                            // Rows are only collected here; nothing is saved until every row has
                            // been read and checked.
                            secEntries.Add(entry);
                        }
                    }
                }

                return await ValidateAndParseSECEntries(secEntries);
            }
            catch (Exception)
            {
                return new Tuple<bool, string>(false, "An error occurred while importing SEC data.");
            }
        }

        /// <summary>
        /// Checks the whole set before writing any of it, in this order: no future month, no
        /// repeated equipment and month, and no blank text or negative quantity. Only then are
        /// names resolved to ids and rows upserted. The first failing check returns its message.
        /// </summary>
        private async Task<Tuple<bool, string>> ValidateAndParseSECEntries(List<SECEntryDto> importRows)
        {
            int currMonth = DateTime.Now.Month;
            int currYear = DateTime.Now.Year;
            // Compared with the local clock: when it reads month 3 of some year, a row for month 4
            // of that year fails, while month 12 of the year before passes.
            if (importRows.Any(r => r.Year > currYear || r.Year == currYear && r.Month > currMonth))
            {
                return new Tuple<bool, string>(false, "One or more rows contain <b>future months</b>. Please ensure all Month and Year values are not in the future.");
            }

            // Duplicates are keyed by the equipment name text, year and month, compared exactly,
            // so names that differ only in case count as different keys. Only the first duplicate
            // found is reported.
            var duplicateGroup =
                importRows
                    .GroupBy(row => new { row.EquipmentName, row.Year, row.Month })
                    .Where(g => g.Count() > 1)
                    .Select(g => g.Key);
            if (duplicateGroup.Any())
            {
                var firstDup = duplicateGroup.First();

                return new Tuple<bool, string>(false, $"Duplicate entries found for Equipment <b>'{WebUtility.HtmlEncode(firstDup.EquipmentName)}'</b> for <b>{new DateTime(firstDup.Year, firstDup.Month, 1):MMMM yyyy}</b>.");
            }

            // A Quantity that did not parse was set to -1 earlier, so that row fails here through
            // the negative check.
            if (importRows.Where(r => string.IsNullOrWhiteSpace(r.EquipmentName) || string.IsNullOrWhiteSpace(r.ProductName) ||
                                      string.IsNullOrWhiteSpace(r.ProductUOM) || r.ProductQuantity < 0).Any())
            {
                return new Tuple<bool, string>(false, "One or more rows contain invalid or missing data.<br>Please check if :" +
                                                      "<br>1. Month is Valid (format - <b>\"MMMM yyyy\"</b> eg- June 2023)" +
                                                      "<br>2. Equipment Name, Product Name, Product UOM and Quantity are <b>non empty</b>. " +
                                                      "<br>3. Quantity must <b>be greater than or equal to zero</b>.");
            }

            // Rows are saved one by one, each with its own SaveChangesAsync, inside one
            // transaction: an unknown equipment name part way through returns an error without
            // committing, so the earlier rows are rolled back.
            using var transaction = await _context.Database.BeginTransactionAsync();
            foreach (var entry in importRows)
            {
                // Looks the name up among configured equipment. FirstOrDefaultAsync on an int
                // projection gives 0 when nothing matches, and the next check treats 0 as not
                // found.
                int equipmentId = await _context.EquipmentMaster
                    .Where(e => e.Name == entry.EquipmentName && e.IsConfigured)
                    .Select(e => e.EquipmentId)
                    .FirstOrDefaultAsync();

                if (equipmentId == 0)
                {
                    return new Tuple<bool, string>(false, "Equipment <b>'" + WebUtility.HtmlEncode(entry.EquipmentName) + "'</b> not found or not configured.");
                }

                // The resolved id is written onto the entry so that AddUpdateSECData can match on
                // it.
                entry.EquipmentId = equipmentId;

                if (!await AddUpdateSECData(entry))
                {
                    return new Tuple<bool, string>(false, "Failed to add/update SEC data.");
                }
            }

            // The transaction is committed only after every row has been upserted.
            await transaction.CommitAsync();
            return new Tuple<bool, string>(true, "SEC data imported successfully.");
        }

        // Helper method to get the value of a cell, resolving shared strings if needed.
        private static string GetCellValue(WorkbookPart workbookPart, Cell cell)
        {
            // A missing cell, or one without a value, reads as an empty string, which callers
            // treat as blank.
            if (cell == null || cell.CellValue == null)
            {
                return string.Empty;
            }

            var value = cell.CellValue.InnerText;
            // A shared-string cell stores an index into the workbook's shared string table; for
            // example, the value "4" is replaced by the text of the fifth entry. Other cells,
            // numbers and dates included, return their raw stored text.
            if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString)
            {
                value = workbookPart.SharedStringTablePart.SharedStringTable.ElementAt(int.Parse(value)).InnerText;
            }
            return value;
        }

        // Helper to extract the column letter from a cell reference (e.g., "A1" -> "A")
        private static string GetColumnLetter(string cellReference)
        {
            if (string.IsNullOrEmpty(cellReference))
            {
                return string.Empty;
            }
            // Keeps only the leading letters: "AB12" gives "AB".
            return new string(cellReference.TakeWhile(c => Char.IsLetter(c)).ToArray());
        }

        // Helper to get the cell value for a specific column letter and row index.
        private static string GetCellValueByColumn(WorkbookPart workbookPart, List<Cell> cells, string columnLetter, uint rowIndex)
        {
            // Build the expected full cell reference (e.g., "A2")
            string cellReference = columnLetter + rowIndex.ToString();
            // Builds the reference from the letter and the row number, so "C" and 5 give "C5", and
            // looks for a cell that carries exactly that reference.
            var cell = cells.FirstOrDefault(c => c.CellReference?.Value == cellReference);

            if (cell == null)
            {
                // Fallback: try to find by converting columnLetter to a 0-based index. A cell whose
                // own reference names another column is not taken: a blank cell left out of the row
                // XML moves the later cells into its position.
                int columnIndex = GetColumnIndexFromLetter(columnLetter);
                if (columnIndex >= 0 && columnIndex < cells.Count &&
                    (cells[columnIndex].CellReference?.Value is not { } reference || GetColumnLetter(reference) == columnLetter))
                {
                    cell = cells[columnIndex];
                }
            }
            // A cell found by neither route reads as an empty string.
            return GetCellValue(workbookPart, cell);
        }

        // Helper to convert a 0-based column index to an Excel column letter
        private static string GetColumnLetterFromIndex(int columnIndex)
        {
            // Uses 1-based base-26 letters: take the last letter from (n-1) mod 26, then divide.
            // For index 27, dividend 28 gives modulo 1, letter B, and dividend 1; then modulo 0
            // gives letter A, so the result is "AB".
            int dividend = columnIndex + 1;
            string columnLetter = string.Empty;
            while (dividend > 0)
            {
                int modulo = (dividend - 1) % 26;
                columnLetter = Convert.ToChar(65 + modulo) + columnLetter;
                dividend = (dividend - modulo) / 26;
            }
            return columnLetter;
        }

        // Helper to convert a column letter to a 0-based column index (e.g., "A" -> 0)
        private static int GetColumnIndexFromLetter(string columnLetter)
        {
            if (string.IsNullOrEmpty(columnLetter))
            {
                // An empty letter returns -1, which the caller's range check rejects.
                return -1;
            }
            // Reverses GetColumnLetterFromIndex and expects upper-case letters. For "AB", A gives
            // 1, then 1*26+2 = 28, and subtracting one returns 27.
            int index = 0;
            for (int i = 0; i < columnLetter.Length; i++)
            {
                index *= 26;
                index += columnLetter[i] - 'A' + 1;
            }
            return index - 1;
        }
    }
}
