#!/usr/bin/env bash
# Stand-in for the identity provider's web server: serves site/ (config.json and the logo) over
# HTTPS on 127.0.0.1 for this machine alone. The certificate, for CN=localhost, is signed by a
# throwaway CA that is added to Mono's trust store of the current user (cert-sync --user, which
# follows HOME and XDG_CONFIG_HOME). With --untrusted it serves a self-signed certificate that is
# never trusted instead. Keys stay in $IDP_CERT_DIR (default /tmp/talvifen-identity-provider).
# Usage: serve.sh PORT [--untrusted]
set -euo pipefail
port=$1
here=$(cd "$(dirname "$0")" && pwd)
dir=${IDP_CERT_DIR:-/tmp/talvifen-identity-provider}
mkdir -p "$dir"
cd "$dir"
subj=(-subj /CN=localhost -addext subjectAltName=DNS:localhost)

if [ "${2:-}" = --untrusted ]; then
    [ -f self.crt ] || openssl req -x509 -newkey rsa:2048 -nodes -days 365 -keyout self.key -out self.crt "${subj[@]}" 2>/dev/null
    crt=self.crt key=self.key
else
    if [ ! -f ca.crt ]; then
        openssl req -x509 -newkey rsa:2048 -nodes -days 365 -keyout ca.key -out ca.crt -subj "/CN=Talvifen stand-in CA" 2>/dev/null
        openssl req -newkey rsa:2048 -nodes -keyout server.key -out server.csr "${subj[@]}" 2>/dev/null
        openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 365 -copy_extensions copy -out server.crt 2>/dev/null
    fi
    cert-sync --quiet --user ca.crt
    crt=server.crt key=server.key
fi

# config.json names the logo at localhost:8443; another port gets a copy that names its own.
rm -rf "site-$port" && cp -r "$here/site" "site-$port"
sed -i "s#//localhost:8443/#//localhost:$port/#g" "site-$port/config.json"

exec python3 - "$port" "site-$port" "$crt" "$key" <<'EOF'
import functools, http.server, ssl, sys
port, site, crt, key = sys.argv[1:]
handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=site)
httpd = http.server.ThreadingHTTPServer(("127.0.0.1", int(port)), handler)
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(crt, key)
httpd.socket = context.wrap_socket(httpd.socket, server_side=True)
print("Serving https://localhost:%s/config.json" % port, flush=True)
httpd.serve_forever()
EOF
