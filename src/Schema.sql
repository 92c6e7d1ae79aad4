CREATE TABLE IF NOT EXISTS Office (
    OfficeID INTEGER PRIMARY KEY,
    TimeZoneOffset REAL NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS Patient (
    PatientID INTEGER PRIMARY KEY,
    GUID TEXT NOT NULL,
    OfficeID INTEGER REFERENCES Office (OfficeID)
);

CREATE TABLE IF NOT EXISTS Interaction (
    InteractionID INTEGER PRIMARY KEY AUTOINCREMENT,
    PatientID INTEGER NOT NULL REFERENCES Patient (PatientID),
    InteractionType TEXT NOT NULL,
    CreatedByPersonID INTEGER,
    InteractionDate TEXT NOT NULL,
    Data BLOB,
    DeviceSN TEXT,
    DeviceModel TEXT,
    DeviceFirmwareVersion TEXT,
    AppSessionID INTEGER
);

CREATE TABLE IF NOT EXISTS DeviceProperty (
    PatientID INTEGER NOT NULL REFERENCES Patient (PatientID),
    DeviceSN TEXT NOT NULL,
    Name TEXT NOT NULL,
    Value TEXT,
    DeviceModel TEXT,
    DeviceFirmwareVersion TEXT,
    PRIMARY KEY (PatientID, DeviceSN, Name)
);

CREATE TABLE IF NOT EXISTS PatientSummary (
    PatientID INTEGER PRIMARY KEY REFERENCES Patient (PatientID),
    InteractionCount INTEGER NOT NULL DEFAULT 0,
    LastInteractionDate TEXT
);

CREATE TABLE IF NOT EXISTS ClinicianNote (
    NoteID INTEGER PRIMARY KEY AUTOINCREMENT,
    PatientID INTEGER NOT NULL REFERENCES Patient (PatientID),
    PersonID INTEGER NOT NULL,
    NoteType TEXT NOT NULL,
    NoteText TEXT NOT NULL,
    CreatedDate TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS HL7Settings (
    CompanyID INTEGER PRIMARY KEY,
    HL7Enabled INTEGER NOT NULL DEFAULT 0,
    OnlyActiveOrders INTEGER NOT NULL DEFAULT 0,
    PollForPrescriptions INTEGER NOT NULL DEFAULT 0,
    PollForComplianceData INTEGER NOT NULL DEFAULT 0,
    ResultsTrigger TEXT
);

CREATE TABLE IF NOT EXISTS HL7Order (
    OrderID INTEGER PRIMARY KEY,
    PatientID INTEGER NOT NULL REFERENCES Patient (PatientID),
    Active INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS HL7Interaction (
    InteractionID INTEGER PRIMARY KEY REFERENCES Interaction (InteractionID),
    Status TEXT NOT NULL
);
