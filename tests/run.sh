#!/usr/bin/env bash
# Builds the program and its tests, starts the test agent (Debian's snmpd with tests/snmpd.conf,
# on 127.0.0.1 to 127.0.0.3 port 161, so as root), runs the tests on a virtual display, and stops
# the agent again.
set -u
cd "$(dirname "$0")/.."
state=$(mktemp -d)
snmpd -Lf "$state/snmpd.log" -C -c tests/snmpd.conf -p "$state/snmpd.pid" --persistentDir="$state" || { tail -3 "$state/snmpd.log"; exit 1; }
xvfb-run -a dotnet test tests/SNMPApplication.Tests
status=$?
kill "$(cat "$state/snmpd.pid")"
rm -rf "$state"
exit $status
