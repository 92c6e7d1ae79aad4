// The library's example: a calling program sets up the database named by ENCORE_DB, signs a user in,
// stores a phone-in and lists the readers of the folder named by ENCORE_MEDIA.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Data.Sqlite;
using Encore.BL.ComplianceInformation;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.Security;
using Encore.DI;
using Encore.MediaController.Common;

// The library creates the tables when it first opens the database.
((IPatientDataAccess)DIContext.GetObject("PatientDataAccess")).PatientExists(1);
// Builds the same data source as the library's Database.Open, falling back to Encore.db, so the
// sample rows land in the file the library reads.
using (SqliteConnection connection = new SqliteConnection("Data Source=" + (Environment.GetEnvironmentVariable("ENCORE_DB") ?? "Encore.db")))
using (SqliteCommand command = connection.CreateCommand())
{
    connection.Open();
    // INSERT OR IGNORE keeps rows that already exist, so the program can be rerun; on a rerun the
    // patient keeps the GUID stored the first time.
    command.CommandText = "INSERT OR IGNORE INTO Office (OfficeID, TimeZoneOffset) VALUES (@office, @offset);" +
        "INSERT OR IGNORE INTO Patient (PatientID, GUID, OfficeID) VALUES (@patient, @guid, @office);" +
        "INSERT OR IGNORE INTO HL7Settings (CompanyID, HL7Enabled, PollForComplianceData, ResultsTrigger) VALUES (@company, @enabled, @enabled, @trigger)";
    command.Parameters.AddWithValue("@office", 1);
    // A time zone offset in hours; Utility.ToLocalTime with -5.0 turns 12:00 UTC into 07:00.
    command.Parameters.AddWithValue("@offset", -5.0);
    command.Parameters.AddWithValue("@patient", 1);
    command.Parameters.AddWithValue("@guid", Guid.NewGuid().ToString());
    command.Parameters.AddWithValue("@company", 1);
    // One value fills both HL7Enabled and PollForComplianceData.
    command.Parameters.AddWithValue("@enabled", true);
    command.Parameters.AddWithValue("@trigger", "com");
    command.ExecuteNonQuery();
}

EncoreIdentity identity = new EncoreIdentity();
identity.UserId = 10;
identity.CompanyId = 1;
identity.Name = "clinician";
// Sets the signed-in user, user 10 of company 1, for code running on this thread.
Thread.CurrentPrincipal = new EncorePrincipal(identity);

ComplianceInfoManagement cim = new ComplianceInfoManagement();
PhoneInComplianceInteractionData phoneIn = new PhoneInComplianceInteractionData();
phoneIn.PatientID = 1;
// Concatenation runs left to right, so the insert finishes before InteractionID is read and the
// printed id is the one it set.
Console.WriteLine("Phone-in valid: " + cim.InsertAndValidatePhoneInData(phoneIn).IsValid + ", interaction " + phoneIn.InteractionID);

List<MediaDescriptor> readers;
Console.WriteLine("Readers: " + cim.WhatMediaReadersArePresent(out readers));
foreach (MediaDescriptor reader in readers)
{
    // The cast prints the enum member's name for TransportMedia instead of the bare number.
    Console.WriteLine("  " + reader.MediaID + ": " + (MCTransportTypes)reader.TransportMedia + " " + reader.DeviceSN);
}
