#!/usr/bin/env bash
# Builds the site, the installer and the SQL Server stand-in, and lays out the install folder out/.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build -nologo -v q 001_WebseitenMonitor/WebseitenMonitor.csproj
dotnet build -nologo -v q 002_WebseitenMonitorInstaller/WebseitenMonitorInstaller.csproj
dotnet build -nologo -v q stubs/SqlServer/SqlServer.csproj
rm -rf out
mkdir -p out/WebseitenMonitor/bin
cp 002_WebseitenMonitorInstaller/bin/Debug/net48/WebseitenMonitorInstaller.exe out/
(cd 001_WebseitenMonitor/src && find . \( -name '*.aspx' -o -name '*.asax' -o -name 'Web.config' -o -path './img/*' -o -name '*.js' \) -type f \
	-exec cp --parents {} ../../out/WebseitenMonitor/ \;)
cp 001_WebseitenMonitor/bin/Debug/net48/WebseitenMonitor.dll 001_WebseitenMonitor/bin/Debug/net48/log4net.dll out/WebseitenMonitor/bin/
