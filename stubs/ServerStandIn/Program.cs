// A plain stand-in for the monitoring-station server, run on its own (see PcnStandIn.cs): it
// speaks the server protocol over TCP on 127.0.0.1 and serves the panels given on the command
// line through in-process panel stand-ins, until Ctrl+C or "quit".
using System;
using System.Collections.Generic;
using System.Threading;
using DeviceStandIn;
using SharpLib;

namespace ServerStandIn
{
    internal static class Program
    {
        private const string USAGE =
            "Plain stand-in for the monitoring-station server (not a real server).\n" +
            "Usage: dotnet run --project stubs/ServerStandIn -- --tcp PORT [options]\n" +
            "  --tcp PORT              listen on 127.0.0.1:PORT (0 - any free port)\n" +
            "  --user NAME             user name (default: admin)\n" +
            "  --password PASS         user password (default: admin)\n" +
            "  --version MAJOR.MINOR   server version (default: 2.2)\n" +
            "  --id N                  server ID (default: 1)\n" +
            "  --group ID:NAME         a group of objects (may repeat)\n" +
            "  --panel TYP:SERIAL:LINKPASS[:GROUP]\n" +
            "                          a guarded object with its panel (MirevelDeviceTyp name or\n" +
            "                          number; may repeat)\n" +
            "  --module SERIAL:ADDR[:TYPE]\n" +
            "                          a module of that panel (see the panel stand-in's --module)\n" +
            "  --offline SERIAL        the panel starts offline (may repeat)\n" +
            "While it runs, lines 'online SERIAL' and 'offline SERIAL' change a panel's state.";

        public static int Main(string[] args)
        {
            int tcpPort = -1;
            string user = "admin", password = "admin";
            uint version = 0x00020002, id = 1;
            List<(int Id, string Name)> groups = new List<(int, string)>();
            List<(MirevelDeviceTyp Typ, uint Serial, string Pass, int Group)> panels = new List<(MirevelDeviceTyp, uint, string, int)>();
            HashSet<uint> offline = new HashSet<uint>();
            List<(uint Serial, (int Addr, MirevelDeviceTyp Typ) Module)> modules = new List<(uint, (int, MirevelDeviceTyp))>();

            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string value = (i + 1 < args.Length) ? args[i + 1] : null;
                    switch (args[i])
                    {
                        case "--tcp": tcpPort = int.Parse(value); i++; break;
                        case "--user": user = value; i++; break;
                        case "--password": password = value; i++; break;
                        case "--version":
                            {
                                string[] parts = value.Split('.');
                                version = (uint.Parse(parts[0]) << 16) | uint.Parse(parts[1]);
                                i++;
                                break;
                            }
                        case "--id": id = uint.Parse(value); i++; break;
                        case "--group":
                            {
                                string[] parts = value.Split(':', 2);
                                groups.Add((int.Parse(parts[0]), parts[1]));
                                i++;
                                break;
                            }
                        case "--panel":
                            {
                                string[] parts = value.Split(':');
                                MirevelDeviceTyp typ = (MirevelDeviceTyp)Enum.Parse(typeof(MirevelDeviceTyp), parts[0]);
                                panels.Add((typ, uint.Parse(parts[1]), parts[2], parts.Length > 3 ? int.Parse(parts[3]) : 0));
                                i++;
                                break;
                            }
                        case "--module":
                            {
                                string[] parts = value.Split(':', 2);
                                modules.Add((uint.Parse(parts[0]), PanelStandIn.ParseModule(parts[1])));
                                i++;
                                break;
                            }
                        case "--offline": offline.Add(uint.Parse(value)); i++; break;
                        default: Console.WriteLine(USAGE); return args[i] == "--help" ? 0 : 2;
                    }
                }
            }
            catch (Exception)
            {
                Console.WriteLine(USAGE);
                return 2;
            }
            if (tcpPort < 0)
            {
                Console.WriteLine(USAGE);
                return 2;
            }

            List<PanelStandIn> standIns = new List<PanelStandIn>();
            using (PcnStandIn server = new PcnStandIn(user, password, version, id))
            {
                foreach ((int Id, string Name) g in groups)
                    server.AddGroup(g.Id, g.Name);
                int objectId = 1;
                foreach ((MirevelDeviceTyp Typ, uint Serial, string Pass, int Group) p in panels)
                {
                    PanelStandIn panel = new PanelStandIn(p.Typ, p.Serial, p.Pass);
                    standIns.Add(panel);
                    foreach ((uint Serial, (int Addr, MirevelDeviceTyp Typ) Module) m in modules.FindAll(m => m.Serial == p.Serial))
                        panel.AddModule(m.Module.Addr, m.Module.Typ);
                    server.AddObject(objectId, p.Group, "Объект " + objectId, "", panel, !offline.Contains(p.Serial));
                    Console.WriteLine("Panel " + p.Typ + ", serial " + p.Serial + (offline.Contains(p.Serial) ? ", offline" : ", online"));
                    objectId++;
                }
                Console.WriteLine("Server stand-in " + (version >> 16) + "." + (version & 0xFFFF) + ", ID " + id
                    + ": TCP 127.0.0.1:" + server.Start(tcpPort));
                Console.WriteLine("Ctrl+C or 'quit' stops it.");

                ManualResetEvent stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                Thread input = new Thread(() =>
                {
                    string line;
                    while ((line = Console.ReadLine()) != null)
                    {
                        string[] parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length == 1 && parts[0] == "quit")
                        {
                            stop.Set();
                            return;
                        }
                        if (parts.Length == 2 && (parts[0] == "online" || parts[0] == "offline") && uint.TryParse(parts[1], out uint serial))
                        {
                            server.SetOnline(serial, parts[0] == "online");
                            Console.WriteLine("Panel " + serial + " " + parts[0]);
                        }
                    }
                    // No more input (started without a console): it runs until Ctrl+C
                });
                input.IsBackground = true;
                input.Start();
                stop.WaitOne();
            }
            return 0;
        }
    }
}
