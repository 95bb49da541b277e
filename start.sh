#!/usr/bin/env bash
# Starts SmsServer with the sample configuration, on the GSM modem stand-in linked at ./COM3 (stubs/).
# Press Enter to stop it.
set -e
cd "$(dirname "$0")"
bash setup.sh
rm -f COM3
bash stubs/modem.sh ./COM3 222015555000001 356938035643809 spool &
trap 'kill $! 2>/dev/null || true' EXIT
while [ ! -e COM3 ]; do sleep 0.2; done
MONO_IOMAP=all LD_PRELOAD=$PWD/stubs/ioctlshim.so mono SmsServer/bin/Debug/net48/SmsServer.exe SmsServer/SmsServer.config.xml
