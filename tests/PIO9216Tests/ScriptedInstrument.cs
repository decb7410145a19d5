/*
 * Links two pseudo-terminals with socat, keeps the ".instrument" end for itself and leaves Port
 * for the program under test to open. A background thread reads each command up to ':', records it
 * in Commands, and writes back the reply from answer with ':' appended. Dispose closes the port,
 * which ends that thread, and then stops socat.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace PIO9216Tests
{
    /// <summary>
    /// An instrument on a pseudo-terminal pair that answers each command it takes, such as "#40"
    /// for the model query, with the reply the given function makes, or with nothing for null.
    /// </summary>
    sealed class ScriptedInstrument : IDisposable
    {
        public readonly string Port;
        public readonly ConcurrentQueue<string> Commands = new ConcurrentQueue<string>();
        private readonly Process _socat;
        private readonly SerialPort _port;

        public ScriptedInstrument(string directory, Func<string, string> answer)
        {
            // Each instance gets a unique link name, so several can share one directory.
            Port = Path.Combine(directory, "scripted-" + Guid.NewGuid().ToString("N"));
            _socat = Process.Start("socat", new[] { "pty,raw,echo=0,link=" + Port + ".instrument", "pty,raw,echo=0,link=" + Port });
            // Polls up to 100 times at 50 ms, about five seconds, for socat to create both links;
            // the port is opened even if they never appear.
            for (int wait = 0; wait < 100 && !(File.Exists(Port) && File.Exists(Port + ".instrument")); wait++)
            {
                Thread.Sleep(50);
            }
            _port = new SerialPort(Port + ".instrument");
            _port.Open();
            new Thread(() =>
            {
                // The loop only ends when a read or write throws, as when Dispose closes the port;
                // the exception is swallowed so the thread ends quietly.
                try
                {
                    while (true)
                    {
                        // ReadTo drops the delimiter, so the bytes "#40:" arrive as the command
                        // "#40".
                        string command = _port.ReadTo(":");
                        Commands.Enqueue(command);
                        string reply = answer(command);
                        if (reply != null)
                        {
                            _port.Write(reply + ":");
                        }
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            // The port is closed first so the reader thread stops before socat goes away.
            _port.Close();
            _socat.Kill();
        }
    }
}
