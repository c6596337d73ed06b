#!/usr/bin/env bash
# Mono-only steps after a net48 build, on the output folder given as $1:
# - maps SQLitePCLRaw's e_sqlite3 to the system's libsqlite3 (Debian's libsqlite3-0);
# - replaces NuGet's System.Threading.Tasks.Extensions.dll by a facade forwarding to Mono's mscorlib.
set -euo pipefail
out="$1"
here="$(cd "$(dirname "$0")" && pwd)"
command -v mono >/dev/null || exit 0

if [ -f "$out/SQLitePCLRaw.provider.e_sqlite3.dll" ]; then
  printf '<configuration>\n  <dllmap dll="e_sqlite3" target="libsqlite3.so.0" os="!windows"/>\n</configuration>\n' \
    > "$out/SQLitePCLRaw.provider.e_sqlite3.dll.config"
fi

dll="$out/System.Threading.Tasks.Extensions.dll"
if [ -f "$dll" ] && ! monodis --exported "$dll" 2>/dev/null | grep -q ValueTask; then
  tmp="$(mktemp -d)"
  sn -q -e "$dll" "$tmp/key.pub"
  mcs -nologo -target:library -delaysign+ -keyfile:"$tmp/key.pub" -r:/usr/lib/mono/4.5/mscorlib.dll \
    -out:"$tmp/System.Threading.Tasks.Extensions.dll" "$here/ValueTaskFacade.cs"
  cp "$tmp/System.Threading.Tasks.Extensions.dll" "$dll"
  rm -rf "$tmp"
fi
