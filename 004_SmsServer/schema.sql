-- Schema of the tables that SmsServer and its loggers read and write (MariaDB/MySQL).

-- MySqlLogger writes with INSERT DELAYED, which only MyISAM accepts.
CREATE TABLE IF NOT EXISTS last_log (
  ID BIGINT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Data DATETIME NOT NULL,
  TipoEvento VARCHAR(20) NOT NULL,
  Descrizione TEXT NOT NULL,
  Errore LONGBLOB NOT NULL DEFAULT '',
  Sezione VARCHAR(255) NOT NULL DEFAULT ''
) ENGINE=MyISAM;

CREATE TABLE IF NOT EXISTS log LIKE last_log;

DROP PROCEDURE IF EXISTS backup_log;
DELIMITER //
CREATE PROCEDURE backup_log()
BEGIN
  INSERT INTO log SELECT * FROM last_log;
  DELETE FROM last_log;
END //
DELIMITER ;
