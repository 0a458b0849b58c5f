#!/usr/bin/env bash
# Builds and runs all tests. Starts a private MariaDB server on 127.0.0.1:3307 for the MySQL
# importer tests (database and user "jalrenor") and stops it afterwards.
set -uo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dir=$(mktemp -d /tmp/jalrenor-mariadb.XXXXXX)
mariadb-install-db --user=root --datadir="$dir/data" --auth-root-authentication-method=socket >/dev/null
mariadbd --user=root --datadir="$dir/data" --socket="$dir/sock" --pid-file="$dir/pid" \
  --port=3307 --bind-address=127.0.0.1 --lower-case-table-names=1 --skip-name-resolve >"$dir/log" 2>&1 &
for _ in $(seq 60); do [ -S "$dir/sock" ] && break; sleep 0.5; done
mariadb --socket="$dir/sock" -uroot -e "CREATE DATABASE jalrenor; CREATE USER 'jalrenor'@'%' IDENTIFIED BY 'jalrenor'; GRANT ALL ON jalrenor.* TO 'jalrenor'@'%';"
dotnet test JalreNor.slnx "$@"
rc=$?
kill "$(cat "$dir/pid")" 2>/dev/null; wait 2>/dev/null
rm -rf "$dir"
exit $rc
