/*
 * Builds SelectListItem lists for month and year dropdowns, preselecting the current local month
 * or year when no selection is passed.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Titan_Core.Helpers
{
    public static class DateDropdownHelper
    {
        public static List<SelectListItem> GetMonthDropdown(int? selectedMonth = null)
        {
            var months = new Dictionary<int, string>()
            {
                { 1, "January" },
                { 2, "February" },
                { 3, "March" },
                { 4, "April" },
                { 5, "May" },
                { 6, "June" },
                { 7, "July" },
                { 8, "August" },
                { 9, "September" },
                { 10, "October" },
                { 11, "November" },
                { 12, "December" }
            };

            // An explicit value outside 1 to 12 matches no entry, leaving no month selected.
            selectedMonth ??= DateTime.Now.Month;

            return months.Select(m => new SelectListItem
            {
                Value = m.Key.ToString(),
                Text = m.Value,
                Selected = m.Key == selectedMonth
            }).ToList();
        }
        /// <summary>
        /// Lists every year from registrationYear to the current year inclusive, newest first when
        /// startFromCurrent is true. For example, with current year Y and registrationYear Y-3 it
        /// yields Y, Y-1, Y-2, Y-3; a registrationYear later than the current year gives an empty
        /// list.
        /// </summary>
        public static List<SelectListItem> GetYearDropdown(int registrationYear, int? selectedYear = null, bool startFromCurrent = true)
        {
            int currentYear = DateTime.Now.Year;
            selectedYear ??= currentYear;

            var years = new List<SelectListItem>();

            if (startFromCurrent)
            {
                for (int y = currentYear; y >= registrationYear; y--)
                {
                    years.Add(new SelectListItem
                    {
                        Value = y.ToString(),
                        Text = y.ToString(),
                        Selected = y == selectedYear
                    });
                }
            }
            else
            {
                for (int y = registrationYear; y <= currentYear; y++)
                {
                    years.Add(new SelectListItem
                    {
                        Value = y.ToString(),
                        Text = y.ToString(),
                        Selected = y == selectedYear
                    });
                }
            }

            return years;
        }
    }
}
