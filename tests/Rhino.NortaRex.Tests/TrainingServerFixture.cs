/*
 * Launches the server from TrainingServer.dll as a child process on a free loopback port, and
 * points ConfigHelper.Host at it once the server reports that it is listening. A background
 * handler stores every stdout line in a locked list. TakeLine removes matching lines from that
 * list one at a time. Eventually polls conditions that settle asynchronously, and Dispose kills
 * the process tree.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Rhino.NortaRex.Services;
using Rhino.NortaRex.Services.Helper;
using Xunit;

namespace Rhino.NortaRex.Tests
{
    /// <summary>
    /// Starts the training-server stand-in on a free loopback port and points the services at it.
    /// </summary>
    public sealed class TrainingServerFixture : IDisposable
    {
        private readonly Process _process;
        private readonly List<string> _output = new List<string>();

        public TrainingServerFixture()
        {
            // Port 0 makes the OS pick a free port; the listener is then stopped so the server
            // process can bind that number itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var dll = Path.Combine(AppContext.BaseDirectory, "TrainingServer.dll");
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls http://127.0.0.1:{port}")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
            // The handler runs on another thread, hence the lock shared with TakeLine; a null
            // Data, which arrives when the stream closes, is dropped.
            _process.OutputDataReceived += (s, e) => { lock (_output) { if (e.Data != null) _output.Add(e.Data); } };
            _process.BeginOutputReadLine();
            // Host is set only after the startup line appears, so no service call goes out before
            // the server listens; if the line never comes, the constructor throws.
            TakeLine("Now listening on");
            ConfigHelper.Host = $"http://127.0.0.1:{port}/";
        }

        /// <summary>
        /// Waits for the next console line that matches, takes it, and gives its first group.
        /// </summary>
        public string TakeLine(string pattern)
        {
            for (var waited = 0; waited < 300; waited++)
            {
                lock (_output)
                {
                    var index = _output.FindIndex(l => Regex.IsMatch(l, pattern));
                    if (index >= 0)
                    {
                        var match = Regex.Match(_output[index], pattern);
                        // Removing the line keeps a later call with the same pattern from matching
                        // it again.
                        _output.RemoveAt(index);
                        return match.Groups[1].Value;
                    }
                }
                // 300 rounds of 100 ms allow the server about 30 seconds.
                Thread.Sleep(100);
            }
            throw new TimeoutException("the training server printed no line matching " + pattern);
        }

        /// <summary>
        /// Waits for what async void calls and background loads bring about.
        /// </summary>
        public static async Task Eventually(Func<Task<bool>> check)
        {
            // Up to 100 tries 50 ms apart, about five seconds; the final assertion checks once
            // more and fails the test if the condition is still false.
            for (var i = 0; i < 100 && !await check(); i++)
            {
                await Task.Delay(50);
            }
            Assert.True(await check());
        }

        public static Task Eventually(Func<bool> check)
        {
            return Eventually(() => Task.FromResult(check()));
        }

        public static async Task SignIn(string phone = "13800000001")
        {
            Assert.Equal("", await new UserService().Login(phone, "123456"));
        }

        public void Dispose()
        {
            _process.Kill(true);
        }
    }

    /// <summary>
    /// Test classes in this collection share one fixture, so the server starts once for all of
    /// them, and xUnit runs their tests one after another.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<TrainingServerFixture>
    {
    }
}
