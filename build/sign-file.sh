#!/usr/bin/env bash
# Signs a PE file (DLL/EXE) in place with the build's test code-signing certificate (Authenticode, SHA-256),
# replacing an older signature.
# Usage: sign-file.sh <certificate folder> <file>
set -euo pipefail
certs="$1"
file="$2"
tmp="$file.signing"
rm -f "$tmp"
if osslsigncode verify -in "$file" >/dev/null 2>&1; then
    osslsigncode remove-signature -in "$file" -out "$tmp" >/dev/null
    mv -f "$tmp" "$file"
fi
osslsigncode sign -certs "$certs/TorritixCodeSigning.pem" -key "$certs/TorritixCodeSigning.key" -h sha256 \
    -n "Torritix module" -in "$file" -out "$tmp" >/dev/null
mv -f "$tmp" "$file"
