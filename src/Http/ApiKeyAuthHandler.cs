/*
 * Message handler that stamps each outgoing request with an x-api-key header and a JSON Accept
 * header, unless the request already carries them, and then passes it on to the inner handler.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Lorvomex.PL.InEwi.Client.Http
{
    /// <summary>
    /// DelegatingHandler that adds x-api-key header to every outgoing HTTP request.
    /// InEwi API uses x-api-key authentication (no Bearer scheme).
    /// </summary>
    public class ApiKeyAuthHandler : DelegatingHandler
    {
        private readonly string _apiKey;

        /// <summary>
        /// Ends the chain in a new HttpClientHandler; InEwiHttpClientBase.Initialize uses this
        /// form.
        /// </summary>
        public ApiKeyAuthHandler(string apiKey)
            : base(new HttpClientHandler())
        {
            _apiKey = apiKey;
        }

        public ApiKeyAuthHandler(string apiKey, HttpMessageHandler innerHandler)
            : base(innerHandler)
        {
            _apiKey = apiKey;
        }

        protected override Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            // A key already set on the request is kept rather than given a second value.
            if (!request.Headers.Contains("x-api-key"))
            {
                request.Headers.Add("x-api-key", _apiKey);
            }

            if (request.Headers.Accept.Count == 0)
            {
                request.Headers.Accept.ParseAdd("application/json");
            }

            return base.SendAsync(request, cancellationToken);
        }
    }
}
