/*
 * Pairs a boolean status with a message string.
 */
namespace Titan_Core.Models.Dto
{
    public class ResponseStatusDto
    {
        public bool ResponseStatus { get; set; }
        public string Message { get; set; }
    }
}
