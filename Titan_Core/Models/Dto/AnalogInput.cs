/*
 * Pairs an integer reading with its tag string.
 */
using System.Text.Json.Serialization;
using Titan_Core.Helpers;

namespace Titan_Core.Models.Dto

{
    public class AnalogInput
    {
        public int value { get; set; }
        public string tag { get; set; }
    }
}
