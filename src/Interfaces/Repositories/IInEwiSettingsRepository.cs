using Lorvomex.PL.InEwi.Client.Configuration;

namespace Lorvomex.PL.InEwi.Client.Interfaces.Repositories
{
    /// <summary>
    /// Repozytorium konfiguracji połączenia z InEwi API.
    /// </summary>
    public interface IInEwiSettingsRepository
    {
        /// <summary>
        /// Pobierz ustawienia połączenia z GT_KONFIGURACJA.
        /// </summary>
        InEwiConnectionSettings GetSettings();
    }
}
