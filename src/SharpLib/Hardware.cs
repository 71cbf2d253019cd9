using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace SharpLib
{
    /// <summary>
    /// Оборудование компьютера: COM порты, на которых отвечает устройство
    /// </summary>
    public static class Hardware
    {
        /// <summary>
        /// Скорость виртуального COM порта USB устройства
        /// </summary>
        public const int USB_BAUDRATE = 115200;
        private const int PROBE_TIMEOUT_MS = 300;

        /// <summary>
        /// COM порты, на которых устройство отвечает на опрос (ProtoMsrv, Ping), и порты, уже
        /// открытые каналами программы (их нельзя открыть для опроса повторно). Кроме портов
        /// системы опрашиваются порты настройки ProgramConfig.UsbExtraPorts.
        /// </summary>
        public static List<string> GetListMirevelUsb()
        {
            List<string> list = new List<string>();
            string[] names;
            try
            {
                names = SerialPort.GetPortNames();
            }
            catch (Exception)
            {
                names = new string[0];
            }
            Array.Sort(names, StringComparer.Ordinal);
            List<string> ports = new List<string>(names);
            if (Program.Config.UsbExtraPorts != null)
            {
                foreach (string name in Program.Config.UsbExtraPorts)
                {
                    // Путь к устройству (/dev/ttyACM0 или ссылка на него) исчезает вместе с устройством
                    if (!string.IsNullOrEmpty(name) && (!Path.IsPathRooted(name) || File.Exists(name)))
                        ports.Add(name);
                }
            }
            foreach (string name in ports)
            {
                if (list.Contains(name))
                    continue;
                if (ChannelSerial.IsPortOpenByLink(name) || IsDeviceAnswering(name))
                    list.Add(name);
            }
            return list;
        }

        /// <summary>
        /// Опрос порта кадром Ping. Порт открывается напрямую, без канала, чтобы ошибки занятых
        /// и чужих портов не попадали в журнал при каждом поиске.
        /// </summary>
        private static bool IsDeviceAnswering(string portName)
        {
            SerialPort port = new SerialPort(portName, USB_BAUDRATE, Parity.None, 8, StopBits.One);
            try
            {
                port.ReadTimeout = 50;
                port.WriteTimeout = PROBE_TIMEOUT_MS;
                port.Open();
                port.DiscardInBuffer();
                byte[] ping = new ProtoMsrv.Frame(0, 0, (byte)DeviceCmd.Ping, 0, null).ToBytes();
                port.Write(ping, 0, ping.Length);

                List<byte> rx = new List<byte>();
                byte[] buffer = new byte[256];
                DateTime end = DateTime.Now.AddMilliseconds(PROBE_TIMEOUT_MS);
                while (DateTime.Now < end)
                {
                    int count = 0;
                    try
                    {
                        count = port.Read(buffer, 0, buffer.Length);
                    }
                    catch (TimeoutException)
                    {
                    }
                    for (int i = 0; i < count; i++)
                        rx.Add(buffer[i]);
                    ProtoMsrv.Frame frame = ProtoMsrv.Frame.Extract(rx);
                    if (frame != null)
                        return frame.Cmd == (byte)DeviceCmd.Ping;
                    if (count == 0)
                        Thread.Sleep(10);
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                try
                {
                    port.Close();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
