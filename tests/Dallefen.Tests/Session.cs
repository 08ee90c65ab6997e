/*
 * Gives each test one app session: a temporary device folder, a free loopback port, and the
 * DallefenApi server process started there from its seed. When serverUp is false, the server is
 * left down. The app reads the folder and port through environment variables set in the
 * constructor. These are process-wide, which is why the assembly turns off test parallelism.
 * Screen is replaced on every Launch, and Dispose kills the server and deletes the folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Phone;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dallefen.Tests
{
    /// <summary>
    /// One phone with its own folder, and the server stand-in started fresh from its seed on a free
    /// port of 127.0.0.1 (or none, for a server that is down).
    /// </summary>
    public sealed class Session : IDisposable
    {
        /// <summary>
        /// One client is shared by every session, and Get and Post block on it.
        /// </summary>
        static readonly HttpClient http = new HttpClient();
        Process server;

        public string Device { get; } = Directory.CreateTempSubdirectory("dallefen-phone").FullName;
        public string Api { get; }
        public TextScreen Screen { get; private set; }

        public Session(bool serverUp = true)
        {
            // Port 0 lets the system pick a free port. The listener stops at once so the server
            // can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Api = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            Environment.SetEnvironmentVariable("DALLEFEN_API", Api);
            Environment.SetEnvironmentVariable("DALLEFEN_DEVICE", Device);
            // Clearing the location keeps a camera test from reusing a position set by an earlier
            // session.
            Environment.SetEnvironmentVariable("DALLEFEN_LOCATION", null);
            if (serverUp)
                StartServer();
        }

        public void StartServer()
        {
            // tests/Dallefen.Tests/bin/<configuration>/net10.0 -> stubs/DallefenApi/bin/<configuration>/net10.0
            var bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
            // Five parents up from the output folder reach the repository root. The configuration
            // and target folder names are reused for the server's build path.
            var root = bin.Parent.Parent.Parent.Parent.Parent.FullName;
            var dll = Path.Combine(root, "stubs", "DallefenApi", "bin", bin.Parent.Name, bin.Name, "DallefenApi.dll");
            server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Api}") { RedirectStandardOutput = true });
            // Reading the redirected output keeps the server from blocking on a full pipe.
            server.OutputDataReceived += (_, _) => { };
            server.BeginOutputReadLine();
            // Polls categories every 100 ms. After 200 failures, the exception passes the filter
            // and ends the test.
            for (var tries = 0; ; tries++)
            {
                try { http.GetStringAsync(Api + "categories").Wait(); break; }
                catch (Exception) when (tries < 200) { Thread.Sleep(100); }
            }
        }

        public TextScreen Launch() => Screen = TextScreen.Launch();

        public string SignIn(string nif = "123456789", string password = "Senha1234")
        {
            Launch();
            Screen.Type("NIF", nif);
            Screen.Type("Senha", password);
            return Screen.Tap("Entrar");
        }

        public string Get(string path) => http.GetStringAsync(Api + path).Result;

        public string Post(string path, params (string, string)[] form) =>
            http.PostAsync(Api + path, new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)))).Result.Content.ReadAsStringAsync().Result;

        /// <summary>
        /// A missing file reads as an empty string, so DoesNotContain checks still pass after a
        /// logout.
        /// </summary>
        public string File(string path) => System.IO.File.Exists(Path.Combine(Device, path)) ? System.IO.File.ReadAllText(Path.Combine(Device, path)) : "";

        public void StopServer()
        {
            // The server is null when the session began with the server down and never started it.
            server?.Kill();
            server?.WaitForExit();
        }

        public void Dispose()
        {
            StopServer();
            Directory.Delete(Device, true);
        }
    }
}
