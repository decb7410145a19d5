/*
 * xunit builds a new instance per test, so each test gets its own temp directory and socat
 * pseudo-terminal pair. A test writes raw bytes into the sender end and parses one message from
 * the receiver end with a fresh PIO9216SerialPortParser. The tests expect a stray byte before '#'
 * to be skipped, and a ':' inside the payload to be kept as data, because the byte after the
 * message number gives the payload length. Dispose closes both ports, stops socat and deletes the
 * directory with its links.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using PIO9216DotNetInterface;
using Xunit;

namespace PIO9216Tests
{
    /// <summary>
    /// Feeds framed messages into one end of a pseudo-terminal pair and reads them from the other
    /// through PIO9216SerialPortParser.
    /// </summary>
    public sealed class SerialPortParserTests : IDisposable
    {
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "pio9216-parser-" + Guid.NewGuid().ToString("N"));
        private readonly Process _socat;
        private readonly SerialPort _sender;
        private readonly SerialPort _receiver;

        public SerialPortParserTests()
        {
            Directory.CreateDirectory(_directory);
            string a = Path.Combine(_directory, "a"), b = Path.Combine(_directory, "b");
            _socat = Process.Start("socat", new[] { "pty,raw,echo=0,link=" + a, "pty,raw,echo=0,link=" + b });
            // Polls up to 100 times at 50 ms for socat to create both links.
            for (int wait = 0; wait < 100 && !(File.Exists(a) && File.Exists(b)); wait++)
            {
                Thread.Sleep(50);
            }
            _sender = new SerialPort(a);
            // A five second read timeout makes a parser waiting for bytes that never come fail the
            // test instead of hanging it.
            _receiver = new SerialPort(b) { ReadTimeout = 5000 };
            _sender.Open();
            _receiver.Open();
        }

        private Pio9216Message Receive(params byte[] bytes)
        {
            _sender.Write(bytes, 0, bytes.Length);
            // All bytes are written before parsing starts; each call wraps the shared receiver in
            // a new parser.
            return new PIO9216SerialPortParser(_receiver).ReceiveMessage();
        }

        [Fact]
        public void ReceivesMessageNumberAndPayload()
        {
            // '0' + 10 is the byte ':', so the message number itself looks like a terminator; then
            // length 3 takes 'a', ':', 'c' as payload and only the final ':' ends the frame.
            Pio9216Message message = Receive((byte)'x', (byte)'#', (byte)('0' + 10), 3, (byte)'a', (byte)':', (byte)'c', (byte)':');
            Assert.Equal(MessageNumberEnum.MSG_GET_MASTER_DIRECTION, message.MessageNumber);
            Assert.Equal(new byte[] { (byte)'a', (byte)':', (byte)'c' }, message.PayloadBytes);
        }

        [Fact]
        public void ReceivesEmptyPayload()
        {
            // '0' + 33 is 'Q'; a length of 0 means the ':' right after it ends the frame with an
            // empty payload.
            Pio9216Message message = Receive((byte)'#', (byte)('0' + 33), 0, (byte)':');
            Assert.Equal(MessageNumberEnum.MSG_RESTORE_FACTORY_DEFAULTS, message.MessageNumber);
            Assert.Empty(message.PayloadBytes);
        }

        public void Dispose()
        {
            _sender.Close();
            _receiver.Close();
            _socat.Kill();
            // Runs after socat is killed, removing the two links along with the directory.
            Directory.Delete(_directory, true);
        }
    }
}
