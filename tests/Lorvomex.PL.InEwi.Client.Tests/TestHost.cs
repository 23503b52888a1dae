/*
 * Test helpers. Api starts the replacement API in this process on a free loopback port and builds
 * settings and team services for a URL. Host wires the four stores and the services the way the
 * host program does. ScriptedServer is a minimal HTTP listener that returns fixed answers in
 * order. Each StartStub call starts a separate replacement with its own empty team.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Lorvomex.PL.InEwi.Client.Configuration;
using Lorvomex.PL.InEwi.Client.Extensions;
using Lorvomex.PL.InEwi.Client.Interfaces;
using Lorvomex.PL.InEwi.Client.Interfaces.Repositories;
using Lorvomex.PL.InEwi.Client.Interop;
using Lorvomex.PL.InEwi.Client.Models.Request;
using Lorvomex.PL.InEwi.Client.Models.Sync;
using Lorvomex.PL.InEwi.Client.Services.Api;
using Unity;

namespace Lorvomex.PL.InEwi.Client.Tests
{
    /// <summary>
    /// Starts the InEwi replacement (stubs/InEwiApi) in this process, with an empty team, on a free
    /// 127.0.0.1 port, and builds the client's services against it.
    /// </summary>
    internal static class Api
    {
        /// <summary>
        /// Passed to the replacement as --ApiKey and used as Settings' default key. Any other key
        /// gets 401.
        /// </summary>
        public const string Key = "test-key";

        public static string FreeUrl()
        {
            // Port 0 lets the system pick a free port. The listener is stopped at once, so
            // afterwards nothing listens on the returned address.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://127.0.0.1:{port}";
        }

        public static string StartStub()
        {
            var url = FreeUrl();
            // The warning log level keeps the replacement's request logging out of the test
            // output.
            var args = new[] { "--urls", url, "--ApiKey", Key, "--Logging:LogLevel:Default=Warning" };
            var entryPoint = Assembly.Load("InEwiApi").EntryPoint!;
            // app.Run blocks, so the entry point runs on its own thread. Making it a background
            // thread keeps it from holding the test process open.
            new Thread(() => entryPoint.Invoke(null, new object[] { args })) { IsBackground = true }.Start();
            // Tries a TCP connect every 100 ms. Once waited reaches 30000 the when filter fails
            // and the SocketException propagates.
            for (var waited = 0; ; waited += 100)
            {
                try
                {
                    using var probe = new TcpClient("127.0.0.1", new Uri(url).Port);
                    return url;
                }
                catch (SocketException) when (waited < 30000)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public static InEwiConnectionSettings Settings(string url, string apiKey = Key, string? roleId = "employee") =>
            new InEwiConnectionSettings { BaseUrl = url, ApiKey = apiKey, DefaultRoleId = roleId, MaxRetries = 1 };

        public static InEwiTeamService Team(string url, IInEwiSyncLogRepository? log = null)
        {
            // A fresh log store is used when none is given, so only tests that pass one can
            // inspect the HTTP log.
            var team = new InEwiTeamService(log ?? new DelphiSyncLogRepository());
            team.Initialize(Settings(url));
            return team;
        }

        /// <summary>
        /// Adds a member straight to the replacement and returns the GUID it was given.
        /// </summary>
        public static async Task<Guid> AddMemberAsync(InEwiTeamService team, string customEmployeeId, string firstName, string surname, string? email = null)
        {
            await team.AddTeamMemberAsync(new AddTeamMemberRequest { FirstName = firstName, Surname = surname, Email = email, CustomEmployeeId = customEmployeeId });
            // The GUID is read back by matching the custom id, so that id must be unique in the
            // team, or Single throws.
            return (await team.GetTeamMembersAsync()).Members.Single(m => m.CustomEmployeeId == customEmployeeId).Id;
        }
    }

    /// <summary>
    /// The host's part: the four Interop stores registered as instances in a Unity container
    /// beside RegisterInEwiServices(), and the sync service initialized with the connection service.
    /// </summary>
    internal sealed class Host
    {
        /// <summary>
        /// These instances are the ones the container hands to the services, so tests seed and
        /// inspect them directly.
        /// </summary>
        public readonly DelphiSettingsRepository Settings = new DelphiSettingsRepository();
        public readonly DelphiEmployeeRepository Employees = new DelphiEmployeeRepository();
        public readonly DelphiMappingRepository Mappings = new DelphiMappingRepository();
        public readonly DelphiSyncLogRepository Log = new DelphiSyncLogRepository();
        public readonly IInEwiSynchronizationService Sync;

        public Host(InEwiConnectionSettings? settings)
        {
            // Null settings leave the store empty, which SyncRuleTests uses to get an
            // InvalidOperationException.
            if (settings != null)
                Settings.SaveSettings(settings);
            var container = new UnityContainer();
            container.RegisterInstance<IInEwiSettingsRepository>(Settings);
            container.RegisterInstance<IInEwiEmployeeRepository>(Employees);
            container.RegisterInstance<IInEwiMappingRepository>(Mappings);
            container.RegisterInstance<IInEwiSyncLogRepository>(Log);
            container.RegisterInEwiServices();
            Sync = container.Resolve<IInEwiSynchronizationService>();
            Sync.Initialize(container.Resolve<IInEwiConnectionService>());
        }

        public void Add(int id, SyncAction action, string imie, string nazwisko, string? email = null) =>
            Employees.AddItem(new EmployeeSyncItem { IdPracownika = id, Action = action, Imie = imie, Nazwisko = nazwisko, Email = email });
    }

    /// <summary>
    /// A short-lived HTTP listener on a free 127.0.0.1 port that answers each GET with the next
    /// scripted status and body, and counts the requests.
    /// </summary>
    internal sealed class ScriptedServer
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// The background task increments this while tests read it, so the increment goes through
        /// Interlocked.
        /// </summary>
        public int Requests;

        public ScriptedServer(params (int Status, string Body)[] answers)
        {
            _listener.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}";
            // Accepts exactly one connection per scripted answer, then stops the listener, so any
            // further request is refused. "Connection: close" makes the client open a new
            // connection for each request.
            _ = Task.Run(async () =>
            {
                foreach (var (status, body) in answers)
                {
                    using var client = await _listener.AcceptTcpClientAsync();
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream);
                    // Reads header lines up to the blank line that ends them; a null at end of
                    // stream also stops the loop. No request body is read, which suits GET.
                    while (!string.IsNullOrEmpty(await reader.ReadLineAsync()))
                    {
                    }

                    Interlocked.Increment(ref Requests);
                    var content = Encoding.UTF8.GetBytes(body);
                    // Content-Length is the UTF-8 byte count of the body. The reason phrase is
                    // always "Scripted", whatever the status.
                    await stream.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 {status} Scripted\r\nContent-Length: {content.Length}\r\nConnection: close\r\n\r\n"));
                    await stream.WriteAsync(content);
                }

                _listener.Stop();
            });
        }

        public string Url { get; }
    }
}
