-- The ASP.NET membership store of the billing web API under Mono: Mono's default membership provider
-- (System.Web.Security.SqliteMembershipProvider, connection LocalSqliteServer = |DataDirectory|/aspnetdb.sqlite,
-- i.e. App_Data/aspnetdb.sqlite) keeps its users in this table. .ci/serve-billing-api creates the file from it.
CREATE TABLE IF NOT EXISTS Users (
  pId GUID NOT NULL PRIMARY KEY,
  Username VARCHAR(255) NOT NULL,
  ApplicationName VARCHAR(255) NOT NULL,
  Email VARCHAR(128),
  Comment VARCHAR(255),
  Password VARCHAR(128) NOT NULL,
  PasswordQuestion VARCHAR(255),
  PasswordAnswer VARCHAR(255),
  IsApproved BOOLEAN,
  LastActivityDate DATETIME,
  LastLoginDate DATETIME,
  LastPasswordChangedDate DATETIME,
  CreationDate DATETIME,
  IsOnLine BOOLEAN,
  IsLockedOut BOOLEAN,
  LastLockedOutDate DATETIME,
  FailedPasswordAttemptCount INTEGER,
  FailedPasswordAttemptWindowStart DATETIME,
  FailedPasswordAnswerAttemptCount INTEGER,
  FailedPasswordAnswerAttemptWindowStart DATETIME,
  UNIQUE (Username, ApplicationName)
);
