/*
 * Holds the resource path, HTTP method and expected result format for one call; the private
 * constructor means instances are created only through From, which sets all three.
 */
namespace Cosmos.Comet.Clients
{
    public class CometRequest
    {
        private CometRequest()
        {
        }

        public string? ApiResource { get; set; }

        public RequestMethod Method { get; set; }

        public DataFormat ResultDataFormat { get; set; } = DataFormat.None;
        

        public static CometRequest From(string? apiResource, RequestMethod method,DataFormat format)
        {
            return new CometRequest()
            {
                Method = method,
                ApiResource = apiResource,
                ResultDataFormat = format
            };
        }
    }
}
