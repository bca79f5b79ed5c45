#!/usr/bin/env bash
# Installs PostgreSQL 15 and orafce when missing, starts the cluster and recreates
# database poa (role poa, password poa) with orafce, stubs/oracle-compat.sql and db/schema.sql.
set -euo pipefail
cd "$(dirname "$0")/.."
if ! command -v pg_ctlcluster >/dev/null || [ ! -f /usr/share/postgresql/15/extension/orafce.control ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql-15 postgresql-15-orafce >/dev/null
fi
pg_lsclusters -h | grep -q '^15 *main' || pg_createcluster 15 main >/dev/null
pg_ctlcluster 15 main start >/dev/null 2>&1 || pg_ctlcluster 15 main status >/dev/null
for i in $(seq 1 30); do su postgres -c "pg_isready -q -h 127.0.0.1 -p 5432" && break; sleep 1; done
psql_pg() { su postgres -c "PGOPTIONS=-cclient_min_messages=warning psql -q -v ON_ERROR_STOP=1 $*"; }
psql_pg "-c \"DROP DATABASE IF EXISTS poa WITH (FORCE)\""
psql_pg "-c \"DROP ROLE IF EXISTS poa\""
psql_pg "-c \"CREATE ROLE poa LOGIN SUPERUSER PASSWORD 'poa'\""
psql_pg "-c \"CREATE DATABASE poa OWNER poa\""
export PGPASSWORD=poa
for f in "CREATE EXTENSION orafce" stubs/oracle-compat.sql db/schema.sql; do
  if [ -f "$f" ]; then
    psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U poa -d poa -c "SET client_min_messages = warning" -f "$f"
  else
    psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U poa -d poa -c "$f"
  fi
done
echo "database poa ready"
