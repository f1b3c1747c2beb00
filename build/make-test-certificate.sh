#!/usr/bin/env bash
# Makes the test code-signing certificates of the build (once): a test root CA "Torritix Test Root CA" and a
# code-signing certificate "Torritix Inc." issued by it. They stand in for Torritix's real Authenticode
# certificate; the service trusts the CA through the setting Torritix.Verification.TrustedCaFile.
# Usage: make-test-certificate.sh <folder>   (writes TorritixTestCA.pem, TorritixCodeSigning.pem/.key)
set -euo pipefail
target="$1"
[ -f "$target/TorritixCodeSigning.key" ] && exit 0

mkdir -p "$(dirname "$target")"
work="$(mktemp -d "${target%/}.tmp.XXXXXX")"
trap 'rm -rf "$work"' EXIT
cat > "$work/openssl.cnf" <<'CNF'
[req]
distinguished_name = dn
[dn]
[ca_ext]
basicConstraints = critical,CA:TRUE
keyUsage = critical,keyCertSign,cRLSign
subjectKeyIdentifier = hash
[code_signing_ext]
basicConstraints = CA:FALSE
keyUsage = critical,digitalSignature
extendedKeyUsage = codeSigning
authorityKeyIdentifier = keyid
subjectKeyIdentifier = hash
CNF
openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -config "$work/openssl.cnf" -extensions ca_ext \
    -subj "/CN=Torritix Test Root CA/O=Torritix Inc." \
    -keyout "$work/TorritixTestCA.key" -out "$work/TorritixTestCA.pem" 2>/dev/null
openssl req -newkey rsa:2048 -nodes -config "$work/openssl.cnf" \
    -subj "/CN=Torritix Inc./O=Torritix Inc." \
    -keyout "$work/TorritixCodeSigning.key" -out "$work/TorritixCodeSigning.csr" 2>/dev/null
openssl x509 -req -days 3650 -in "$work/TorritixCodeSigning.csr" -CA "$work/TorritixTestCA.pem" \
    -CAkey "$work/TorritixTestCA.key" -CAcreateserial -extfile "$work/openssl.cnf" -extensions code_signing_ext \
    -out "$work/TorritixCodeSigning.pem" 2>/dev/null
rm -f "$work/TorritixCodeSigning.csr" "$work/openssl.cnf"

# Several projects may build at once: the first rename wins, the others keep its certificates.
mv -T "$work" "$target" 2>/dev/null || true
