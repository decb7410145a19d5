/*
 * Drives one instrument over a serial port with short ASCII commands: '#', a message-number
 * character ('0' plus the enum value), a payload-length character, the payload, and ':' as
 * terminator. The first constructor wraps a given port and rejects any model other than
 * "PIO-9216"; the second scans detected ports and keeps the first one that reports that model.
 * Setter methods only write their command and never read a reply, while queries first discard
 * pending input, then write, then read up to the next ':'. Screen capture chains the format query,
 * capture mode on, one query per pixel, and capture mode off, then saves the bitmap.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.IO.Ports;
using System.Threading;

using EvdavioCommonDotNet;
using System.Drawing;


namespace PIO9216DotNetInterface
{
    public class PIO9216Control : IPIO9216DotNetInterface
    {
        /// <summary>
        /// Maps each setting that QueryInstrument can ask for to its get message; the indexer
        /// lookup throws KeyNotFoundException for INVALID_SETTING and SETTING_IO_LEVEL, which have
        /// no entry.
        /// </summary>
        readonly private Dictionary<PIO9216Setting, MessageNumberEnum> _getSettingMap;
        /// <summary>
        /// Holds the same fourteen keys as the get map, paired with the set messages; it is read
        /// only through getSetMessageNumberEnumForSetting, while the public setters name their
        /// message directly.
        /// </summary>
        readonly private Dictionary<PIO9216Setting, MessageNumberEnum> _setSettingMap;
        private const int NUM_BYTES_FOR_FLOAT_VALUE = 7;
        private const string FLOAT_FORMAT_STRING = "%07.0f";
        private const int MICROCHIP_USB_VID = 1240;
        /// <summary>
        /// Stays null, like _instrumentInfo, when the parameterless constructor finds no matching
        /// port; any command or query then throws NullReferenceException.
        /// </summary>
        private SerialPort _instrumentSerialPort;
        private EvdavioInstrumentInfo _instrumentInfo;

        // Constructors
        public PIO9216Control(SerialPort instrumentSerialPort, int connectionNumber)
        {
            _getSettingMap = buildGetSettingMap();
            _setSettingMap = buildSetSettingMap();

            _instrumentSerialPort = instrumentSerialPort;
            // Reads the identity through the given port and records the caller's connection number
            // before checking the model, so the port has already been used by the time a mismatch
            // throws.
            _instrumentInfo = EvdavioInstrumentInfo.readInstrumentInfo(_instrumentSerialPort);
            _instrumentInfo.InstrumentConnectionNumber = connectionNumber;
            // string.Compare is case-sensitive, so only the exact text "PIO-9216" passes; any
            // other model makes the constructor throw SystemException.
            if (string.Compare(_instrumentInfo.ModelString, "PIO-9216") != 0)
            {
                throw new SystemException("Detected instrument is not a PIO-9216.");
            }
        }


        /// <summary>
        /// Looks for the instrument among the ports the detector returns and stops at the first
        /// match; unlike the other constructor it sets no connection number and does not throw when
        /// nothing matches.
        /// </summary>
        public PIO9216Control()
        {
            _getSettingMap = buildGetSettingMap();
            _setSettingMap = buildSetSettingMap();

            EvdavioInstrumentDetector detector = new EvdavioInstrumentDetector();
            SerialPort[] potentialPorts = detector.scanForPtdDeviceSerialPorts();
            foreach (SerialPort curPort in potentialPorts)
            {
                // Null entries in the returned array are skipped.
                if (curPort != null)
                {
                    string modelString = EvdavioInstrumentInfo.getModelString(curPort);
                    if (!string.IsNullOrEmpty(modelString))
                    {
                        // Keeps the text after the first '=' and trims it, e.g. "x = PIO-9216 "
                        // becomes "PIO-9216"; with no '=', IndexOf gives -1 and Substring(0) keeps
                        // the whole string.
                        modelString = modelString.Substring(modelString.IndexOf('=') + 1);
                        modelString = modelString.Trim();
                    }
                    // A null or empty model string compares unequal, so that port is passed over.
                    if (0 == string.Compare(modelString, "PIO-9216"))
                    {
                        _instrumentSerialPort = curPort;
                        _instrumentInfo = EvdavioInstrumentInfo.readInstrumentInfo(_instrumentSerialPort);
                        return;
                    }
                }
            }
        }

        // Destructor
        ~PIO9216Control()
        {
            // Runs on the finalizer thread when the object is collected and closes the port
            // whichever constructor supplied it, including a port the caller passed in;
            // SystemException from Close is swallowed because an exception escaping a finalizer
            // would end the process.
            if (_instrumentSerialPort != null)
            {
                try
                {
                    _instrumentSerialPort.Close();
                }
                catch (SystemException)
                {
                }
            }
        }

        // Methods
        private Dictionary<PIO9216Setting, MessageNumberEnum> buildGetSettingMap()
        {
            // Fourteen of the sixteen PIO9216Setting values get an entry; a setting added to that
            // enum needs a line here before QueryInstrument accepts it.
            Dictionary<PIO9216Setting, MessageNumberEnum> getDict = new Dictionary<PIO9216Setting, MessageNumberEnum>()
            {
                {PIO9216Setting.SETTING_MASTER_DIRECTION, MessageNumberEnum.MSG_GET_MASTER_DIRECTION},
                {PIO9216Setting.SETTING_MASTER_STATE, MessageNumberEnum.MSG_GET_MASTER_STATE},
                {PIO9216Setting.SETTING_MASTER_FS_MULT, MessageNumberEnum.MSG_GET_MASTER_FS_MULT},
                {PIO9216Setting.SETTING_MASTER_FREQUENCY, MessageNumberEnum.MSG_GET_MASTER_FREQUENCY},
                {PIO9216Setting.SETTING_FRAMEBIT_CONNECTOR_DIRECTION, MessageNumberEnum.MSG_GET_FRAMEBIT_CONNECTOR_DIRECTION},
                {PIO9216Setting.SETTING_FRAMEBIT_FS_FREQ, MessageNumberEnum.MSG_GET_FRAMEBIT_FS_FREQ},
                {PIO9216Setting.SETTING_FRAMEBIT_FRAME_LENGTH, MessageNumberEnum.MSG_GET_FRAMEBIT_FRAME_LENGTH},
                {PIO9216Setting.SETTING_FRAMEBIT_WORD_LENGTH, MessageNumberEnum.MSG_GET_FRAMEBIT_WORD_LENGTH},
                {PIO9216Setting.SETTING_DATA_DIRECTION, MessageNumberEnum.MSG_GET_DATA_DIRECTION},
                {PIO9216Setting.SETTING_DATA_STEREOMONO, MessageNumberEnum.MSG_GET_DATA_STEREOMONO},
                {PIO9216Setting.SETTING_DATA_JUSTIFICATION, MessageNumberEnum.MSG_GET_DATA_JUSTIFICATION},
                {PIO9216Setting.SETTING_DATA_OFFSET, MessageNumberEnum.MSG_GET_DATA_OFFSET},
                {PIO9216Setting.SETTING_DATA_REAR_PANEL_SOURCE, MessageNumberEnum.MSG_GET_DATA_REAR_PANEL_DATA_SOURCE},
                {PIO9216Setting.SETTING_DATA_DIRECT_MODE, MessageNumberEnum.MSG_GET_DATA_DIRECT_MODE},
            };
            return getDict;
        }
        private Dictionary<PIO9216Setting, MessageNumberEnum> buildSetSettingMap()
        {
            Dictionary<PIO9216Setting, MessageNumberEnum> setDict = new Dictionary<PIO9216Setting, MessageNumberEnum>()
            {
                {PIO9216Setting.SETTING_MASTER_DIRECTION, MessageNumberEnum.MSG_SET_MASTER_DIRECTION},
                {PIO9216Setting.SETTING_MASTER_STATE, MessageNumberEnum.MSG_SET_MASTER_STATE},
                {PIO9216Setting.SETTING_MASTER_FS_MULT, MessageNumberEnum.MSG_SET_MASTER_FS_MULT},
                {PIO9216Setting.SETTING_MASTER_FREQUENCY, MessageNumberEnum.MSG_SET_MASTER_FREQUENCY},
                {PIO9216Setting.SETTING_FRAMEBIT_CONNECTOR_DIRECTION, MessageNumberEnum.MSG_SET_FRAMEBIT_CONNECTOR_DIRECTION},
                {PIO9216Setting.SETTING_FRAMEBIT_FS_FREQ, MessageNumberEnum.MSG_SET_FRAMEBIT_FS_FREQ},
                {PIO9216Setting.SETTING_FRAMEBIT_FRAME_LENGTH, MessageNumberEnum.MSG_SET_FRAMEBIT_FRAME_LENGTH},
                {PIO9216Setting.SETTING_FRAMEBIT_WORD_LENGTH, MessageNumberEnum.MSG_SET_FRAMEBIT_WORD_LENGTH},
                {PIO9216Setting.SETTING_DATA_DIRECTION, MessageNumberEnum.MSG_SET_DATA_DIRECTION},
                {PIO9216Setting.SETTING_DATA_STEREOMONO, MessageNumberEnum.MSG_SET_DATA_STEREOMONO},
                {PIO9216Setting.SETTING_DATA_JUSTIFICATION, MessageNumberEnum.MSG_SET_DATA_JUSTIFICATION},
                {PIO9216Setting.SETTING_DATA_OFFSET, MessageNumberEnum.MSG_SET_DATA_OFFSET},
                {PIO9216Setting.SETTING_DATA_REAR_PANEL_SOURCE, MessageNumberEnum.MSG_SET_DATA_REAR_PANEL_DATA_SOURCE},
                {PIO9216Setting.SETTING_DATA_DIRECT_MODE, MessageNumberEnum.MSG_SET_DATA_DIRECT_MODE},
            };
            return setDict;
        }

        // Accessors
        public EvdavioInstrumentInfo getInstrumentInfo()
        {
            return _instrumentInfo;
        }


        public SerialPort GetInstrumentSerialPort()
        {
            return _instrumentSerialPort;
        }

        // State Modification Methods
        public void SetMasterClockDirection(InOutDirectionEnum newClockDirection)
        {
            // The message number goes out as one character, '0' plus the enum value:
            // MSG_SET_MASTER_DIRECTION is 9 and is sent as '9', while values above 9 run past the
            // digits, e.g. 11 becomes ';'.
            char messageNumber = (char)('0' + (int)MessageNumberEnum.MSG_SET_MASTER_DIRECTION);
            StringBuilder builder = new StringBuilder();
            builder.Append('#');
            builder.Append(messageNumber);
            // '1' is the payload length: exactly one character follows before the ':'.
            builder.Append('1');
            // Subtracting 1 maps the enum to the wire digit, In (1) to 0 and Out (2) to 1, and
            // Append(byte) writes it as decimal text, so Out gives "#911:"; Invalid (0) is not
            // rejected and, unchecked, wraps to 255.
            builder.Append((byte)(newClockDirection - 1));
            builder.Append(':');
            sendCommandToInstrument(builder.ToString());
        }

        public void SetMasterClockState(OnOffEnum newState)
        {
            char messageNumber = (char)('0' + (int)MessageNumberEnum.MSG_SET_MASTER_STATE);
            StringBuilder builder = new StringBuilder();
            builder.Append('#');
            builder.Append(messageNumber);
            builder.Append('1');
            // On (1) is sent as 0 and Off (2) as 1, so On gives "#;10:".
            builder.Append((byte)(newState - 1));
            builder.Append(':');
            sendCommandToInstrument(builder.ToString());
        }

        public void SetMasterFsMultiplier(int newFsMultiplier)
        {
            char messageNumber = (char)('0' + (int)MessageNumberEnum.MSG_SET_MASTER_FS_MULT);
            // D3 left-pads with zeros to at least three digits to match the declared length '3',
            // e.g. 64 becomes "064" and the command is "#=3064:".
            string multiplierString = newFsMultiplier.ToString("D3");

            StringBuilder builder = new StringBuilder();
            builder.Append('#');
            builder.Append(messageNumber);
            builder.Append('3');
            builder.Append(multiplierString);
            builder.Append(':');
            sendCommandToInstrument(builder.ToString());
        }

        public void SetMasterFrequency(float newFrequency)
        {
            char messageNumber = (char)('0' + (int)MessageNumberEnum.MSG_SET_MASTER_FREQUENCY);
            // The cast truncates toward zero, so 48000.9 is sent as 48000, which D8 pads to
            // "00048000".
            int newFreqInt = (int)newFrequency;
            string freqString = newFreqInt.ToString("D8");

            StringBuilder builder = new StringBuilder();
            builder.Append('#');
            builder.Append(messageNumber);
            builder.Append('8');
            builder.Append(freqString);
            builder.Append(':');
            sendCommandToInstrument(builder.ToString());
        }

        public void SetFrameBitDirection(InOutDirectionEnum newDirection)
        {
            char messageNumber = (char)('0' + (int)MessageNumberEnum.MSG_SET_FRAMEBIT_CONNECTOR_DIRECTION);
            StringBuilder builder = new StringBuilder();
            builder.Append('#');
            builder.Append(messageNumber);
            builder.Append('1');
            // Same mapping as SetMasterClockDirection: In goes as 0 and Out as 1.
            builder.Append((byte)(newDirection - 1));
            builder.Append(':');
            sendCommandToInstrument(builder.ToString());
        }

        public void SetFsFreq(float newFrequency)
        {
            char messageNumber = (char)('0' + (int)MessageNumberEnum.MSG_SET_FRAMEBIT_FS_FREQ);
            // Truncated like SetMasterFrequency but padded to six digits: 48000 gives "048000"
            // and, with message 19 sent as 'C', the command "#C6048000:".
            int newFreqInt = (int)newFrequency;
            string freqString = newFreqInt.ToString("D6");

            StringBuilder builder = new StringBuilder();
            builder.Append('#');
            builder.Append(messageNumber);
            builder.Append('6');
            builder.Append(freqString);
            builder.Append(':');
            sendCommandToInstrument(builder.ToString());
        }

        public void SetFrameLength(int newFrameLength)
        {
            char messageNumber = (char)('0' + (int)MessageNumberEnum.MSG_SET_FRAMEBIT_FRAME_LENGTH);
            // D2 gives two digits, e.g. 8 becomes "08", to match the declared length '2'.
            string lengthString = newFrameLength.ToString("D2");

            StringBuilder builder = new StringBuilder();
            builder.Append('#');
            builder.Append(messageNumber);
            builder.Append('2');
            builder.Append(lengthString);
            builder.Append(':');
            sendCommandToInstrument(builder.ToString());
        }

        public void SetWordLength(int newWordLength)
        {
            char messageNumber = (char)('0' + (int)MessageNumberEnum.MSG_SET_FRAMEBIT_WORD_LENGTH);
            string lengthString = newWordLength.ToString("D2");

            StringBuilder builder = new StringBuilder();
            builder.Append('#');
            builder.Append(messageNumber);
            builder.Append('2');
            builder.Append(lengthString);
            builder.Append(':');
            sendCommandToInstrument(builder.ToString());
        }

        public void SetDataDirection(InOutDirectionEnum newDirection)
        {
            char messageNumber = (char)('0' + (int)MessageNumberEnum.MSG_SET_DATA_DIRECTION);
            StringBuilder builder = new StringBuilder();
            builder.Append('#');
            builder.Append(messageNumber);
            builder.Append('1');
            builder.Append((byte)(newDirection - 1));
            builder.Append(':');
            sendCommandToInstrument(builder.ToString());
        }

        /// <summary>
        /// Not declared on IPIO9216DotNetInterface, so it is reachable only through a
        /// PIO9216Control reference; Stereo goes as 0 and Mono as 1.
        /// </summary>
        public void SetStereoMono(StereoMonoEnum newMode)
        {
            char messageNumber = (char)('0' + (int)MessageNumberEnum.MSG_SET_DATA_STEREOMONO);
            StringBuilder builder = new StringBuilder();
            builder.Append('#');
            builder.Append(messageNumber);
            builder.Append('1');
            builder.Append((byte)(newMode - 1));
            builder.Append(':');
            sendCommandToInstrument(builder.ToString());
        }

        /// <summary>
        /// Also only on the class; LeftJustified goes as 0 and RightJustified as 1.
        /// </summary>
        public void SetDataJustification(DataJustificationEnum newMode)
        {
            char messageNumber = (char)('0' + (int)MessageNumberEnum.MSG_SET_DATA_JUSTIFICATION);
            StringBuilder builder = new StringBuilder();
            builder.Append('#');
            builder.Append(messageNumber);
            builder.Append('1');
            builder.Append((byte)(newMode - 1));
            builder.Append(':');
            sendCommandToInstrument(builder.ToString());
        }

        public void SetDataOffset(int newOffset)
        {
            char messageNumber = (char)('0' + (int)MessageNumberEnum.MSG_SET_DATA_OFFSET);
            // D1 adds no padding, so 0 to 9 give the single digit that the declared length '1'
            // expects.
            string offsetString = newOffset.ToString("D1");

            StringBuilder builder = new StringBuilder();
            builder.Append('#');
            builder.Append(messageNumber);
            builder.Append('1');
            builder.Append(offsetString);
            builder.Append(':');
            sendCommandToInstrument(builder.ToString());
        }

        /// <summary>
        /// Carries no payload, so the length is '0' and the whole command is "#Q0:" (33 sent as
        /// 'Q').
        /// </summary>
        public void RestoreFactoryDefaults()
        {
            char messageNumber = (char)('0' + (int)MessageNumberEnum.MSG_RESTORE_FACTORY_DEFAULTS);
            StringBuilder builder = new StringBuilder();
            builder.Append('#');
            builder.Append(messageNumber);
            builder.Append('0');
            builder.Append(':');
            sendCommandToInstrument(builder.ToString());
        }

        public void SaveCurrentSettingsAsPowerOnDefaults()
        {
            // Uses the same empty-payload form as RestoreFactoryDefaults, with message 38 sent as
            // 'V'.
            char messageNumber = (char)('0' + (int)MessageNumberEnum.MSG_SAVE_DEFAULTS);
            StringBuilder builder = new StringBuilder();
            builder.Append('#');
            builder.Append(messageNumber);
            builder.Append('0');
            builder.Append(':');
            sendCommandToInstrument(builder.ToString());
        }

        public void SetRearPanelDataSource(RearPanelDataSourceEnum newSource)
        {
            char messageNumber = (char)('0' + (int)MessageNumberEnum.MSG_SET_DATA_REAR_PANEL_DATA_SOURCE);
            StringBuilder builder = new StringBuilder();
            builder.Append('#');
            builder.Append(messageNumber);
            builder.Append('1');
            // USB goes as 0 and SPDIF as 1.
            builder.Append((byte)(newSource - 1));
            builder.Append(':');
            sendCommandToInstrument(builder.ToString());
        }

        public void SetDataDirectMode(OnOffEnum newMode)
        {
            char messageNumber = (char)('0' + (int)MessageNumberEnum.MSG_SET_DATA_DIRECT_MODE);
            StringBuilder builder = new StringBuilder();
            builder.Append('#');
            builder.Append(messageNumber);
            builder.Append('1');
            // On goes as 0 and Off as 1, as in SetMasterClockState.
            builder.Append((byte)(newMode - 1));
            builder.Append(':');
            sendCommandToInstrument(builder.ToString());
        }

        public void SaveScreenCaptureToFile(string filename)
        {
            // After '=', the reply must hold width, height and bits per pixel separated by commas,
            // e.g. "x=128,64,1". The "NoResponseError" marker has no '=' or commas, so int.Parse
            // throws FormatException on it before capture mode is switched on.
            string imageFormatResponse = QueryScreenImageFormatFromInstrument();
            int responseStartIndex = imageFormatResponse.IndexOf('=');
            string response = imageFormatResponse.Substring(responseStartIndex + 1);
            string[] splitResponse = response.Split(',');
            int nPixelsX = int.Parse(splitResponse[0]);
            int nPixelsY = int.Parse(splitResponse[1]);
            int nBitsPerPixel = int.Parse(splitResponse[2]);
            using Bitmap screenBitmap = new System.Drawing.Bitmap(nPixelsX, nPixelsY);

            Console.WriteLine("Capturing screen image.");

            // Capture mode must be on before any pixel is requested, and it is turned off after
            // the loop, also when a pixel read throws.
            SetScreenCaptureState(true);
            
            // Marks where the percentage is written; every update moves back here so the number
            // overwrites itself in place.
            int messageCursorX = Console.CursorLeft;
            int messageCursorY = Console.CursorTop;

            try
            {
                for (int y = 0; y < nPixelsY; y++)
                {
                    // Counts only the rows finished before this one, e.g. y = 32 of 64 rows gives
                    // 50, so it never reaches 100 inside the loop; the final "100 %" is written
                    // after it.
                    int percentComplete = (int)((double)y / nPixelsY * 100);
                    // Cursor moves can throw when the console has no cursor, such as with
                    // redirected output; the progress text does not affect the capture, so those
                    // errors are ignored.
                    try
                    {
                        Console.SetCursorPosition(messageCursorX, messageCursorY);
                        Console.Write("{0} %", percentComplete);
                    }
                    catch (Exception)
                    {
                    }
                    for (int x = 0; x < nPixelsX; x++)
                    {
                        // Each pixel costs one serial round trip, so a 128 by 64 screen takes 8192
                        // requests; an exception here leaves both loops, the finally turns capture
                        // mode off, and no file is written.
                        UInt16 pixelData = GetPixelValueFromInstrument(x, y);
                        Color pixelColor = Color.Black;
                        // Only exactly 1 bit per pixel is treated as mono, where any nonzero value
                        // is white and 0 is black; every other depth is decoded as 16-bit 5-6-5
                        // color.
                        if (1 == nBitsPerPixel)
                        {
                            // mono image
                            if (0 < pixelData)
                            {
                                pixelColor = Color.White;
                            }
                        }
                        else
                        {
                            // color image
                            byte r = (byte)((pixelData & 0xF800) >> 8);
                            // Each channel's bits are shifted to the top of a byte and the low
                            // bits stay zero, so 0xFFFF decodes to (248, 252, 248) rather than
                            // pure white.
                            byte g = (byte)((pixelData & 0x07E0) >> 3);
                            byte b = (byte)((pixelData & 0x001F) << 3);
                            pixelColor = Color.FromArgb(r, g, b);
                        }
                        screenBitmap.SetPixel(x, y, pixelColor);
                    }
                }
            }
            finally
            {
                // Runs even when a pixel read throws, so the instrument is not left in capture
                // mode; if this call itself throws, its exception replaces the pixel exception.
                SetScreenCaptureState(false);
            }

            try
            {
                Console.SetCursorPosition(messageCursorX, messageCursorY);
                Console.Write("100 %");
            }
            catch (Exception)
            {
            }
            Console.WriteLine("");

            // A ".bmp" extension is added only when none is given; a ".bmp" file is written as a
            // bitmap, while Bitmap.Save(string) writes PNG for any other extension.
            if (string.IsNullOrEmpty(System.IO.Path.GetExtension(filename)))
            {
                filename += ".bmp";
            }
            try
            {
                Console.WriteLine("Saving screen image to: {0}", filename);
                // The comparison ignores case, so ".BMP" also takes the bitmap branch.
                if (string.Equals(System.IO.Path.GetExtension(filename), ".bmp", StringComparison.OrdinalIgnoreCase))
                {
                    screenBitmap.Save(filename, System.Drawing.Imaging.ImageFormat.Bmp);
                }
                else
                {
                    screenBitmap.Save(filename);
                }
            }
            catch (Exception)
            {
                // A save failure is only printed; the method still returns normally, so callers
                // cannot detect it.
                Console.WriteLine("ERROR - unable to create file: {0}", filename);
            }
        }

        private void SetScreenCaptureState(bool newState)
        {
            // Message 43 is sent as '[', so the command is "#[11:" to start capture and "#[10:" to
            // end it.
            char messageNumber = (char)('0' + (int)PIO9216MessageEnum.MSG_SET_SCREEN_CAPTURE_STATE);
            StringBuilder builder = new StringBuilder();
            builder.Append('#');
            builder.Append(messageNumber);
            builder.Append('1');
            if (newState)
            {
                builder.Append('1');
            }
            else
            {
                builder.Append('0');
            }
            builder.Append(':');

            // Drops stale input so the wait below reads only replies sent after this command.
            _instrumentSerialPort.DiscardInBuffer();
            _instrumentSerialPort.Write(builder.ToString());

            // It takes the instrument a while to process this command - longer if we're
            // initiating a new screen capture then if we're just ending screen captures.
            // Subsequent attempts to query will not respond properly if we don't take this
            // into account, so wait for the instrument to respond that the command is
            // completed.
            _waitForInstrumentToReportTransactionDone();
        }

        /// <summary>
        /// Uses the same request form as QueryInstrument but for a message outside
        /// MessageNumberEnum; SaveScreenCaptureToFile parses its reply.
        /// </summary>
        private string QueryScreenImageFormatFromInstrument()
        {
            char messageNumber = (char)('0' + (int)PIO9216MessageEnum.MSG_GET_SCREEN_IMAGE_FORMAT);
            StringBuilder builder = new StringBuilder();
            builder.Append('#');
            builder.Append(messageNumber);
            builder.Append('0');
            builder.Append(':');

            _instrumentSerialPort.DiscardInBuffer();
            _instrumentSerialPort.Write(builder.ToString());
            string returnString;
            try
            {
                // ReadTo returns the text before ':' without the ':' and blocks up to the port's
                // ReadTimeout; any failure becomes the "NoResponseError" marker instead of an
                // exception.
                returnString = _instrumentSerialPort.ReadTo(":");
            }
            catch (Exception)
            {
                returnString = "NoResponseError";
            }
            return returnString;
        }

        private UInt16 GetPixelValueFromInstrument(int x, int y)
        {
            char messageNumber = (char)('0' + (int)PIO9216MessageEnum.MSG_GET_SCREEN_PIXEL);

            // Each coordinate is zero-padded to three digits, e.g. x = 5, y = 12 gives "005,012,",
            // whose length 8 is appended as decimal text.
            string xString = x.ToString("D3");
            string yString = y.ToString("D3");
            string coordinateString = string.Format("{0},{1},", xString, yString);
            int lengthOfCoordinateString = coordinateString.Length;

            StringBuilder builder = new StringBuilder();
            builder.Append('#');
            builder.Append(messageNumber);
            builder.Append(lengthOfCoordinateString);
            builder.Append(coordinateString);
            builder.Append(':');

            _instrumentSerialPort.DiscardInBuffer();
            _instrumentSerialPort.Write(builder.ToString());
            string pixelResponse = null;
            try
            {
                pixelResponse = _instrumentSerialPort.ReadTo(":");
            }
            catch (Exception)
            {
                // The failure is logged and passed on to the caller.
                Console.WriteLine("ERROR - unable to get pixel {0}, {1}", x, y);
                throw;
            }
            // The value after the first '=' is parsed as UInt16; with no '=', the whole reply is
            // parsed, and non-numeric or out-of-range text throws to the caller.
            int responseStartIndex = pixelResponse.IndexOf('=');
            pixelResponse = pixelResponse.Substring(responseStartIndex + 1);
            return UInt16.Parse(pixelResponse);
        }

        public string QueryInstrument(PIO9216Setting queryEnum)
        {
            // An unmapped setting throws KeyNotFoundException here, before anything is written.
            MessageNumberEnum messageNumberEnum = getQueryMessageNumberEnumForSetting(queryEnum);
            char messageNumber = (char)('0' + (byte)(messageNumberEnum));
            StringBuilder builder = new StringBuilder();
            builder.Append('#');
            builder.Append(messageNumber);
            builder.Append('0');
            builder.Append(':');

            _instrumentSerialPort.DiscardInBuffer();
            _instrumentSerialPort.Write(builder.ToString());
            string returnString;
            try
            {
                returnString = _instrumentSerialPort.ReadTo(":");
            }
            catch (Exception)
            {
                returnString = "NoResponseError";
            }
            return returnString;
        }

        // Private Helper Methods
        private void sendCommandToInstrument(string command)
        {
            // Only writes; any reply the instrument sends stays in the input buffer until the next
            // query's DiscardInBuffer clears it.
            _instrumentSerialPort.Write(command);
        }

        private void sendCommandToInstrument(byte[] command)
        {
            _instrumentSerialPort.Write(command, 0, command.Length);
        }

        
        private MessageNumberEnum getQueryMessageNumberEnumForSetting(PIO9216Setting whichSetting)
        {
            return _getSettingMap[whichSetting];
        }

        private MessageNumberEnum getSetMessageNumberEnumForSetting(PIO9216Setting whichSetting)
        {
            return _setSettingMap[whichSetting];
        }

        // It takes the instrument a while to process this command, so wait 
        // for the instrument to respond that the command is
        // completed. A port error, or the tenth read timeout, ends the wait with the
        // exception.
        private void _waitForInstrumentToReportTransactionDone()
        {
            bool isDone = false;
            int numTimeouts = 0;
            while (!isDone)
            {
                // Waits 100 ms before every read; each ReadTo then waits up to the port's
                // ReadTimeout for a ':'-terminated reply.
                Thread.Sleep(100);
                try
                {
                    // Replies that lack "TransactionDone" are consumed and dropped, and they do
                    // not count as timeouts.
                    if (_instrumentSerialPort.ReadTo(":").Contains("TransactionDone"))
                    {
                        isDone = true;
                        break;
                    }
                }
                catch (TimeoutException)
                {
                    // The counter is never reset, so timeouts add up over the whole wait, not only
                    // consecutive ones.
                    if (++numTimeouts >= 10)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Values continue at 43, right after MSG_GET_DATA_DIRECT_MODE (42) in MessageNumberEnum,
        /// so the screen messages use the same '0' plus value encoding without overlapping it; new
        /// MessageNumberEnum members would take these numbers.
        /// </summary>
        private enum PIO9216MessageEnum
        {
            MSG_SET_SCREEN_CAPTURE_STATE = 43,
            MSG_GET_SCREEN_IMAGE_FORMAT,
            MSG_GET_SCREEN_PIXEL
        }
    }
}
