#!/usr/bin/env bash
# Builds the site and runs every test (the tests build and start the site themselves, on their own ports).
set -e
cd "$(dirname "$0")/.."
dotnet test tests/GRSalas.Tests --nologo -v q
