-- SMSPROCESS: the tables that the program reads (SQL Server).
CREATE TABLE Services (
    Servicename NVARCHAR(50) NOT NULL,
    Url NVARCHAR(250) NOT NULL
);

CREATE TABLE FirmSms (
    SmsUser NVARCHAR(50) NOT NULL,
    Pasif BIT NOT NULL DEFAULT 0
);
