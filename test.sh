#!/usr/bin/env bash
# Builds everything, then runs all tests inside a private network namespace with only loopback.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Sellaza.sln -nologo -v q
unshare -n sh -c 'ip link set lo up && dotnet test Sellaza.sln --no-build -nologo -v q'
