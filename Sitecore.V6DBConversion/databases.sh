#!/usr/bin/env bash
# Creates the stand-in site's SQLite databases in site/App_Data, replacing those there (web.config names them):
# core and live have the v6 tables (Sitecore.DALSALIA's scripts), master, archive, recyclebin and security the old layout (security
# with the accounts of accounts.sql); content is a converted (v6) content database for the content steps.
# `databases.sh archive` makes archive a converted one too.
# The old databases "sqlserver" and "oracle" get master's rows through their clients (load.csx; the SQL Server stand-in
# must be running, `bash .ci/services`, and the build must have filled site/bin).
# site/temp/logs is the log folder the automatic run writes its report to.
set -euo pipefail
cd "$(dirname "$0")"
# web.config names the SQL Server stand-in by this setting
export SQLSERVER_PORT=${SQLSERVER_PORT:-14330}
DATA=site/App_Data
V6=../Sitecore.DALSALIA/scripts/SQLite
mkdir -p "$DATA" site/temp/logs
rm -f "$DATA"/*.db "$DATA"/*.db-wal "$DATA"/*.db-shm
cat "$V6/schema.sql" "$V6/security.sql" databases/core.sql | sqlite3 "$DATA/core.db"
cat "$V6/schema.sql" databases/live.sql | sqlite3 "$DATA/live.db"
# The old ones are in WAL mode: the conversion writes blobs while it reads the rows holding them.
# The base64 value of their attachment field: the numbers 1 to 200000, a line each (1,288,895 bytes).
seq 1 200000 | base64 -w0 > "$DATA/blob.b64"
for db in master archive recyclebin security; do
  (echo "PRAGMA journal_mode=WAL;"; echo ".parameter set :blob \"CAST(readfile('$DATA/blob.b64') AS TEXT)\""; cat databases/old.sql
   if [ $db = security ]; then cat databases/accounts.sql; fi) | sqlite3 "$DATA/$db.db" >/dev/null
done
# A converted (v6) database: Sitecore.DALSALIA's tables and the rows of databases/converted-<name>.sql, each quoted ID as its 16 bytes.
v6() {
  rm -f "$DATA/$1".db*
  (cat "$V6/schema.sql"; perl -pe 's/\x27(..)(..)(..)(..)-(..)(..)-(..)(..)-(....)-([0-9a-f]{12})\x27/X\x27$4$3$2$1$6$5$8$7$9$10\x27/g' "databases/converted-$1.sql") | sqlite3 "$DATA/$1.db"
}
v6 content
if [ "${1:-}" = archive ]; then v6 archive; fi
# csharp exits with 0 whatever happens: load.csx prints nothing unless it fails
out=$(csharp -r:System.Data -r:System.Xml -r:site/bin/System.Data.SQLite.dll -r:site/bin/Oracle.DataAccess.dll databases/load.csx 2>&1)
if [ -n "$out" ]; then echo "$out" >&2; exit 1; fi
# The update package (web.config's DBCT.UpgradePackageFileName) from databases/package (package.csx)
out=$(csharp -r:System.Xml -r:System.IO.Compression -r:System.IO.Compression.FileSystem -r:site/bin/Sitecore.Kernel.dll -r:site/bin/Sitecore.UpgradeFramework.Diff.dll databases/package.csx 2>&1)
if [ -n "$out" ]; then echo "$out" >&2; exit 1; fi
