using System;
using System.Collections;
using System.IO.Ports;

namespace PIO9216DotNetInterface
{
    /// <summary>
    /// A decoded message; PayloadBytes stays null unless the payload state completes.
    /// </summary>
    public class Pio9216Message
    {
        public MessageNumberEnum MessageNumber;
        public byte[] PayloadBytes;
    }
    /// <summary>
    /// Receives and interprets messages from serial-port instruments that use the 
    /// 9216 message protocol.
    /// </summary>
    public class PIO9216SerialPortParser
    {
        enum ParserState
        {
            WAITING_FOR_START_OF_MESSAGE_SYMBOL,
            WAITING_FOR_MESSAGE_TYPE,
            WAITING_FOR_NUM_PAYLOAD_BYTES,
            RECEVING_PAYLOAD,
            WAITING_FOR_END_OF_MESSAGE_SYMBOL,
            MESSAGE_RECEIVED
        }

        private ParserState _parserState;
        private SerialPort _serialPort;
        private byte[] _receiveBuffer;

        public PIO9216SerialPortParser(SerialPort instrumentSerialPort)
        {
            _serialPort = instrumentSerialPort;
            _parserState = ParserState.WAITING_FOR_START_OF_MESSAGE_SYMBOL;
            _receiveBuffer = new byte[10];
        }

        public Pio9216Message ReceiveMessage()
        {
            ArrayList payload = new ArrayList();
            Pio9216Message pio9216Message = new Pio9216Message();
            int numPayloadBytesExpected = 0;
            int numPayloadBytesReceived = 0;

            _parserState = ParserState.WAITING_FOR_START_OF_MESSAGE_SYMBOL;
            while (ParserState.MESSAGE_RECEIVED != _parserState)
            {
                // ReadByte returns -1 at end of stream, which the cast turns into 255.
                _receiveBuffer[0] = (byte)_serialPort.ReadByte();
                switch (_parserState)
                {
                    case ParserState.WAITING_FOR_START_OF_MESSAGE_SYMBOL:
                        if ('#' == _receiveBuffer[0])
                        {
                            _parserState = ParserState.WAITING_FOR_MESSAGE_TYPE;
                        }
                        break;
                    case ParserState.WAITING_FOR_MESSAGE_TYPE:
                        // The message number comes as '0' + number, as it does when sending.
                        pio9216Message.MessageNumber = (MessageNumberEnum)(_receiveBuffer[0] - '0');
                        _parserState = ParserState.WAITING_FOR_NUM_PAYLOAD_BYTES;
                        break;
                    case ParserState.WAITING_FOR_NUM_PAYLOAD_BYTES:
                        // The length is a raw byte value (0..255), not an ASCII digit.
                        numPayloadBytesExpected = _receiveBuffer[0];
                        _parserState = ParserState.RECEVING_PAYLOAD;
                        break;
                    case ParserState.RECEVING_PAYLOAD:
                        // If we are not yet done, add bytes to the payload list
                        if (numPayloadBytesReceived < numPayloadBytesExpected)
                        {
                            payload.Add(_receiveBuffer[0]);
                            numPayloadBytesReceived += 1;
                        }
                        else
                        {   // done when number of received bytes equals number of bytes we expect
                            // When this is false the loop cannot leave this state, because the
                            // count never rises past the expected count.
                            if (numPayloadBytesReceived == numPayloadBytesExpected)
                            {
                                // stuff array to return with data
                                pio9216Message.PayloadBytes = new byte[payload.Count] ;
                                payload.CopyTo(pio9216Message.PayloadBytes);
                                numPayloadBytesReceived = 0;
                                _parserState = ParserState.MESSAGE_RECEIVED;
                            } // end if

                            // exit if we've received an EOM symbol - caller will be reponsible for 
                            // handling it.
                            if (_receiveBuffer[0] == ':')
                            {
                                _parserState = ParserState.MESSAGE_RECEIVED;
                            }
                        } // end else
                        break;
                    // exit if we've received an EOM symbol - caller will be reponsible for 
                    // handling it.
                    case ParserState.WAITING_FOR_END_OF_MESSAGE_SYMBOL:
                        if (_receiveBuffer[0] == ':')
                        {
                            _parserState = ParserState.MESSAGE_RECEIVED;
                        }
                        break;
                } // end switch (_parserState)
            } // end while(_parserState != ParserState.MESSAGE_RECEIVED

            return pio9216Message;
        }
    }
}
