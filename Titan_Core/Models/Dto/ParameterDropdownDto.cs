/*
 * Holds one selectable parameter: its id, display name and mode text.
 */
namespace Titan_Core.Models.Dto
{
    public class ParameterDropdownDto
    {
        public string ParameterId { get; set; }
        public string DisplayName { get; set; }
        public string Mode { get; set; }
    }
}
