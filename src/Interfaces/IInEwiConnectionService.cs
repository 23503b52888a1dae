using System.Threading.Tasks;
using Lorvomex.PL.InEwi.Client.Configuration;

namespace Lorvomex.PL.InEwi.Client.Interfaces
{
    /// <summary>
    /// Service interface for managing InEwi API connection.
    /// </summary>
    public interface IInEwiConnectionService
    {
        /// <summary>
        /// Initializes the connection with settings from GT_KONFIGURACJA.
        /// </summary>
        /// <param name="settings">Connection settings</param>
        void Initialize(InEwiConnectionSettings settings);

        /// <summary>
        /// Tests the connection to InEwi API by calling a team endpoint.
        /// </summary>
        /// <returns>True if connection is successful, false otherwise.</returns>
        Task<bool> TestConnectionAsync();

        /// <summary>
        /// Synchronous connection test returning an error message on failure.
        /// </summary>
        bool TestConnection(out string errorMessage);

        /// <summary>
        /// Gets whether the service has been initialized.
        /// </summary>
        bool IsInitialized { get; }
    }
}
