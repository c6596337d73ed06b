#!/usr/bin/env bash
# Builds the program and its tests (net48, .NET SDK); the stub Owin package is packed into a local
# feed first, since Hangfire.Core names Owin and no registry here serves it.
set -euo pipefail
root="$(cd "$(dirname "$0")" && pwd)"
mkdir -p "$root/stubs/feed"
dotnet pack "$root/stubs/Owin/Owin.csproj" -c Release -o "$root/stubs/feed" -nologo -v quiet
dotnet build "$root/tests/PriroLio.Tests/PriroLio.Tests.csproj" -nologo -v quiet
