/*
 * Problem details body (RFC 7807) read from failed responses. The validation subtype adds errors,
 * a map from field name to messages, and is used for status 400.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Lorvomex.PL.InEwi.Client.Models.Response
{
    public class ProblemDetails
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("status")]
        public int? Status { get; set; }

        [JsonProperty("detail")]
        public string Detail { get; set; }

        [JsonProperty("instance")]
        public string Instance { get; set; }
    }

    public class ValidationProblemDetails : ProblemDetails
    {
        [JsonProperty("errors")]
        public Dictionary<string, string[]> Errors { get; set; }
    }
}
