#!/usr/bin/env bash
# Builds everything and runs all tests. As root: starts PostgreSQL (with the role and database of
# the DBAccess tests) and the web example, which is stopped again at the end.
set -euo pipefail
cd "$(dirname "$0")"

pg=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_lsclusters -h | grep -q "^$pg main" || pg_createcluster "$pg" main
pg_lsclusters -h | grep -q "^$pg main .* online" || pg_ctlcluster "$pg" main start
psql_admin() { (cd / && su postgres -c "psql -v ON_ERROR_STOP=1 -tAc \"$1\""); }
[ "$(psql_admin "select 1 from pg_roles where rolname='cybetia'")" = 1 ] || psql_admin "create role cybetia login password 'cybetia'"
[ "$(psql_admin "select 1 from pg_database where datname='cybetia_test'")" = 1 ] || psql_admin "create database cybetia_test owner cybetia"

dotnet build CybeTia.slnx
trap 'bash examples/Web/web.sh stop' EXIT
bash examples/Web/web.sh start
dotnet test tests --no-build
