using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using PIO9216Instrument;
using Xunit;

namespace PIO9216Tests
{
    [Collection("Stand-in instruments")]
    public class InstrumentJobTests
    {
        private readonly StandInInstruments _instruments;

        public InstrumentJobTests(StandInInstruments instruments)
        {
            _instruments = instruments;
        }

        /// <summary>
        /// Counts literal occurrences of part; Regex.Escape keeps characters such as "#", "(" or
        /// "." from acting as regex syntax.
        /// </summary>
        private static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

        [Fact]
        public void NoArgumentsPrintsBannerEachInstrumentAndHelpHint()
        {
            string output = _instruments.Run().Out;
            Assert.Contains("PIO-9216 Control Utility", output);
            Assert.Contains("Serial Number: 9216A001", output);
            Assert.Contains("Serial Number: 9216A002", output);
            Assert.Contains("/? or --help for usage information", output);
        }

        [Fact]
        public void IdentifyPrintsEachInstrument()
        {
            string output = _instruments.Run("-i").Out;
            Assert.Contains("Instrument # 0", output);
            Assert.Contains("Serial Number: 9216A002", output);
            Assert.Equal(2, Count(output, "Model: PIO-9216"));
        }

        [Fact]
        public void ListPrintsEverySettingOfEveryInstrument()
        {
            string output = _instruments.Run("-l").Out;
            Assert.Contains("Listing settings for Instrument # 0 (PIO-9216)", output);
            Assert.Contains("Listing settings for Instrument # 1 (PIO-9216)", output);
            Assert.Matches(@"--sampling-frequency \d+", output);
            Assert.Equal(2, Count(output, "--direct-mode "));
            // The multiline anchors count whole "--option VALUE" lines, and \r? allows Windows
            // line endings. 26 is 13 settings for each of the two instruments.
            Assert.Equal(26, Regex.Matches(output, "^--[a-z-]+ [A-Z0-9]+\r?$", RegexOptions.Multiline).Count);
        }

        [Theory]
        [InlineData("1")]
        [InlineData("9216A002")]
        public void ListOneInstrumentByNumberOrSerial(string instrument)
        {
            // "1" and "9216A002" both select the second instrument, so the output holds only its
            // one listing.
            string output = _instruments.Run("-#", instrument, "-l").Out;
            Assert.Contains("Listing settings for Instrument # 1", output);
            Assert.DoesNotContain("Instrument # 0", output);
            Assert.Equal(1, Count(output, "--data-source "));
        }

        [Fact]
        public void InstrumentNotConnected()
        {
            // Only numbers 0 and 1 exist, so 7 is refused before anything is listed.
            string output = _instruments.Run("-#", "7", "-l").Out;
            Assert.Contains("Specified instrument # 7 is not connected.", output);
            Assert.DoesNotContain("Listing", output);
        }

        [Fact]
        public void SetThenQueryEveryInstrument()
        {
            _instruments.Run("-fs", "44100");
            Assert.Equal(2, Count(_instruments.Run("-fs").Out, "--sampling-frequency 44100"));
            _instruments.Run("-ds", "spdif");
            Assert.Equal(2, Count(_instruments.Run("-ds").Out, "--data-source SPDIF"));
            _instruments.Run("-sm", "mono");
            Assert.Equal(2, Count(_instruments.Run("-sm").Out, "--stereo-mono MONO"));
        }

        [Fact]
        public void SetThenQueryTheNamedInstrument()
        {
            // Both instruments are first set to OUT, then only instrument 1 to IN, so the query
            // shows that instrument 0 kept OUT.
            _instruments.Run("-md", "out");
            _instruments.Run("-#", "1", "-md", "in");
            string output = _instruments.Run("-md").Out;
            Assert.Matches(@"Instrument # 0 \(PIO-9216\)\r?\n--master-clk-direction OUT", output);
            Assert.Matches(@"Instrument # 1 \(PIO-9216\)\r?\n--master-clk-direction IN", output);
        }

