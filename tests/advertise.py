#!/usr/bin/python3
"""Advertises the services given as "Name|_type._tcp|port|key=value,key=value" over mDNS on
127.0.0.1 with Debian's python3-zeroconf, prints a line once they are registered, then
advertises them until its standard input closes."""
import socket, sys, time
from zeroconf import IPVersion, ServiceInfo, Zeroconf

zc = Zeroconf(interfaces=["127.0.0.1"], ip_version=IPVersion.V4Only)
for spec in sys.argv[1:]:
    name, kind, port, txt = spec.split("|")
    props = dict(p.split("=", 1) for p in txt.split(",") if p)
    zc.register_service(ServiceInfo(kind + ".local.", name + "." + kind + ".local.", port=int(port),
                                    addresses=[socket.inet_aton("127.0.0.1")], properties=props,
                                    server=name.replace(" ", "-").lower() + ".local."))
print("advertising", flush=True)
sys.stdin.read()
