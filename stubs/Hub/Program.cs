// Stand-in for the hub device, which is not on these machines. It is not the hub's firmware: a
// plain console program that speaks the hub protocol as the app's own code defines it
// (CommandBuilder, the parsers in 002_Communication/src/Parsing, HandshakeHelper, Hub), so that
// the app can be run against it. It listens on 127.0.0.1 only, answers the handshake and G00,
// keeps zones, components, week programs and overrides in memory, pushes each change to its other
// clients, finds and pairs the receivers it is told about, and announces itself every second on
// the app's discovery port at 127.0.0.1, with the prefix read from the app's discovery regex.
// Relay.cs stands in for the relay server of the internet route (127.0.0.1:27778).
//
// Usage: HubStandIn [--port 27779] [--serial 102000000042] [--receivers S1,S2]
//                   [--discovery-port 10000] [--relay-port 27778] [--internet KEY]
// --internet starts with internet access on and the client key KEY: 16 bytes in Base64, as the
// app's data folder keeps it (shared_prefs, pref_clientkey).

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace HubStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 27779;
            int discoveryPort = 10000;
            int relayPort = 27778;
            string serial = "102000000042";
            var receivers = new List<string>();
            byte[] key = null;
            // Numbers go on the wire in the invariant culture, whatever the machine's locale.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                for (int i = 0; i < args.Length; i += 2)
                {
                    string value = args[i + 1];
                    switch (args[i])
                    {
                        case "--port": port = int.Parse(value, CultureInfo.InvariantCulture); break;
                        case "--serial": serial = value; break;
                        case "--receivers": receivers.AddRange(value.Split(',', StringSplitOptions.RemoveEmptyEntries)); break;
                        case "--discovery-port": discoveryPort = int.Parse(value, CultureInfo.InvariantCulture); break;
                        case "--relay-port": relayPort = int.Parse(value, CultureInfo.InvariantCulture); break;
                        case "--internet": key = Convert.FromBase64String(value); break;
                        default: throw new ArgumentException(args[i]);
                    }
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Usage: HubStandIn [--port 27779] [--serial 102000000042] [--receivers S1,S2] [--discovery-port 10000] [--relay-port 27778] [--internet KEY]");
                return 2;
            }
            if (!HubState.IsSerial(serial) || !receivers.All(HubState.IsSerial))
            {
                Console.WriteLine("A serial is 12 digits, four groups of 000-255, e.g. 102000000042.");
                return 2;
            }
            if (key != null && key.Length != 16)
            {
                Console.WriteLine("The client key is 16 bytes in Base64.");
                return 2;
            }

            var hub = new HubState(serial, receivers, key);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Hub stand-in {0} listening on 127.0.0.1:{1}; receivers in range: {2}", serial, port,
                receivers.Count == 0 ? "none" : string.Join(",", receivers));

            new Thread(() => Announce(serial, discoveryPort)) { IsBackground = true }.Start();
            new Thread(() => Relay.Listen(hub, relayPort)) { IsBackground = true }.Start();

            while (true)
            {
                var client = new Client(listener.AcceptTcpClient());
                new Thread(() => hub.Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// The prefix is the literal of the 'prefix' group of the app's discovery regex, so it is
        /// not spelled a second time here.
        /// </summary>
        private static string DiscoveryPrefix()
        {
            var field = typeof(Communication.BonGiornoService).GetField("m_resultMatchRegex", BindingFlags.NonPublic | BindingFlags.Static);
            string pattern = field.GetValue(null).ToString();
            var m = Regex.Match(pattern, @"\(\?<prefix>(?<literal>(\\.|[^()\\])*)\)");
            return Regex.Unescape(m.Groups["literal"].Value);
        }

        private static void Announce(string serial, int discoveryPort)
        {
            byte[] payload = Encoding.ASCII.GetBytes(DiscoveryPrefix() + serial.Substring(0, 9));
            var target = new IPEndPoint(IPAddress.Loopback, discoveryPort);
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                Console.WriteLine("Announcing \"{0}\" every second to 127.0.0.1:{1}", Encoding.ASCII.GetString(payload), discoveryPort);
                while (true)
                {
                    try
                    {
                        udp.Send(payload, payload.Length, target);
                    }
                    catch (SocketException ex)
                    {
                        Console.WriteLine("Announcement failed: {0}", ex.Message);
                    }
                    Thread.Sleep(1000);
                }
            }
        }
    }

    /// <summary>
    /// One connected app: lines in UTF-8, each ended by a carriage return.
    /// </summary>
    public class Client
    {
        private static int s_count;
        private readonly TcpClient m_tcp;
        protected readonly NetworkStream m_stream;
        public readonly int Number;

        public Client(TcpClient tcp)
        {
            m_tcp = tcp;
            m_stream = tcp.GetStream();
            Number = Interlocked.Increment(ref s_count);
            Console.WriteLine("#{0} connected from {1}", Number, tcp.Client.RemoteEndPoint);
        }

        public void Send(string line)
        {
            Console.WriteLine("#{0} -> {1}", Number, line);
            try
            {
                lock (m_stream)
                {
                    Write(Encoding.UTF8.GetBytes(line + "\r"));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("#{0} send failed: {1}", Number, ex.Message);
            }
        }

        protected virtual void Write(byte[] bytes)
        {
            m_stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// The bytes as they come in; the relay's clients give them out of their frames.
        /// </summary>
        protected virtual IEnumerable<byte[]> Chunks()
        {
            var chunk = new byte[4096];
            int n;
            while ((n = m_stream.Read(chunk, 0, chunk.Length)) > 0)
            {
                yield return chunk.Take(n).ToArray();
            }
        }

        public IEnumerable<string> Lines()
        {
            var line = new List<byte>();
            foreach (byte[] chunk in Chunks())
            {
                for (int i = 0; i < chunk.Length; i++)
                {
                    if (chunk[i] != '\r')
                    {
                        line.Add(chunk[i]);
                        continue;
                    }
                    string text = Encoding.UTF8.GetString(line.ToArray()).Trim('\n');
                    line.Clear();
                    Console.WriteLine("#{0} <- {1}", Number, text);
                    yield return text;
                }
            }
        }

        public void Close()
        {
            m_tcp.Close();
            Console.WriteLine("#{0} disconnected", Number);
        }
    }

    public class Zone
    {
        public int Id, Program, Comfort, Eco, Override;
        public string Name, Allow;
        public string Line { get { return string.Join(" ", Id, Name, Program, Comfort, Eco, Allow, Override); } }
    }

    public class Component
    {
        public string Snr, Status, Name, Reverse;
        public int Zone, Override, SensorFor;
        public string Line { get { return string.Join(" ", Snr, Status, Name, Reverse, Zone, Override, SensorFor); } }
    }

    public class WeekProgram
    {
        public int Id;
        public string Name, Profile;
        public string Line { get { return string.Join(" ", Id, Name, Profile); } }
    }

    public class Override
    {
        public int Id, Mode, Type, Target, TargetId;
        public string Stop, Start;
        public string Line { get { return string.Join(" ", Id, Mode, Type, Stop, Start, Target, TargetId); } }
    }

    /// <summary>
    /// What the hub holds, and the answer to each command. Everything runs under one lock.
    /// </summary>
    public class HubState
    {
        private const string SerialPattern = "([0-1][0-9][0-9]|2[0-4][0-9]|25[0-5]){4}";
        private static readonly Regex HelloRx = new Regex(@"^HELLO (?<major>\d+)\.\d+ (?<snr>\d{12}) \d{14}$");
        private static readonly Regex HubRx = new Regex(@"^(?<snr>\d{12}) (?<name>[^ ]+) (?<away>\d+) (?<o>-?\d+) (?<sw>[\w.]*) (?<hw>[^ ]+) (?<date>\d{8})$");
        private static readonly Regex ZoneRx = new Regex(@"^(?<id>-?\d+) (?<name>[^ ]+) (?<wp>-?\d+) (?<comfort>\d+) (?<eco>\d+) (?<allow>[01]) (?<o>-?\d+)$");
        private static readonly Regex ComponentRx = new Regex("^(?<snr>" + SerialPattern + @") (?<status>\d) (?<name>[^ ]+) (?<reverse>[01]) (?<zone>-?\d+) (?<o>-?\d+) (?<sensor>-?\d+)$");
        // The status digit is read as the app's WeekProfileParser reads it: any digit.
        private static readonly Regex WeekRx = new Regex(@"^(?<id>-?\d+) (?<name>[^ ]+) (?<profile>([01]\d|2[0-3])[0-5]\d\d(,([01]\d|2[0-3])[0-5]\d\d)*)$");
        private static readonly Regex OverrideRx = new Regex(@"^(?<id>-?\d+) (?<mode>\d+) (?<type>[0-3]) (?<stop>-1|\d{12}) (?<start>-1|\d{12}) (?<target>[0-3]) (?<tid>-?\d+)$");
        private static readonly Regex KeyRx = new Regex(@"^[01]( \d{1,3}){16} 0 0$");

        private readonly object m_lock = new object();
        private readonly List<Client> m_clients = new List<Client>();
        private readonly string m_serial;
        private readonly List<string> m_receivers;
        private string m_name = "Hub";
        private int m_awayLength = 300;
        private int m_override = -1;
        // Internet access as U06 and V06 carry it: allow flag, the 16 key bytes, 0 0.
        private string m_internet;
        private bool m_searching;
        private int m_nextZoneId = 1, m_nextProgramId = 20, m_nextOverrideId = 1;
        private readonly List<Zone> m_zones = new List<Zone>();
        private readonly List<Component> m_components = new List<Component>();
        private readonly List<Override> m_overrides = new List<Override>();
        // A new hub holds only the default week program, id 0 (ids 0-19 are read-only).
        private readonly List<WeekProgram> m_programs = new List<WeekProgram>
        {
            new WeekProgram
            {
                Id = 0, Name = "Default",
                Profile = "00000,06001,08000,15001,23000,00000,06001,08000,15001,23000,00000,06001,08000,15001,23000," +
                          "00000,06001,08000,15001,23000,00000,06001,08000,15001,23000,00000,07001,23000,00000,07001,23000"
            }
        };

        public HubState(string serial, List<string> receivers, byte[] key)
        {
            m_serial = serial;
            m_receivers = receivers;
            m_internet = (key == null ? "0" : "1") + string.Concat((key ?? new byte[16]).Select(b => " " + b)) + " 0 0";
        }

        /// <summary>
        /// The client key the relay opens this hub's messages with; null when internet access is
        /// off or the serial is another hub's.
        /// </summary>
        public byte[] RelayKey(string serial)
        {
            lock (m_lock)
            {
                string[] fields = m_internet.Split(' ');
                return serial == m_serial && fields[0] == "1" ? fields.Skip(1).Take(16).Select(byte.Parse).ToArray() : null;
            }
        }

        public static bool IsSerial(string snr)
        {
            return snr != null && Regex.IsMatch(snr, "^" + SerialPattern + "$");
        }

        private string HubLine
        {
            // The app reads the software version as a whole number and offers internet access
            // and the client key from 66 on.
            get { return string.Join(" ", m_serial, m_name, m_awayLength, m_override, "66", "2188-00-00", "20130604"); }
        }

        public void Serve(Client client)
        {
            bool joined = false;
            try
            {
                using (var lines = client.Lines().GetEnumerator())
                {
                    if (!lines.MoveNext())
                    {
                        return;
                    }
                    var hello = HelloRx.Match(lines.Current);
                    if (!hello.Success)
                    {
                        Console.WriteLine("#{0} expected HELLO 1.1 <serial> <yyyyMMddHHmmss>", client.Number);
                        return;
                    }
                    if (hello.Groups["snr"].Value != m_serial)
                    {
                        client.Send("REJECT 1");
                        return;
                    }
                    if (hello.Groups["major"].Value != "1")
                    {
                        client.Send("REJECT 0");
                        return;
                    }
                    client.Send("HELLO 1.1");
                    client.Send("HANDSHAKE");
                    lock (m_lock)
                    {
                        m_clients.Add(client);
                        joined = true;
                    }
                    while (lines.MoveNext() && lines.Current != "REJECT")
                    {
                        Handle(client, lines.Current);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("#{0} {1}", client.Number, ex.Message);
            }
            finally
            {
                lock (m_lock)
                {
                    if (joined)
                    {
                        m_clients.Remove(client);
                    }
                }
                client.Close();
            }
        }

        private void Handle(Client from, string line)
        {
            if (line.Length == 0)
            {
                return;
            }
            string code = line.Length < 3 ? line : line.Substring(0, 3);
            string item = line.Length > 4 ? line.Substring(4) : "";
            lock (m_lock)
            {
                string error;
                try
                {
                    error = line == "KEEPALIVE" ? Reply(from, "OK") : Answer(from, code, item);
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
                if (error != null)
                {
                    from.Send("E00 " + code + " " + error);
                }
            }
        }

        private static string Reply(Client to, string line)
        {
            to.Send(line);
            return null;
        }

        /// <summary>
        /// A change goes to the client that asked for it (null: nobody in particular), then to the
        /// other clients.
        /// </summary>
        private string Change(Client from, string line)
        {
            if (from != null)
            {
                from.Send(line);
            }
            foreach (var other in m_clients.Where(c => c != from))
            {
                other.Send(line);
            }
            return null;
        }

        private static int Int(Match m, string group)
        {
            return int.Parse(m.Groups[group].Value, CultureInfo.InvariantCulture);
        }

        private bool IsZone(int id)
        {
            return m_zones.Any(z => z.Id == id);
        }

        private bool IsOverrideOrNone(int id)
        {
            return id == -1 || m_overrides.Any(o => o.Id == id);
        }

        /// <summary>
        /// Gives the answer to one command; returns null, or the reason it is refused.
        /// </summary>
        private string Answer(Client from, string code, string item)
        {
            Match m;
            switch (code)
            {
                case "G00":
                    from.Send("H00");
                    m_programs.ForEach(w => from.Send("H03 " + w.Line));
                    m_zones.ForEach(z => from.Send("H01 " + z.Line));
                    m_components.ForEach(c => from.Send("H02 " + c.Line));
                    // No sensor is read here: the components that are a zone's sensor report N/A.
                    m_components.Where(c => c.SensorFor >= 0).ToList().ForEach(c => from.Send("Y02 " + c.Snr + " N/A"));
                    m_overrides.ForEach(o => from.Send("H04 " + o.Line));
                    from.Send("V06 " + m_internet);
                    return Reply(from, "H05 " + HubLine);

                case "U03":
                    m = HubRx.Match(item);
                    if (!m.Success) return "bad hub";
                    if (m.Groups["snr"].Value != m_serial) return "not this hub";
                    if (!IsOverrideOrNone(Int(m, "o"))) return "unknown override";
                    m_name = m.Groups["name"].Value;
                    m_awayLength = Int(m, "away");
                    m_override = Int(m, "o");
                    return Change(from, "V03 " + HubLine);

                case "A00":
                case "U00":
                {
                    m = ZoneRx.Match(item);
                    if (!m.Success) return "bad zone";
                    var zone = code == "A00" ? new Zone() : m_zones.FirstOrDefault(z => z.Id == Int(m, "id"));
                    if (zone == null) return "unknown zone";
                    if (!m_programs.Any(w => w.Id == Int(m, "wp"))) return "unknown week program";
                    if (!IsOverrideOrNone(Int(m, "o"))) return "unknown override";
                    zone.Name = m.Groups["name"].Value;
                    zone.Program = Int(m, "wp");
                    zone.Comfort = Int(m, "comfort");
                    zone.Eco = Int(m, "eco");
                    zone.Allow = m.Groups["allow"].Value;
                    zone.Override = Int(m, "o");
                    if (code == "U00") return Change(from, "V00 " + zone.Line);
                    zone.Id = m_nextZoneId++;
                    m_zones.Add(zone);
                    return Change(from, "B00 " + zone.Line);
                }

                case "R00":
                {
                    var zone = m_zones.FirstOrDefault(z => z.Id.ToString(CultureInfo.InvariantCulture) == item.Split(' ')[0]);
                    if (zone == null) return "unknown zone";
                    m_zones.Remove(zone);
                    Change(from, "S00 " + zone.Line);
                    // Its components leave it, and its overrides end.
                    foreach (var c in m_components.Where(c => c.Zone == zone.Id || c.SensorFor == zone.Id))
                    {
                        c.Zone = c.Zone == zone.Id ? -1 : c.Zone;
                        c.SensorFor = c.SensorFor == zone.Id ? -1 : c.SensorFor;
                        Change(null, "V01 " + c.Line);
                    }
                    foreach (var o in m_overrides.Where(o => o.Target == 1 && o.TargetId == zone.Id).ToList())
                    {
                        m_overrides.Remove(o);
                        Change(null, "S03 " + o.Line);
                    }
                    return null;
                }

                case "A01":
                case "U01":
                {
                    m = ComponentRx.Match(item);
                    if (!m.Success) return "bad component";
                    var component = m_components.FirstOrDefault(c => c.Snr == m.Groups["snr"].Value);
                    if (code == "A01" && component != null) return "component already added";
                    if (code == "U01" && component == null) return "unknown component";
                    if (Int(m, "zone") != -1 && !IsZone(Int(m, "zone"))) return "unknown zone";
                    if (Int(m, "sensor") != -1 && !IsZone(Int(m, "sensor"))) return "unknown sensor zone";
                    if (!IsOverrideOrNone(Int(m, "o"))) return "unknown override";
                    component = component ?? new Component { Snr = m.Groups["snr"].Value };
                    component.Status = m.Groups["status"].Value;
                    component.Name = m.Groups["name"].Value;
                    component.Reverse = m.Groups["reverse"].Value;
                    component.Zone = Int(m, "zone");
                    component.Override = Int(m, "o");
                    component.SensorFor = Int(m, "sensor");
                    if (code == "U01") return Change(from, "V01 " + component.Line);
                    m_components.Add(component);
                    return Change(from, "B01 " + component.Line);
                }

                case "R01":
                {
                    var component = m_components.FirstOrDefault(c => c.Snr == item.Split(' ')[0]);
                    if (component == null) return "unknown component";
                    m_components.Remove(component);
                    return Change(from, "S01 " + component.Line);
                }

                case "A02":
                case "U02":
                {
                    m = WeekRx.Match(item);
                    if (!m.Success) return "bad week program";
                    string profile = m.Groups["profile"].Value;
                    if (!profile.StartsWith("0000") || profile.Split(',').Count(p => p.StartsWith("0000")) != 7) return "a week program has 7 days";
                    var program = code == "A02" ? new WeekProgram() : m_programs.FirstOrDefault(w => w.Id == Int(m, "id"));
                    if (program == null) return "unknown week program";
                    if (code == "U02" && program.Id < 20) return "week program is read-only";
                    program.Name = m.Groups["name"].Value;
                    program.Profile = profile;
                    if (code == "U02") return Change(from, "V02 " + program.Line);
                    program.Id = m_nextProgramId++;
                    m_programs.Add(program);
                    return Change(from, "B02 " + program.Line);
                }

                case "R02":
                {
                    var program = m_programs.FirstOrDefault(w => w.Id.ToString(CultureInfo.InvariantCulture) == item.Split(' ')[0]);
                    if (program == null) return "unknown week program";
                    if (program.Id < 20) return "week program is read-only";
                    m_programs.Remove(program);
                    Change(from, "S02 " + program.Line);
                    // Its zones go back to the default program.
                    foreach (var zone in m_zones.Where(z => z.Program == program.Id))
                    {
                        zone.Program = 0;
                        Change(null, "V00 " + zone.Line);
                    }
                    return null;
                }

                case "A03":
                {
                    m = OverrideRx.Match(item);
                    if (!m.Success) return "bad override";
                    var o = new Override
                    {
                        Mode = Int(m, "mode"), Type = Int(m, "type"), Stop = m.Groups["stop"].Value,
                        Start = m.Groups["start"].Value, Target = Int(m, "target"), TargetId = Int(m, "tid")
                    };
                    if ((o.Type == 1 || o.Type == 2) && !IsTime(o.Stop) || o.Type == 2 && !IsTime(o.Start)) return "bad override time";
                    if (o.Target == 0 && o.TargetId != -1) return "a hub override has no target id";
                    if (o.Target == 1 && !IsZone(o.TargetId)) return "unknown zone";
                    if (o.Target > 1) return "only hub and zone overrides";
                    // The new override replaces the one its target had.
                    var old = m_overrides.FirstOrDefault(x => x.Target == o.Target && x.TargetId == o.TargetId);
                    o.Id = m_nextOverrideId++;
                    m_overrides.Add(o);
                    if (o.Target == 0)
                    {
                        m_override = o.Id;
                    }
                    else
                    {
                        m_zones.First(z => z.Id == o.TargetId).Override = o.Id;
                    }
                    Change(from, "B03 " + o.Line);
                    if (old != null)
                    {
                        m_overrides.Remove(old);
                        Change(null, "S03 " + old.Line);
                    }
                    return null;
                }

                case "X00":
                    m_searching = true;
                    from.Send("Y00");
                    // The receivers in range answer one by one, a moment apart, as the hub hears each.
                    Task.Run(async () =>
                    {
                        foreach (var snr in m_receivers)
                        {
                            await Task.Delay(500);
                            lock (m_lock)
                            {
                                if (m_searching && m_components.All(c => c.Snr != snr)) from.Send("Y04 " + snr);
                            }
                        }
                    });
                    return null;

                case "X01":
                    m_searching = false;
                    return Reply(from, "Y01");

                case "X03":
                    if (!IsSerial(item)) return "bad serial";
                    return Reply(from, "Y03 " + item + (m_receivers.Contains(item) ? " 1" : " 0"));

                case "U06":
                    if (!KeyRx.IsMatch(item) || item.Split(' ').Skip(1).Take(16).Any(b => int.Parse(b, CultureInfo.InvariantCulture) > 255)) return "bad key";
                    m_internet = item;
                    return Change(from, "V06 " + m_internet);

                default:
                    return "unknown command";
            }
        }

        private static bool IsTime(string time)
        {
            DateTime unused;
            return DateTime.TryParseExact(time, "yyyyMMddHHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out unused);
        }
    }
}
