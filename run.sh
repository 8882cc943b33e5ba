#!/usr/bin/env bash
# ./run.sh start  installs what is missing (Debian's packages), builds sysBaseDAL and the stand-ins into src/Bin,
#                 lays a fresh SysBase on PostgreSQL, empties the upload folders and serves the site on http://127.0.0.1:8080/
# ./run.sh test   the same, then runs the tests against it
set -euo pipefail
cd "$(dirname "$0")"
export DEBIAN_FRONTEND=noninteractive
apt-get update -qq
apt-get install -y -qq mono-devel mono-fastcgi-server4 nginx postgresql curl > /dev/null
dotnet build sysBaseDAL -v q -nologo
dotnet build stubs -v q -nologo

# SQL Server stand-in: PostgreSQL with a fresh SysBase
pg_ctlcluster 15 main status > /dev/null || pg_ctlcluster 15 main start
su postgres -c "psql -q -v ON_ERROR_STOP=1" <<'SQL'
drop database if exists "SysBase" with (force);
drop role if exists sysbase;
create role sysbase login password 'sysbase';
create database "SysBase" owner sysbase encoding 'UTF8' template template0;
SQL
PGPASSWORD=sysbase psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U sysbase -d SysBase -f stubs/SysBase.sql
rm -rf src/Base/FileUpload/Files src/Base/imageUpload

# the site: fastcgi-mono-server4 behind nginx, both on 127.0.0.1
mkdir -p .run
[ -f .run/nginx.pid ] && nginx -p "$PWD/" -c nginx.conf -s stop 2> /dev/null || true
[ -f .run/mono.pid ] && kill "$(cat .run/mono.pid)" 2> /dev/null || true
sleep 1
nohup fastcgi-mono-server4 --applications=/:"$PWD/src" --socket=tcp:127.0.0.1:9000 > .run/mono.log 2>&1 &
echo $! > .run/mono.pid
nginx -p "$PWD/" -c nginx.conf
for i in $(seq 120); do
    curl -sf -o /dev/null "http://127.0.0.1:8080/Base/FileUpload/FileUpload.aspx?fileType=acc&iformid=0&tablename=none&irecno=0" && break
    sleep 1
done
echo "site: http://127.0.0.1:8080/Base/FileUpload/FileUpload.aspx?fileType=acc&iformid=1001&tablename=SaleOrder&irecno=1&usetype=edit"

if [ "${1:-start}" = test ]; then
    dotnet test tests/FileUpload.Tests -nologo
fi
