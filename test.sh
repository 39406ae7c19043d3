#!/usr/bin/env bash
# Installs what is missing (Mono, PostgreSQL), starts PostgreSQL with the ACE database, builds
# everything and runs the tests. Run as root on Debian.
set -euo pipefail
cd "$(dirname "$0")"

need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v pg_ctlcluster >/dev/null || need+=(postgresql)
if [ ${#need[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

version=$(ls /usr/lib/postgresql | sort -n | tail -n 1)
pg_lsclusters -h | grep -q "^$version main" || pg_createcluster "$version" main >/dev/null
pg_lsclusters -h | grep "^$version main" | grep -q online || pg_ctlcluster "$version" main start
psql_admin() { su postgres -c "psql -qtAc \"$1\""; }
[ "$(psql_admin "SELECT 1 FROM pg_roles WHERE rolname = 'ace'")" = 1 ] || psql_admin "CREATE ROLE ace LOGIN PASSWORD 'ace'"
[ "$(psql_admin "SELECT 1 FROM pg_database WHERE datname = 'ace'")" = 1 ] || su postgres -c "createdb -O ace ace"
export ACE_DB_CONNECTION="${ACE_DB_CONNECTION:-Host=127.0.0.1;Username=ace;Password=ace;Database=ace}"
PGPASSWORD=ace psql -h 127.0.0.1 -U ace -d ace -q -v ON_ERROR_STOP=1 -f stubs/ace.sql

dotnet build Ixdalin.Ace.ManagedDialogs.slnx
dotnet test tests/Tests.csproj --no-build
