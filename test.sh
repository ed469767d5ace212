#!/usr/bin/env bash
# Builds and starts the site with start.sh, runs the tests against it, then stops what it started.
set -uo pipefail
cd "$(dirname "$0")"
mkdir -p run
# The test's own stand-in for the report pages of the larger program, for this run only.
cp tests/StoreReport.aspx site/
./start.sh >run/start.log 2>&1 &
site=$!
trap 'kill $site; wait $site; rm -f site/StoreReport.aspx' EXIT
for _ in $(seq 180); do curl -sf -o /dev/null http://127.0.0.1:8080/Login.aspx && break; sleep 1; done
dotnet test tests 2>&1 | tee run/test.log
status=${PIPESTATUS[0]}
grep -o 'Failed: *[0-9]*, Passed: *[0-9]*' run/test.log | tail -1 | awk -F'[:, ]+' '{print $4 " passed, " $2 " failed"}'
exit "$status"
