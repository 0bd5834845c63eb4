#!/usr/bin/env bash
# Starts the app on the host runner together with the hub stand-in (and its relay), in one
# private network namespace that has only loopback; its own hosts file points the relay host
# name that HubConnector looks up at 127.0.0.1.
# usage: ./start.sh [data folder] [commands file]
#   data folder: the app's saved settings (default: a fresh folder); the hub's log goes there too.
#   HUB_ARGS: options for the hub stand-in (default: two receivers it can hear).
set -euo pipefail
data="${1:-$(mktemp -d)}"; mkdir -p "$data"
export ANDROID_DATA="$(realpath "$data")" COMMANDS="${2:+$(realpath "$2")}"
cd "$(dirname "$0")"
for p in 003_SellazaAndroidUI/SellazaAndroidUI.csproj stubs/AndroidHost/AndroidHost.csproj stubs/Hub/Hub.csproj; do
    dotnet build "$p" -nologo -v q >/dev/null
done
export HUB_ARGS="${HUB_ARGS:---receivers 168112121199,184112121123}"
echo "data folder: $ANDROID_DATA (hub log: $ANDROID_DATA/hub.log)"
export HOSTS="$(./stubs/Hub/hosts.sh)"; trap 'rm -f "$HOSTS"' EXIT
unshare -n -m sh -c 'mount --bind "$HOSTS" /etc/hosts && ip link set lo up || exit 1
    dotnet stubs/Hub/bin/Debug/net10.0/HubStandIn.dll $HUB_ARGS > "$ANDROID_DATA/hub.log" 2>&1 & hub=$!
    dotnet stubs/AndroidHost/bin/Debug/net10.0/AndroidHost.dll 003_SellazaAndroidUI/bin/Debug/net10.0/SellazaAndroidUI.dll $COMMANDS
    rc=$?; kill $hub; exit $rc'
