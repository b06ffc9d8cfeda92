/*
 * Result flag with an error message that starts empty rather than null.
 */
namespace InsightConnect.Models.Responses
{
    public class Response
    {
        public bool IsSuccess { get; set; }

        public string ErrorMessage { get; set; } = string.Empty;
    }
}
