#!/usr/bin/env bash
# Builds everything, then runs all tests inside a private network namespace with only loopback,
# whose own hosts file points the relay host name that HubConnector looks up at 127.0.0.1.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Sellaza.sln -nologo -v q
hosts="$(./stubs/Hub/hosts.sh)"; trap 'rm -f "$hosts"' EXIT
unshare -n -m sh -c "mount --bind $hosts /etc/hosts && ip link set lo up && dotnet test Sellaza.sln --no-build -nologo -v q"
