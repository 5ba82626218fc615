#!/usr/bin/env bash
# Creates the stand-in site's SQLite databases in site/App_Data, replacing those there (web.config names them):
# core and live have the v6 tables (010's scripts), master, archive, recyclebin and security the old layout.
# site/temp/logs is the log folder the automatic run writes its report to.
set -euo pipefail
cd "$(dirname "$0")"
DATA=site/App_Data
V6=../010_SitecoreDALSALIA/src/scripts/SQLite
mkdir -p "$DATA" site/temp/logs
rm -f "$DATA"/*.db
cat "$V6/schema.sql" "$V6/security.sql" databases/core.sql | sqlite3 "$DATA/core.db"
cat "$V6/schema.sql" databases/live.sql | sqlite3 "$DATA/live.db"
for db in master archive recyclebin security; do
  sqlite3 "$DATA/$db.db" < databases/old.sql
done
