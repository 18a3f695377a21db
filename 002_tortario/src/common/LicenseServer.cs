/*
 * Builds the register url from the host and port given at construction. Register posts the key as
 * a one-member JSON object and reads the reply body into a LicenseResponse, whose only mapped
 * member is Status.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace tortario.common
{
    /// <summary>
    /// Client of the licence server: posts a licence key and reads the activation status from the
    /// JSON reply. A failed connection throws.
    /// </summary>
    public class LicenseServer
    {
        /// <summary>
        /// One HttpClient is shared by every instance, so repeated registrations reuse its
        /// connections instead of opening a new client per call.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        private string host;
        private int port;

        public LicenseServer(string host, int port)
        {
            this.host = host;
            this.port = port;
        }

        public async Task<LicenseResponse> Register(string licenseKey)
        {
            string url = $"http://{host}:{port}/register";
            string body = JsonConvert.SerializeObject(new { license_key = licenseKey });

            using (var content = new StringContent(body, Encoding.UTF8, "application/json"))
            using (HttpResponseMessage reply = await client.PostAsync(url, content))
            {
                // The body is parsed whatever the HTTP status code. A JSON reply without a
                // "status" member gives a LicenseResponse whose Status is null.
                string replyText = await reply.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<LicenseResponse>(replyText);
            }
        }
    }

    public class LicenseResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
