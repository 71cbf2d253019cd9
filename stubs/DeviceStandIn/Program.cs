// A plain stand-in for a panel, run on its own (see PanelStandIn.cs): it speaks the panel
// protocol over TCP, a serial device path and HTTP until Ctrl+C.
using System;
using System.Threading;
using SharpLib;

namespace DeviceStandIn
{
    internal static class Program
    {
        private const string USAGE =
            "Plain stand-in for a panel (not a real device).\n" +
            "Usage: dotnet run --project stubs/DeviceStandIn -- [options]\n" +
            "  --tcp PORT            listen on 127.0.0.1:PORT (0 - any free port)\n" +
            "  --serial PATH         answer on a serial device (e.g. one end of a socat pty pair)\n" +
            "  --http PORT           serve the web kind on http://127.0.0.1:PORT/msrv\n" +
            "  --token TOKEN         token the web kind must carry (default: token)\n" +
            "  --password PASS       link password (default: 11111)\n" +
            "  --typ NAME|NUMBER     device type (MirevelDeviceTyp, default: Mirag_DT_03)\n" +
            "  --serial-number N     serial number (default: 1)\n" +
            "  --module ADDR[:TYPE]  a module at RS-485 address ADDR (a Sibir slot: 129, 130) of\n" +
            "                        type TYPE (MirevelDeviceTyp; may repeat)\n" +
            "It answers the factory configuration of its type until a block is written.";

        public static int Main(string[] args)
        {
            MirevelDeviceTyp typ = MirevelDeviceTyp.Mirag_DT_03;
            uint serial = 1;
            string password = PanelStandIn.FACTORY_LINK_PASS;
            string token = "token";
            int tcpPort = -1, httpPort = -1;
            string serialPath = null;
            System.Collections.Generic.List<(int Addr, MirevelDeviceTyp Typ)> modules = new System.Collections.Generic.List<(int, MirevelDeviceTyp)>();

            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string value = (i + 1 < args.Length) ? args[i + 1] : null;
                    switch (args[i])
                    {
                        case "--tcp": tcpPort = int.Parse(value); i++; break;
                        case "--serial": serialPath = value; i++; break;
                        case "--http": httpPort = int.Parse(value); i++; break;
                        case "--token": token = value; i++; break;
                        case "--password": password = value; i++; break;
                        case "--typ": typ = (MirevelDeviceTyp)Enum.Parse(typeof(MirevelDeviceTyp), value); i++; break;
                        case "--serial-number": serial = uint.Parse(value); i++; break;
                        case "--module": modules.Add(PanelStandIn.ParseModule(value)); i++; break;
                        default: Console.WriteLine(USAGE); return args[i] == "--help" ? 0 : 2;
                    }
                }
            }
            catch (Exception)
            {
                Console.WriteLine(USAGE);
                return 2;
            }
            if (tcpPort < 0 && httpPort < 0 && serialPath == null)
            {
                Console.WriteLine(USAGE);
                return 2;
            }

            using (PanelStandIn panel = new PanelStandIn(typ, serial, password))
            {
                foreach ((int Addr, MirevelDeviceTyp Typ) module in modules)
                    panel.AddModule(module.Addr, module.Typ);
                Console.WriteLine("Panel stand-in: " + typ + ", serial " + serial);
                if (tcpPort >= 0)
                    Console.WriteLine("TCP 127.0.0.1:" + panel.StartTcp(tcpPort));
                if (serialPath != null)
                {
                    panel.StartSerial(serialPath);
                    Console.WriteLine("Serial " + serialPath);
                }
                if (httpPort >= 0)
                    Console.WriteLine("HTTP http://127.0.0.1:" + panel.StartHttp(httpPort, token) + ChannelWeb.REQUEST_PATH);
                Console.WriteLine("Ctrl+C stops it.");

                ManualResetEvent stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
