#!/bin/bash
# Starts MariaDB if it isn't running and makes the user the tests and the web app use (worm/worm).
set -e
mysqladmin ping >/dev/null 2>&1 || service mariadb start || (mysqld_safe >/dev/null 2>&1 &) 
for i in $(seq 1 30); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
mysql -e "CREATE USER IF NOT EXISTS 'worm'@'127.0.0.1' IDENTIFIED BY 'worm';
CREATE USER IF NOT EXISTS 'worm'@'localhost' IDENTIFIED BY 'worm';
GRANT ALL ON *.* TO 'worm'@'127.0.0.1'; GRANT ALL ON *.* TO 'worm'@'localhost'; FLUSH PRIVILEGES;"
