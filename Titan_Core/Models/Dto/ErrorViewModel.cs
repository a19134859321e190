/*
 * Holds a request id; ShowRequestId is false when it is null or empty.
 */
namespace Titan_Core.Models.Dto
{
    public class ErrorViewModel
    {
        public string RequestId { get; set; }
        public bool ShowRequestId => !string.IsNullOrEmpty(RequestId);
    }
}
