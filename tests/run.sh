#!/bin/sh
# Builds everything and runs the tests under Xvfb, in a private network namespace whose only
# interface is loopback, with multicast on, so that no mDNS query leaves this machine.
set -e
cd "$(dirname "$0")/.."
dotnet build tests/BonjourBrowser.Tests.csproj
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
exec unshare -rn sh -c 'ip link set lo up && ip link set lo multicast on && ip route add 224.0.0.0/4 dev lo &&
    exec xvfb-run -a mono "$0" tests/bin/Debug/net48/BonjourBrowser.Tests.dll -noshadow' "$runner"
