#!/bin/bash
# The label printer, a device: a CUPS queue "Etykiety" on CUPS-PDF (a PDF of each print in ~/PDF).
# Mono's System.Drawing printing needs an installed CUPS printer; the app also keeps each lot
# label as App_Data/Print/<printer>/<document>.ps.
set -e
pgrep -x cupsd >/dev/null || cupsd
for i in $(seq 1 20); do lpstat -r >/dev/null 2>&1 && break; sleep 0.5; done
lpadmin -p Etykiety -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
