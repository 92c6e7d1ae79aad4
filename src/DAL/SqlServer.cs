/*
 * Keeps the SQLite data layer: Database opens connections to the file named by ENCORE_DB, runs the
 * embedded schema script on each open, and executes statements with positional @p0, @p1 values. A
 * thread-static transaction links the pieces: DALTransaction.BeginTransaction stores it, every
 * Database call on that thread then runs on its connection, and CommitTransaction or
 * RollbackTransaction ends it and closes the connection. Without one, each call opens and disposes
 * its own connection. PatientTherapyDataDataAccess and PatientDataAccess build all their queries
 * on Database, turning a missing row into 0, null or an exception.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Data.Sqlite;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.Communications;
using Encore.DataContainers.People;
using Encore.Exception;

namespace Encore.SqlServer
{
    /// <summary>
    /// The SQLite database named by ENCORE_DB, and the transaction of the current thread.
    /// </summary>
    internal static class Database
    {
        /// <summary>
        /// Read once, when the class is first used, from a resource embedded in the assembly; Open
        /// then runs the whole script on every new connection.
        /// </summary>
        private static readonly string Schema = new StreamReader(
            Assembly.GetExecutingAssembly().GetManifestResourceStream("Encore.Schema.sql")).ReadToEnd();

        /// <summary>
        /// The transaction that DALTransaction began on this thread, null when none
        /// </summary>
        [ThreadStatic]
        internal static SqliteTransaction CurrentTransaction;

        /// <summary>
        /// Opens a connection to the database and creates the tables that are missing
        /// </summary>
        internal static SqliteConnection Open()
        {
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = Environment.GetEnvironmentVariable("ENCORE_DB") ?? "Encore.db";
            // SQLite enforces foreign keys only when a connection turns them on, so each
            // connection sets it.
            builder.ForeignKeys = true;
            SqliteConnection connection = new SqliteConnection(builder.ToString());
            connection.Open();
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = Schema;
                command.ExecuteNonQuery();
            }
            return connection;
        }

        /// <summary>
        /// Runs a statement whose values @p0, @p1... are given in order, inside the thread's
        /// transaction or else on a connection of its own
        /// </summary>
        internal static T Execute<T>(string sql, Func<SqliteCommand, T> run, params object[] values)
        {
            // With a transaction open, no connection is opened and the command runs on the
            // transaction's connection; otherwise own is opened here and disposed in the finally
            // block, even when the statement throws.
            SqliteConnection own = CurrentTransaction == null ? Open() : null;
            try
            {
                using (SqliteCommand command = (own ?? CurrentTransaction.Connection).CreateCommand())
                {
                    command.CommandText = sql;
                    // Null when own is in use, which leaves the command outside any transaction.
                    command.Transaction = CurrentTransaction;
                    for (int i = 0; i < values.Length; i++)
                    {
                        // Values bind by position: for values (7, null) the SQL sees @p0 = 7 and
                        // @p1 = NULL.
                        command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                    }
                    // run must finish with the command here, reading any rows it needs, since the
                    // command and own are disposed after it returns.
                    return run(command);
                }
            }
            finally
            {
                if (own != null)
                {
                    own.Dispose();
                }
            }
        }

        /// <summary>
        /// The first value of the first row, null when no row
        /// </summary>
        internal static object Scalar(string sql, params object[] values)
        {
            // ExecuteScalar gives null when the statement returns no row, which Convert.ToInt32 in
            // the callers turns into 0.
            return Execute(sql, command => command.ExecuteScalar(), values);
        }

        /// <summary>
        /// The number of rows that the statement changed
        /// </summary>
        internal static int NonQuery(string sql, params object[] values)
        {
            return Execute(sql, command => command.ExecuteNonQuery(), values);
        }
    }

    /// <summary>
    /// A transaction that every data access call on this thread uses until it ends.
    /// </summary>
    public class DALTransaction : IDALTransaction
    {
        public void BeginTransaction()
        {
            // The connection opened here stays open until End disposes it, so Begin must be
            // followed by Commit or Rollback on the same thread.
            Database.CurrentTransaction = Database.Open().BeginTransaction();
        }

        public void CommitTransaction()
        {
            End(true);
        }

        public void RollbackTransaction()
        {
            End(false);
        }

        private static void End(bool commit)
        {
            SqliteTransaction transaction = Database.CurrentTransaction;
            // The slot is cleared before Commit or Rollback runs, so even when they throw, the
            // thread's next calls open fresh connections instead of reusing a finished
            // transaction.
            Database.CurrentTransaction = null;
            if (transaction == null)
            {
                // Ending without a transaction, or ending twice, does nothing.
                return;
            }
            SqliteConnection connection = transaction.Connection;
            try
            {
                if (commit)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
            }
            finally
            {
                connection.Dispose();
            }
        }
    }

    /// <summary>
    /// Data access for a patient's therapy data and interactions.
    /// </summary>
    public class PatientTherapyDataDataAccess : IPatientTherapyDataDataAccess
    {
        # region Public Methods
        public void InsertPhoneInData(PhoneInComplianceInteractionData picd)
        {
            // The new id is written back onto the passed object, which is how callers learn it.
            picd.InteractionID = InsertInteraction(picd.PatientID, INTERACTION_TYPE_PHONE_IN, picd.CreatedByPersonID);
        }

        public void InsertComplianceVICData(ComplianceVICInteractionData complianceVICData)
        {
            complianceVICData.InteractionID = InsertInteraction(complianceVICData.PatientID, INTERACTION_TYPE_VIC, complianceVICData.CreatedByPersonID);
        }

        public void ReassignPatientDownloadCompliance(int toPatientId, int fromPatientId, int interactionId)
        {
            // The PatientID condition lets the move happen only from the named patient; zero
            // changed rows means the interaction is missing or belongs to another patient.
            if (Database.NonQuery("UPDATE Interaction SET PatientID = @p0 WHERE InteractionID = @p1 AND PatientID = @p2",
                toPatientId, interactionId, fromPatientId) == 0)
            {
                throw new EncoreNetException("Interaction " + interactionId + " is not an interaction of patient " + fromPatientId);
            }
        }

        public int InsertDeviceData(TransportTypes transport, int patientId, byte[] data, string deviceSN, string deviceModel, string firmwareVersion, uint appSessionId)
        {
            // The transport name becomes the InteractionType, so an SC upload is stored as SC, the
            // value GetSmartCardInteractionID searches for; RETURNING yields the new row's id.
            return Convert.ToInt32(Database.Scalar(
                "INSERT INTO Interaction (PatientID, InteractionType, InteractionDate, Data, DeviceSN, DeviceModel, DeviceFirmwareVersion, AppSessionID) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7) RETURNING InteractionID",
                patientId, transport.ToString(), DateTime.UtcNow, data, deviceSN, deviceModel, firmwareVersion, appSessionId));
        }

        public int GetSmartCardInteractionID(int patientId, byte[] image)
        {
            // Matches the whole image byte for byte, so an identical card image for the same
            // patient is found again.
            return Convert.ToInt32(Database.Scalar(
                "SELECT InteractionID FROM Interaction WHERE PatientID = @p0 AND InteractionType = @p1 AND Data = @p2",
                patientId, TransportTypes.SC.ToString(), image));
        }

        public int GetDeviceLogInteractionID(int patientId, string deviceSN, uint appSessionId)
        {
            // No InteractionType condition here, so any interaction with this serial and session
            // counts as a match.
            return Convert.ToInt32(Database.Scalar(
                "SELECT InteractionID FROM Interaction WHERE PatientID = @p0 AND DeviceSN = @p1 AND AppSessionID = @p2",
                patientId, deviceSN, appSessionId));
        }

        public uint GetLatestAppSessionID(Guid patientGuid, string deviceSN)
        {
            // COALESCE turns the NULL of no matching rows into 0; the GUID is passed as its string
            // form because the Patient table holds it as text.
            return Convert.ToUInt32(Database.Scalar(
                "SELECT COALESCE(MAX(i.AppSessionID), 0) FROM Interaction i JOIN Patient p ON p.PatientID = i.PatientID " +
                "WHERE p.GUID = @p0 AND i.DeviceSN = @p1", patientGuid.ToString(), deviceSN));
        }

        public void SaveDeviceProperty(int patientId, string deviceSN, string deviceModel, string firmwareVersion, string name, string value)
        {
            // OR REPLACE overwrites the earlier value when the row collides with an existing key.
            Database.NonQuery(
                "INSERT OR REPLACE INTO DeviceProperty (PatientID, DeviceSN, Name, Value, DeviceModel, DeviceFirmwareVersion) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", patientId, deviceSN, name, value, deviceModel, firmwareVersion);
        }

        public int GetLatestDeviceRxInteractionID(int patientId)
        {
            // Latest means highest InteractionID; Convert.ToInt32 turns no row into 0.
            return Convert.ToInt32(Database.Scalar(
                "SELECT InteractionID FROM Interaction WHERE PatientID = @p0 AND InteractionType = @p1 ORDER BY InteractionID DESC LIMIT 1",
                patientId, INTERACTION_TYPE_DEVICE_RX));
        }

        public void UpdateLastInteractionDate(int patientId)
        {
            // Upserts the summary row; a patient without interactions gets a NULL
            // LastInteractionDate, since MAX over no rows is NULL.
            Database.NonQuery(
                "INSERT INTO PatientSummary (PatientID, LastInteractionDate) SELECT @p0, MAX(InteractionDate) FROM Interaction WHERE PatientID = @p0 " +
                "ON CONFLICT (PatientID) DO UPDATE SET LastInteractionDate = excluded.LastInteractionDate", patientId);
        }
        # endregion

        # region Private Methods
        private static int InsertInteraction(int patientId, string interactionType, int createdByPersonId)
        {
            // Shared by the phone-in and VIC inserts; the time stored is UTC.
            return Convert.ToInt32(Database.Scalar(
                "INSERT INTO Interaction (PatientID, InteractionType, CreatedByPersonID, InteractionDate) VALUES (@p0, @p1, @p2, @p3) RETURNING InteractionID",
                patientId, interactionType, createdByPersonId, DateTime.UtcNow));
        }
        # endregion

        # region Member Constants
        // InteractionType of the interactions that are not read from media
        internal const string INTERACTION_TYPE_PHONE_IN = "PHONEIN";
        internal const string INTERACTION_TYPE_VIC = "VIC";
        /// <summary>
        /// Read by the DeviceRx lookup here and by HL7DataAccess when it deletes pending
        /// prescription marks.
        /// </summary>
        internal const string INTERACTION_TYPE_DEVICE_RX = "DEVICERX";
        # endregion
    }

    /// <summary>
    /// Data access for patients.
    /// </summary>
    public class PatientDataAccess : IPatientDataAccess
    {
        public Patient GetPatientDetail(int patientId, string userName)
        {
            object guid = Database.Scalar("SELECT GUID FROM Patient WHERE PatientID = @p0", patientId);
            // Scalar returns null only when there is no such patient, so that case throws instead
            // of building an empty Patient.
            if (guid == null)
            {
                throw new EncoreNetException("Patient " + patientId + " does not exist");
            }
            Patient patient = new Patient();
            patient.PatientID = patientId;
            patient.GUID = Guid.Parse((string)guid);
            return patient;
        }

        public bool PatientExists(int patientId)
        {
            return Database.Scalar("SELECT 1 FROM Patient WHERE PatientID = @p0", patientId) != null;
        }

        public OfficeTimeZoneData GetTzOffsetByPatient(int patientId)
        {
            OfficeTimeZoneData timeZone = new OfficeTimeZoneData();
            timeZone.TimeZoneOffset = Convert.ToDouble(Database.Scalar(
                "SELECT o.TimeZoneOffset FROM Patient p JOIN Office o ON o.OfficeID = p.OfficeID WHERE p.PatientID = @p0", patientId));
            return timeZone;
        }

        public void AddNote(ClinicianNote note)
        {
            // NoteType is stored by its enum name and CreatedDate as the current UTC time.
            Database.NonQuery(
                "INSERT INTO ClinicianNote (PatientID, PersonID, NoteType, NoteText, CreatedDate) VALUES (@p0, @p1, @p2, @p3, @p4)",
                note.PatientID, note.PersonID, note.NoteType.ToString(), note.NoteText, DateTime.UtcNow);
        }
    }
}
