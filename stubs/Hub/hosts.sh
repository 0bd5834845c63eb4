#!/bin/sh
# Writes a hosts file for the private namespaces of start.sh and test.sh: this machine's, plus the
# relay host name that HubConnector looks up, on 127.0.0.1, where the relay stand-in listens.
# Prints the file's path.
relay=$(grep -o 'GetHostAddressesAsync("[^"]*' "$(dirname "$0")/../../002_Communication/src/HubConnector.cs" | cut -d'"' -f2)
hosts=$(mktemp)
{ cat /etc/hosts; echo "127.0.0.1 $relay"; } > "$hosts"
echo "$hosts"
