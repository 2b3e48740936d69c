using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using BrataTo.IdentityManagement;
using Xunit;

namespace BrataTo.Tests.Session
{
    /// <summary>
    /// Starts the server stand-in (stubs/Server/start.sh) once as a cloud server and once as a QTS
    /// server on free 127.0.0.1 ports for the tests of this collection, and stops both afterwards.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        /// <summary>
        /// Slot 0 holds the cloud server's process id and slot 1 the QTS server's; a zero slot
        /// means that server never started, and Dispose skips it.
        /// </summary>
        private readonly int[] _pids = new int[2];

        public string CloudUrl { get; }
        public string QtsUrl { get; }

        /// <summary>The configuration schema version the cloud stand-in's tenant lists.</summary>
        public string Schema { get; } = SchemaVersion();

        public StandInServer()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs parent directories until one holds stubs/Server/start.sh; at the root
            // GetDirectoryName yields null, which ends the loop and makes the next line throw.
            while (dir != null && !File.Exists(Path.Combine(dir, "stubs", "Server", "start.sh")))
                dir = Path.GetDirectoryName(dir);
            string script = Path.Combine(dir ?? throw new FileNotFoundException("stubs/Server/start.sh"), "stubs", "Server", "start.sh");
            CloudUrl = Start(script, "--schema-versions " + Schema, 0);
            QtsUrl = Start(script, "--qts", 1);
        }

        private static string SchemaVersion()
        {
            try { return BrataTo.Analysis.ConfigurationUtil.CurrentShemaVersion.ToString(); }
            catch (Exception) { return "3.0"; }
        }

        private string Start(string script, string args, int slot)
        {
            args += " --exit-with " + Process.GetCurrentProcess().Id;
            var psi = new ProcessStartInfo("bash", $"\"{script}\" {args}") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(psi))
            {
                // ReadToEnd returns only when the script closes its output, so the script must
                // exit after launching the server. Blank lines are dropped. The second-to-last
                // line carries the process id after four leading characters, and the last line is
                // the URL.
                var lines = p.StandardOutput.ReadToEnd().Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
                p.WaitForExit();
                if (p.ExitCode != 0 || lines.Count < 2) throw new InvalidOperationException("The server stand-in did not start: " + string.Join(" ", lines));
                _pids[slot] = int.Parse(lines[lines.Count - 2].Substring(4));
                return lines[lines.Count - 1];
            }
        }

        public HttpClientManager NewManager(string url) => new HttpClientManager(url, 20000, "7.1.0", "Word");

        public void Dispose()
        {
            foreach (int pid in _pids.Where(p => p > 0))
            {
                try
                {
                    var server = Process.GetProcessById(pid);
                    server.Kill();
                    server.WaitForExit(5000);
                }
                catch (Exception) { }
            }
        }
    }

    [CollectionDefinition("Server")]
    public sealed class ServerCollection : ICollectionFixture<StandInServer>
    {
    }
}
