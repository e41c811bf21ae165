#!/usr/bin/env bash
# Builds and runs the tests (each run prepares its own stand-in installation in a temporary folder).
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
export MONO_REGISTRY_PATH="$PWD/run/test-registry"
dotnet test tests/Backend.Tests --nologo "$@"
