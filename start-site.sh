#!/usr/bin/env bash
# Builds and starts the web access on http://127.0.0.1:$PORT (default 8080): prepares it the way the installer does
# (stored setup, OLE registration, Firebird database, global options) and serves it with mono-fastcgi-server4 behind
# nginx. Its data stays in .run/ between starts. Ctrl-C stops it.
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
RUN=$ROOT/.run
SITE=$ROOT/005_CysarenWebAccessMvc
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9001}
mkdir -p "$RUN/eventlog" "$RUN/data"

export MONO_IOMAP=all
export MONO_THREADS_SUSPEND=coop                # Firebird embedded spins on detach when a suspend signal hits it
export CYSAREN_DATA_ROOT=$RUN/data                 # WebAccessConfig, StoredSetup.xml, WEBACCESS.FDB, error reports, debug logs
export SPACEOBSERVER_DATA=$RUN/sos                 # the scanning-server stand-in
export CYSAREN_ACCOUNTS_FILE=${CYSAREN_ACCOUNTS_FILE:-$ROOT/stubs/AccountManagement/accounts.xml}
export INETSRV_CONFIG=$RUN/applicationHost.config  # the IIS stand-in
export MONO_REGISTRY_PATH=$RUN/registry
export MONO_EVENTLOG_TYPE=local:$RUN/eventlog
export CYSAREN_BUGREPORT_URL=${CYSAREN_BUGREPORT_URL:-http://127.0.0.1:${BUGREPORT_PORT:-8025}/bugrepmailer.php}   # error reports and debug logs go to
export CYSAREN_SMTP=127.0.0.1:${SMTP_PORT:-2525}                                          # stubs/BugReportReceiver

[ "${SKIP_BUILD:-}" = 1 ] || dotnet build Cysaren.slnx -nologo -v q

# What "Configure your website" writes: the site, and the account that becomes administrator.
DATA="$CYSAREN_DATA_ROOT/CYSAREN Software/SpaceObServer Web Access"
if [ ! -f "$DATA/StoredSetup.xml" ]; then
  mkdir -p "$DATA"
  cat > "$DATA/StoredSetup.xml" <<XML
<Dialogs>
  <ConfigIIS installDir="$SITE" customWebsite="True" webSiteName="SpaceObServer Web Access" webSiteId="2" appName="" address="127.0.0.1" port="$PORT" hostName="" appPool="SpaceObServerWebAccess"><Protocol>http</Protocol></ConfigIIS>
  <AdminRole name="${WEBACCESS_ADMIN:-.\\admin}" />
  <UninstallIIS keepSettings="False" />
  <AppData buildtarget="Full" />
</Dialogs>
XML
fi
# One switch a run, in the installer's order (a run takes its switches in a fixed order of its own).
for SWITCH in /REGISTEROLE /CREATEORUPDATEFIREBIRD /CREATEGLOBALOPTIONS; do
  (cd "$SITE/bin" && xvfb-run -a mono CustomSetup.exe $SWITCH)
done

sed -e "s|@RUN@|$RUN|g" -e "s|@SITE@|$SITE|g" -e "s|@PORT@|$PORT|g" -e "s|@FCGI_PORT@|$FCGI_PORT|g" nginx.conf > "$RUN/nginx.conf"
python3 stubs/BugReportReceiver/receiver.py "$RUN/received" ${BUGREPORT_PORT:-8025} ${SMTP_PORT:-2525} > "$RUN/receiver.log" 2>&1 &
RECEIVER=$!
fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:$FCGI_PORT > "$RUN/fastcgi.log" 2>&1 &
FCGI=$!
nginx -c "$RUN/nginx.conf" &
NGINX=$!
# The Mono server does not always end on SIGTERM once the site has run: it gets 10 seconds, then SIGKILL.
trap 'kill $NGINX $FCGI $RECEIVER 2> /dev/null; for i in {1..10}; do kill -0 $FCGI 2> /dev/null && sleep 1; done; kill -9 $FCGI 2> /dev/null; wait 2> /dev/null' EXIT INT TERM
echo "SpaceObServer Web Access: http://127.0.0.1:$PORT/Auth/Login   (Ctrl-C stops it; logs in $RUN, sent reports in $RUN/received)"
wait
