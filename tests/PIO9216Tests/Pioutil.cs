/*
 * Launches a program built beside the tests through the dotnet host, with the port list in the
 * environment, and returns its exit code and both output streams. Run is the shortcut for
 * pioutil.dll. Standard error is read in the background while standard output is read in the
 * foreground, so neither pipe can fill and stall the child.
 */
using System.Diagnostics;
using System.IO;

namespace PIO9216Tests
{
    /// <summary>
    /// Runs pioutil, or another program built beside the tests, as a user does, with
    /// EVDAVIO_SERIAL_PORTS naming the ports to scan.
    /// </summary>
    static class Pioutil
    {
        public static (int ExitCode, string Out, string Error) Run(string ports, string workingDirectory, params string[] args)
        {
            return RunProgram("pioutil.dll", ports, workingDirectory, args);
        }

        public static (int ExitCode, string Out, string Error) RunProgram(string program, string ports, string workingDirectory, params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = workingDirectory ?? Path.GetTempPath(),
            };
            // The program path is resolved against the test assembly's own directory, so the dll
            // must be copied there.
            start.ArgumentList.Add(Path.Combine(System.AppContext.BaseDirectory, program));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            start.Environment["EVDAVIO_SERIAL_PORTS"] = ports;
            using Process process = Process.Start(start);
            // Started before the blocking read below; reading both streams one after the other
            // could deadlock if the child filled the error pipe first.
            var error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            // Waiting for exit makes ExitCode available.
            process.WaitForExit();
            return (process.ExitCode, output, error.Result);
        }
    }
}
