/*
 * Runs pioutil with NoPort as its port and checks the exit code and console text for a run with no
 * arguments, a help request and three kinds of bad argument. NoPort names a device path that fails
 * to open. The detector leaves such a port out, so these runs find no instrument.
 */
using Xunit;

namespace PIO9216Tests
{
    public class CommandLineTests
    {
        private const string NoPort = "/dev/no-such-pio9216";

        [Fact]
        public void NoInstrumentPrintsBannerAndHelpHint()
        {
            var run = Pioutil.Run(NoPort, null);
            // A run that finds nothing still exits with 0, while help and argument errors below
            // give 1.
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Version 1.0.0", run.Out);
            Assert.Contains("No Instruments Found", run.Out);
            Assert.Contains("/? or --help for usage information", run.Out);
        }

        [Fact]
        public void HelpListsEveryOption()
        {
            var run = Pioutil.Run(NoPort, null, "--help");
            // Help is asked for with no parsing errors, so the parser stores an empty error list
            // and AutoBuild never calls its error handler. That is why no "ERROR" line may appear,
            // and why the usage goes to the error stream with exit code 1.
            Assert.Equal(1, run.ExitCode);
            Assert.Contains("-md, --master-clk-direction", run.Error);
            Assert.Contains("Data direct mode [on|off]", run.Error);
            Assert.Contains("-#, --instrument", run.Error);
            Assert.DoesNotContain("ERROR", run.Error);
        }

        [Theory]
        [InlineData("--bogus", "Unknown option: --bogus")]
        [InlineData("-md sideways", "Invalid value 'sideways' for option: -md")]
        [InlineData("-s", "Missing value for option: -s")]
        public void BadArgumentsPrintErrorAndUsage(string args, string error)
        {
            // Each case is split on spaces, so "-md sideways" arrives as an option and its value.
            // "sideways" is no value of the option's type, so parsing gives null. "-s" has no
            // following argument and is not a hardware setting, so it is an error rather than a
            // query.
            var run = Pioutil.Run(NoPort, null, args.Split(' '));
            Assert.Equal(1, run.ExitCode);
            Assert.Contains(error, run.Error);
            // The full option list is still printed after the errors.
            Assert.Contains("-sc, --screen-capture", run.Error);
        }
    }
}
