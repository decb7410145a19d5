/*
 * Starts PIO9216Instrument.dll with a directory and two serials, once for every test collection
 * that uses it. The program's first output line gives the port list after the
 * "EVDAVIO_SERIAL_PORTS=" prefix; every later line goes to Log, where Logged polls for text. Run
 * passes Ports and Directory to Pioutil, so each pioutil call scans these instruments. Dispose
 * kills the program and its children and deletes the directory.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace PIO9216Tests
{
    /// <summary>
    /// Two stand-in PIO-9216 instruments, 9216A001 and 9216A002, on pseudo-terminals for the
    /// tests of one collection; what they print is kept in Log.
    /// </summary>
    public sealed class StandInInstruments : IDisposable
    {
        /// <summary>
        /// A field named Directory hides System.IO.Directory inside this class, which is why
        /// Dispose spells the type out in full.
        /// </summary>
        public readonly string Directory = Path.Combine(Path.GetTempPath(), "pio9216-tests-" + Guid.NewGuid().ToString("N"));
        public readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();
        public readonly string Ports;
        private readonly Process _process;

        public StandInInstruments()
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "PIO9216Instrument.dll"));
            start.ArgumentList.Add(Directory);
            start.ArgumentList.Add("9216A001");
            start.ArgumentList.Add("9216A002");
            _process = Process.Start(start);
            TaskCompletionSource<string> ports = new TaskCompletionSource<string>();
            _process.OutputDataReceived += (sender, e) =>
            {
                // TrySetResult succeeds only for the first line, which becomes the port list;
                // later lines fail it and are logged, and the null that marks end of output is
                // ignored.
                if (e.Data != null && !ports.TrySetResult(e.Data.Substring("EVDAVIO_SERIAL_PORTS=".Length)))
                {
                    Log.Enqueue(e.Data);
                }
            };
            _process.BeginOutputReadLine();
            // Blocks the constructor until the first output line arrives.
            Ports = ports.Task.Result;
        }

        /// <summary>
        /// For "p1,p2" this gives "p1".
        /// </summary>
        public string FirstPort => Ports.Split(',')[0];

        public (int ExitCode, string Out, string Error) Run(params string[] args)
        {
            return Pioutil.Run(Ports, Directory, args);
        }

        /// <summary>
        /// Waits up to five seconds for a line of the log that holds the text.
        /// </summary>
        public bool Logged(string text)
        {
            // Polls up to 50 times at 100 ms before the final check.
            for (int wait = 0; wait < 50 && !Log.Any(l => l.Contains(text)); wait++)
            {
                Thread.Sleep(100);
            }
            return Log.Any(l => l.Contains(text));
        }

        public void Dispose()
        {
            // true kills the whole process tree, not just the dotnet host.
            _process.Kill(true);
            System.IO.Directory.Delete(Directory, true);
        }
    }

    /// <summary>
    /// The name must match the string in each test class's Collection attribute for xunit to hand
    /// them this fixture.
    /// </summary>
    [CollectionDefinition("Stand-in instruments")]
    public class StandInCollection : ICollectionFixture<StandInInstruments>
    {
    }
}
