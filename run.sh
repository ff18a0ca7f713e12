#!/usr/bin/env bash
# BelveNex Management Server: install what is needed, start the database(s), then test or start the server.
#   ./run.sh test    builds and runs the tests
#   ./run.sh start   starts BPAS_MAN against MariaDB (Ctrl+C stops it)
set -euo pipefail
cd "$(dirname "$0")"

need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v mysqld >/dev/null || need+=(mariadb-server)
[ "${1:-test}" = test ] && ! command -v pg_ctlcluster >/dev/null && need+=(postgresql)
if [ ${#need[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

# MariaDB, with the database and user that the settings' default connection string names
if ! mysqladmin ping >/dev/null 2>&1; then
    (service mariadb start || service mysql start) >/dev/null
fi
for i in $(seq 30); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
mysql -u root <<SQL
CREATE DATABASE IF NOT EXISTS bpas;
CREATE DATABASE IF NOT EXISTS bpas_test;
CREATE USER IF NOT EXISTS 'bpas'@'localhost' IDENTIFIED BY 'bpas';
CREATE USER IF NOT EXISTS 'bpas'@'127.0.0.1' IDENTIFIED BY 'bpas';
GRANT ALL ON bpas.* TO 'bpas'@'localhost';
GRANT ALL ON bpas.* TO 'bpas'@'127.0.0.1';
GRANT ALL ON bpas_test.* TO 'bpas'@'localhost';
GRANT ALL ON bpas_test.* TO 'bpas'@'127.0.0.1';
SQL

case "${1:-test}" in
    test)
        # PostgreSQL too, for the tests of the PostgreSQLORM data store
        pg_isready -q 2>/dev/null || service postgresql start >/dev/null
        for i in $(seq 30); do pg_isready -q && break; sleep 1; done
        su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname = 'bpas'\"" | grep -q 1 ||
            su postgres -c "psql -qc \"CREATE ROLE bpas LOGIN PASSWORD 'bpas'\""
        su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = 'bpas_test'\"" | grep -q 1 ||
            su postgres -c "createdb -O bpas bpas_test"
        dotnet test tests/BPAS_MAN.Tests
        ;;
    start)
        dotnet build src/BPAS_MAN.csproj -c Release -o out
        # the script adds only what is missing, so a database laid by an earlier version gets the new columns
        mysql -u root bpas < out/Schema/mariadb.sql
        exec mono out/BPAS_MAN.exe
        ;;
esac
