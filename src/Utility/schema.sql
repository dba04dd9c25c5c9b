-- Tables of the log server's database storage (DbLog) and of the language dictionary (Language).
-- Written so that SQL Server and SQLite both take it.
CREATE TABLE t_log (
    CID varchar(36) NOT NULL PRIMARY KEY,
    Log_Type int NOT NULL,
    Log_Option nvarchar(200) NULL,
    Log_User nvarchar(100) NULL,
    Log_Info nvarchar(4000) NULL,
    SQL nvarchar(4000) NULL,
    Log_DateTime datetime NOT NULL,
    Status int NOT NULL
);

-- status '1' marks an active language.
CREATE TABLE T_Language (
    name nvarchar(50) NOT NULL,
    value varchar(10) NOT NULL PRIMARY KEY,
    status char(1) NOT NULL
);

CREATE TABLE T_KEY_VALUE (
    SYSTEM_NAME nvarchar(50) NOT NULL,
    [KEY] nvarchar(100) NOT NULL,
    LANGUAGE_VALUE varchar(10) NOT NULL,
    VALUE nvarchar(1000) NULL,
    PRIMARY KEY (SYSTEM_NAME, [KEY], LANGUAGE_VALUE)
);
