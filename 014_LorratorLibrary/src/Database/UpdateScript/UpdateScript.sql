-- LPA database schema, run by LPADatabaseFactory (new database) and LPAVersion (every version check).
-- Batches end at GO lines. The whole script runs every time, so each batch does only what is missing.
-- Version 16: the tables. Version 17: indexes for the full-download duplicate check.
-- The last line starting "IF @CurrentVersion = N" gives the latest version, N + 1.
-- Keep CRLF line endings: the latest version is found by scanning for CR.
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = N'dbo' AND TABLE_NAME = N'Version_Table')
BEGIN
    CREATE TABLE [dbo].[Version_Table] (
        [VersionNumber] int NOT NULL
    );
    INSERT INTO [dbo].[Version_Table] ([VersionNumber]) VALUES (16);
END
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = N'dbo' AND TABLE_NAME = N'Machine_Table')
BEGIN
    CREATE TABLE [dbo].[Machine_Table] (
        [MachineID] uniqueidentifier NOT NULL PRIMARY KEY,
        [Machine] nvarchar(255) NOT NULL,
        [MachineDescription] nvarchar(255) NULL
    );
END
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = N'dbo' AND TABLE_NAME = N'TestReference_Table')
BEGIN
    CREATE TABLE [dbo].[TestReference_Table] (
        [TestReferenceID] uniqueidentifier NOT NULL PRIMARY KEY,
        [TestReference] nvarchar(255) NOT NULL
    );
END
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = N'dbo' AND TABLE_NAME = N'Log_Table')
BEGIN
    CREATE TABLE [dbo].[Log_Table] (
        [LogID] uniqueidentifier NOT NULL PRIMARY KEY,
        [MachineID] uniqueidentifier NOT NULL,
        [TestNumber] int NULL,
        [Type] int NULL,
        [DateTime] datetime2 NULL,
        [TestReferenceID] uniqueidentifier NOT NULL,
        [Volume] int NULL,
        [RH] float NULL,
        [Temperature] float NULL,
        [CustomerID] uniqueidentifier NULL,
        [TestPoint] nvarchar(255) NULL
    );
END
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = N'dbo' AND TABLE_NAME = N'Count_Table')
BEGIN
    CREATE TABLE [dbo].[Count_Table] (
        [CountID] uniqueidentifier NOT NULL PRIMARY KEY,
        [LogID] uniqueidentifier NOT NULL,
        [CountType] tinyint NOT NULL,
        [CountIndex] int NOT NULL,
        [CountValue] int NOT NULL
    );
END
GO
DECLARE @CurrentVersion int;
SELECT @CurrentVersion = [VersionNumber] FROM [dbo].[Version_Table];
IF @CurrentVersion = 16
BEGIN
    CREATE INDEX [IX_Log_Table_MachineID_DateTime] ON [dbo].[Log_Table] ([MachineID], [DateTime]);
    CREATE INDEX [IX_Count_Table_LogID] ON [dbo].[Count_Table] ([LogID]);
    UPDATE [dbo].[Version_Table] SET [VersionNumber] = 17;
END
GO
