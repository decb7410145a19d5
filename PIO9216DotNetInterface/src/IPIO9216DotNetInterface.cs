/*
 * Declares what a client can do with one instrument: read its identity and serial port, set clock,
 * frame and data parameters, capture the screen to a file, and restore or save defaults. It also
 * lets a client query a single setting by enum. PIO9216Control implements it.
 */
using System.IO.Ports;
using EvdavioCommonDotNet;

namespace PIO9216DotNetInterface
{
    public interface IPIO9216DotNetInterface
    {
        EvdavioInstrumentInfo getInstrumentInfo();
        SerialPort GetInstrumentSerialPort();
        void SetMasterClockDirection(InOutDirectionEnum newClockDirection);
        void SetMasterClockState(OnOffEnum newClockState);
        void SetMasterFsMultiplier(int newFsMultiplier);
        void SetMasterFrequency(float newFrequency);
        void SetFrameBitDirection(InOutDirectionEnum newDirection);
        void SetFsFreq(float newFrequency);
        void SetFrameLength(int newFrameLength);
        void SetWordLength(int newWordLength);
        void SetDataDirection(InOutDirectionEnum newDirection);
        void SetDataOffset(int newOffset);
        void SetRearPanelDataSource(RearPanelDataSourceEnum dataSource);
        void SetDataDirectMode(OnOffEnum newDirectModeState);
        void SaveScreenCaptureToFile(string filename);
        void RestoreFactoryDefaults();
        void SaveCurrentSettingsAsPowerOnDefaults();
        /// <summary>
        /// Returns the reply text as received up to ':', or an error marker, rather than a parsed
        /// value.
        /// </summary>
        string QueryInstrument(PIO9216Setting whichSetting);
    }
}
