/*
 * Reads five arguments (base URL, API key, role id, employees file, mappings file) and fills the
 * settings, employee and mapping stores from them. It registers those stores and a log store as
 * instances in a Unity container beside RegisterInEwiServices(), then resolves the synchronization
 * and connection services from it. It prints a connection test, runs one sync that prints progress
 * and each result row, then prints the log store's summary and text and the exported and deleted
 * ids. Finally it overwrites the mappings file with the mapping store's text. It exits with 2 for
 * a wrong argument count, 1 when the sync is stopped by an API or invalid-operation exception, and
 * 0 otherwise.
 */
namespace Lorvomex.PL.InEwi.Client.HostExample
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using Lorvomex.PL.InEwi.Client.Configuration;
    using Lorvomex.PL.InEwi.Client.Extensions;
    using Lorvomex.PL.InEwi.Client.Http;
    using Lorvomex.PL.InEwi.Client.Interfaces;
    using Lorvomex.PL.InEwi.Client.Interfaces.Repositories;
    using Lorvomex.PL.InEwi.Client.Interop;
    using Lorvomex.PL.InEwi.Client.Models.Sync;
    using Unity;

    /// <summary>
    /// Does the desktop host's part: fills the Interop repositories, registers them in a Unity
    /// container beside RegisterInEwiServices(), runs one sync and writes the mappings back.
    /// Employees file: one "id;action;firstName;surname;email" a line. Mappings file: "id=guid" lines.
    /// </summary>
    internal static class Program
    {
        private static async Task<int> Main(string[] args)
        {
            // Any count other than five prints the usage line to standard error and returns 2
            // before any file is read or written.
            if (args.Length != 5)
            {
                Console.Error.WriteLine("Użycie: HostExample <baseUrl> <apiKey> <roleId> <plik-pracowników> <plik-mapowań>");
                return 2;
            }

            // The same settings object is saved into the settings store here and passed to
            // connectionService.Initialize further down.
            var settings = new InEwiConnectionSettings { BaseUrl = args[0], ApiKey = args[1], DefaultRoleId = args[2] };
            var settingsRepository = new DelphiSettingsRepository();
            settingsRepository.SaveSettings(settings);

            var employeeRepository = new DelphiEmployeeRepository();
            // The employees file has no existence check, so a missing file makes ReadAllLines
            // throw out of Main.
            foreach (var line in File.ReadAllLines(args[3]))
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                var fields = line.Split(';');
                employeeRepository.AddItem(new EmployeeSyncItem
                {
                    IdPracownika = int.Parse(fields[0]),
                    Action = (SyncAction)Enum.Parse(typeof(SyncAction), fields[1]),
                    Imie = fields[2],
                    Nazwisko = fields[3],
                    Email = fields[4]
                });
            }

            var mappingRepository = new DelphiMappingRepository();
            // The mappings file is optional. When it is absent the mapping store starts empty, and
            // the file is created by the write at the end.
            if (File.Exists(args[4]))
            {
                foreach (var line in File.ReadAllLines(args[4]))
                {
                    // Only the first '=' splits a line, so "5=abc" seeds id 5 with "abc". Lines
                    // with no '=' or with '=' first, blank lines among them, give separator ≤ 0
                    // and are skipped. HostStoreTests shows SeedMapping throws FormatException for
                    // text that is not a GUID.
                    var separator = line.IndexOf('=');
                    if (separator > 0)
                    {
                        mappingRepository.SeedMapping(int.Parse(line.Substring(0, separator)), line.Substring(separator + 1));
                    }
                }
            }

            var logRepository = new DelphiSyncLogRepository();
            // The container resolves each repository interface to these exact objects, so whatever
            // the resolved services write into them can be read back from these variables after
            // the sync.
            var container = new UnityContainer();
            container.RegisterInstance<IInEwiSettingsRepository>(settingsRepository);
            container.RegisterInstance<IInEwiEmployeeRepository>(employeeRepository);
            container.RegisterInstance<IInEwiMappingRepository>(mappingRepository);
            container.RegisterInstance<IInEwiSyncLogRepository>(logRepository);
            container.RegisterInEwiServices();
            var syncService = container.Resolve<IInEwiSynchronizationService>();
            var connectionService = container.Resolve<IInEwiConnectionService>();
            syncService.Initialize(connectionService);

            connectionService.Initialize(settings);
            // The test result is only printed. A failed test does not stop the run, which goes on
            // to RunSync.
            Console.WriteLine(connectionService.TestConnection(out var error) ? "Test połączenia: OK" : "Test połączenia: " + error);

            try
            {
                // Console.WriteLine serves as the progress callback, so progress messages appear
                // before the result rows.
                var rows = await syncService.RunSync(Console.WriteLine);
                foreach (var row in rows)
                {
                    Console.WriteLine($"{row.ActionName} | {row.EmployeeName} | {row.StatusName} | {row.Description} | {row.InEwiGuid}");
                }
            }
            catch (Exception ex) when (ex is InEwiApiException || ex is InvalidOperationException)
            {
                Console.WriteLine("Synchronizacja przerwana: " + ex.Message);
                // Only these two exception types are caught. They return 1 without printing the
                // summary or rewriting the mappings file; any other exception propagates out of
                // Main.
                return 1;
            }

            Console.WriteLine("Podsumowanie: " + logRepository.GetResultSummary());
            Console.Write(logRepository.GetLogAsText());
            Console.WriteLine("Wysłani pracownicy: " + employeeRepository.GetExportedIds());
            Console.WriteLine("Usunięte mapowania: " + mappingRepository.GetDeletedIds());
            // Writes the same "id=guid" lines the loop above parses, so the next run starts from
            // the mappings this run left.
            File.WriteAllText(args[4], mappingRepository.GetMappingsAsText());
            return 0;
        }
    }
}
