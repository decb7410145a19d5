using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace EvdavioCommonDotNet
{
    /// <summary>
    /// Finds the instruments connected on serial ports. The setting EVDAVIO_SERIAL_PORTS (an
    /// environment variable, port names separated by commas) names the ports to scan in place of
    /// all the ports of the machine.
    /// </summary>
    public class EvdavioInstrumentDetector
    {
        private const int READ_TIMEOUT_MS = 1000;

        /// <summary>
        /// Opens every candidate port; a port that fails to open is left out.
        /// </summary>
        public SerialPort[] scanForPtdDeviceSerialPorts()
        {
            string portSetting = Environment.GetEnvironmentVariable("EVDAVIO_SERIAL_PORTS");
            string[] portNames = string.IsNullOrEmpty(portSetting)
                ? SerialPort.GetPortNames()
                : portSetting.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            List<SerialPort> openPorts = new List<SerialPort>();
            foreach (string portName in portNames)
            {
                SerialPort port = new SerialPort(portName);
                port.ReadTimeout = READ_TIMEOUT_MS;
                port.WriteTimeout = READ_TIMEOUT_MS;
                try
                {
                    port.Open();
                    openPorts.Add(port);
                }
                catch (Exception)
                {
                    port.Close();
                }
            }
            return openPorts.ToArray();
        }

        /// <summary>
        /// Returns the instruments that answered a model, numbered 0, 1, ... in scan order, with
        /// their ports left open; the ports that gave no answer are closed.
        /// </summary>
        public List<EvdavioInstrumentInfo> ScanForEvdavioInstruments()
        {
            List<EvdavioInstrumentInfo> instruments = new List<EvdavioInstrumentInfo>();
            foreach (SerialPort port in scanForPtdDeviceSerialPorts())
            {
                EvdavioInstrumentInfo info = EvdavioInstrumentInfo.readInstrumentInfo(port);
                if (string.IsNullOrEmpty(info.ModelString))
                {
                    port.Close();
                    continue;
                }
                info.InstrumentConnectionNumber = instruments.Count;
                instruments.Add(info);
            }
            return instruments;
        }
    }
}
