#!/bin/bash
# Builds the solution and runs every test (net48 under Mono).
set -e
cd "$(dirname "$0")/.."
dotnet build Logistyka.slnx
dotnet test Logistyka.slnx --no-build
