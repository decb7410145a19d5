namespace ElviTor
{
    /// <summary>
    /// Every enum here starts with Invalid, so an unset field or default(T) reads as Invalid rather
    /// than as a real setting.
    /// </summary>
    public enum BluetoothTerminalMode { Invalid, OFF, ASCII, UPDATE };

    public enum VddStateEnum { Invalid, On, Off };
    public enum PsrStateEnum { Invalid, On, Off};
    public enum PsrWaveformEnum { Invalid, Sine, Square };

    public enum InstrumentModeEnum { Invalid, PdmToSpdif, CapturePdmData };

    public enum InOutDirectionEnum { Invalid, In, Out };
    /// <summary>
    /// Unlike InOutDirectionEnum, this adds High and Low for a clock held at a fixed level.
    /// </summary>
    public enum ClockStateEnum { Invalid, In, Out, High, Low };

    public enum OnOffEnum { Invalid, On, Off };

    public enum DataStateEnum { Invalid, On, Off };

    public enum StereoMonoEnum { Invalid, Stereo, Mono };
    public enum DataJustificationEnum { Invalid, Left, Right };
    public enum DataInputCouplingTypeEnum { Invalid, AC, DC };
    /// <summary>
    /// Names carry the capacitance because an identifier cannot start with a digit.
    /// </summary>
    public enum DataInputCapacitanceEnum { Invalid, InputCap5pF, InputCap50pF, InputCap100pF, InputCap200pF, InputCap400pF };
    public enum DataSourceEnum { Invalid, USB, SPDIF };

    //
    // This enum allows us to specify the type of settings an event message applies to.  This means
    // that one message type can be used to set many different types of settings or as an enabler to
    // a specific type of setting.
    //
    internal enum AllSettingsEnum 
    { 
        /// <summary>
        /// INVALID_SETTING is 0, the default. Values follow declaration order, so inserting a
        /// member renumbers every later one.
        /// </summary>
        INVALID_SETTING, 
        CLOCK_STATE, 
        CLOCK_FREQUENCY, 
        CLOCK_LEVEL, 
        DATA_STATE, 
        DATA_COUPLING_TYPE,
        DATA_CAPACITANCE,
        VDD_STATE, 
        VDD_LEVEL, 
        PSR_STATE, 
        PSR_WAVEFORM, 
        PSR_FREQUENCY, 
        PSR_LEVEL, 
        SETTING_MASTER_DIRECTION, 
        SETTING_MASTER_STATE,
        SETTING_MASTER_FS_MULT,
        SETTING_MASTER_FREQUENCY,
        SETTING_FRAMEBIT_CONNECTOR_DIRECTION,
        SETTING_FRAMEBIT_FS_FREQ,
        SETTING_FRAMEBIT_FRAME_LENGTH,
        SETTING_FRAMEBIT_WORD_LENGTH,
        SETTING_DATA_DIRECTION,
        SETTING_DATA_OFFSET,
        SETTING_DATA_REAR_PANEL_DATA_SOURCE,
        SETTING_DATA_DIRECT_MODE,
        SETTING_BLUETOOTH_TERMINAL_MODE,
        SETTING_BLUETOOTH_FILE,
        SETTING_BLUETOOTH_NAME,
        SETTING_BLUETOOTH_ADDRESS,
        SETTING_IO_LEVEL,
        SETTING_DATA_STEREOMONO,
        SETTING_DATA_JUSTIFICATION
    };
    
}
