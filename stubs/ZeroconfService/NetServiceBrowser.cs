// Part of the ZeroconfService stand-in (see README): browses for service types and for the
// instances of one type, as Bonjour's DNSServiceBrowse does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZeroconfService
{
    public delegate void ServiceFound(NetServiceBrowser browser, NetService service, bool moreComing);

    public class NetServiceBrowser
    {
        private Query _query;

        public event ServiceFound DidFindService;
        public event ServiceFound DidFindServiceToFillList;

        // The service types found by the last SearchForServices.
        public List<NetService> foundServices = new List<NetService>();

        public void SearchForServices()
        {
            Stop();
            _query = Browse("_services._dns-sd._udp.local.", (query, types) =>
            {
                Stop();
                foundServices = types.Select(type => type.Split('.'))
                                     .Select(labels => new NetService(string.Join(".", labels.Skip(2)), labels[0] + "." + labels[1] + ".", null))
                                     .ToList();
                DidFindServiceToFillList?.Invoke(this, null, false);
            });
        }

        public void SearchForService(string type, string domain)
        {
            Stop();
            if (string.IsNullOrEmpty(domain)) domain = "local.";
            var name = type + domain;
            _query = Browse(name, (query, targets) =>
            {
                var instances = targets.Where(target => target.EndsWith("." + name, StringComparison.OrdinalIgnoreCase)).ToList();
                for (var i = 0; i < instances.Count && !query.Stopped; i++)
                {
                    var service = new NetService(domain, type, instances[i].Substring(0, instances[i].Length - name.Length - 1));
                    DidFindService?.Invoke(this, service, i < instances.Count - 1);
                }
            });
        }

        public void Stop()
        {
            if (_query != null) _query.Stop();
            _query = null;
        }

        // Asks for the PTR records of 'name' until stopped; after each pause, hands on the targets not heard before.
        private static Query Browse(string name, Action<Query, List<string>> found)
        {
            var question = new Question(Record.PTR, null, name);
            var reported = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            return new Query(question, 0, (query, paused) =>
            {
                if (!paused) return question;
                var targets = query.Heard.Where(r => r.Is(name, Record.PTR) && reported.Add(r.Target)).Select(r => r.Target).ToList();
                if (targets.Count > 0) query.Post(() => found(query, targets));
                return question;
            });
        }
    }
}
