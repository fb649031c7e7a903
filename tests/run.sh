#!/usr/bin/env bash
# Builds the site and runs every test (the tests start the site themselves on their own ports).
set -e
cd "$(dirname "$0")/.."
./build.sh
dotnet test tests/GRSalas.Tests --nologo -v q
