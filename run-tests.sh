#!/bin/bash
# The test command: builds the native stand-ins the tests load and the whole solution, then runs every test.
set -e
cd "$(dirname "$0")"

mkdir -p stubs/iiddrv30_pro/bin stubs/Max2Device/bin
gcc -O2 -Wall -shared -fPIC -o stubs/iiddrv30_pro/bin/iiddrv30_pro.dll stubs/iiddrv30_pro/iiddrv30_pro.c
gcc -O2 -Wall -o stubs/Max2Device/bin/max2device stubs/Max2Device/max2device.c -lm
gcc -O2 -Wall -shared -fPIC -o stubs/Max2Device/bin/ptyshim.so stubs/Max2Device/ptyshim.c -ldl

# Every project, the program and the modules the tests do not reference included.
dotnet build ElneRa.sln

# The shim gives the MAX II stand-in's pseudo-terminal the modem lines SerialPort sets.
LD_PRELOAD="$PWD/stubs/Max2Device/bin/ptyshim.so" dotnet test ElneRa.sln --no-build
