/*
 * Checks that the InEwi API is reachable with the configured key by requesting active team members
 * through the base class's GetAsync. Initialize must run first; it passes the settings to the base
 * client and only then sets the flag behind the public IsInitialized. TestConnectionAsync reports
 * only true or false, while TestConnection also returns a reason text.
 */
using System.Threading.Tasks;
using Lorvomex.PL.InEwi.Client.Configuration;
using Lorvomex.PL.InEwi.Client.Http;
using Lorvomex.PL.InEwi.Client.Interfaces;
using Lorvomex.PL.InEwi.Client.Interfaces.Repositories;
using Lorvomex.PL.InEwi.Client.Models.Response;

namespace Lorvomex.PL.InEwi.Client.Services.Api
{
    /// <summary>
    /// Service for managing connection to InEwi API.
    /// Uses real HTTP client with API Key authentication.
    /// </summary>
    public class InEwiConnectionService : InEwiHttpClientBase, IInEwiConnectionService
    {
        /// <summary>
        /// Set only after base.Initialize returns without throwing. The base EnsureInitialized
        /// checks the client, not this flag.
        /// </summary>
        private bool _isInitialized;

        public InEwiConnectionService(IInEwiSyncLogRepository logRepository)
        {
            SetLogRepository(logRepository);
        }

        public bool IsInitialized => _isInitialized;

        public void Initialize(InEwiConnectionSettings settings)
        {
            base.Initialize(settings);
            _isInitialized = true;
        }

        public async Task<bool> TestConnectionAsync()
        {
            // Called outside the try, so an uninitialized service throws InvalidOperationException
            // here instead of returning false.
            EnsureInitialized();

            try
            {
                // Use a lightweight team endpoint to verify connection
                var result = await GetAsync<ListTeamResponse>("/api/v1/team?isActive=true");
                return result != null;
            }
            catch (InEwiApiException ex) when (ex.IsAuthenticationError)
            {
                return false;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool TestConnection(out string errorMessage)
        {
            errorMessage = string.Empty;

            // The call below blocks with GetAwaiter().GetResult(), which rethrows the original
            // exception rather than an AggregateException, so the InEwiApiException catches below
            // match.
            try
            {
                // Inside the try, unlike in TestConnectionAsync, so a missing Initialize is
                // reported through errorMessage.
                EnsureInitialized();

                // Use a lightweight team endpoint to verify connection
                var result = GetAsync<ListTeamResponse>("/api/v1/team?isActive=true").GetAwaiter().GetResult();

                return result != null;
            }
            catch (InEwiApiException ex) when (ex.IsAuthenticationError)
            {
                errorMessage = $"Blad autoryzacji (nieprawidlowy API Key): {ex.Message}";
                return false;
            }
            catch (InEwiApiException ex)
            {
                errorMessage = $"Blad API InEwi: {ex.Message}";
                return false;
            }
            catch (System.Exception ex)
            {
                // Any other failure, including a missing Initialize, reports the exception type
                // name and its message.
                errorMessage = $"{ex.GetType().Name}: {ex.Message}";
                return false;
            }
        }
    }
}
