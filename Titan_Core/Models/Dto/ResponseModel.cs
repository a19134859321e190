/*
 * A result envelope with an id, a validity flag, success text, error texts and an untyped payload.
 */
using System.Collections.Generic;

namespace Titan_Core.Models.Dto
{
    public class ResponseModel
    {
        public ResponseModel()
        {
            // Starts with an empty error list so that callers can add errors without a null check.
            errorMessage = new List<string>();
        }
        public int id { get; set; }
        public bool isValid { get; set; }
        public string successMessage { get; set; }
        public List<string> errorMessage { get; set; }
        public object data { get; set; }
    }
}
