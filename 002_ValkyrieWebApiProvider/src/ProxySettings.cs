/*
 * Process-wide proxy read at each request by both HTTP paths; while it is null, they keep their
 * default proxy.
 */
using System.Net;

namespace Valkyrie.WebApiProvider
{
    public static class ProxySettings
    {
        public static IWebProxy Proxy { get; set; }
    }
}
