/*
 * Builds an in-memory Excel workbook from report rows, with the first ReportRow used as column
 * headers and the rest as data. CreateExcelReport lays out a title and date in row 1, headers in
 * row 4 and data from row 5. It writes cells through CreateStyledTextCell, which picks a text,
 * number or date type for each value. The style indices it passes refer to the cell formats built
 * by CreateStyleSheet, so both methods must keep the same index order. The stream is returned
 * rewound, and the caller owns it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Titan_Core.Models.Dto;
using Titan_Core.Models.Enums;

namespace Titan_Core.Helpers
{
    public static class ExcelHelper
    {
        public static MemoryStream CreateExcelReport(
            List<ReportDto> reportData,
            string reportName,
            ReportType reportType)
        {
            // The first entry supplies the header names. Its row is then removed from the copied
            // list so that only data rows remain; an empty reportData list fails at the indexer
            // before any of the checks below run.
            List<string> columnNames = reportData[0].ReportRow;
            List<List<string>> data = reportData.Select(r => r.ReportRow).ToList();
            data.RemoveAt(0);

            if (string.IsNullOrWhiteSpace(reportName))
            {
                throw new ArgumentException("Report name cannot be empty.");
            }

            if (columnNames == null || columnNames.Count == 0)
            {
                throw new ArgumentException("Column names cannot be null or empty.");
            }

            if (data == null)
            {
                throw new ArgumentException("Data cannot be null.");
            }

            var excelStream = new MemoryStream();

            // With autoSave on, disposing the document at the end of this block writes the package
            // into excelStream, so the stream only holds a complete file after the block exits.
            using (var spreadsheetDocument =
                SpreadsheetDocument.Create(excelStream, SpreadsheetDocumentType.Workbook, true))
            {
                WorkbookPart workbookPart = spreadsheetDocument.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();

                WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                var sheetData = new SheetData();

                // Create the cellFormat (cell xfs) for the workbooks.
                WorkbookStylesPart wbsp = workbookPart.AddNewPart<WorkbookStylesPart>();
                // Style indices 1 to 5 passed to CreateStyledTextCell point into the CellFormats
                // list built here: 1 is the title, 2 the date heading, 3 the column headers, 4
                // data cells and 5 date cells.
                wbsp.Stylesheet = CreateStyleSheet(reportType);
                wbsp.Stylesheet.Save();

                // Title
                var titleRow = new Row { RowIndex = 1 };
                Cell titleCell = CreateStyledTextCell("A", 1, reportName, 1);
                titleRow.Append(titleCell);
                sheetData.Append(titleRow);

                // Date
                Cell dateCell = CreateStyledTextCell("E", 1, "Date : " + DateTime.Now.ToString("yyyy:MM:dd"), 2);
                titleRow.Append(dateCell);

                // Merge cells
                var mergeCells = new MergeCells();
                // Merging A1:D2 and E1:F2 spreads the title and the date over two rows, so the
                // empty row appended below sits visually under the merged block.
                mergeCells.Append(new MergeCell { Reference = new StringValue("A1:D2") });
                mergeCells.Append(new MergeCell { Reference = new StringValue("E1:F2") });

                // Empty Row
                sheetData.Append(new Row());

                // Headers
                var headerRow = new Row { RowIndex = 4 };
                foreach (string columnName in columnNames)
                {
                    // Header and data cells get no cell reference, so their positions come from
                    // the order in which they are appended to the row.
                    headerRow.Append(CreateStyledTextCell(null, 4, columnName, 3));
                }

                sheetData.Append(headerRow);

                // Data Rows
                uint rowIndex = 5;
                foreach (List<string> rowData in data)
                {
                    var row = new Row { RowIndex = rowIndex };

                    // Each row gets exactly one cell per header. A row shorter than the headers is
                    // padded with empty cells, and values beyond the header count are dropped.
                    for (int i = 0; i < columnNames.Count; i++)
                    {
                        string value = i < rowData.Count ? rowData[i] : string.Empty;
                        // Only a column whose header is "HWID", in any letter case, is forced to
                        // text. For example, a value of "007" would otherwise become the number 7.
                        bool isHwid = columnNames[i].Equals("HWID", StringComparison.OrdinalIgnoreCase);
                        row.Append(CreateStyledTextCell(null, rowIndex, value, 4, isHwid));
                    }

                    sheetData.Append(row);
                    rowIndex++;
                }

                var worksheet = new Worksheet(sheetData);
                // The schema requires mergeCells to come after sheetData inside the worksheet,
                // which is why it is inserted relative to sheetData rather than appended.
                worksheet.InsertAfter(mergeCells, sheetData);
                worksheetPart.Worksheet = worksheet;

                var sheets = workbookPart.Workbook.AppendChild(new Sheets());
                sheets.Append(new Sheet
                {
                    Id = workbookPart.GetIdOfPart(worksheetPart),
                    SheetId = 1,
                    Name = "Report"
                });

                workbookPart.Workbook.Save();
            }

            // The stream is rewound so the caller reads the file from its first byte.
            excelStream.Position = 0;
            return excelStream;
        }

        /// <summary>
        /// The value type is chosen by the first matching case: empty text, the HWID flag, a number
        /// with no "/" or "-", then any text DateTime.TryParse accepts, and finally plain text. For
        /// example, "42.5" matches the number case and is stored as the number 42.5.
        /// </summary>
        private static Cell CreateStyledTextCell(string column, uint rowIndex, string text, uint styleIndex,
            bool isHwid = false)
        {
            var cell = new Cell { StyleIndex = styleIndex };

            if (string.IsNullOrEmpty(text))
            {
                cell.DataType = CellValues.String;
                cell.CellValue = new CellValue(string.Empty);
            }
            else if (isHwid)
            {
                // Force HWID to be saved as text
                cell.DataType = CellValues.String;
                cell.CellValue = new CellValue(text);
            }
            else if (double.TryParse(text, out double number) &&
                     !text.Contains("/") && !text.Contains("-"))
            {
                cell.DataType = CellValues.Number;
                // Invariant culture keeps the stored value in the dot-decimal form the file format
                // expects, whatever the current culture is.
                cell.CellValue = new CellValue(number.ToString(CultureInfo.InvariantCulture));
            }
            else if (DateTime.TryParse(text, out DateTime date))
            {
                cell.DataType = CellValues.Number;
                // Dates are stored as OLE Automation serial numbers. Style 5 overrides the
                // caller's style so the custom date format is applied, and the thin border of
                // style 4 is kept.
                cell.CellValue = new CellValue(date.ToOADate().ToString(CultureInfo.InvariantCulture));
                cell.StyleIndex = 5;
            }
            else
            {
                cell.DataType = CellValues.String;
                cell.CellValue = new CellValue(text);
            }

            if (column != null)
            {
                // The reference is formed by joining the column letter and the row number. For
                // example, "E" and 1 give "E1".
                cell.CellReference = column + rowIndex;
            }

            return cell;
        }

        private static Stylesheet CreateStyleSheet(ReportType reportType)
        {
            Fonts fonts = new Fonts(
                // Index 0 - default
                new Font(),

                // Index 1 - heading 1
                new Font(
                    new Bold(),
                    new FontSize() { Val = 16 }),

                // Index 2 - heading 2
                new Font(
                    new Bold(),
                    new FontSize() { Val = 12 }),

                // Index 3 - Header fonts
                new Font(
                    new Bold(),
                    new FontSize() { Val = 11 }
                )
            );


            // The first two fills, None and Gray125, are the reserved entries Excel expects at
            // indices 0 and 1. That is why the header fill sits at index 2.
            Fills fills = new Fills(
                // Index 0 - default
                new Fill(new PatternFill { PatternType = PatternValues.None }),

                // Index 1 - default
                new Fill(new PatternFill { PatternType = PatternValues.Gray125 }),

                // Index 2 - header
                new Fill(new PatternFill(new ForegroundColor { Rgb = "D9E1F2" })
                    { PatternType = PatternValues.Solid })
            );


            Borders borders = new Borders(
                // Index 0 - default
                new Border(),

                // Index 1 - borders
                new Border(
                    new LeftBorder { Style = BorderStyleValues.Thin },
                    new RightBorder { Style = BorderStyleValues.Thin },
                    new TopBorder { Style = BorderStyleValues.Thin },
                    new BottomBorder { Style = BorderStyleValues.Thin }
                )
            );

            // Custom number format ids start at 164, since lower ids are built in. Every report
            // type reuses 164, and cell format 5 refers to that id.
            uint datePatternId;
            string formatCode;
            switch (reportType)
            {
                case ReportType.Hourly:
                    datePatternId = 164;
                    formatCode = "yyyy-mm-dd hh:mm";
                    break;
                case ReportType.Monthly:
                    datePatternId = 164;
                    formatCode = "MMMM yyyy";
                    break;
                default: // Daily
                    datePatternId = 164;
                    formatCode = "yyyy-mm-dd hh:mm:ss";
                    break;
            }


            NumberingFormats numberingFormats = new NumberingFormats(
                new NumberingFormat
                {
                    NumberFormatId = datePatternId,
                    FormatCode = formatCode
                });

            // The Count attributes are set from the actual number of child elements, so they stay
            // correct when entries are added.
            numberingFormats.Count = (uint)numberingFormats.ChildElements.Count;

            CellFormats cellFormats = new CellFormats(
                // Index 0 - default
                new CellFormat(),

                // Index 1 - heading 1
                new CellFormat
                {
                    FontId = 1,
                    Alignment = Alignment(),
                    ApplyFont = true
                },

                // Index 2 - heading 2
                new CellFormat
                {
                    FontId = 2,
                    Alignment = Alignment(),
                    ApplyFont = true
                },

                // Index 3 - Header
                new CellFormat
                {
                    FontId = 3,
                    FillId = 2,
                    BorderId = 1,
                    ApplyFill = true,
                    ApplyBorder = true,
                    Alignment = Alignment()
                },

                // Index 4 - Data
                new CellFormat
                {
                    BorderId = 1,
                    ApplyBorder = true,
                    Alignment = Alignment()
                },

                // Index 5 - Date
                new CellFormat
                {
                    NumberFormatId = 164,
                    BorderId = 1,
                    ApplyBorder = true,
                    ApplyNumberFormat = true,
                    Alignment = Alignment()
                }
            );

            cellFormats.Count = (uint)cellFormats.ChildElements.Count;

            var stylesheet = new Stylesheet
            {
                NumberingFormats = numberingFormats,
                Fonts = fonts,
                Fills = fills,
                Borders = borders,
                CellFormats = cellFormats
            };

            return stylesheet;
        }

        internal static Alignment Alignment()
        {
            // A new Alignment is created on each call because an OpenXML element can belong to
            // only one parent. Sharing one instance among several CellFormat entries would fail.
            return new Alignment()
            {
                Horizontal = HorizontalAlignmentValues.Center,
                Vertical = VerticalAlignmentValues.Center,
                WrapText = true
            };
        }
    }
}
