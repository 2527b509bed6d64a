#!/usr/bin/env bash
# Stand-in start script: runs the Microsoft 365 sign-in / Graph stand-in (m365signin.py) in the background
# on 127.0.0.1:443 (root), after setup.sh, and waits until it answers. `start.sh stop` stops it.
set -euo pipefail
HERE="$(cd "$(dirname "$0")" && pwd)"
STATE="${M365_SIGNIN_STATE:-/var/lib/m365signin}"
if [ "${1:-}" = stop ]; then
  if [ -s "$STATE/server.pid" ] && kill "$(cat "$STATE/server.pid")" 2>/dev/null; then
    while kill -0 "$(cat "$STATE/server.pid")" 2>/dev/null; do sleep 0.1; done
  fi
  rm -f "$STATE/server.pid"; exit 0
fi
[ -s "$STATE/server.crt" ] || bash "$HERE/setup.sh"
if [ -s "$STATE/server.pid" ] && kill -0 "$(cat "$STATE/server.pid")" 2>/dev/null; then
  echo "M365 stand-in already running (pid $(cat "$STATE/server.pid"))"; exit 0
fi
nohup python3 "$HERE/m365signin.py" >>"$STATE/server.log" 2>&1 &
echo $! > "$STATE/server.pid"
for _ in $(seq 50); do
  if curl -sf -o /dev/null "https://login.microsoftonline.com/common/discovery/instance?api-version=1.1"; then
    echo "M365 stand-in running (pid $(cat "$STATE/server.pid"), log $STATE/server.log)"; exit 0
  fi
  kill -0 "$(cat "$STATE/server.pid")" 2>/dev/null || break
  sleep 0.2
done
echo "M365 stand-in did not start; see $STATE/server.log" >&2
tail -n 20 "$STATE/server.log" >&2
exit 1
