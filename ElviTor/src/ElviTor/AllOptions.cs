/*
 * Declares the full set of command-line options that the parser fills from the arguments. The
 * first eight are action and selection options: instrument choice, save and load filenames,
 * identify, list, restore factory defaults, save power-on defaults and screen capture. All of
 * these are marked IsHwSetting = false, or left unset in the case of the instrument option. The
 * remaining thirteen are hardware settings marked IsHwSetting = true. Their short and long names
 * match those in AllFileLoadOptions, and each long name also appears, with a "--" prefix, in
 * PIO9216InstrumentCommandCollection's table. GetUsage produces the help text from these
 * attributes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using CommandLine;
using CommandLine.Text;

using pioutil.Properties;

namespace ElviTor
{
    /// <summary>
    /// The hardware half of this class repeats AllFileLoadOptions member for member. If an option
    /// is added or renamed in one class, the other and the command table's long names need the same
    /// change.
    /// </summary>
    class AllOptions : CommandLineOptionsBase
    {
        /// <summary>
        /// This option's attribute does not set IsHwSetting, so it is left at whatever default the
        /// attribute type gives. It is kept as a raw string because it may hold either an
        /// instrument number or a serial number.
        /// </summary>
        [Option("#", "instrument", Required = false, HelpText = "Specific instrument # or serial number")]
        public string SpecificInstrumentNumberString { get; set; }

        /// <summary>
        /// Save and open take a filename string. The value is null when the option is not given.
        /// </summary>
        [Option("s", "save", IsHwSetting=false, Required = false, HelpText = "Save settings into [filename]")]
        public string SaveFilename { get; set; }

        [Option("o", "open", IsHwSetting = false, Required = false, HelpText = "Load settings from [filename]")]
        public string OpenFilename { get; set; }

        /// <summary>
        /// These flags are bool, so they are false unless they appear on the command line.
        /// </summary>
        [Option("i", "identify", IsHwSetting = false, Required = false, HelpText = "Identifies connected instruments")]
        public bool IdentifyConnectedInstruments { get; set; }

        [Option("l", "list", IsHwSetting = false, Required = false, HelpText = "List current instrument settings")]
        public bool ListCurrentSettings { get; set; }

        [Option("r", "restore", IsHwSetting = false, Required = false, HelpText = "Restore factory default settings")]
        public bool RestoreFactoryDefaults { get; set; }

        [Option("sd", "save-defaults", IsHwSetting = false, Required = false, HelpText = "Save current settings as power on defaults")]
        public bool SaveCurrentSettingsAsPowerOnDefaults { get; set; }

        /// <summary>
        /// The value is the target filename for the screen bitmap, not a flag.
        /// </summary>
        [Option("sc", "screen-capture", IsHwSetting = false, Required = false, HelpText = "[filename] to save screen bitmap into")]
        public string CaptureScreenToFile { get; set; }

        /// <summary>
        /// From here down, every option is marked IsHwSetting = true. Each long name matches, with
        /// "--" in front, a LongName row in PIO9216InstrumentCommandCollection.
        /// </summary>
        [Option("md", "master-clk-direction", IsHwSetting = true, Required = false, HelpText = "Master clock direction [in|out]")]
        public InOutDirectionEnum MasterClockDirection { get; set; }

        [Option("fm", "fs-multiplier", IsHwSetting = true, Required = false, HelpText = "Sampling frequency multiplier")]
        public int? FsMultiplier { get; set; }

        [Option("mf", "master-frequency", IsHwSetting = true, Required = false, HelpText = "Master clock frequency (Hz)")]
        public int? MasterClockFrequency { get; set; }

        [Option("fd", "frame-direction", IsHwSetting = true, Required = false, HelpText = "Frame and bit direction [in|out]")]
        public InOutDirectionEnum FrameBitDirection { get; set; }

        [Option("fs", "sampling-frequency", IsHwSetting = true, Required = false, HelpText = "Sampling frequency (Hz)")]
        public int? FsFrequency { get; set; }

        [Option("fl", "frame-length", IsHwSetting = true, Required = false, HelpText = "Frame length (bits)")]
        public int? FrameLength { get; set; }

        [Option("wl", "word-length", IsHwSetting = true, Required = false, HelpText = "Word length (bits)")]
        public int? WordLength { get; set; }

        [Option("dd", "data-direction", IsHwSetting = true, Required = false, HelpText = "Data direction [in|out]")]
        public InOutDirectionEnum DataDirection { get; set; }

        [Option("sm", "stereo-mono", IsHwSetting = true, Required = false, HelpText = "Number of data channels [stereo|mono]")]
        public StereoMonoEnum StereoMono { get; set; }

        [Option("dj", "data-justification", IsHwSetting = true, Required = false, HelpText = "Data justification [left|right]")]
        public DataJustificationEnum DataJustification { get; set; }

        [Option("do", "data-offset", IsHwSetting = true, Required = false, HelpText = "Data offset from rising edge of FS (bits)")]
        public int? DataOffset { get; set; }

        [Option("ds", "data-source", IsHwSetting = true, Required = false, HelpText = "Data source [USB|SPDIF]")]
        public DataSourceEnum DataSource { get; set; }

        /// <summary>
        /// An enum-typed option that is not given keeps its default enum value, unlike the nullable
        /// ints, which stay null.
        /// </summary>
        [Option("dm", "direct-mode", IsHwSetting = true, Required = false, HelpText = "Data direct mode [on|off]")]
        public OnOffEnum DirectMode { get; set; }

        /// <summary>
        /// This is built the same way as AllFileLoadOptions.GetUsage, so the help lists every
        /// option in this class along with any parse errors.
        /// </summary>
        [HelpOption]
        public string GetUsage()
        {
            var help = new StringBuilder();
            help.Append(HelpText.AutoBuild(this, (current) => HelpText.DefaultParsingErrorsHandler(this, current)));
            return (help.ToString());
        }
    }
}
