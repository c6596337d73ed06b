#!/usr/bin/env bash
# Builds and starts PriroLio.exe under Mono with the stand-ins of stubs/bin on the PATH; without a
# DISPLAY it starts a virtual one (Xvfb :99, window manager openbox, system tray trayer at the top right).
# Arguments go to the program: /normal /minimize /hide /install
set -euo pipefail
root="$(cd "$(dirname "$0")" && pwd)"
bash "$root/build.sh"
export PATH="$root/stubs/bin:$PATH"
if [ -z "${DISPLAY:-}" ]; then
  export DISPLAY=:99
  if ! xdpyinfo -display :99 >/dev/null 2>&1; then
    Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 &
    sleep 2
    openbox >/dev/null 2>&1 &
    trayer --edge top --align right --widthtype pixel --width 100 --heighttype pixel --height 24 >/dev/null 2>&1 &
    sleep 1
  fi
fi
cd "$root/src/bin/Debug/net48"
exec mono PriroLio.exe "$@"
