/*
 * Holds one settings object in memory; GetSettings returns null until SaveSettings is called, and
 * each save replaces the previous object.
 */
namespace Lorvomex.PL.InEwi.Client.Interop
{
    using Lorvomex.PL.InEwi.Client.Configuration;
    using Lorvomex.PL.InEwi.Client.Interfaces.Repositories;

    public class DelphiSettingsRepository : IInEwiSettingsRepository
    {
        private InEwiConnectionSettings _settings;

        public InEwiConnectionSettings GetSettings() => _settings;

        public void SaveSettings(InEwiConnectionSettings settings) => _settings = settings;
    }
}
