#!/usr/bin/env bash
# Starts the installer from out/ (it edits ./WebseitenMonitor/Web.config); under Xvfb where there is no display.
set -euo pipefail
cd "$(dirname "$0")/out"
if [ -n "${DISPLAY:-}" ]; then exec mono WebseitenMonitorInstaller.exe; fi
exec xvfb-run -a mono WebseitenMonitorInstaller.exe
