#!/bin/bash
# The label printer, a device: a CUPS queue "Etykiety" on CUPS-PDF, which writes a PDF of each print
# into the web app's Logistyka.Web/App_Data/Print, named after its job. Mono's System.Drawing
# printing needs an installed CUPS printer.
set -e
cd "$(dirname "$0")/.."
sed -i -e "s|^Out .*|Out $PWD/Logistyka.Web/App_Data/Print|" -e "s|^#\?Label .*|Label 1|" /etc/cups/cups-pdf.conf
lpstat -r 2>/dev/null | grep -q "is running" || cupsd
for i in $(seq 1 20); do lpstat -r 2>/dev/null | grep -q "is running" && break; sleep 0.5; done
lpadmin -p Etykiety -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
