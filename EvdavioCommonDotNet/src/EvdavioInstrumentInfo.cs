using System;
using System.IO.Ports;
using System.Text;

namespace EvdavioCommonDotNet
{
    /// <summary>
    /// Identity of one connected instrument: its model, serial number, connection number and the
    /// serial port it answers on.
    /// </summary>
    public class EvdavioInstrumentInfo
    {
        // Message numbers of the instrument protocol's identity queries.
        private const int MSG_GET_CHASSIS_MODEL_NUMBER = 4;
        private const int MSG_GET_CHASSIS_ESN = 6;

        public string ModelString { get; set; }
        public string SerialNumberString { get; set; }
        public int InstrumentConnectionNumber { get; set; }
        public SerialPort InstrumentSerialPort { get; set; }

        /// <summary>
        /// The type whose model string matches ModelString, or Invalid for a model this tool does
        /// not know.
        /// </summary>
        public InstrumentType ModelTypeEnum
        {
            get
            {
                foreach (InstrumentType type in Enum.GetValues(typeof(InstrumentType)))
                {
                    if (type != InstrumentType.Invalid &&
                        string.Equals(InstrumentModelEnum.InstrumentTypeToModelString(type), ModelString))
                    {
                        return type;
                    }
                }
                return InstrumentType.Invalid;
            }
        }

        /// <summary>
        /// Asks the instrument on the port for its model and serial number. A value that did not
        /// come stays null.
        /// </summary>
        public static EvdavioInstrumentInfo readInstrumentInfo(SerialPort instrumentSerialPort)
        {
            EvdavioInstrumentInfo info = new EvdavioInstrumentInfo();
            info.InstrumentSerialPort = instrumentSerialPort;
            info.ModelString = valueOfReply(getModelString(instrumentSerialPort));
            info.SerialNumberString = valueOfReply(queryInstrument(instrumentSerialPort, MSG_GET_CHASSIS_ESN));
            return info;
        }

        /// <summary>
        /// Returns the raw reply to the model query, such as "Model=PIO-9216", or null when none
        /// came.
        /// </summary>
        public static string getModelString(SerialPort instrumentSerialPort)
        {
            return queryInstrument(instrumentSerialPort, MSG_GET_CHASSIS_MODEL_NUMBER);
        }

        public void DisplayInfoOnConsole()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Instrument # " + InstrumentConnectionNumber);
            sb.AppendLine("   Model: " + ModelString);
            sb.AppendLine("   Serial Number: " + SerialNumberString);
            Console.WriteLine(sb.ToString());
        }

        // Sends '#', the message number as '0' + number, a zero payload length and ':', then
        // reads the reply up to ':'.
        private static string queryInstrument(SerialPort instrumentSerialPort, int messageNumber)
        {
            try
            {
                instrumentSerialPort.DiscardInBuffer();
                instrumentSerialPort.Write("#" + (char)('0' + messageNumber) + "0:");
                return instrumentSerialPort.ReadTo(":");
            }
            catch (Exception)
            {
                return null;
            }
        }

        // Keeps what follows '=', so "Model=PIO-9216" becomes "PIO-9216".
        private static string valueOfReply(string reply)
        {
            if (reply == null)
            {
                return null;
            }
            return reply.Substring(reply.IndexOf('=') + 1).Trim();
        }
    }
}
