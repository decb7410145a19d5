// Stand-in for one PIO-9216 instrument: answers the library's wire protocol on a serial port
// and keeps its settings in memory while it runs.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using PIO9216DotNetInterface;

namespace PIO9216Instrument
{
    public class Instrument
    {
        // The screen messages, numbered after MessageNumberEnum's last value.
        private const int MSG_SET_SCREEN_CAPTURE_STATE = 43;
        private const int MSG_GET_SCREEN_IMAGE_FORMAT = 44;
        private const int MSG_GET_SCREEN_PIXEL = 45;
        public const int ScreenWidth = 24;
        public const int ScreenHeight = 18;

        private static readonly string[] InOut = { "IN", "OUT" };
        private static readonly string[] OnOff = { "ON", "OFF" };

        // Names of the values of the settings that hold an enum; a SET payload digit is the
        // index of the name.
        private static readonly Dictionary<MessageNumberEnum, string[]> ValueNames = new Dictionary<MessageNumberEnum, string[]>
        {
            {MessageNumberEnum.MSG_GET_MASTER_DIRECTION, InOut},
            {MessageNumberEnum.MSG_GET_MASTER_STATE, OnOff},
            {MessageNumberEnum.MSG_GET_FRAMEBIT_CONNECTOR_DIRECTION, InOut},
            {MessageNumberEnum.MSG_GET_DATA_DIRECTION, InOut},
            {MessageNumberEnum.MSG_GET_DATA_STEREOMONO, new[] { "STEREO", "MONO" }},
            {MessageNumberEnum.MSG_GET_DATA_JUSTIFICATION, new[] { "LEFT", "RIGHT" }},
            {MessageNumberEnum.MSG_GET_DATA_REAR_PANEL_DATA_SOURCE, new[] { "USB", "SPDIF" }},
            {MessageNumberEnum.MSG_GET_DATA_DIRECT_MODE, OnOff},
        };

        // Factory settings, keyed by each setting's GET message; its SET message is one less.
        private static readonly Dictionary<MessageNumberEnum, int> FactorySettings = new Dictionary<MessageNumberEnum, int>
        {
            {MessageNumberEnum.MSG_GET_MASTER_DIRECTION, 1},
            {MessageNumberEnum.MSG_GET_MASTER_STATE, 0},
            {MessageNumberEnum.MSG_GET_MASTER_FS_MULT, 256},
            {MessageNumberEnum.MSG_GET_MASTER_FREQUENCY, 12288000},
            {MessageNumberEnum.MSG_GET_FRAMEBIT_CONNECTOR_DIRECTION, 1},
            {MessageNumberEnum.MSG_GET_FRAMEBIT_FS_FREQ, 48000},
            {MessageNumberEnum.MSG_GET_FRAMEBIT_FRAME_LENGTH, 64},
            {MessageNumberEnum.MSG_GET_FRAMEBIT_WORD_LENGTH, 24},
            {MessageNumberEnum.MSG_GET_DATA_DIRECTION, 1},
            {MessageNumberEnum.MSG_GET_DATA_STEREOMONO, 0},
            {MessageNumberEnum.MSG_GET_DATA_JUSTIFICATION, 0},
            {MessageNumberEnum.MSG_GET_DATA_OFFSET, 1},
            {MessageNumberEnum.MSG_GET_DATA_REAR_PANEL_DATA_SOURCE, 0},
            {MessageNumberEnum.MSG_GET_DATA_DIRECT_MODE, 1},
        };

        private readonly string _serialNumber;
        private readonly SerialPort _port;
        private Dictionary<MessageNumberEnum, int> _settings = new Dictionary<MessageNumberEnum, int>(FactorySettings);
        private Dictionary<MessageNumberEnum, int> _powerOnSettings = new Dictionary<MessageNumberEnum, int>(FactorySettings);

        public Instrument(string serialNumber, string portName)
        {
            _serialNumber = serialNumber;
            _port = new SerialPort(portName);
            _port.Open();
        }

