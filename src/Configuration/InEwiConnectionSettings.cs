namespace Lorvomex.PL.InEwi.Client.Configuration
{
    /// <summary>
    /// Settings for InEwi API connection.
    /// Stored in GT_KONFIGURACJA table.
    /// </summary>
    public class InEwiConnectionSettings
    {
        /// <summary>
        /// Base URL of InEwi API (e.g., https://demo.inewi.pl)
        /// </summary>
        public string BaseUrl { get; set; }

        /// <summary>
        /// API Key for authentication.
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// Request timeout in seconds.
        /// </summary>
        public int TimeoutSeconds { get; set; } = 30;

        /// <summary>
        /// Maximum retry attempts.
        /// </summary>
        public int MaxRetries { get; set; } = 3;

        /// <summary>
        /// Default role ID for added members.
        /// </summary>
        public string DefaultRoleId { get; set; }
    }
}
