/*
 * Uses reflection to list the names of a type's public properties declared as int, long, float,
 * double or decimal (or their nullable forms), leaving out any names in the exclusion list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Titan_Core.Helpers
{
    public static class ModelHelper
    {
        public static List<string> GetModelNumericProperties<T>(List<string> exclusions)
        {
            // Matching is by exact type, so short, byte, unsigned types and enums are not counted.
            Type[] numericTypes = new Type[]
            {
                typeof(int), typeof(long), typeof(float), typeof(double), typeof(decimal),
                typeof(int?), typeof(long?), typeof(float?), typeof(double?), typeof(decimal?)
            };

            // A null exclusion list is treated as empty, so every numeric property is returned.
            if (exclusions == null)
            {
                exclusions = new List<string>();
            }

            // Create a HashSet for faster lookup of excluded fields
            HashSet<string> exclusionSet = new HashSet<string>(exclusions);

            // Exclusion names are compared case-sensitively.
            return typeof(T).GetProperties()
                .Where(p => numericTypes.Contains(p.PropertyType))
                .Where(p => !exclusionSet.Contains(p.Name))
                .Select(p => p.Name)
                .ToList();
        }
    }
}
