/*
 * Shared plumbing for the InEwi API service classes. Initialize builds an HttpClient whose handler
 * adds the API key. The protected GetAsync, DeleteAsync, PostNoContentAsync and PatchAsync helpers
 * each normalize the path, send through ExecuteWithRetryAsync, read the body and log the exchange,
 * then turn failure statuses into an InEwiApiException; DeleteAsync lets 204 and 404 pass first.
 * Initialize must run before any helper, or EnsureInitialized throws. The client, the settings and
 * the optional log repository are per-instance state shared by all helpers, and API error texts
 * pass through a fixed translation list.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Lorvomex.PL.InEwi.Client.Configuration;
using Lorvomex.PL.InEwi.Client.Interfaces.Repositories;
using Lorvomex.PL.InEwi.Client.Models.Response;
using Lorvomex.PL.InEwi.Client.Models.Sync;
using System.Collections.Generic;

namespace Lorvomex.PL.InEwi.Client.Http
{
    /// <summary>
    /// Base class for InEwi HTTP API service classes.
    /// Provides initialized HttpClient, retry with exponential backoff,
    /// and standard error handling for InEwi API endpoints.
    /// </summary>
    public abstract class InEwiHttpClientBase
    {
        /// <summary>
        /// Timeout, rate-limit and server errors are treated as transient and retried; all other
        /// codes return at once.
        /// </summary>
        private static readonly int[] RetryableStatusCodes = { 408, 429, 500, 502, 503, 504 };
        /// <summary>
        /// Kept as an ordered list because TranslateErrorMessage stops at the first key found. Both
        /// spellings of e-mail map to the same text.
        /// </summary>
        private static readonly List<KeyValuePair<string, string>> ErrorTranslations = new List<KeyValuePair<string, string>>
        {
            new KeyValuePair<string, string>("custom employee id already exists", "Pracownik o tym identyfikatorze już istnieje w InEwi"),
            new KeyValuePair<string, string>("e-mail is already taken", "Podany adres e-mail jest już używany przez innego pracownika w InEwi"),
            new KeyValuePair<string, string>("email is already taken", "Podany adres e-mail jest już używany przez innego pracownika w InEwi"),
            new KeyValuePair<string, string>("not a valid e-mail address", "Nieprawidłowy format adresu e-mail"),
            new KeyValuePair<string, string>("not a valid email address", "Nieprawidłowy format adresu e-mail")
        };
        /// <summary>
        /// Does a case-insensitive substring search. For "The E-Mail is already taken." the second
        /// key matches and its Polish message is returned. A message that matches no key comes back
        /// unchanged.
        /// </summary>
        private static string TranslateErrorMessage(string message)
        {
            // Null or blank returns null, which lets the ?? chain in the error path fall through to
            // the next source.
            if (string.IsNullOrWhiteSpace(message)) return null;
            foreach (var translation in ErrorTranslations)
            {
                if (message.IndexOf(translation.Key, StringComparison.OrdinalIgnoreCase) >= 0)
                    return translation.Value;
            }
            return message;
        }

        /// <summary>
        /// Stays null until Initialize runs, which is what IsInitialized tests. Each later
        /// Initialize disposes it and builds a new one.
        /// </summary>
        private HttpClient _httpClient;
        /// <summary>
        /// Read by ExecuteWithRetryAsync for MaxRetries.
        /// </summary>
        private InEwiConnectionSettings _settings;
        /// <summary>
        /// Optional; while it is null, LogHttp does nothing.
        /// </summary>
        private IInEwiSyncLogRepository _logRepository;

        public void Initialize(InEwiConnectionSettings settings)
        {
            // Calling this again disposes the old client once the new settings are valid.
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));

            if (string.IsNullOrWhiteSpace(settings.BaseUrl))
                throw new ArgumentException("BaseUrl is required.", nameof(settings));

            if (string.IsNullOrWhiteSpace(settings.ApiKey))
                throw new ArgumentException("ApiKey is required.", nameof(settings));

            // ServicePointManager is process-wide, so this OR adds TLS 1.2 for every connection in
            // the process while keeping the protocols already enabled.
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;

            _httpClient?.Dispose();
            var handler = new ApiKeyAuthHandler(settings.ApiKey);
            _httpClient = new HttpClient(handler)
            {
                BaseAddress = new Uri(settings.BaseUrl.TrimEnd('/') + "/"),
                Timeout = TimeSpan.FromSeconds(settings.TimeoutSeconds)
            };
        }

        /// <summary>
        /// Ustawia repozytorium do zapisu logów HTTP.
        /// </summary>
        public void SetLogRepository(IInEwiSyncLogRepository logRepository)
        {
            _logRepository = logRepository;
        }

        protected bool IsInitialized => _httpClient != null;

        protected void EnsureInitialized()
        {
            if (!IsInitialized)
                throw new InvalidOperationException("HTTP client is not initialized. Call Initialize() first.");
        }

        // Strip leading "/" so URIs are always relative to BaseAddress (not root).
        private static string NormalizeRequestUri(string requestUri)
            => requestUri?.TrimStart('/');

        /// <summary>
        /// Wykonuje żądanie HTTP GET z retry i deserializacją JSON.
        /// </summary>
        protected async Task<T> GetAsync<T>(string requestUri, CancellationToken cancellationToken = default)
        {
            EnsureInitialized();
            requestUri = NormalizeRequestUri(requestUri);

            // Only the final response comes back from the retry loop. Responses from earlier
            // attempts are disposed inside the loop and never logged.
            var response = await ExecuteWithRetryAsync(() => _httpClient.GetAsync(requestUri, cancellationToken));
            // The body is read once here and passed on, so EnsureSuccessOrThrowAsync does not need
            // to read the content again.
            var responseBody = response.Content != null ? await response.Content.ReadAsStringAsync() : null;
            // Logging happens before the status check, so failed calls are recorded too.
            LogHttp("GET", requestUri, null, (int)response.StatusCode, responseBody);
            await EnsureSuccessOrThrowAsync(response, responseBody);

            return JsonConvert.DeserializeObject<T>(responseBody);
        }

        /// <summary>
        /// Wykonuje żądanie HTTP DELETE z retry.
        /// </summary>
        protected async Task DeleteAsync(string requestUri, CancellationToken cancellationToken = default)
        {
            EnsureInitialized();
            requestUri = NormalizeRequestUri(requestUri);

            var response = await ExecuteWithRetryAsync(() => _httpClient.DeleteAsync(requestUri, cancellationToken));
            var responseBody = response.Content != null ? await response.Content.ReadAsStringAsync() : null;
            LogHttp("DELETE", requestUri, null, (int)response.StatusCode, responseBody);

            // 404 = already deleted, treat as success
            if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
                return;
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                return;

            await EnsureSuccessOrThrowAsync(response, responseBody);
        }

        protected async Task PostNoContentAsync(string requestUri, object body, CancellationToken cancellationToken = default)
        {
            EnsureInitialized();
            requestUri = NormalizeRequestUri(requestUri);

            // The JSON is serialized once, outside the retry lambda, and the same string is
            // wrapped in fresh content on every attempt.
            var requestJson = JsonConvert.SerializeObject(body);
            var response = await ExecuteWithRetryAsync(() =>
            {
                var content = new StringContent(requestJson, Encoding.UTF8, "application/json");
                return _httpClient.PostAsync(requestUri, content, cancellationToken);
            });
            var responseBody = response.Content != null ? await response.Content.ReadAsStringAsync() : null;
            LogHttp("POST", requestUri, requestJson, (int)response.StatusCode, responseBody);
            await EnsureSuccessOrThrowAsync(response, responseBody);
        }

        protected async Task PatchAsync(string requestUri, object body, CancellationToken cancellationToken = default)
        {
            EnsureInitialized();
            requestUri = NormalizeRequestUri(requestUri);

            var requestJson = JsonConvert.SerializeObject(body);
            var response = await ExecuteWithRetryAsync(() =>
            {
                var content = new StringContent(requestJson, Encoding.UTF8, "application/json");
                // PATCH goes through SendAsync with an explicit HttpMethod. The message is built
                // inside the lambda because an HttpRequestMessage cannot be sent more than once.
                var request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) { Content = content };
                return _httpClient.SendAsync(request, cancellationToken);
            });
            var responseBody = response.Content != null ? await response.Content.ReadAsStringAsync() : null;
            LogHttp("PATCH", requestUri, requestJson, (int)response.StatusCode, responseBody);
            await EnsureSuccessOrThrowAsync(response, responseBody);
        }

        /// <summary>
        /// Attempts run from 0 to maxRetries, so MaxRetries 3 allows four sends, with waits of 1, 2
        /// and 4 seconds between them (2^attempt seconds). A non-retryable status, or the last
        /// attempt, returns the response as it is. Exceptions thrown by the action, such as network
        /// failures or timeouts, propagate at once without a retry.
        /// </summary>
        private async Task<HttpResponseMessage> ExecuteWithRetryAsync(Func<Task<HttpResponseMessage>> action)
        {
            // Falls back to 3 when no settings are present.
            var maxRetries = _settings?.MaxRetries ?? 3;
            HttpResponseMessage lastResponse = null;

            for (var attempt = 0; attempt <= maxRetries; attempt++)
            {
                lastResponse = await action();

                if (!IsRetryableStatusCode((int)lastResponse.StatusCode) || attempt == maxRetries)
                    return lastResponse;
                // Each discarded response is disposed before the wait.
                lastResponse.Dispose();

                await Task.Delay((int)Math.Pow(2, attempt) * 1000);
            }

            return lastResponse;
        }

        private static bool IsRetryableStatusCode(int statusCode)
        {
            foreach (var code in RetryableStatusCodes)
            {
                if (code == statusCode)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A success status returns silently. A 400 body is read as ValidationProblemDetails and
        /// formatted by FormatValidationMessage. Any other status is read as ProblemDetails, and
        /// the message is the translated Detail, else the translated Title, else "HTTP code: body";
        /// for example, a 404 with no body gives "HTTP 404: ".
        /// </summary>
        protected async Task EnsureSuccessOrThrowAsync(HttpResponseMessage response, string responseBody = null)
        {
            if (response.IsSuccessStatusCode)
                return;

            // When a caller did not pass the body, it is read here.
            if (responseBody == null)
                responseBody = response.Content != null ? await response.Content.ReadAsStringAsync() : null;

            if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                ValidationProblemDetails details = null;
                if (!string.IsNullOrWhiteSpace(responseBody))
                {
                    // Bad JSON is swallowed, so the message falls back to the raw body instead of
                    // replacing the API error with a parse error.
                    try { details = JsonConvert.DeserializeObject<ValidationProblemDetails>(responseBody); }
                    catch (JsonException) { }
                }

                var message = FormatValidationMessage(details, responseBody);
                throw new InEwiApiException(response.StatusCode, message, details);
            }

            ProblemDetails problemDetails = null;
            if (!string.IsNullOrWhiteSpace(responseBody))
            {
                try { problemDetails = JsonConvert.DeserializeObject<ProblemDetails>(responseBody); }
                catch (JsonException) { }
            }

            var errorMessage = TranslateErrorMessage(problemDetails?.Detail) ?? TranslateErrorMessage(problemDetails?.Title) ?? $"HTTP {(int)response.StatusCode}: {responseBody}";
            throw new InEwiApiException(response.StatusCode, errorMessage, problemDetails);
        }

        /// <summary>
        /// Field errors take priority over Detail and Title. Errors {"email": ["a", "b"]} yield
        /// "Błąd walidacji: email: a; email: b", with each message translated and every message of
        /// every field joined by "; ". Without errors, the translated Detail or Title is used, and
        /// finally the raw body.
        /// </summary>
        private static string FormatValidationMessage(ValidationProblemDetails details, string rawBody)
        {
            if (details?.Errors != null && details.Errors.Count > 0)
            {
                var parts = new System.Text.StringBuilder();
                parts.Append("Błąd walidacji: ");
                var first = true;
                foreach (var field in details.Errors)
                {
                    foreach (var err in field.Value)
                    {
                        if (!first) parts.Append("; ");
                        parts.Append($"{field.Key}: {TranslateErrorMessage(err)}");
                        first = false;
                    }
                }
                return parts.ToString();
            }

            if (!string.IsNullOrWhiteSpace(details?.Detail))
                return TranslateErrorMessage(details.Detail);

            if (!string.IsNullOrWhiteSpace(details?.Title))
                return TranslateErrorMessage(details.Title);

            return $"Bad Request: {rawBody}";
        }

        private void LogHttp(string method, string url, string requestBody, int statusCode, string responseBody)
        {
            if (_logRepository == null) return;
            try
            {
                var fullUrl = _httpClient?.BaseAddress != null ? new Uri(_httpClient.BaseAddress, url).ToString() : url;
                _logRepository.LogEntry(new SyncLogEntry
                {
                    Timestamp = DateTime.Now,
                    Level = statusCode >= 400 ? "Error" : "Info",
                    Message = $"{method} {fullUrl} → {statusCode}",
                    HttpMethod = method,
                    RequestUrl = fullUrl,
                    RequestBody = requestBody,
                    HttpStatusCode = statusCode,
                    ResponseBody = responseBody
                });
            }
            catch { }
        }
    }
}
