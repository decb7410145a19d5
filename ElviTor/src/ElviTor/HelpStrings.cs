/*
 * Holds fixed help text for the command-line options as compile-time string constants, grouped by
 * setting area: file load and save, instrument actions, master clock, frame and bit clock, and
 * data. Bracketed words such as [in|out] or [left|right] list the values a user may type, and
 * parenthesised words give the unit. The class has no state or methods.
 */
using System.Collections.Generic;
using System.Linq;

using CommandLine;
using CommandLine.Text;

namespace ElviTor
{
    class HelpStrings
    {

        //
        // The following are literals to be used in the help strings
        //
        public const string SaveFileHelpString          = "Save settings into [filename]";
        public const string LoadFileHelpString          = "Load settings from [filename]";

        public const string IdentifyHelpString          = "Identifies connected instruments";
        public const string ListHelpString              = "List current instrument settings";
        public const string RestoreHelpString           = "Restore factory default settings";
        public const string SaveDefaultsHelpString      = "Save current settings as power on defaults";
        public const string ScreenCaptureHelpString     = "[filename] to save screen bitmap into";

        /// <summary>
        /// The [in|out] choices correspond to the In and Out members of InOutDirectionEnum.
        /// </summary>
        public const string MasterClockDirectionHelpString      = "Master clock direction [in|out]";
        public const string FsMultiplierHelpString              = "Sampling frequency multiplier";
        public const string MasterClockFrequencyHelpString      = "Master clock frequency (Hz)";

        public const string FrameBitDirectionHelpString         = "Frame and bit direction [in|out]";
        public const string FsFrequencyHelpString               = "Sampling frequency (Hz)";
        public const string FrameLengthHelpString               = "Frame length (bits)";
        public const string WordLengthHelpString                = "Word length (bits)";

        public const string DataDirectionHelpString             = "Data direction [in|out]";
        /// <summary>
        /// The listed choices mirror StereoMonoEnum, and the next line's mirror
        /// DataJustificationEnum.
        /// </summary>
        public const string StereoMonoHelpString                = "Number of data channels [stereo|mono]";
        public const string DataJustificationHelpString         = "Data justification [left|right]";
        public const string DataOffsetHelpString                = "Data offset from rising edge of FS (bits)";
        /// <summary>
        /// USB and SPDIF match the members of DataSourceEnum.
        /// </summary>
        public const string DataSourceHelpString                = "Data source [USB|SPDIF]";
        public const string DirectModeHelpString                = "Data direct mode [on|off]";

    }

}
