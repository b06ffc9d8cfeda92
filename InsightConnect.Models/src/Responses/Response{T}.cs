/*
 * Extends the result flag and error message with a returned value of type T.
 */
namespace InsightConnect.Models.Responses
{
	public class Response<T> : Response
	{
        public T Value { get; set; }
    }
}
