#!/usr/bin/env bash
# Builds BaseLib and runs all its tests.
set -euo pipefail
cd "$(dirname "$0")"

dotnet test BaseLib.slnx
