#!/usr/bin/env bash
# Installs what is missing (Mono, Firebird 3, Xvfb, curl, Node, the German locale)
# and the relay stand-in's packages, starts Firebird and creates the
# project's database from db/. Run as root; safe to run again.
set -euo pipefail
cd "$(dirname "$0")/.."

packages=()
command -v mono >/dev/null || packages+=(mono-complete)
command -v isql-fb >/dev/null || packages+=(firebird3.0-server firebird3.0-utils)
[ -x /usr/sbin/fbguard ] || packages+=(firebird3.0-server)
command -v Xvfb >/dev/null || packages+=(xvfb)
command -v curl >/dev/null || packages+=(curl)
command -v node >/dev/null || packages+=(nodejs npm)
locale -a 2>/dev/null | grep -qi '^de_DE.utf8$' || packages+=(locales)
if [ ${#packages[@]} -gt 0 ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${packages[@]}"
fi
# The relay stand-in's packages.
[ -d stubs/relay/node_modules ] || npm ci --prefix stubs/relay --no-audit --no-fund
if ! locale -a 2>/dev/null | grep -qi '^de_DE.utf8$'; then
  sed -i 's/^# *de_DE.UTF-8 UTF-8/de_DE.UTF-8 UTF-8/' /etc/locale.gen
  grep -q '^de_DE.UTF-8 UTF-8' /etc/locale.gen || echo 'de_DE.UTF-8 UTF-8' >> /etc/locale.gen
  locale-gen >/dev/null
fi

# No systemd here: Firebird's guard is started by hand unless the server already listens.
if ! (exec 3<>/dev/tcp/127.0.0.1/3050) 2>/dev/null; then
  mkdir -p /run/firebird3.0 && chown firebird:firebird /run/firebird3.0
  su -s /bin/sh firebird -c "/usr/sbin/fbguard -daemon -forever"
  for _ in $(seq 1 30); do (exec 3<>/dev/tcp/127.0.0.1/3050) 2>/dev/null && break; sleep 1; done
fi
bash db/create.sh
