#!/usr/bin/env bash
# Builds the site: the stand-in library (stubs/) into src/Bin, and the front-end packages from npm.
set -e
cd "$(dirname "$0")"
mkdir -p src/Bin
mcs -nologo -target:library -d:TRACE -r:System.dll -nowarn:618 -out:src/Bin/Ralsara.dll stubs/Ralsara.cs
npm install --no-audit --no-fund --loglevel=error
