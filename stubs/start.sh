#!/usr/bin/env bash
# Starts InsightConnect here: builds the modem-line shim, starts the simulated tool (stubs/ToolSimulator) for the
# chosen family on a pty, and runs the app in the HeadlessHost (stand-in for the MAUI platform) with the port
# setting and LD_PRELOAD. Usage: stubs/start.sh [qx|rts|clutch|accessory|none]
# While it runs, `echo eor > $INSIGHT_RUN/tool.in` makes the tool push a cycle result (other tool commands likewise);
# the tool's output goes to $INSIGHT_RUN/tool.log.
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
family="${1:-qx}"
export INSIGHT_RUN="${INSIGHT_RUN:-${TMPDIR:-/tmp}/insightconnect-run}"
export INSIGHT_TOOL_FAMILY="$family" INSIGHT_TOOL_PORT="$INSIGHT_RUN/tool-port"
mkdir -p "$INSIGHT_RUN" "$root/stubs/modemlines/bin"
gcc -shared -fPIC -o "$root/stubs/modemlines/bin/libmodemlines.so" "$root/stubs/modemlines/modemlines.c" -ldl
dotnet build "$root/stubs/HeadlessHost/HeadlessHost.csproj" -nologo -v q >&2
if [ "$family" != none ]; then
    dotnet build "$root/stubs/ToolSimulator/ToolSimulator.csproj" -nologo -v q >&2
    rm -f "$INSIGHT_RUN/tool.in" "$INSIGHT_TOOL_PORT"
    mkfifo "$INSIGHT_RUN/tool.in"
    exec 3<>"$INSIGHT_RUN/tool.in"
    dotnet "$root/stubs/ToolSimulator/bin/Debug/net10.0/ToolSimulator.dll" "$family" "$INSIGHT_TOOL_PORT" \
        <&3 >"$INSIGHT_RUN/tool.log" 2>&1 &
    tool=$!
    trap 'echo quit >&3; wait $tool 2>/dev/null || true' EXIT
    for _ in $(seq 100); do [ -e "$INSIGHT_TOOL_PORT" ] && break; sleep 0.1; done
fi
LD_PRELOAD="$root/stubs/modemlines/bin/libmodemlines.so" dotnet "$root/stubs/HeadlessHost/bin/Debug/net10.0/HeadlessHost.dll"