        /// <summary>
        /// The screen's RGB565 value at x, y: red grows with x, green with y.
        /// </summary>
        public static ushort PixelValue(int x, int y)
        {
            int red = x * 31 / (ScreenWidth - 1);
            int green = y * 63 / (ScreenHeight - 1);
            int blue = (x + y) % 32;
            return (ushort)((red << 11) | (green << 5) | blue);
        }

        /// <summary>
        /// Reads commands: '#', the message number as '0' + number, the payload length as one
        /// digit, the payload, then ':'. Every field is read by position.
        /// </summary>
        public void Run()
        {
            while (true)
            {
                if (_port.ReadByte() != '#')
                {
                    continue;
                }
                int messageNumber = _port.ReadByte() - '0';
                int payloadLength = _port.ReadByte() - '0';
                StringBuilder payload = new StringBuilder();
                for (int i = 0; i < payloadLength; i++)
                {
                    payload.Append((char)_port.ReadByte());
                }
                if (_port.ReadByte() == ':')
                {
                    Handle(messageNumber, payload.ToString());
                }
            }
        }

        private void Handle(int messageNumber, string payload)
        {
            MessageNumberEnum message = (MessageNumberEnum)messageNumber;
            string name = Enum.IsDefined(message) ? message.ToString() : screenMessageName(messageNumber);
            Console.WriteLine(_serialNumber + ": " + name + (payload.Length > 0 ? " " + payload : ""));

            if (message == MessageNumberEnum.MSG_GET_CHASSIS_MODEL_NUMBER)
            {
                reply("Model=PIO-9216");
            }
            else if (message == MessageNumberEnum.MSG_GET_CHASSIS_ESN)
            {
                reply("ESN=" + _serialNumber);
            }
            else if (_settings.ContainsKey(message))
            {
                reply(settingText(message, _settings[message]));
            }
            else if (_settings.ContainsKey(message + 1))
            {
                int value;
                if (int.TryParse(payload, out value))
                {
                    _settings[message + 1] = value;
                }
            }
            else if (message == MessageNumberEnum.MSG_RESTORE_FACTORY_DEFAULTS)
            {
                _settings = new Dictionary<MessageNumberEnum, int>(FactorySettings);
            }
            else if (message == MessageNumberEnum.MSG_SAVE_DEFAULTS)
            {
                _powerOnSettings = new Dictionary<MessageNumberEnum, int>(_settings);
                Console.WriteLine(_serialNumber + ": power-on settings now " +
                    string.Join(" ", _powerOnSettings.Select(s => settingText(s.Key, s.Value))));
            }
            else if (messageNumber == MSG_GET_SCREEN_IMAGE_FORMAT)
            {
                reply("ImageFormat=" + ScreenWidth + "," + ScreenHeight + ",16");
            }
            else if (messageNumber == MSG_SET_SCREEN_CAPTURE_STATE)
            {
                reply("TransactionDone");
            }
            else if (messageNumber == MSG_GET_SCREEN_PIXEL)
            {
                string[] coordinates = payload.Split(',');
                reply("Pixel=" + PixelValue(int.Parse(coordinates[0]), int.Parse(coordinates[1])));
            }
        }

        private static string screenMessageName(int messageNumber)
        {
            switch (messageNumber)
            {
                case MSG_SET_SCREEN_CAPTURE_STATE: return "MSG_SET_SCREEN_CAPTURE_STATE";
                case MSG_GET_SCREEN_IMAGE_FORMAT: return "MSG_GET_SCREEN_IMAGE_FORMAT";
                case MSG_GET_SCREEN_PIXEL: return "MSG_GET_SCREEN_PIXEL";
                default: return "unknown message " + messageNumber;
            }
        }

        // A setting as its GET message names it, with its value: "MASTER_DIRECTION=IN".
        private static string settingText(MessageNumberEnum message, int value)
        {
            return message.ToString().Substring("MSG_GET_".Length) + "=" + valueText(message, value);
        }

        private static string valueText(MessageNumberEnum message, int value)
        {
            string[] names;
            if (ValueNames.TryGetValue(message, out names) && value >= 0 && value < names.Length)
            {
                return names[value];
            }
            return value.ToString();
        }

        private void reply(string text)
        {
            _port.Write(text + ":");
        }
    }
}
