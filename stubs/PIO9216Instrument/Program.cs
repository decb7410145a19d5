// Stand-in for PIO-9216 instruments, which can't be had here. Usage:
//   PIO9216Instrument DIR SERIAL [SERIAL ...]
// Each SERIAL is one instrument on a pseudo-terminal pair made by socat: the instrument holds
// DIR/SERIAL.instrument and the host opens DIR/SERIAL. It prints the EVDAVIO_SERIAL_PORTS
// setting that names the host ends, then one line for each command an instrument takes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace PIO9216Instrument
{
    static class Program
    {
        static void Main(string[] args)
        {
            string dir = Path.GetFullPath(args[0]);
            Directory.CreateDirectory(dir);
            List<Process> socats = new List<Process>();
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => socats.ForEach(p => p.Kill());

            List<string> hostPorts = new List<string>();
            for (int i = 1; i < args.Length; i++)
            {
                string hostPort = Path.Combine(dir, args[i]);
                string instrumentPort = hostPort + ".instrument";
                File.Delete(hostPort);
                File.Delete(instrumentPort);
                socats.Add(Process.Start("socat", new[] {
                    "pty,raw,echo=0,link=" + instrumentPort, "pty,raw,echo=0,link=" + hostPort }));
                for (int wait = 0; wait < 100 && !(File.Exists(hostPort) && File.Exists(instrumentPort)); wait++)
                {
                    Thread.Sleep(50);
                }
                Instrument instrument = new Instrument(args[i], instrumentPort);
                new Thread(instrument.Run) { IsBackground = true }.Start();
                hostPorts.Add(hostPort);
            }
            Console.WriteLine("EVDAVIO_SERIAL_PORTS=" + string.Join(",", hostPorts));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
