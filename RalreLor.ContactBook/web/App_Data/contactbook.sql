-- The contact book's database: schema and seed data. The start command and the tests build
-- App_Data/contactbook.db from this script with sqlite3 when the file is missing. Text that the code compares
-- with = is case-blind (COLLATE NOCASE), as in Jet.
CREATE TABLE Users (
  ID INTEGER PRIMARY KEY AUTOINCREMENT,
  Username TEXT NOT NULL UNIQUE COLLATE NOCASE,
  [Password] TEXT NOT NULL COLLATE NOCASE,
  [Type] INTEGER NOT NULL DEFAULT 1,
  [Name] TEXT DEFAULT '',
  Email TEXT DEFAULT '',
  Enabled BIT NOT NULL DEFAULT 0,
  RegisterDate DATETIME DEFAULT (datetime('now', 'localtime'))
);

CREATE TABLE ContactBook (
  ID INTEGER PRIMARY KEY AUTOINCREMENT,
  UserId INTEGER NOT NULL,
  [Name] TEXT, [Group] TEXT COLLATE NOCASE, Nickname TEXT, [Index] TEXT COLLATE NOCASE,
  Male BIT DEFAULT 1,
  Birthday DATETIME,
  Job TEXT, OfficePhone TEXT, HomePhone TEXT, MobilePhone TEXT, Address TEXT, Postcode TEXT,
  IM_QQ TEXT, IM_MSN TEXT, IM_Yahoo TEXT, IM_Skype TEXT, Email TEXT, Homepage TEXT, Comment TEXT,
  IsLunarDate BIT DEFAULT 0,
  Photos TEXT NOT NULL DEFAULT '',
  LastModified DATETIME DEFAULT (datetime('now', 'localtime'))
);

CREATE TABLE Settings (
  ID INTEGER PRIMARY KEY AUTOINCREMENT,
  [Key] TEXT NOT NULL COLLATE NOCASE,
  [Value] TEXT
);

-- Passwords are Users.HashPassword of: admin, public, guest
INSERT INTO Users(Username, [Password], [Type], [Name], Email, Enabled) VALUES
  ('Admin', '29F77A8832B467ACFE9BD9CC0A3513E2', 2, 'Administrator', 'admin@localhost', 1),
  ('Public', '5DA15C09ED672344A7C6184D81C71F36', 1, 'Public', 'public@localhost', 1),
  ('Guest', '4572E0CFBCC0ABEE2603AF75846DB35C', 1, 'Guest', 'guest@localhost', 1);

INSERT INTO Settings([Key], [Value]) VALUES
  ('MaxUsers', '100'),
  ('MaxBookItemEachUser', '200'),
  ('MaxPhotoNum', '3'),
  ('AllowUserLogon', '1'),
  ('AllowRegistration', '1'),
  ('EnableRegisteredUser', '1'),
  ('EmailNotification', '0'),
  ('SMTPAdminOnly', '0'),
  ('SMTPAddress', '127.0.0.1:2525'),
  ('SMTPUsername', ''),
  ('SMTPPassword', ''),
  ('AllowPublic', '0'),
  ('PublicAccount', 'Public'),
  ('CurrentVersion', '1.0.0'),
  ('Product', 'ContactBook_MU'),
  ('UpdateUrl', 'http://127.0.0.1:8081/updates.xml');
