/*
 * Form subscribing customer and salesman addresses to a scan. Each address array reaches the
 * server as one field holding its JSON text.
 */
using Newtonsoft.Json;

namespace Valkyrie.WebApiProvider.Contracts
{
    public class SubscribeEmailRequest : RequestBase
    {
        [JsonProperty("scan_id")]
        public string ScanId { get; set; }

        [JsonProperty("customer_email_list")]
        public string[] CustomerEmails { get; set; }

        [JsonProperty("salesman_email_list")]
        public string[] SalesmanEmails { get; set; }
    }
}
