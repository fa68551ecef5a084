#!/bin/bash
# Starts the web app on this machine: MariaDB with the app's user (scripts/db.sh), the stand-ins of
# the order service (127.0.0.1:5300, orders in App_Data/orders.json) and of the scale
# (127.0.0.1:1001, weight 0 kg; type a new weight and Enter on its input), then the own host on
# http://127.0.0.1:${PORT:-8080}/. The app's first request installs its tables (Settings.ini:
# InstallModules); the ERP's tables are made by the Soneta stand-in on the first ERP session.
set -e
cd "$(dirname "$0")/.."
bash scripts/db.sh
bash scripts/printer.sh
for p in Logistyka.Web/Logistyka.Web.csproj stubs/WebHost/WebHost.csproj stubs/OrderService/OrderService.csproj stubs/Scale/Scale.csproj; do
  dotnet build "$p" -v q -nologo
done
cp stubs/WebHost/bin/Debug/net48/WebHost.exe Logistyka.Web/bin/
[ -f Logistyka.Web/App_Data/orders.json ] || echo "[]" > Logistyka.Web/App_Data/orders.json
mono stubs/OrderService/bin/Debug/net48/OrderService.exe 5300 Logistyka.Web/App_Data/orders.json &
tail -f /dev/null | mono stubs/Scale/bin/Debug/net48/Scale.exe 0 &
cd Logistyka.Web
MONO_IOMAP=all exec mono bin/WebHost.exe "${PORT:-8080}" .
