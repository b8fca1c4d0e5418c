#!/usr/bin/env bash
# Builds every part, example, stub and the tests with the .NET SDK (net48 reference assemblies
# from NuGet), then runs the tests under Mono; the last line says how many passed and failed.
# They run in Japan's time zone, so that local time and UTC differ.
set -e
cd "$(dirname "$0")"
dotnet build Backend.slnx -nologo -v quiet
TZ=Asia/Tokyo mono tests/Evnevo.Tests/bin/Debug/Evnevo.Tests.exe
