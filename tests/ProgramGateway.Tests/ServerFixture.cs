using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ProgramGateway.Tests
{
    /// <summary>
    /// Runs the stand-in application server under Mono on a free port and keeps its output lines.
    /// Restart drops every session.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public const string User = "admin";
        public const string Password = "secret";
        public readonly string Port;
        readonly List<string> lines = new List<string>();
        Process process;

        public ServerFixture()
        {
            // Port 0 lets the system choose a free port; the listener is stopped so the server can
            // bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start(Password);
        }

        void Start(string password)
        {
            string exe = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/AppServer/bin/Debug/net48/AppServer.exe");
            ProcessStartInfo start = new ProcessStartInfo("mono", $"\"{exe}\" {Port} {User} {password}");
            // The server runs until its standard input closes, so Dispose stops it by closing this
            // stream.
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            process = Process.Start(start);
            TaskCompletionSource listening = new TaskCompletionSource();
            process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data == null) return;
                // Output arrives on another thread, hence the lock.
                lock (lines) lines.Add(e.Data);
                // The server prints this only after its host is open, so connections made
                // afterwards succeed.
                if (e.Data.Contains("listening")) listening.TrySetResult();
            };
            process.BeginOutputReadLine();
            if (!listening.Task.Wait(TimeSpan.FromSeconds(30))) throw new TimeoutException("the stand-in server did not start");
        }

        public void Restart(string password = Password)
        {
            Dispose();
            Start(password);
        }

        public bool Printed(string line)
        {
            lock (lines) return lines.Contains(line);
        }

        public void Dispose()
        {
            process.StandardInput.Close();
            // Waiting for exit frees the port before Restart starts the next server on it.
            process.WaitForExit();
        }
    }
}
