/*
 * Defines the value types shared by the interface and PIO9216Control. The first six enums put
 * Invalid at 0, so their real choices are 1 and 2. The controller's setters send the value minus
 * 1, which makes the first choice the digit 0 and the second the digit 1. PIO9216Setting names
 * what QueryInstrument can read, and MessageNumberEnum numbers each command on the wire.
 */
using System.IO.Ports;

namespace PIO9216DotNetInterface
{
    public enum InOutDirectionEnum
    {
        Invalid,
        In,
        Out
    }

    public enum OnOffEnum
    {
        Invalid,
        On,
        Off
    }

    public enum StereoMonoEnum
    {
        Invalid,
        Stereo,
        Mono
    }

    public enum DataJustificationEnum
    {
        Invalid,
        LeftJustified,
        RightJustified
    }

    public enum RearPanelDataSourceEnum
    {
        Invalid,
        USB,
        SPDIF
    }

    public enum InstrumentModeEnum
    {
        Invalid,
        PdmToSpdif,
        CapturePdmData
    }

    /// <summary>
    /// INVALID_SETTING and SETTING_IO_LEVEL have no entry in PIO9216Control's setting maps, so
    /// QueryInstrument throws KeyNotFoundException for them.
    /// </summary>
    public enum PIO9216Setting
    {
        INVALID_SETTING,
        SETTING_MASTER_DIRECTION,
        SETTING_MASTER_STATE,
        SETTING_MASTER_FS_MULT,
        SETTING_MASTER_FREQUENCY,
        SETTING_FRAMEBIT_CONNECTOR_DIRECTION,
        SETTING_FRAMEBIT_FS_FREQ,
        SETTING_FRAMEBIT_FRAME_LENGTH,
        SETTING_FRAMEBIT_WORD_LENGTH,
        SETTING_DATA_DIRECTION,
        SETTING_DATA_STEREOMONO,
        SETTING_DATA_JUSTIFICATION,
        SETTING_DATA_OFFSET,
        SETTING_DATA_REAR_PANEL_SOURCE,
        SETTING_DATA_DIRECT_MODE,
        SETTING_IO_LEVEL
    }

    /// <summary>
    /// Values count up from 0 in declaration order and are sent as '0' plus the value, e.g.
    /// MSG_SET_MASTER_DIRECTION is 9 and goes as '9'. Inserting or reordering members changes the
    /// character for every later message, and PIO9216SerialPortParser decodes received numbers the
    /// same way.
    /// </summary>
    public enum MessageNumberEnum
    {
        MSG_INVALID = 0,
        MSG_CONFIGURE_FOR_FW_UPDATE,
        MSG_GET_SYSTEM_FW_VERSION,
        MSG_SET_CHASSIS_MODEL_NUMBER,
        MSG_GET_CHASSIS_MODEL_NUMBER,
        MSG_SET_CHASSIS_ESN,
        MSG_GET_CHASSIS_ESN,
        MSG_SET_MFG_DATE,
        MSG_GET_MFG_DATE,
        MSG_SET_MASTER_DIRECTION,
        MSG_GET_MASTER_DIRECTION,
        MSG_SET_MASTER_STATE,
        MSG_GET_MASTER_STATE,
        MSG_SET_MASTER_FS_MULT,
        MSG_GET_MASTER_FS_MULT,
        MSG_SET_MASTER_FREQUENCY,
        MSG_GET_MASTER_FREQUENCY,
        MSG_SET_FRAMEBIT_CONNECTOR_DIRECTION,
        MSG_GET_FRAMEBIT_CONNECTOR_DIRECTION,
        MSG_SET_FRAMEBIT_FS_FREQ,
        MSG_GET_FRAMEBIT_FS_FREQ,
        MSG_SET_FRAMEBIT_FRAME_LENGTH,
        MSG_GET_FRAMEBIT_FRAME_LENGTH,
        MSG_SET_FRAMEBIT_WORD_LENGTH,
        MSG_GET_FRAMEBIT_WORD_LENGTH,
        MSG_SET_DATA_DIRECTION,
        MSG_GET_DATA_DIRECTION,
        MSG_SET_DATA_STEREOMONO,
        MSG_GET_DATA_STEREOMONO,
        MSG_SET_DATA_JUSTIFICATION,
        MSG_GET_DATA_JUSTIFICATION,
        MSG_SET_DATA_OFFSET,
        MSG_GET_DATA_OFFSET,
        MSG_RESTORE_FACTORY_DEFAULTS,
        MSG_SET_INSTRUMENT_MODE,
        MSG_EVENT_CAPTURE_DONE,
        MSG_GET_CAPTURE_DATA,
        MSG_CAPTURE_DATA,
        MSG_SAVE_DEFAULTS,
        MSG_SET_DATA_REAR_PANEL_DATA_SOURCE,
        MSG_GET_DATA_REAR_PANEL_DATA_SOURCE,
        MSG_SET_DATA_DIRECT_MODE,
        MSG_GET_DATA_DIRECT_MODE
    }
}
