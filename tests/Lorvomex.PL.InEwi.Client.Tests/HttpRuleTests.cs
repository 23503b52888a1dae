/*
 * Checks three HTTP rules of the team client. First, how error answers from a ScriptedServer
 * become InEwiApiException status and message. Second, how many requests are made for
 * non-retryable and retryable statuses when Api.Settings sets MaxRetries to 1. Third, what the log
 * store gets for each call made against the replacement API.
 */
using System.Net;
using Lorvomex.PL.InEwi.Client.Http;
using Lorvomex.PL.InEwi.Client.Interop;
using Lorvomex.PL.InEwi.Client.Models.Request;
using Xunit;

namespace Lorvomex.PL.InEwi.Client.Tests
{
    /// <summary>
    /// The rules the HTTP calls rest on: error-body messages, retries and the HTTP log.
    /// </summary>
    public class HttpRuleTests
    {
        /// <summary>
        /// Validation errors are listed field by field and joined with "; ". Known English texts
        /// are translated, and unknown ones such as "x" and "Too long" are kept as sent. A 409 with
        /// a known detail is translated, a title is used when no known detail exists, and a
        /// non-JSON body becomes "HTTP 418: teapot".
        /// </summary>
        [Theory]
        [InlineData(400, "{\"errors\":{\"email\":[\"Not a valid email address\",\"x\"],\"surname\":[\"Too long\"]}}",
            "Błąd walidacji: email: Nieprawidłowy format adresu e-mail; email: x; surname: Too long")]
        [InlineData(409, "{\"title\":\"Conflict\",\"detail\":\"Custom employee id already exists: 7\"}",
            "Pracownik o tym identyfikatorze już istnieje w InEwi")]
        [InlineData(404, "{\"title\":\"Not Found\"}", "Not Found")]
        [InlineData(418, "teapot", "HTTP 418: teapot")]
        public async Task ErrorBody_GivesTranslatedMessage_WithoutRetry(int status, string body, string message)
        {
            // The server scripts a single answer, so Requests == 1 shows these statuses are not
            // retried.
            var server = new ScriptedServer((status, body));

            var ex = await Assert.ThrowsAsync<InEwiApiException>(() => Api.Team(server.Url).GetTeamMembersAsync());

            Assert.Equal((HttpStatusCode)status, ex.StatusCode);
            Assert.Equal(message, ex.Message);
            Assert.Equal(1, server.Requests);
        }

        [Fact]
        public async Task RetryableStatus_IsRetriedUpToMaxRetries_ThenLastAnswerIsUsed()
        {
            // With MaxRetries 1 there are at most two requests. The 503 is retried and the
            // following 200 is returned.
            var recovers = new ScriptedServer((503, ""), (200, "{\"members\":[]}"));
            Assert.Empty((await Api.Team(recovers.Url).GetTeamMembersAsync()).Members);
            Assert.Equal(2, recovers.Requests);

            // Both answers fail. Once the retry is used up, the second answer (502 with its title)
            // decides the exception.
            var failing = new ScriptedServer((503, ""), (502, "{\"title\":\"Bad Gateway\"}"));
            var ex = await Assert.ThrowsAsync<InEwiApiException>(() => Api.Team(failing.Url).GetTeamMembersAsync());
            Assert.Equal((HttpStatusCode.BadGateway, "Bad Gateway"), (ex.StatusCode, ex.Message));
            Assert.Equal(2, failing.Requests);
        }

        [Fact]
        public async Task EveryCall_IsLogged_WithMethodFullUrlAndStatus_ErrorFrom400()
        {
            var url = Api.StartStub();
            var log = new DelphiSyncLogRepository();
            var team = Api.Team(url, log);
            var request = new AddTeamMemberRequest { FirstName = "Anna", Surname = "Nowak", CustomEmployeeId = "1" };
            await team.AddTeamMemberAsync(request);
            // Repeating the same custom id gets a 400 from the replacement, which the log records
            // at Error level.
            await Assert.ThrowsAsync<InEwiApiException>(() => team.AddTeamMemberAsync(request));
            await team.GetTeamMembersAsync(search: "Anna");

            Assert.Equal(new[]
            {
                ("Info", "POST", $"{url}/api/v1/team", 204),
                ("Error", "POST", $"{url}/api/v1/team", 400),
                ("Info", "GET", $"{url}/api/v1/team?search=Anna", 200)
            }, log.GetLogsFromDate(DateTime.MinValue).Select(e => (e.Level, e.HttpMethod, e.RequestUrl, e.HttpStatusCode ?? 0)));
            // The text form of an HTTP entry is "Level: METHOD url → status".
            Assert.Contains($"Error: POST {url}/api/v1/team → 400", log.GetLogAsText());
        }
    }
}
