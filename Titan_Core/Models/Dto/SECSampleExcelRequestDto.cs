/*
 * Names a year plus sets of equipment ids and months. HashSet drops duplicates, and both sets
 * start empty.
 */
using System.Collections.Generic;

namespace Titan_Core.Models.Dto
{
    public class SECSampleExcelRequestDto
    {
        public int Year { get; set; }
        public HashSet<int> EquipmentIds { get; set; } = new HashSet<int>();
        public HashSet<int> Months { get; set; } = new HashSet<int>();
    }
}
