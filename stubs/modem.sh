#!/bin/bash
# Stand-in for a GSM modem, used to run the project without hardware: links a pseudo-terminal at <link>
# (e.g. ./COM3, which Mono's SerialPort opens for "COM3") to ModemStub.exe and runs in the foreground.
# Usage: bash stubs/modem.sh <link> <imsi> <imei> <spool dir>
# The client needs LD_PRELOAD=stubs/ioctlshim.so to open the link with DtrEnable=true.
set -e
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
mkdir -p "$4"
exec socat PTY,link="$1",raw,echo=0 EXEC:"mono $here/ModemStub/bin/Debug/net48/ModemStub.exe $2 $3 $4"
