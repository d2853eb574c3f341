CREATE TABLE IF NOT EXISTS settings (settingName TEXT PRIMARY KEY NOT NULL, settingValue TEXT);
CREATE TABLE IF NOT EXISTS falsePositives (hash TEXT PRIMARY KEY NOT NULL, fileName TEXT NOT NULL, signer TEXT NOT NULL);
CREATE TABLE IF NOT EXISTS backupextensions (extension TEXT PRIMARY KEY NOT NULL, maxSize TEXT NOT NULL, ignoreApps TEXT NOT NULL);
INSERT OR IGNORE INTO settings (settingName, settingValue) VALUES
  ('AntiRansomState', 'enabled'), ('ForensicsState', 'enabled'), ('AntiBotState', 'enabled'),
  ('TEState', 'enabled'), ('SBATelemetry', 'enabled'), ('MonitorMode', 'False');
INSERT OR IGNORE INTO backupextensions (extension, maxSize, ignoreApps) VALUES
  ('doc', '50', '0'), ('docx', '50', '0'), ('xls', '50', '0'), ('xlsx', '50', '0'), ('ppt', '50', '0'), ('pptx', '50', '0'),
  ('pdf', '50', '0'), ('txt', '10', '0'), ('jpg', '20', '1'), ('png', '20', '1'), ('mp3', '20', '1');
