#!/usr/bin/env bash
# Builds everything and runs the xunit tests under Mono on a virtual display (Xvfb :98);
# ends with the line 'N passed, N failed'.
set -euo pipefail
root="$(cd "$(dirname "$0")" && pwd)"
bash "$root/build.sh"
export PATH="$root/stubs/bin:$PATH" DISPLAY=:98 TZ="${TZ:-America/Mexico_City}"
if ! xdpyinfo -display :98 >/dev/null 2>&1; then
  Xvfb :98 -screen 0 1280x1024x24 >/dev/null 2>&1 &
  sleep 2
  openbox >/dev/null 2>&1 &
fi
# The runner is the process's exe, so it carries the program's unhandled-exception policy (src/App.config).
runner="$root/tests/PriroLio.Tests/bin/runner"
mkdir -p "$runner"
cp "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/* "$runner/"
sed -i 's|<runtime>|<runtime><legacyUnhandledExceptionPolicy enabled="1" />|' "$runner/xunit.console.exe.config"
runner="$runner/xunit.console.exe"
log="$(mktemp)"
set +e
timeout 1500 mono "$runner" "$root/tests/PriroLio.Tests/bin/Debug/net48/PriroLio.Tests.dll" -parallel none -noshadow 2>&1 | tee "$log"
rc=${PIPESTATUS[0]}
set -e
total=$(grep -oP 'Total: \K[0-9]+' "$log" | tail -1); failed=$(grep -oP 'Failed: \K[0-9]+' "$log" | tail -1)
errors=$(grep -oP 'Errors: \K[0-9]+' "$log" | tail -1)
echo "$(( ${total:-0} - ${failed:-0} )) passed, $(( ${failed:-0} + ${errors:-0} )) failed"
rm -f "$log"
exit $rc
