/*
 * Runs stubs/server.py under python3 once per test collection, passing it the port and a java.exe
 * path from the test output folder, and waits until the port accepts connections; Dispose kills
 * the process if it is still running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace JDK_Setup_Tool.Tests
{
    public sealed class StandInServerFixture : IDisposable
    {
        public const int Port = 18080;

        private readonly Process server;

        public StandInServerFixture()
        {
            string java = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "java.exe");
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "server.py")))
            {
                // Trimming the trailing separator makes GetDirectoryName go up one folder.
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }

            server = Process.Start(new ProcessStartInfo
            {
                FileName = "python3",
                Arguments = "\"" + Path.Combine(root, "stubs", "server.py") + "\" --port " + Port + " --java \"" + java + "\"",
                UseShellExecute = false
            });

            // Retries every 100 ms; after 100 retries, or once the server exits, the filter fails
            // and the SocketException propagates.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using (TcpClient client = new TcpClient("localhost", Port))
                    {
                        return;
                    }
                }
                catch (SocketException) when (attempt < 100 && !server.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            if (!server.HasExited)
            {
                server.Kill();
            }

            server.Dispose();
        }
    }

    /// <summary>
    /// Classes naming this collection share one fixture instance and are not run in parallel.
    /// </summary>
    [CollectionDefinition("Stand-in server")]
    public sealed class StandInServerCollection : ICollectionFixture<StandInServerFixture>
    {
    }
}
