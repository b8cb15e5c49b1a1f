#!/usr/bin/env bash
# ./run.sh build | start | test
#   build: installs the Debian packages when missing and builds the web service into src/bin/.
#   start: builds, loads stubs/staffapp.sql afresh into MariaDB, starts the SQL Server stand-in of stubs/,
#          then serves http://127.0.0.1:8080/WebService.asmx until stopped (Ctrl-C).
#   test:  builds, starts what the tests need, runs them, and stops what it started.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
packages=(mono-fastcgi-server4 nginx-light libmono-system-web-services4.0-cil libmono-system-web-extensions4.0-cil
          libmono-system-data4.0-cil libmono-system-drawing4.0-cil libgdiplus mariadb-server)
started=()
started_mariadb=

build() {
    local missing=()
    for package in "${packages[@]}"; do
        dpkg -s "$package" >/dev/null 2>&1 || missing+=("$package")
    done
    if [ ${#missing[@]} -gt 0 ]; then
        apt-get update -q
        DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${missing[@]}"
    fi
    dotnet build -nologo -v q src/StaffAppWebService.csproj
    dotnet build -nologo -v q stubs/SqlServerStandIn.csproj
}

stop() {
    for pid in "${started[@]}"; do
        kill "$pid" 2>/dev/null || true
    done
    wait 2>/dev/null || true
    if [ -n "$started_mariadb" ]; then service mariadb stop; fi
}

# Runs a command once a second, for up to a minute, until it succeeds.
await() {
    local what=$1
    shift
    for _ in $(seq 60); do
        "$@" >/dev/null 2>&1 && return 0
        sleep 1
    done
    echo "$what did not start; see .run/" >&2
    return 1
}

serve() {
    trap stop EXIT
    mkdir -p .run
    if ! mariadb-admin ping >/dev/null 2>&1; then
        service mariadb start
        started_mariadb=1
    fi
    mariadb <stubs/staffapp.sql
    dotnet stubs/bin/Debug/net10.0/SqlServerStandIn.dll >.run/standin.log 2>&1 &
    started+=($!)
    await "the SQL Server stand-in" bash -c 'echo >/dev/tcp/127.0.0.1/1433'
    fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:9000 >.run/fastcgi.log 2>&1 &
    started+=($!)
    nginx -p "$root/" -c "$root/host/nginx.conf" -g 'daemon off;' &
    started+=($!)
    await "the web service" curl -sf http://127.0.0.1:8080/WebService.asmx
}

case "${1:-}" in
    build) build ;;
    start) build; serve; echo "serving http://127.0.0.1:8080/WebService.asmx"; wait ;;
    test) build; serve; dotnet test tests/StaffAppWebService.Tests.csproj ;;
    *) echo "usage: $0 build|start|test" >&2; exit 2 ;;
esac
