/*
 * Maps PIO9216 instrument settings to command-line long names and value bounds, and converts
 * between the program's AllSettingsEnum and the interface's PIO9216Setting. The constructor builds
 * a fixed table of thirteen rows. Each lookup method searches that table linearly by
 * PIO9216Setting. FindInstrumentCommandInfo_PIO_9216 first converts an AllSettingsEnum by its own
 * switch and then does the same search. The two conversion switches are inverses over fifteen
 * settings. Two of those, master state and I/O level, have no table row, so every table-based
 * lookup reports them as missing.
 */
using System.Collections.Generic;

using PIO9216DotNetInterface;
using ElviTor;

namespace ElviTor
{
    /// <summary>
    /// The only state is the table list, which is created once in the constructor.
    /// GetPio9216InstrumentCommandList returns that same list, so a caller that changes it changes
    /// every later lookup.
    /// </summary>
    class PIO9216InstrumentCommandCollection
    {
        List<PIO9216InstrumentCommandInfo> _Pio9216InstrumentCommandList;

        /// <summary>
        /// The table must exist before any lookup runs, so it is built here rather than lazily.
        /// </summary>
        public PIO9216InstrumentCommandCollection()
        {
            _Pio9216InstrumentCommandList = BuildPio9216InstrumentCommandList();
        }

        /// <summary>
        /// The rows are in the same order as the hardware options in AllOptions. Lookups use only
        /// the Setting field, so row order matters only if two rows ever share a setting.
        /// </summary>
        private List<PIO9216InstrumentCommandInfo> BuildPio9216InstrumentCommandList()
        {

            // Each row is long name, setting, MinInt, MaxInt, MinFloat, MaxFloat. Every row has
            // all four bounds at zero, so isLegalValue accepts only int 0 or float 0f for any
            // setting here. SETTING_MASTER_STATE and SETTING_IO_LEVEL have no row.
            List<PIO9216InstrumentCommandInfo> returnVal = new List<PIO9216InstrumentCommandInfo>()
            {
                   new PIO9216InstrumentCommandInfo("--master-clk-direction", PIO9216Setting.SETTING_MASTER_DIRECTION,                      0, 0,   0, 0),
                   new PIO9216InstrumentCommandInfo("--fs-multiplier",  PIO9216Setting.SETTING_MASTER_FS_MULT,                          0, 0,   0, 0),
                   new PIO9216InstrumentCommandInfo("--master-frequency",  PIO9216Setting.SETTING_MASTER_FREQUENCY,                          0, 0,   0, 0),
                   new PIO9216InstrumentCommandInfo("--frame-direction", PIO9216Setting.SETTING_FRAMEBIT_CONNECTOR_DIRECTION,          0, 0,   0, 0),
                   new PIO9216InstrumentCommandInfo("--sampling-frequency", PIO9216Setting.SETTING_FRAMEBIT_FS_FREQ,                          0, 0,   0, 0),
                   new PIO9216InstrumentCommandInfo("--frame-length", PIO9216Setting.SETTING_FRAMEBIT_FRAME_LENGTH,                 0, 0,   0, 0),
                   new PIO9216InstrumentCommandInfo("--word-length",   PIO9216Setting.SETTING_FRAMEBIT_WORD_LENGTH,                0, 0,   0, 0),
                   new PIO9216InstrumentCommandInfo("--data-direction",    PIO9216Setting.SETTING_DATA_DIRECTION,                     0, 0,   0, 0),
                   new PIO9216InstrumentCommandInfo("--stereo-mono",    PIO9216Setting.SETTING_DATA_STEREOMONO,                     0, 0,   0, 0),
                   new PIO9216InstrumentCommandInfo("--data-justification",    PIO9216Setting.SETTING_DATA_JUSTIFICATION,                     0, 0,   0, 0),
                   new PIO9216InstrumentCommandInfo("--data-offset",    PIO9216Setting.SETTING_DATA_OFFSET,                     0, 0,   0, 0),
                   new PIO9216InstrumentCommandInfo("--data-source",    PIO9216Setting.SETTING_DATA_REAR_PANEL_SOURCE,     0, 0,   0, 0),
                   new PIO9216InstrumentCommandInfo("--direct-mode",    PIO9216Setting.SETTING_DATA_DIRECT_MODE,     0, 0,   0, 0),
            };

            return returnVal;
        }

