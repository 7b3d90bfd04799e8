#!/usr/bin/env bash
# ./run.sh test   installs what is missing, builds, and runs the tests under Xvfb.
# ./run.sh start  builds and starts the app on $DISPLAY (or an Xvfb it starts), with stubs/ on PATH.
set -euo pipefail
cd "$(dirname "$0")"

missing=""
for tool in mono Xvfb xauth; do command -v "$tool" >/dev/null || missing=yes; done
[ -e /usr/lib/mono/4.5/System.Windows.Forms.dll ] || missing=yes
if [ -n "$missing" ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-runtime mono-devel libmono-system-windows-forms4.0-cil xvfb xauth
fi

if [ -z "${DISPLAY:-}" ]; then
  display=99
  while [ -e "/tmp/.X$display-lock" ]; do display=$((display + 1)); done
  Xvfb ":$display" -screen 0 1280x900x24 -nolisten tcp >/dev/null 2>&1 &
  trap 'kill $! 2>/dev/null || true' EXIT
  export DISPLAY=":$display"
  sleep 1
fi
export PATH="$PWD/stubs:$PATH" MONO_IOMAP=all

case "${1:-}" in
  test)
    dotnet test tests ;;
  start)
    dotnet build src -nologo -v q
    # The stand-in package store starts from the sample list; uninstalls change the copy only.
    if [ -z "${APPX_PACKAGES:-}" ]; then
      export APPX_PACKAGES="$HOME/.appx-packages.json"
      [ -e "$APPX_PACKAGES" ] || cp stubs/packages.json "$APPX_PACKAGES"
    fi
    mono src/bin/Debug/net48/Bloatynosy.exe ;;
  *)
    echo "usage: ./run.sh test|start" >&2; exit 2 ;;
esac
