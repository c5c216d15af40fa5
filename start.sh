#!/usr/bin/env bash
# Starts the site on http://localhost:5000 with its database (created and seeded on the first
# start) and the background-job server, and the outside-service stand-ins of stubs/ on
# http://localhost:5100.
set -euo pipefail
cd "$(dirname "$0")"
npm --prefix src/BrabeTia install --no-audit --no-fund
dotnet run --project stubs/OutsideServices --urls http://localhost:5100 &
trap 'kill $!' EXIT
# Development serves the packages' static files (MudBlazor, BootstrapBlazor, blazor.server.js)
# straight from the build output.
ASPNETCORE_ENVIRONMENT=Development dotnet run --project src/BrabeTia --urls http://localhost:5000