        public List<PIO9216InstrumentCommandInfo> GetPio9216InstrumentCommandList()
        {
            return _Pio9216InstrumentCommandList;
        }

        /// <summary>
        /// Returns null when the setting maps to INVALID_SETTING or has no row. For example,
        /// SETTING_IO_LEVEL converts to a valid PIO9216Setting, but no row matches it, so the
        /// result is null.
        /// </summary>
        public PIO9216InstrumentCommandInfo FindInstrumentCommandInfo_PIO_9216(AllSettingsEnum whichSetting)
        {
            PIO9216InstrumentCommandInfo returnVal = null;
            PIO9216Setting pio9216Setting = PIO9216Setting.INVALID_SETTING;

            // This repeats ConvertAllSettingToPIO9216Setting case for case. Any AllSettingsEnum
            // value not listed leaves pio9216Setting as INVALID_SETTING, and no table row carries
            // that value.
            switch (whichSetting)
            {
                case AllSettingsEnum.SETTING_MASTER_DIRECTION:
                    pio9216Setting = PIO9216DotNetInterface.PIO9216Setting.SETTING_MASTER_DIRECTION;
                    break;
                case AllSettingsEnum.SETTING_MASTER_STATE:
                    pio9216Setting = PIO9216DotNetInterface.PIO9216Setting.SETTING_MASTER_STATE;
                    break;
                case AllSettingsEnum.SETTING_MASTER_FS_MULT:
                    pio9216Setting = PIO9216DotNetInterface.PIO9216Setting.SETTING_MASTER_FS_MULT;
                    break;
                case AllSettingsEnum.SETTING_MASTER_FREQUENCY:
                    pio9216Setting = PIO9216DotNetInterface.PIO9216Setting.SETTING_MASTER_FREQUENCY;
                    break;
                case AllSettingsEnum.SETTING_FRAMEBIT_CONNECTOR_DIRECTION:
                    pio9216Setting = PIO9216DotNetInterface.PIO9216Setting.SETTING_FRAMEBIT_CONNECTOR_DIRECTION;
                    break;
                case AllSettingsEnum.SETTING_FRAMEBIT_FS_FREQ:
                    pio9216Setting = PIO9216DotNetInterface.PIO9216Setting.SETTING_FRAMEBIT_FS_FREQ;
                    break;
                case AllSettingsEnum.SETTING_FRAMEBIT_FRAME_LENGTH:
                    pio9216Setting = PIO9216DotNetInterface.PIO9216Setting.SETTING_FRAMEBIT_FRAME_LENGTH;
                    break;
                case AllSettingsEnum.SETTING_FRAMEBIT_WORD_LENGTH:
                    pio9216Setting = PIO9216DotNetInterface.PIO9216Setting.SETTING_FRAMEBIT_WORD_LENGTH;
                    break;
                case AllSettingsEnum.SETTING_DATA_DIRECTION:
                    pio9216Setting = PIO9216DotNetInterface.PIO9216Setting.SETTING_DATA_DIRECTION;
                    break;
                case AllSettingsEnum.SETTING_DATA_STEREOMONO:
                    pio9216Setting = PIO9216DotNetInterface.PIO9216Setting.SETTING_DATA_STEREOMONO;
                    break;
                case AllSettingsEnum.SETTING_DATA_JUSTIFICATION:
                    pio9216Setting = PIO9216DotNetInterface.PIO9216Setting.SETTING_DATA_JUSTIFICATION;
                    break;
                case AllSettingsEnum.SETTING_DATA_OFFSET:
                    pio9216Setting = PIO9216DotNetInterface.PIO9216Setting.SETTING_DATA_OFFSET;
                    break;
                case AllSettingsEnum.SETTING_IO_LEVEL:
                    pio9216Setting = PIO9216DotNetInterface.PIO9216Setting.SETTING_IO_LEVEL;
                    break;
                case AllSettingsEnum.SETTING_DATA_REAR_PANEL_DATA_SOURCE:
                    pio9216Setting = PIO9216DotNetInterface.PIO9216Setting.SETTING_DATA_REAR_PANEL_SOURCE;
                    break;
                case AllSettingsEnum.SETTING_DATA_DIRECT_MODE:
                    pio9216Setting = PIO9216DotNetInterface.PIO9216Setting.SETTING_DATA_DIRECT_MODE;
                    break;
            }

            // The first match wins. With unique settings in the table, that is the only match.
            foreach (PIO9216InstrumentCommandInfo commandInfo in _Pio9216InstrumentCommandList)
            {
                if (commandInfo.Setting == pio9216Setting)
                {
                    returnVal = commandInfo;
                    break;
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Inverse of ConvertAllSettingToPIO9216Setting. Any PIO9216Setting not listed, including
        /// INVALID_SETTING, yields AllSettingsEnum.INVALID_SETTING.
        /// </summary>
        public AllSettingsEnum convertPio9216SettingToAllSetting(PIO9216Setting instrumentSetting)
        {
            AllSettingsEnum returnVal = AllSettingsEnum.INVALID_SETTING;

            switch (instrumentSetting)
            {
                case PIO9216DotNetInterface.PIO9216Setting.SETTING_MASTER_DIRECTION:
                    returnVal = AllSettingsEnum.SETTING_MASTER_DIRECTION;
                    break;
                case PIO9216DotNetInterface.PIO9216Setting.SETTING_MASTER_STATE:
                    returnVal = AllSettingsEnum.SETTING_MASTER_STATE;
                    break;
                case PIO9216DotNetInterface.PIO9216Setting.SETTING_MASTER_FS_MULT:
                    returnVal = AllSettingsEnum.SETTING_MASTER_FS_MULT;
                    break;
                case PIO9216DotNetInterface.PIO9216Setting.SETTING_MASTER_FREQUENCY:
                    returnVal = AllSettingsEnum.SETTING_MASTER_FREQUENCY;
                    break;
                case PIO9216DotNetInterface.PIO9216Setting.SETTING_FRAMEBIT_CONNECTOR_DIRECTION:
                    returnVal = AllSettingsEnum.SETTING_FRAMEBIT_CONNECTOR_DIRECTION;
                    break;
                case PIO9216DotNetInterface.PIO9216Setting.SETTING_FRAMEBIT_FS_FREQ:
                    returnVal = AllSettingsEnum.SETTING_FRAMEBIT_FS_FREQ;
                    break;
                case PIO9216DotNetInterface.PIO9216Setting.SETTING_FRAMEBIT_FRAME_LENGTH:
                    returnVal = AllSettingsEnum.SETTING_FRAMEBIT_FRAME_LENGTH;
                    break;
                case PIO9216DotNetInterface.PIO9216Setting.SETTING_FRAMEBIT_WORD_LENGTH:
                    returnVal = AllSettingsEnum.SETTING_FRAMEBIT_WORD_LENGTH;
                    break;
                case PIO9216DotNetInterface.PIO9216Setting.SETTING_DATA_DIRECTION:
                    returnVal = AllSettingsEnum.SETTING_DATA_DIRECTION;
                    break;
                case PIO9216DotNetInterface.PIO9216Setting.SETTING_DATA_STEREOMONO:
                    returnVal = AllSettingsEnum.SETTING_DATA_STEREOMONO;
                    break;
                case PIO9216DotNetInterface.PIO9216Setting.SETTING_DATA_JUSTIFICATION:
                    returnVal = AllSettingsEnum.SETTING_DATA_JUSTIFICATION;
                    break;
                case PIO9216DotNetInterface.PIO9216Setting.SETTING_DATA_OFFSET:
                    returnVal = AllSettingsEnum.SETTING_DATA_OFFSET;
                    break;
                case PIO9216DotNetInterface.PIO9216Setting.SETTING_IO_LEVEL:
                    returnVal = AllSettingsEnum.SETTING_IO_LEVEL;
                    break;
                // The two enums name this setting differently. The interface uses
                // REAR_PANEL_SOURCE and the program uses REAR_PANEL_DATA_SOURCE, so this pairing
                // must be kept by hand.
                case PIO9216DotNetInterface.PIO9216Setting.SETTING_DATA_REAR_PANEL_SOURCE:
                    returnVal = AllSettingsEnum.SETTING_DATA_REAR_PANEL_DATA_SOURCE;
                    break;
                case PIO9216DotNetInterface.PIO9216Setting.SETTING_DATA_DIRECT_MODE:
                    returnVal = AllSettingsEnum.SETTING_DATA_DIRECT_MODE;
                    break;
            }

            return returnVal;
        }

        /// <summary>
        /// A pure switch with no table lookup, so it returns a real PIO9216Setting even for master
        /// state and I/O level, which have no row. Only unlisted values give INVALID_SETTING.
        /// </summary>
        public PIO9216Setting ConvertAllSettingToPIO9216Setting(AllSettingsEnum whichSetting)
        {
            PIO9216Setting returnVal = PIO9216Setting.INVALID_SETTING;

            switch (whichSetting)
            {
                case AllSettingsEnum.SETTING_MASTER_DIRECTION:
                    returnVal = PIO9216DotNetInterface.PIO9216Setting.SETTING_MASTER_DIRECTION;
                    break;
                case AllSettingsEnum.SETTING_MASTER_STATE:
                    returnVal = PIO9216DotNetInterface.PIO9216Setting.SETTING_MASTER_STATE;
                    break;
                case AllSettingsEnum.SETTING_MASTER_FS_MULT:
                    returnVal = PIO9216DotNetInterface.PIO9216Setting.SETTING_MASTER_FS_MULT;
                    break;
                case AllSettingsEnum.SETTING_MASTER_FREQUENCY:
                    returnVal = PIO9216DotNetInterface.PIO9216Setting.SETTING_MASTER_FREQUENCY;
                    break;
                case AllSettingsEnum.SETTING_FRAMEBIT_CONNECTOR_DIRECTION:
                    returnVal = PIO9216DotNetInterface.PIO9216Setting.SETTING_FRAMEBIT_CONNECTOR_DIRECTION;
                    break;
                case AllSettingsEnum.SETTING_FRAMEBIT_FS_FREQ:
                    returnVal = PIO9216DotNetInterface.PIO9216Setting.SETTING_FRAMEBIT_FS_FREQ;
                    break;
                case AllSettingsEnum.SETTING_FRAMEBIT_FRAME_LENGTH:
                    returnVal = PIO9216DotNetInterface.PIO9216Setting.SETTING_FRAMEBIT_FRAME_LENGTH;
                    break;
                case AllSettingsEnum.SETTING_FRAMEBIT_WORD_LENGTH:
                    returnVal = PIO9216DotNetInterface.PIO9216Setting.SETTING_FRAMEBIT_WORD_LENGTH;
                    break;
                case AllSettingsEnum.SETTING_DATA_DIRECTION:
                    returnVal = PIO9216DotNetInterface.PIO9216Setting.SETTING_DATA_DIRECTION;
                    break;
                case AllSettingsEnum.SETTING_DATA_STEREOMONO:
                    returnVal = PIO9216DotNetInterface.PIO9216Setting.SETTING_DATA_STEREOMONO;
                    break;
                case AllSettingsEnum.SETTING_DATA_JUSTIFICATION:
                    returnVal = PIO9216DotNetInterface.PIO9216Setting.SETTING_DATA_JUSTIFICATION;
                    break;
                case AllSettingsEnum.SETTING_DATA_OFFSET:
                    returnVal = PIO9216DotNetInterface.PIO9216Setting.SETTING_DATA_OFFSET;
                    break;
                case AllSettingsEnum.SETTING_IO_LEVEL:
                    returnVal = PIO9216DotNetInterface.PIO9216Setting.SETTING_IO_LEVEL;
                    break;
                case AllSettingsEnum.SETTING_DATA_REAR_PANEL_DATA_SOURCE:
                    returnVal = PIO9216DotNetInterface.PIO9216Setting.SETTING_DATA_REAR_PANEL_SOURCE;
                    break;
                case AllSettingsEnum.SETTING_DATA_DIRECT_MODE:
                    returnVal = PIO9216DotNetInterface.PIO9216Setting.SETTING_DATA_DIRECT_MODE;
                    break;
            }

            return returnVal;
        }

        /// <summary>
        /// Returns the "--" prefixed long name, for example SETTING_DATA_OFFSET gives
        /// "--data-offset". A setting with no row returns the literal "invalid setting" rather than
        /// null.
        /// </summary>
        public string GetLongNameForSetting(PIO9216Setting whichSetting)
        {
            string returnVal = "invalid setting";

            // There is no break here, so the last matching row would win. With each setting
            // appearing once, this gives the same result as the first-match loops.
            foreach (PIO9216InstrumentCommandInfo commandInfo in _Pio9216InstrumentCommandList)
            {
                if (commandInfo.Setting == whichSetting)
                {
                    returnVal = commandInfo.LongName;
                }
            }

            return returnVal;
        }

        /// <summary>
        /// The int or float bounds are chosen by the boxed runtime type. A value of any other type,
        /// such as a double or long, always returns false, as does a setting with no row.
        /// </summary>
        public bool isLegalValue(PIO9216Setting whichSetting, object testValue)
        {
            bool returnVal = false;
            PIO9216InstrumentCommandInfo theCommand = null;

            // This is the same first-match search as GetInstrumentCommandInfoForSetting. If
            // nothing matches, theCommand stays null and both range branches are skipped.
            foreach (PIO9216InstrumentCommandInfo commandInfo in _Pio9216InstrumentCommandList)
            {
                if (commandInfo.Setting == whichSetting)
                {
                    theCommand = commandInfo;
                    break;
                }
            }

            // Both bounds are inclusive. For a row with MinFloat 0 and MaxFloat 0, 0f passes and
            // 0.5f fails.
            if (theCommand != null && testValue is float)
            {
                float value = (float)testValue;
                if ((value >= theCommand.MinFloat) && (value <= theCommand.MaxFloat))
                {
                    returnVal = true;
                }
            }
            else if (theCommand != null && testValue is int)
            {
                int value = (int)testValue;
                if ((value >= theCommand.MinInt) && (value <= theCommand.MaxInt))
                {
                    returnVal = true;
                }
            }


            return returnVal;
        }

        /// <summary>
        /// Checks whether the table has a row, not whether the interface knows the setting.
        /// SETTING_IO_LEVEL, SETTING_MASTER_STATE and INVALID_SETTING all return false.
        /// </summary>
        public bool isSettingValid(PIO9216Setting instrumentSetting)
        {
            bool returnVal = false;

            foreach (PIO9216InstrumentCommandInfo commandInfo in _Pio9216InstrumentCommandList)
            {
                if (commandInfo.Setting == instrumentSetting)
                {
                    returnVal = true;
                    break;
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Same search as FindInstrumentCommandInfo_PIO_9216, but it takes a PIO9216Setting
        /// directly. Returns null when no row matches.
        /// </summary>
        public PIO9216InstrumentCommandInfo GetInstrumentCommandInfoForSetting(PIO9216Setting whichSetting)
        {
            PIO9216InstrumentCommandInfo returnVal = null;

            foreach (PIO9216InstrumentCommandInfo commandInfo in _Pio9216InstrumentCommandList)
            {
                if (commandInfo.Setting == whichSetting)
                {
                    returnVal = commandInfo;
                    break;
                }
            }

            return returnVal;
        }
    }
}
