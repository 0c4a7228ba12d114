-- MivaLia database: schema, app user and login procedure.
-- Run as the MariaDB root user:  mariadb < MivaLia/db/mivalia.sql
-- Safe to run more than once.

-- Tables and the procedure's parameters all take the database's collation
-- (mixing collations makes `column = parameter` fail with error 1267).
CREATE DATABASE IF NOT EXISTS mivalia
  CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

-- App account, reachable over TCP from this machine.
CREATE USER IF NOT EXISTS 'mivalia'@'localhost' IDENTIFIED BY 'mivalia';
CREATE USER IF NOT EXISTS 'mivalia'@'127.0.0.1' IDENTIFIED BY 'mivalia';
GRANT ALL PRIVILEGES ON mivalia.* TO 'mivalia'@'localhost';
GRANT ALL PRIVILEGES ON mivalia.* TO 'mivalia'@'127.0.0.1';
FLUSH PRIVILEGES;

USE mivalia;

-- App version / update info (Version = the app's assembly version).
CREATE TABLE IF NOT EXISTS `0_app_init` (
  AppName    VARCHAR(50)  NOT NULL PRIMARY KEY,
  ServerName VARCHAR(100),
  Version    VARCHAR(20),
  OTAURL     VARCHAR(255),
  ExtStr     VARCHAR(255)
) ENGINE=InnoDB;

INSERT IGNORE INTO `0_app_init` (AppName, ServerName, Version, OTAURL, ExtStr)
VALUES ('MivaLia', 'mivalia', '1.0.0.0', '', '');

-- Staff accounts (no rows; tests insert them).
CREATE TABLE IF NOT EXISTS app_user (
  user       VARCHAR(20) NOT NULL PRIMARY KEY,
  phone      VARCHAR(13),                       -- 010-0000-0000
  pw         VARCHAR(20),
  check_pw   VARCHAR(5)  NOT NULL DEFAULT 'TRUE', -- 'TRUE' / 'FALSE'
  cgroup     VARCHAR(20),
  department VARCHAR(50),
  gb         VARCHAR(10) NOT NULL DEFAULT '0'
) ENGINE=InnoDB;

-- Warehouses (no rows).
CREATE TABLE IF NOT EXISTS warehouse (
  sname VARCHAR(50) NOT NULL PRIMARY KEY
) ENGINE=InnoDB;

-- Members registered at a warehouse.
CREATE TABLE IF NOT EXISTS m_memberlist (
  idx       INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  warehouse VARCHAR(50),
  name      VARCHAR(50),
  phone     VARCHAR(13),
  image     VARCHAR(255),
  mdate     DATE,
  gb        INT      NOT NULL DEFAULT 0,
  wdate     DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
) ENGINE=InnoDB;

-- Activity log.
CREATE TABLE IF NOT EXISTS app_log (
  idx     INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  wdate   DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  page    VARCHAR(255),
  message TEXT,
  uid     VARCHAR(20),
  dept    VARCHAR(50)
) ENGINE=InnoDB;

-- Login, warehouse names, password change.
DELIMITER //
CREATE OR REPLACE PROCEDURE `App_Login`(
  IN p_gb VARCHAR(20),
  IN p1   VARCHAR(50),
  IN p2   VARCHAR(50),
  IN p3   VARCHAR(50),
  IN p4   VARCHAR(50))
BEGIN
  IF p_gb = 'Login' THEN
    SELECT user, phone, pw, check_pw, cgroup, department, gb
      FROM app_user
     WHERE user = p1 AND pw = p2;
  ELSEIF p_gb = 'Get_GNames' THEN
    SELECT sname FROM warehouse ORDER BY sname;
  ELSEIF p_gb = 'ChangePW' THEN
    UPDATE app_user SET pw = p1, check_pw = 'FALSE' WHERE user = p2;
  END IF;
END //
DELIMITER ;
