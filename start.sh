#!/usr/bin/env bash
# Builds and starts the back end with the suite stand-in (Ctrl+C stops it). Installation data: run/installation, the cloud's tenants: run/cloud.
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
export MONO_REGISTRY_PATH="$PWD/run/registry"
for project in src/Backend.csproj stubs/Setup/Setup.csproj stubs/Cloud/Cloud.csproj; do
  dotnet build "$project" -c Release --nologo -v q
done
mono stubs/Setup/bin/Release/net48/Setup.exe run/installation
mono stubs/Cloud/bin/Release/net48/Cloud.exe http://localhost:9010/ run/cloud &
CLOUD=$!
trap 'kill $CLOUD 2>/dev/null' EXIT
mono src/bin/Release/net48/Backend.exe
