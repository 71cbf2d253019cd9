using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace SharpLib
{
    /// <summary>
    /// Канал передачи данных через COM порт (RS-232, виртуальный COM порт USB, порт модема).
    /// Принятые байты приходят событием DataReceived в потоке порта. Пока IsDumpSupressed не
    /// установлен, переданные и принятые байты пишутся в журнал трассировки (дамп).
    /// </summary>
    public class ChannelSerial : LinkBase
    {
        /// <summary>
        /// Порты, открытые каналами этой программы (их уже нельзя опросить, см. Hardware)
        /// </summary>
        private static readonly List<string> _openPorts = new List<string>();

        private SerialPort _serialPort;
        private bool _isDumpSupressed;

        public ChannelSerial(string portName, int baudrate) : base(ModuleTyp.ChannelSerial, portName)
        {
            _serialPort = new SerialPort(portName, baudrate, Parity.None, 8, StopBits.One);
            _serialPort.Handshake = Handshake.None;
            _serialPort.ReadTimeout = 500;
            _serialPort.WriteTimeout = 3000;
            _isDumpSupressed = false;
        }

        /// <summary>
        /// Порт (модем управляет линиями RTS и DTR)
        /// </summary>
        public SerialPort SerialPort
        {
            get { return _serialPort; }
        }

        /// <summary>
        /// Не выводить байты канала в дамп журнала трассировки
        /// </summary>
        public bool IsDumpSupressed
        {
            get { return _isDumpSupressed; }
            set { _isDumpSupressed = value; }
        }

        /// <summary>
        /// Порт открыт каналом этой программы
        /// </summary>
        public static bool IsPortOpenByLink(string portName)
        {
            lock (_openPorts)
            {
                return _openPorts.Contains(portName);
            }
        }

        protected override bool OnOpen()
        {
            try
            {
                _serialPort.Open();
            }
            catch (Exception ex)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка открытия порта " + LinkName + ": " + ex.Message);
                return false;
            }
            _serialPort.DiscardInBuffer();
            _serialPort.DataReceived += SerialPortDataReceived;
            lock (_openPorts)
            {
                _openPorts.Add(LinkName);
            }
            return true;
        }

        protected override bool OnClose()
        {
            _serialPort.DataReceived -= SerialPortDataReceived;
            lock (_openPorts)
            {
                _openPorts.Remove(LinkName);
            }
            try
            {
                _serialPort.Close();
            }
            catch (Exception ex)
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка закрытия порта " + LinkName + ": " + ex.Message);
                return false;
            }
            return true;
        }

        protected override bool OnSend(byte[] buffer)
        {
            if (!_isDumpSupressed)
                trace_NOTIFY("TX " + BitConverter.ToString(buffer));
            _serialPort.Write(buffer, 0, buffer.Length);
            return true;
        }

        private void SerialPortDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            byte[] buffer;
            try
            {
                int count = _serialPort.BytesToRead;
                if (count <= 0)
                    return;
                buffer = new byte[count];
                count = _serialPort.Read(buffer, 0, count);
                if (count != buffer.Length)
                    Array.Resize(ref buffer, count);
            }
            catch (Exception ex)
            {
                // порт закрыт во время приема
                trace_ERROR("Ошибка приема из порта " + LinkName + ": " + ex.Message);
                return;
            }
            if (!_isDumpSupressed)
                trace_NOTIFY("RX " + BitConverter.ToString(buffer));
            RaiseDataReceived(buffer);
        }
    }
}
