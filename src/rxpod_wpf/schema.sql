-- The tables that the kiosk reads and writes, in each database that settings.xml names.
CREATE TABLE IF NOT EXISTS `tblpatients` (
  `number` INT NOT NULL PRIMARY KEY,
  `title` VARCHAR(20) NOT NULL DEFAULT '',
  `fname` VARCHAR(60) NOT NULL DEFAULT '',
  `middlename` VARCHAR(60) NOT NULL DEFAULT '',
  `surname` VARCHAR(60) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS `boxList` (
  `boxid` INT NOT NULL PRIMARY KEY
);

-- binid: 0, 2, 4, 5 (processing) and 6 (ready) await collection, 1 unprocessed, 3 delivered,
-- 7 collected, 8 returned to shelf. pod: a signature PNG in base64, or a code such as STAFF.
CREATE TABLE IF NOT EXISTS `scriptList` (
  `script_id` INT NOT NULL,
  `is_private` ENUM('Yes','No') NOT NULL DEFAULT 'No',
  `patient_id` INT NOT NULL,
  `binid` INT NOT NULL DEFAULT 0,
  `boxid` INT NULL,
  `date_dispatched` DATETIME NULL,
  `date_delivered` DATETIME NULL,
  `date_failed` DATETIME NULL,
  `pod` MEDIUMBLOB NULL,
  PRIMARY KEY (`script_id`, `is_private`)
);
