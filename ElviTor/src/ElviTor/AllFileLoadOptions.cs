/*
 * Declares the hardware-setting options that the command-line parser fills in from parsed
 * arguments. Every property here is marked IsHwSetting = true, and there are no options for
 * choosing an instrument, saving, listing or other actions. When an option is absent, its nullable
 * int property stays null and its enum property keeps its type's default value. GetUsage builds
 * the help text from these attributes.
 */
using System.Linq;
using System.Text;

using CommandLine;
using CommandLine.Text;

using pioutil.Properties;

namespace ElviTor
{
    /// <summary>
    /// Holds only the hardware options. It uses the same short and long names as the matching
    /// properties in AllOptions, so a value parses the same way in both classes.
    /// </summary>
    class AllFileLoadOptions : CommandLineOptionsBase
    {
        [Option("md", "master-clk-direction", IsHwSetting = true, Required = false, HelpText = "Master clock direction [in|out]")]
        public InOutDirectionEnum MasterClockDirection { get; set; }

        /// <summary>
        /// A nullable int lets callers tell an omitted option (null) apart from an explicit 0.
        /// </summary>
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

        [Option("dm", "direct-mode", IsHwSetting = true, Required = false, HelpText = "Data direct mode [on|off]")]
        public OnOffEnum DirectMode { get; set; }

        /// <summary>
        /// The library's HelpOption hook calls this method. AutoBuild builds usage text from the
        /// Option attributes on this object. The lambda adds any parse errors through the default
        /// handler, so the returned text includes them.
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
