-- Schema of the process registry, the six tables that ProcessRegistryDbContext maps.
-- Written for SQLite, which stands in for SQL Server here: text compares case-insensitively
-- (COLLATE NOCASE, as SQL Server's default collation does) and RowVersion is filled by a default
-- and renewed by a trigger on every update, as SQL Server's rowversion is.

CREATE TABLE ProcessTypes (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    RowVersion blob NOT NULL DEFAULT (randomblob(8)),
    Created datetime NOT NULL,
    Edited datetime NULL,
    IsDeleted bit NOT NULL DEFAULT 0,
    ParentProcessTypeId int NULL REFERENCES ProcessTypes (Id),
    HostProcessTypeId int NULL REFERENCES ProcessTypes (Id),
    Name nvarchar COLLATE NOCASE NULL,
    Description nvarchar COLLATE NOCASE NULL
);

CREATE TABLE ProcessRegistrations (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    RowVersion blob NOT NULL DEFAULT (randomblob(8)),
    Created datetime NOT NULL,
    Edited datetime NULL,
    IsDeleted bit NOT NULL DEFAULT 0,
    FileName nvarchar COLLATE NOCASE NULL,
    Machine nvarchar COLLATE NOCASE NULL,
    IsEnabled bit NOT NULL,
    ProcessTypeId int NOT NULL REFERENCES ProcessTypes (Id)
);

CREATE TABLE Processes (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    RowVersion blob NOT NULL DEFAULT (randomblob(8)),
    Created datetime NOT NULL,
    Edited datetime NULL,
    IsDeleted bit NOT NULL DEFAULT 0,
    Name nvarchar COLLATE NOCASE NULL,
    ParentProcessId int NULL REFERENCES Processes (Id),
    ProcessRegistrationId int NOT NULL REFERENCES ProcessRegistrations (Id),
    IsBusy bit NULL,
    Machine nvarchar COLLATE NOCASE NULL,
    MachineProcessInfo nvarchar COLLATE NOCASE NULL
);

CREATE TABLE ProcessLogs (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    RowVersion blob NOT NULL DEFAULT (randomblob(8)),
    Created datetime NOT NULL,
    Edited datetime NULL,
    Level int NOT NULL,
    Content nvarchar COLLATE NOCASE NULL,
    ProcessId int NOT NULL REFERENCES Processes (Id),
    RelatedId int NULL,
    Machine nvarchar COLLATE NOCASE NULL
);

CREATE TABLE ProcessParameters (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    RowVersion blob NOT NULL DEFAULT (randomblob(8)),
    Created datetime NOT NULL,
    Edited datetime NULL,
    ProcessTypeId int NOT NULL REFERENCES ProcessTypes (Id),
    Name nvarchar COLLATE NOCASE NULL,
    Title nvarchar COLLATE NOCASE NULL,
    Hint nvarchar COLLATE NOCASE NULL,
    ValueInputType nvarchar COLLATE NOCASE NULL,
    Value nvarchar COLLATE NOCASE NULL,
    ValueMimeType nvarchar COLLATE NOCASE NULL,
    HasBlobValue bit NOT NULL,
    ValidationRegEx nvarchar COLLATE NOCASE NULL,
    BlobValue blob NULL
);

CREATE TABLE ProcessParameterValues (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    RowVersion blob NOT NULL DEFAULT (randomblob(8)),
    Created datetime NOT NULL,
    Edited datetime NULL,
    Value nvarchar COLLATE NOCASE NULL,
    HasBlobValue bit NOT NULL,
    ProcessParameterId int NOT NULL REFERENCES ProcessParameters (Id),
    ProcessRegistrationId int NOT NULL REFERENCES ProcessRegistrations (Id),
    BlobValue blob NULL
);

CREATE TRIGGER ProcessTypes_RowVersion AFTER UPDATE ON ProcessTypes
BEGIN UPDATE ProcessTypes SET RowVersion = randomblob(8) WHERE Id = NEW.Id; END;
CREATE TRIGGER ProcessRegistrations_RowVersion AFTER UPDATE ON ProcessRegistrations
BEGIN UPDATE ProcessRegistrations SET RowVersion = randomblob(8) WHERE Id = NEW.Id; END;
CREATE TRIGGER Processes_RowVersion AFTER UPDATE ON Processes
BEGIN UPDATE Processes SET RowVersion = randomblob(8) WHERE Id = NEW.Id; END;
CREATE TRIGGER ProcessLogs_RowVersion AFTER UPDATE ON ProcessLogs
BEGIN UPDATE ProcessLogs SET RowVersion = randomblob(8) WHERE Id = NEW.Id; END;
CREATE TRIGGER ProcessParameters_RowVersion AFTER UPDATE ON ProcessParameters
BEGIN UPDATE ProcessParameters SET RowVersion = randomblob(8) WHERE Id = NEW.Id; END;
CREATE TRIGGER ProcessParameterValues_RowVersion AFTER UPDATE ON ProcessParameterValues
BEGIN UPDATE ProcessParameterValues SET RowVersion = randomblob(8) WHERE Id = NEW.Id; END;
