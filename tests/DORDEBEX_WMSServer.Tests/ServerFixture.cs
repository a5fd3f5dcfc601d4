/*
 * Starts one web host for every test in the "server" collection. It launches WcsAgvStandIn.dll on
 * a free loopback port and waits for its output to report listening. It then builds a
 * WebApplicationFactory whose connection string points at a new temporary SQLite file and whose
 * WCS and AGV settings point at that process. Tests seed and read rows through the server's own
 * IRepository services, run raw SQL with Execute, and call routes with Post. Dispose stops the
 * host and the process, clears the SQLite pools and deletes the file.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using DORDEBEX_Core;
using DORDEBEX_Core.BaseRepository;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DORDEBEX_WMSServer.Tests
{
    /// <summary>
    /// The server through its own start, on a new SQLite file, with the WCS/AGV stand-in on a free loopback port.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        readonly Process _standIn;
        /// <summary>
        /// A GUID in the file name gives each fixture its own database file.
        /// </summary>
        readonly string _databasePath = Path.Combine(Path.GetTempPath(), $"dordebex-{Guid.NewGuid():N}.db");

        public ServerFixture()
        {
            int port = FreePort();
            // Standard output is redirected so that its lines can be queued and scanned for
            // readiness.
            _standIn = Process.Start(new ProcessStartInfo("dotnet", $"WcsAgvStandIn.dll --urls http://127.0.0.1:{port}") { RedirectStandardOutput = true, WorkingDirectory = AppContext.BaseDirectory });
            _standIn.OutputDataReceived += (_, e) => { if (e.Data != null) StandInLines.Enqueue(e.Data); };
            _standIn.BeginOutputReadLine();
            // SpinUntil returns false after 30 seconds instead of throwing, so construction goes
            // on even if the process never reports listening.
            SpinWait.SpinUntil(() => StandInLines.Any(x => x.Contains("listening")), TimeSpan.FromSeconds(30));
            StandInUrl = $"http://127.0.0.1:{port}/";
            Factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder =>
            {
                builder.UseSetting("ConnectionString", $"Data Source={_databasePath}");
                // WCS gets the api/Task/ path and AGVTaskrevokes gets agv/taskManage, both on the
                // same process.
                builder.UseSetting("WCS", StandInUrl + "api/Task/");
                builder.UseSetting("AGVTaskrevokes", StandInUrl + "agv/taskManage");
            });
            Client = Factory.CreateClient();
        }

        public WebApplicationFactory<Program> Factory { get; }
        public HttpClient Client { get; }
        public string StandInUrl { get; }
        public ConcurrentQueue<string> StandInLines { get; } = new ConcurrentQueue<string>();

        public static int FreePort()
        {
            // Port 0 lets the operating system pick a free loopback port, which is read back
            // before the listener stops.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Empties every table, so that each test starts from its own rows.
        /// </summary>
        public void Reset()
        {
            List<string> names = new List<string>();
            // Table names are collected first and deleted afterwards, so no DELETE runs while this
            // reader is still open.
            Execute("SELECT name FROM sqlite_master WHERE type = 'table' AND name LIKE 'Dt_%'", reader => names.Add(reader.GetString(0)));
            names.ForEach(name => Execute($"DELETE FROM [{name}]"));
            // The output queue is emptied too, so a test sees only the lines produced during its
            // own run.
            StandInLines.Clear();
        }

        /// <summary>
        /// Every call opens its own connection to the same file, and the optional callback runs
        /// once for each result row.
        /// </summary>
        public void Execute(string sql, Action<SqliteDataReader> row = null)
        {
            using SqliteConnection connection = new SqliteConnection($"Data Source={_databasePath}");
            connection.Open();
            using SqliteDataReader reader = new SqliteCommand(sql, connection).ExecuteReader();
            while (reader.Read()) row?.Invoke(reader);
        }

        public void Add<T>(params T[] rows) where T : class, new()
        {
            using IServiceScope scope = Factory.Services.CreateScope();
            // A new scope for each call gives the repository fresh scoped services, which are
            // disposed when the call ends.
            scope.ServiceProvider.GetRequiredService<IRepository<T>>().AddData(rows.ToList());
        }

        public List<T> Rows<T>(Expression<Func<T, bool>> where = null) where T : class, new()
        {
            using IServiceScope scope = Factory.Services.CreateScope();
            // A null filter is replaced by a match-all expression.
            return scope.ServiceProvider.GetRequiredService<IRepository<T>>().QueryData(where ?? (x => true));
        }

        public JsonElement Post(string route, object body = null, string user = null)
        {
            using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, "api/" + route) { Content = JsonContent.Create(body ?? new { }) };
            if (user != null) request.Headers.Add("X-User", user);
            // Blocking on Result keeps the test methods synchronous.
            HttpResponseMessage response = Client.SendAsync(request).Result;
            string text = response.Content.ReadAsStringAsync().Result;
            // Any non-success status fails the test, with the response body as the failure
            // message.
            Assert.True(response.IsSuccessStatusCode, text);
            // An empty body yields a default JsonElement instead of a parse error.
            return text == "" ? default : JsonDocument.Parse(text).RootElement;
        }

        /// <summary>
        /// Each pair becomes one MainData entry; a duplicate key makes ToDictionary throw.
        /// </summary>
        public static SaveModel Save(params (string key, string value)[] data) => new SaveModel { MainData = data.ToDictionary(x => x.key, x => (object)x.value) };

        public void Dispose()
        {
            Factory.Dispose();
            // Kill(true) ends the process together with its child processes.
            _standIn.Kill(true);
            // Pools are cleared so that no pooled connection still holds the file open when it is
            // deleted.
            SqliteConnection.ClearAllPools();
            File.Delete(_databasePath);
        }
    }

    /// <summary>
    /// Test classes in the "server" collection share one ServerFixture instance and do not run in
    /// parallel with each other.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
