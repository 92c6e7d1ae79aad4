/*
 * Reads a company's HL7 settings and a patient's active order, and records an export status per
 * interaction in HL7Interaction. All SQL goes through Database, so these calls join the thread's
 * transaction when DALTransaction has begun one and otherwise open a connection each. An
 * interaction is marked PENDING, checked with IsInteractionPending, then marked SENT, and
 * DeletePendingPrescriptionInteractions clears the PENDING marks of DeviceRx interactions.
 */
using System;
using Microsoft.Data.Sqlite;
using Encore.SqlServer;
using Obtedex.HL7.HL7Encore.DAL.Interface;
using Obtedex.HL7.HL7Encore.DataContainers;

namespace Obtedex.HL7.HL7Encore.DAL
{
    /// <summary>
    /// Data access for HL7 settings, orders and export flags. An interaction has one row of
    /// HL7Interaction, its status PENDING or SENT.
    /// </summary>
    public class HL7DataAccess : IHL7DataAccess
    {
        # region Public Methods
        public HL7Settings GetHL7Settings(int companyId)
        {
            return Database.Execute(
                "SELECT HL7Enabled, OnlyActiveOrders, PollForPrescriptions, PollForComplianceData, ResultsTrigger FROM HL7Settings WHERE CompanyID = @p0",
                command =>
                {
                    // Built before the read, so a company with no row gets default values: every
                    // flag false and ResultsTrigger null.
                    HL7Settings settings = new HL7Settings();
                    // The reader is consumed inside the callback because Execute disposes the
                    // command, and any connection it opened, once the callback returns.
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            settings.HL7Enabled = reader.GetBoolean(0);
                            settings.OnlyActiveOrders = reader.GetBoolean(1);
                            settings.PollForPrescriptions = reader.GetBoolean(2);
                            settings.PollForComplianceData = reader.GetBoolean(3);
                            settings.ResultsTrigger = reader.IsDBNull(4) ? null : reader.GetString(4);
                        }
                    }
                    return settings;
                }, companyId);
        }

        public int GetActiveOrder(int patientId)
        {
            // Convert.ToInt32 turns the null of no matching row into 0; with several active orders
            // the highest OrderID wins.
            return Convert.ToInt32(Database.Scalar(
                "SELECT OrderID FROM HL7Order WHERE PatientID = @p0 AND Active = @p1 ORDER BY OrderID DESC LIMIT 1", patientId, true));
        }

        public void MarkInteractionAsPending(int interactionId)
        {
            SetStatus(interactionId, STATUS_PENDING);
        }

        public bool IsInteractionPending(int interactionId)
        {
            // Only a PENDING row counts, so an interaction already marked SENT, or never marked,
            // gives false.
            return Database.Scalar("SELECT 1 FROM HL7Interaction WHERE InteractionID = @p0 AND Status = @p1", interactionId, STATUS_PENDING) != null;
        }

        public void MarkInteractionAsSent(int interactionId)
        {
            SetStatus(interactionId, STATUS_SENT);
        }

        public void DeletePendingPrescriptionInteractions(int patientId)
        {
            // SENT rows and rows of other interaction types stay, since the subquery limits the
            // delete to this patient's DEVICERX interactions.
            Database.NonQuery(
                "DELETE FROM HL7Interaction WHERE Status = @p0 AND InteractionID IN " +
                "(SELECT InteractionID FROM Interaction WHERE PatientID = @p1 AND InteractionType = @p2)",
                STATUS_PENDING, patientId, PatientTherapyDataDataAccess.INTERACTION_TYPE_DEVICE_RX);
        }
        # endregion

        # region Private Methods
        private static void SetStatus(int interactionId, string status)
        {
            // When InteractionID conflicts with an existing row, OR REPLACE overwrites it, so
            // marking SENT after PENDING leaves one row.
            Database.NonQuery("INSERT OR REPLACE INTO HL7Interaction (InteractionID, Status) VALUES (@p0, @p1)", interactionId, status);
        }
        # endregion

        # region Member Constants
        private const string STATUS_PENDING = "PENDING";
        private const string STATUS_SENT = "SENT";
        # endregion
    }
}
