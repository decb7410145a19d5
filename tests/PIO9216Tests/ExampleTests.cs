using System.Diagnostics;
using System.IO;
using Xunit;

namespace PIO9216Tests
{
    [Collection("Stand-in instruments")]
    public class ExampleTests
    {
        private readonly StandInInstruments _instruments;

        public ExampleTests(StandInInstruments instruments)
        {
            _instruments = instruments;
        }

        [Fact]
        public void ExampleSetsAndReadsBackThroughTheLibrary()
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(System.AppContext.BaseDirectory, "PIO9216Example.dll"));
            start.Environment["EVDAVIO_SERIAL_PORTS"] = _instruments.Ports;
            using Process example = Process.Start(start);
            string output = example.StandardOutput.ReadToEnd();
            example.WaitForExit();
            Assert.Contains("Model: PIO-9216\nSerial number: 9216A001\n", output);
            Assert.Contains("MASTER_STATE=OFF\nDATA_STEREOMONO=MONO\nDATA_JUSTIFICATION=RIGHT\n", output);
        }
    }
}