        [Fact]
        public void RestoreFactoryDefaults()
        {
            _instruments.Run("-wl", "16");
            _instruments.Run("-#", "0", "-r");
            string output = _instruments.Run("-wl").Out;
            Assert.Matches(@"# 0 \(PIO-9216\)\r?\n--word-length 24", output);
            Assert.Matches(@"# 1 \(PIO-9216\)\r?\n--word-length 16", output);
            _instruments.Run("-r");
            Assert.Equal(2, Count(_instruments.Run("-wl").Out, "--word-length 24"));
        }

        [Fact]
        public void SaveDefaultsOnTheNamedInstrument()
        {
            _instruments.Run("-fl", "32");
            _instruments.Run("-#", "9216A002", "-sd");
            Assert.True(_instruments.Logged("9216A002: power-on settings now"));
            Assert.Contains(_instruments.Log, l => l.StartsWith("9216A002: power-on") && l.Contains(" FRAMEBIT_FRAME_LENGTH=32 "));
            // Instrument 9216A001 must never have received the save message.
            Assert.False(_instruments.Logged("9216A001: MSG_SAVE_DEFAULTS"));
        }

        [Fact]
        public void ScreenCaptureSavesTheInstrumentScreen()
        {
            // Only the first port is given, so exactly one instrument is found. The image is then
            // read from _instruments.Directory, which is where this run saves it.
            string output = Pioutil.Run(_instruments.FirstPort, _instruments.Directory, "-sc", "screen").Out;
            Assert.Contains("Saving screen image to: screen.bmp", output);
            using Bitmap screen = new Bitmap(Path.Combine(_instruments.Directory, "screen.bmp"));
            Assert.Equal(new Size(Instrument.ScreenWidth, Instrument.ScreenHeight), screen.Size);
            for (int y = 0; y < screen.Height; y++)
            {
                for (int x = 0; x < screen.Width; x++)
                {
                    ushort value = Instrument.PixelValue(x, y);
                    // The expected colour shifts each RGB565 field into the top of its 8-bit
                    // channel. Take x 23, y 17: red 31, green 63 and blue 8 give 65512. That
                    // becomes red 0xF800>>8 = 248, green 0x07E0>>3 = 252 and blue 8<<3 = 64, with
                    // alpha 255.
                    Color expected = Color.FromArgb((value & 0xF800) >> 8, (value & 0x07E0) >> 3, (value & 0x001F) << 3);
                    Assert.Equal(expected.ToArgb(), screen.GetPixel(x, y).ToArgb());
                }
            }
        }

        [Fact]
        public void ScreenCaptureEndsCaptureModeWhenAPixelGoesUnanswered()
        {
            using ScriptedInstrument instrument = new ScriptedInstrument(_instruments.Directory, command =>
                command == "#40" ? "Model=PIO-9216" : command == "#60" ? "ESN=S1" :
                command == "#\\0" ? "ImageFormat=2,2,16" : command.StartsWith("#[") ? "TransactionDone" : null);
            // Commands follow the "#" + ('0' + message) + length form. "#4" and "#6" are the model
            // and serial queries. "#\" is message 44, the image format, here 2 by 2, and "#[" is
            // message 43, the capture state. Pixel queries get null, so the run must report a
            // TimeoutException and must then have sent message 43 with the one-character payload
            // "0".
            var run = Pioutil.Run(instrument.Port, _instruments.Directory, "-sc", "unanswered");
            Assert.Contains("System.TimeoutException", run.Error);
            Assert.Contains("#[10", instrument.Commands);
        }

        [Fact]
        public void ScreenCaptureNeedsOneInstrument()
        {
            // With two instruments connected, the capture is refused and no bitmap may be written.
            string output = _instruments.Run("-sc", "screen2").Out;
            Assert.Contains("this command only works if there is 1 instrument connected", output);
            Assert.False(File.Exists(Path.Combine(_instruments.Directory, "screen2.bmp")));
        }
    }
}
