#!/usr/bin/env bash
# Builds everything (build.sh) and runs all tests under Mono; the installer's form needs a display, so Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
bash build.sh
cleanup() {
	pkill -f 'SqlServer.dll --port 14331' || true
	pkill -f 'socket=tcp:127.0.0.1:19001' || true
	pkill -f 'nginx -c /tmp/wsmtests-' || true
}
cleanup
trap cleanup EXIT
MONO_IOMAP=all MONO_URI_DOTNETRELATIVEORABSOLUTE=true xvfb-run -a dotnet test tests/WebseitenMonitor.Tests/WebseitenMonitor.Tests.csproj -nologo "$@"
