#!/usr/bin/env bash
# Runs pioutil against two stand-in PIO-9216 instruments (stubs/PIO9216Instrument), serial
# numbers 9216A001 and 9216A002, passing on pioutil's arguments. The stand-ins are started on the
# first run and keep running, with their settings, for the runs after it; what they are told goes
# to $PIO9216_STANDIN_DIR/instruments.log (/tmp/pio9216-standin by default).
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
dir="${PIO9216_STANDIN_DIR:-/tmp/pio9216-standin}"
log="$dir/instruments.log"

if ! { [ -f "$dir/pid" ] && kill -0 "$(cat "$dir/pid")" 2>/dev/null; }; then
    mkdir -p "$dir"
    dotnet build -v q -nologo "$root/stubs/PIO9216Instrument" >/dev/null
    nohup dotnet "$root/stubs/PIO9216Instrument/bin/Debug/net10.0/PIO9216Instrument.dll" \
        "$dir" 9216A001 9216A002 >"$log" 2>&1 &
    echo $! >"$dir/pid"
    for _ in $(seq 100); do grep -q '^EVDAVIO_SERIAL_PORTS=' "$log" && break; sleep 0.1; done
fi

export EVDAVIO_SERIAL_PORTS="$dir/9216A001,$dir/9216A002"
exec dotnet run --project "$root/ElviTor/src/pioutil" -- "$@"
