#!/usr/bin/env bash
# Stand-in setup for the Microsoft 365 sign-in / Graph stand-in (m365signin.py): makes a certificate
# authority and a server certificate for the Microsoft host names, makes the authority trusted by the
# system and by Mono, and maps the host names to 127.0.0.1. Run as root; safe to run again.
set -euo pipefail
STATE="${M365_SIGNIN_STATE:-/var/lib/m365signin}"
HOSTS=(login.microsoftonline.com graph.microsoft.com)
mkdir -p "$STATE"
cd "$STATE"

# The authority is kept once made, so stores that trust it stay right across runs.
if [ ! -s ca.crt ] || [ ! -s ca.key ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 -keyout ca.key -out ca.crt \
    -subj "/CN=QuavaVex M365 stand-in CA" \
    -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
  rm -f server.crt
fi
if [ ! -s server.crt ] || [ ! -s server.key ]; then
  san=$(printf 'DNS:%s,' "${HOSTS[@]}")
  openssl req -newkey rsa:2048 -nodes -sha256 -keyout server.key -out server.csr -subj "/CN=${HOSTS[0]}" 2>/dev/null
  printf 'subjectAltName=%s\nbasicConstraints=CA:FALSE\nkeyUsage=critical,digitalSignature,keyEncipherment\nextendedKeyUsage=serverAuth\n' \
    "${san%,}" > server.ext
  openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 825 -sha256 \
    -extfile server.ext -out server.crt 2>/dev/null
  rm -f server.csr server.ext
fi
chmod 600 ca.key server.key

# Trust: the system store (curl, OpenSSL) and Mono's store (MSAL, Azure.Identity and Graph under Mono).
install -m 644 ca.crt /usr/local/share/ca-certificates/quavavex-m365-standin.crt
update-ca-certificates >/dev/null 2>&1
if command -v cert-sync >/dev/null; then
  cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
else
  echo "setup.sh: cert-sync not found (install mono-runtime first); Mono will not trust the stand-in" >&2
fi

# Host names to loopback, once each.
for h in "${HOSTS[@]}"; do
  grep -qE "^127\.0\.0\.1[[:space:]]+([^#]*[[:space:]])?$h([[:space:]]|\$)" /etc/hosts || echo "127.0.0.1 $h" >> /etc/hosts
done
echo "M365 stand-in set up: certificates in $STATE, ${HOSTS[*]} -> 127.0.0.1"
