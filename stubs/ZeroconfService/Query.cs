// Part of the ZeroconfService stand-in (see README): DNS-SD questions asked over multicast DNS
// (RFC 6762, 6763). A query is sent to the mDNS group from a port of its own, so that responders
// answer it by unicast (RFC 6762, 6.7), and the records of their answers are read from the wire.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ZeroconfService
{
    internal sealed class Record
    {
        public const ushort A = 1, PTR = 12, TXT = 16, SRV = 33;

        public string Name;
        public ushort Type;
        public string Target;       // PTR and SRV
        public int Port;            // SRV
        public byte[] Data;         // TXT: the record's raw data
        public IPAddress Address;   // A

        public bool Is(string name, ushort type)
        {
            return Type == type && string.Equals(Name, name, StringComparison.OrdinalIgnoreCase);
        }

        // The records of a response's answer, authority and additional sections; throws on a malformed one.
        public static List<Record> Parse(byte[] packet)
        {
            var records = new List<Record>();
            var at = 12;
            var questions = packet[4] << 8 | packet[5];
            var count = (packet[6] << 8 | packet[7]) + (packet[8] << 8 | packet[9]) + (packet[10] << 8 | packet[11]);
            for (var i = 0; i < questions; i++)
            {
                ReadName(packet, ref at);
                at += 4;
            }
            for (var i = 0; i < count; i++)
            {
                var record = new Record { Name = ReadName(packet, ref at), Type = (ushort)(packet[at] << 8 | packet[at + 1]) };
                var length = packet[at + 8] << 8 | packet[at + 9];
                var data = at + 10;
                at = data + length;
                if (at > packet.Length) throw new IndexOutOfRangeException("record data past the end of the packet");
                switch (record.Type)
                {
                    case PTR:
                        record.Target = ReadName(packet, ref data);
                        break;
                    case SRV:
                        record.Port = packet[data + 4] << 8 | packet[data + 5];
                        data += 6;
                        record.Target = ReadName(packet, ref data);
                        break;
                    case TXT:
                        record.Data = packet.Skip(data).Take(length).ToArray();
                        break;
                    case A:
                        if (length == 4) record.Address = new IPAddress(packet.Skip(data).Take(4).ToArray());
                        break;
                }
                records.Add(record);
            }
            return records;
        }

        private static string ReadName(byte[] packet, ref int at)
        {
            var name = new StringBuilder();
            var position = at;
            var jumps = 0;
            while (packet[position] != 0)
            {
                if ((packet[position] & 0xC0) == 0xC0)
                {
                    if (jumps++ == 0) at = position + 2;
                    if (jumps > 128) throw new IndexOutOfRangeException("compression loop");
                    position = (packet[position] & 0x3F) << 8 | packet[position + 1];
                    continue;
                }
                name.Append(Encoding.UTF8.GetString(packet, position + 1, packet[position])).Append('.');
                position += packet[position] + 1;
            }
            if (jumps == 0) at = position + 1;
            return name.ToString();
        }
    }

    internal sealed class Question
    {
        public readonly ushort Type;
        public readonly string Instance;    // one label, dots and all; null for none
        public readonly string Domain;
        public readonly string Name;

        public Question(ushort type, string instance, string domain)
        {
            Type = type;
            Instance = instance;
            Domain = domain;
            Name = instance == null ? domain : instance + "." + domain;
        }

        public byte[] ToPacket()
        {
            var packet = new List<byte> { 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0 };
            var labels = Domain.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var label in Instance == null ? labels : new[] { Instance }.Concat(labels))
            {
                var bytes = Encoding.UTF8.GetBytes(label);
                packet.Add((byte)bytes.Length);
                packet.AddRange(bytes);
            }
            packet.AddRange(new byte[] { 0, (byte)(Type >> 8), (byte)Type, 0, 1 });
            return packet.ToArray();
        }
    }

    // Asks questions on a worker thread until 'next' has what it needs, the time runs out or Stop is called.
    // 'next' is shown the query after each answer (paused false) and after each pause (true), and returns the
    // question to ask, or null when done. A question is asked again after each pause, the pauses doubling
    // from one second up to a minute. Events are posted to the thread that started the query.
    internal sealed class Query
    {
        private static readonly IPEndPoint Group = new IPEndPoint(IPAddress.Parse("224.0.0.251"), 5353);
        private readonly Socket _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        private readonly SynchronizationContext _context = SynchronizationContext.Current ?? new SynchronizationContext();
        private readonly Func<Query, bool, Question> _next;
        private volatile bool _stopped;

        public readonly List<Record> Heard = new List<Record>();

        // The first question is sent at once, so that a search that cannot start throws to its caller.
        public Query(Question first, int seconds, Func<Query, bool, Question> next)
        {
            _next = next;
            try
            {
                _socket.Bind(new IPEndPoint(IPAddress.Any, 0));
                _socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 255);
                _socket.SendTo(first.ToPacket(), Group);
            }
            catch (SocketException e)
            {
                _socket.Close();
                throw new DNSServiceException("Could not send a multicast DNS query: " + e.Message, e);
            }
            new Thread(() => Run(first, seconds)) { IsBackground = true }.Start();
        }

        public bool Stopped
        {
            get { return _stopped; }
        }

        public void Post(Action raise)
        {
            _context.Post(state => { if (!_stopped) raise(); }, null);
        }

        public void Stop()
        {
            _stopped = true;
        }

        private void Run(Question asked, int seconds)
        {
            var end = seconds > 0 ? DateTime.UtcNow.AddSeconds(seconds) : DateTime.MaxValue;
            var pause = TimeSpan.FromSeconds(1);
            var again = DateTime.UtcNow + pause;
            var buffer = new byte[9000];
            try
            {
                while (!_stopped && DateTime.UtcNow < end)
                {
                    Question next;
                    if (_socket.Poll(250000, SelectMode.SelectRead))
                    {
                        var length = _socket.Receive(buffer);
                        try
                        {
                            if ((buffer[2] & 0x80) == 0) continue;
                            Heard.AddRange(Record.Parse(buffer.Take(length).ToArray()));
                        }
                        catch (Exception)
                        {
                            continue;   // a malformed packet is dropped
                        }
                        next = _next(this, false);
                        if (next != null && next.Type == asked.Type && next.Name == asked.Name) continue;
                    }
                    else if (DateTime.UtcNow >= again)
                    {
                        next = _next(this, true);
                        pause = TimeSpan.FromTicks(Math.Min(pause.Ticks * 2, TimeSpan.TicksPerMinute));
                    }
                    else
                    {
                        continue;
                    }
                    if (next == null) return;
                    asked = next;
                    _socket.SendTo(asked.ToPacket(), Group);
                    again = DateTime.UtcNow + pause;
                }
            }
            catch (SocketException)
            {
            }
            finally
            {
                _socket.Close();
            }
        }
    }
}
