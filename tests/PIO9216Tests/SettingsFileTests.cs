using System.IO;
using Xunit;

namespace PIO9216Tests
{
    /// <summary>
    /// Joining this collection gives the tests the shared StandInInstruments fixture and keeps them
    /// from running in parallel with its other tests.
    /// </summary>
    [Collection("Stand-in instruments")]
    public class SettingsFileTests
    {
        private readonly StandInInstruments _instruments;

        public SettingsFileTests(StandInInstruments instruments)
        {
            _instruments = instruments;
        }

        private string InDirectory(string name) => Path.Combine(_instruments.Directory, name);

        [Fact]
        public void SaveThenLoadRestoresTheSavedSettings()
        {
            _instruments.Run("-#", "0", "-fs", "44100");
            _instruments.Run("-#", "1", "-fs", "96000");
            _instruments.Run("-md", "in");
            _instruments.Run("-#", "1", "-sm", "mono");
            Directory.CreateDirectory(InDirectory("saved"));
            // The serial is inserted before the extension, so "settings.txt" becomes
            // settings_9216A001.txt and settings_9216A002.txt.
            string output = _instruments.Run("-s", "saved/settings.txt").Out;
            Assert.Contains("Saving current settings to: saved/settings_9216A002.txt", output);
            string saved = File.ReadAllText(InDirectory("saved/settings_9216A002.txt"));
            Assert.StartsWith("// Comment lines must have // at the start of the line.", saved);
            Assert.Contains("--sampling-frequency 96000", saved);
            Assert.Contains("--master-clk-direction IN", saved);
            Assert.Contains("--sampling-frequency 44100", File.ReadAllText(InDirectory("saved/settings_9216A001.txt")));

            // The settings are changed after saving, then instrument 1 reloads its saved file, so
            // the listing expects instrument 0 to show the new values and instrument 1 the saved
            // ones.
            _instruments.Run("-fs", "8000");
            _instruments.Run("-md", "out");
            _instruments.Run("-sm", "stereo");
            _instruments.Run("-#", "1", "-o", "saved/settings_9216A002.txt");

            string listing = _instruments.Run("-l").Out;
            // (.*\n)* lets any number of other option lines sit between the matched ones.
            Assert.Matches(@"# 0 \(PIO-9216\)\r?\n--master-clk-direction OUT(.*\n)*--sampling-frequency 8000", listing);
            Assert.Matches(@"# 1 \(PIO-9216\)\r?\n--master-clk-direction IN(.*\n)*--sampling-frequency 96000(.*\n)*--stereo-mono MONO", listing);
        }

        [Fact]
        public void SaveWithAnInstrumentOfAnotherModelSavesEachPIO9216()
        {
            using ScriptedInstrument other = new ScriptedInstrument(_instruments.Directory, command =>
                command == "#40" ? "Model=OTHER-1" : command == "#60" ? "ESN=X1" : null);
            var run = Pioutil.Run(_instruments.Ports + "," + other.Port, _instruments.Directory, "-s", "mixed.txt");
            Assert.Equal(0, run.ExitCode);
            Assert.True(File.Exists(InDirectory("mixed_9216A002.txt")));
            // No file is expected for the instrument of the other model.
            Assert.False(File.Exists(InDirectory("mixed_X1.txt")));
        }

        [Fact]
        public void FileWithUnknownOptionChangesNothing()
        {
            _instruments.Run("-fl", "48");
            // One valid option and one unknown one; the test checks that the valid line is not
            // applied either.
            File.WriteAllText(InDirectory("bad.txt"), "// settings\n--frame-length 16\n--volume 11\n");
            string output = _instruments.Run("-o", "bad.txt").Out;
            Assert.Contains("File load failed because invalid option(s) were found in file: bad.txt", output);
            // Two matches are expected, one per instrument, both still at the 48 set above.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(_instruments.Run("-fl").Out, "--frame-length 48").Count);
        }

        [Fact]
        public void MissingFileCannotBeOpened()
        {
            // The option is read as a path in the fixture directory, where this file does not
            // exist.
            string output = _instruments.Run("-o", "no-such-settings.txt").Out;
            Assert.Contains("ERROR: unable to open file - no-such-settings.txt", output);
        }
    }
}
