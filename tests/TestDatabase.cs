/*
 * Gives each test a fresh SQLite file and media folder, points the ENCORE_DB and ENCORE_MEDIA
 * environment variables at them, seeds two patients with their offices, and signs a user in on the
 * current thread. Helpers run raw SQL against the same file, place media readers on disk, and set
 * or read HL7 state. Environment variables and the thread principal are shared across the whole
 * process, so the assembly attribute turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Data.Sqlite;
using Encore.BL.ComplianceInformation;
using Encore.DataContainers.Security;
using Encore.MediaController.Common;
using Encore.SqlServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Encore.BL.ComplianceInformation.Tests
{
    /// <summary>
    /// A temporary SQLite database with two patients, each in an office of its id, at UTC-5 and UTC+3, a temporary
    /// media folder, and a signed-in user 7 of company 3.
    /// </summary>
    public abstract class TestDatabase
    {
        protected const int PatientA = 1, PatientB = 2, UserId = 7, CompanyId = 3;
        /// <summary>
        /// These are static, so both GUIDs stay the same for every test in one run, while each test
        /// still gets a new database.
        /// </summary>
        protected static readonly Guid GuidA = Guid.NewGuid(), GuidB = Guid.NewGuid();
        protected readonly string MediaFolder;
        protected readonly ComplianceInfoManagement Cim;

        protected TestDatabase()
        {
            // xUnit creates a new instance for each test, so each test gets its own folder and
            // database file.
            string folder = Directory.CreateTempSubdirectory("encore").FullName;
            Environment.SetEnvironmentVariable("ENCORE_DB", Path.Combine(folder, "test.db"));
            MediaFolder = Directory.CreateDirectory(Path.Combine(folder, "media")).FullName;
            Environment.SetEnvironmentVariable("ENCORE_MEDIA", MediaFolder);
            new PatientDataAccess().PatientExists(0); // the first connection creates the tables
            Sql("INSERT INTO Office (OfficeID, TimeZoneOffset) VALUES (@p0, @p1), (@p2, @p3)", PatientA, -5.0, PatientB, 3.0);
            // @p0 and @p2 each appear twice, which makes each patient's OfficeID equal to its
            // PatientID.
            Sql("INSERT INTO Patient (PatientID, GUID, OfficeID) VALUES (@p0, @p1, @p0), (@p2, @p3, @p2)", PatientA, GuidA.ToString(), PatientB, GuidB.ToString());
            EncoreIdentity identity = new EncoreIdentity();
            identity.UserId = UserId;
            identity.CompanyId = CompanyId;
            identity.Name = "clinician";
            // Signs in the user that the tests expect as PersonID on clinician notes; its
            // CompanyId is also the key EnableHL7 writes under.
            Thread.CurrentPrincipal = new EncorePrincipal(identity);
            Cim = new ComplianceInfoManagement();
        }

        /// <summary>
        /// Runs a statement whose values @p0, @p1... are given in order and returns its first value
        /// </summary>
        protected static object Sql(string sql, params object[] values)
        {
            // Opens a new connection for each call, so each statement runs on its own and reads
            // whatever the library has already written to the file.
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + Environment.GetEnvironmentVariable("ENCORE_DB")))
            using (SqliteCommand command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                {
                    // Value i is bound as @pi, so a statement can use a placeholder twice or out
                    // of order.
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                // Returns the first column of the first row, or null when the statement yields no
                // rows; SQLite integers come back as long, so callers cast to long.
                return command.ExecuteScalar();
            }
        }

        protected static long Count(string sql, params object[] values)
        {
            // The sql argument starts at FROM; for example, "FROM ClinicianNote" becomes "SELECT
            // COUNT(*) FROM ClinicianNote".
            return (long)Sql("SELECT COUNT(*) " + sql, values);
        }

        /// <summary>
        /// Puts a reader with its media.txt into the media folder and returns it as the library lists it
        /// </summary>
        protected MediaDescriptor Reader(string mediaId, string transport)
        {
            Directory.CreateDirectory(Path.Combine(MediaFolder, mediaId));
            // media.txt holds one key=value pair per line; the serial number is built from the id,
            // so "r1" gives "SN-r1".
            File.WriteAllText(MediaFile(mediaId, "media.txt"),
                "TransportMedia=" + transport + "\nDeviceSN=SN-" + mediaId + "\nDeviceModel=M1\nDeviceFirmwareVersion=2.1\n");
            List<MediaDescriptor> media;
            Cim.WhatMediaReadersArePresent(out media);
            // Returns null when the library does not list a reader with that id.
            return media.Find(m => m.MediaID == mediaId);
        }

        protected string MediaFile(string mediaId, string name)
        {
            return Path.Combine(MediaFolder, mediaId, name);
        }

        protected static void EnableHL7(bool onlyActiveOrders, bool pollForPrescriptions, bool pollForComplianceData, string resultsTrigger)
        {
            // Values are written in column order: CompanyId, then true, then the four arguments,
            // which is why @p5 comes second.
            Sql("INSERT OR REPLACE INTO HL7Settings VALUES (@p0, @p5, @p1, @p2, @p3, @p4)",
                CompanyId, onlyActiveOrders, pollForPrescriptions, pollForComplianceData, resultsTrigger, true);
        }

        protected static bool IsPending(long interactionId)
        {
            // True only when exactly one PENDING row exists for the interaction.
            return Count("FROM HL7Interaction WHERE InteractionID = @p0 AND Status = @p1", interactionId, "PENDING") == 1;
        }
    }
}
