// Part of the ZeroconfService stand-in (see README): one service instance, resolved to its
// addresses (SRV, then A) and its TXT record, as Bonjour's DNSServiceResolve and QueryRecord do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;

namespace ZeroconfService
{
    public delegate void ServiceChanged(NetService service);

    public class NetService
    {
        private const int MonitorSeconds = 30;
        private Query _resolve;
        private Query _monitor;

        public NetService(string domain, string type, string name)
        {
            Domain = domain;
            Type = type;
            Name = name;
        }

        public string Domain { get; private set; }
        public string Type { get; private set; }
        public string Name { get; private set; }
        public List<IPEndPoint> Addresses { get; private set; }
        public byte[] TXTRecordData { get; private set; }

        public event ServiceChanged DidResolveService;
        public event ServiceChanged DidUpdateTXT;

        public void ResolveWithTimeout(int seconds)
        {
            if (_resolve != null) _resolve.Stop();
            var question = new Question(Record.SRV, Name, Type + Domain);
            _resolve = new Query(question, seconds, (query, paused) =>
            {
                var srv = query.Heard.FirstOrDefault(r => r.Is(question.Name, Record.SRV));
                if (srv == null) return question;
                var addresses = query.Heard.Where(r => r.Is(srv.Target, Record.A) && r.Address != null)
                                           .Select(r => new IPEndPoint(r.Address, srv.Port)).Distinct().ToList();
                if (addresses.Count == 0) return new Question(Record.A, null, srv.Target);
                query.Post(() =>
                {
                    Addresses = addresses;
                    DidResolveService?.Invoke(this);
                });
                return null;
            });
        }

        // Asks for the TXT record until it is heard; gives up quietly after MonitorSeconds.
        public void StartMonitoring()
        {
            if (_monitor != null) _monitor.Stop();
            var question = new Question(Record.TXT, Name, Type + Domain);
            _monitor = new Query(question, MonitorSeconds, (query, paused) =>
            {
                var txt = query.Heard.FirstOrDefault(r => r.Is(question.Name, Record.TXT));
                if (txt == null) return question;
                query.Post(() =>
                {
                    TXTRecordData = txt.Data;
                    DidUpdateTXT?.Invoke(this);
                });
                return null;
            });
        }

        public void Stop()
        {
            if (_resolve != null) _resolve.Stop();
            if (_monitor != null) _monitor.Stop();
        }

        // The length-prefixed "key=value" strings of TXT record data (RFC 6763, 6.3), key to byte[] value;
        // null where the data is null or malformed.
        public static IDictionary DictionaryFromTXTRecordData(byte[] txtRecordData)
        {
            if (txtRecordData == null) return null;
            var dictionary = new OrderedDictionary();
            for (var at = 0; at < txtRecordData.Length;)
            {
                int length = txtRecordData[at], start = at + 1;
                at = start + length;
                if (at > txtRecordData.Length) return null;
                var equals = Array.IndexOf(txtRecordData, (byte)'=', start, length);
                var keyEnd = equals < 0 ? at : equals;
                var key = Encoding.UTF8.GetString(txtRecordData, start, keyEnd - start);
                if (key.Length == 0 || dictionary.Contains(key)) continue;
                dictionary.Add(key, txtRecordData.Skip(keyEnd + 1).Take(at - keyEnd - 1).ToArray());
            }
            return dictionary;
        }
    }
}
