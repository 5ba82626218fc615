#!/usr/bin/env bash
# Registers the Oracle client stand-in the way the real client's installer does, under
# HKLM\Software\Oracle\ODP.NET\<version>, where the migrate library looks for installed versions. Mono keeps HKLM in
# files under /etc/mono/registry/LocalMachine (key names lower-cased). The assembly itself is built beside each program
# that loads it. Run as root.
set -euo pipefail
VERSION=2.112.1.0
KEY=/etc/mono/registry/LocalMachine/software/oracle/odp.net/$VERSION
mkdir -p "$KEY"
cat > "$KEY/values.xml" <<XML
<values>
<value name="DllPath"
type="string">$(cd "$(dirname "$0")" && pwd)/bin/Debug</value>
</values>
XML
