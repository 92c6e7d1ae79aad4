/*
 * Tests that reassigning a download-compliance interaction from one patient to another moves it,
 * updates both patients' summary rows, writes a compliance note for each patient and leaves HL7
 * records, and that a bad request throws and changes nothing. Each test adds interactions through
 * AddInteraction on the database that TestDatabase builds. It then calls ComplianceInfoManagement
 * and checks the resulting rows with raw SQL.
 */
using System;
using Encore.Exception;
using Xunit;

namespace Encore.BL.ComplianceInformation.Tests
{
    public class ReassignTests : TestDatabase
    {
        /// <summary>
        /// Set close to midnight UTC so that the two office offsets put it on different calendar
        /// days.
        /// </summary>
        private static readonly DateTime InteractionDate = new DateTime(2026, 3, 1, 2, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The date is an object so a test can pass either a DateTime or a text date; RETURNING
        /// yields the new id, which SQLite returns as a long.
        /// </summary>
        private static long AddInteraction(int patientId, string interactionType, object date)
        {
            return (long)Sql("INSERT INTO Interaction (PatientID, InteractionType, InteractionDate) VALUES (@p0, @p1, @p2) RETURNING InteractionID",
                patientId, interactionType, date);
        }

        [Fact]
        public void ReassignPatientDownloadCompliance_MovesTheInteractionWithNotesAndHL7Flags()
        {
            long moved = AddInteraction(PatientA, "SC", InteractionDate);
            AddInteraction(PatientA, "SC", "2026-02-01");
            long deviceRx = AddInteraction(PatientB, "DEVICERX", "2026-01-01");
            EnableHL7(false, true, true, "COM");

            // Moves the interaction from PatientA to PatientB, so PatientA keeps only its February
            // interaction and PatientB has its DEVICERX interaction plus the moved one.
            Cim.ReassignPatientDownloadCompliance(PatientB, PatientA, (int)moved, InteractionDate);
            Assert.Equal((long)PatientB, Sql("SELECT PatientID FROM Interaction WHERE InteractionID = @p0", moved));
            Assert.Equal(1L, Sql("SELECT InteractionCount FROM PatientSummary WHERE PatientID = @p0", PatientA));
            Assert.Equal(2L, Sql("SELECT InteractionCount FROM PatientSummary WHERE PatientID = @p0", PatientB));
            Assert.Equal(InteractionDate, DateTime.Parse((string)Sql("SELECT LastInteractionDate FROM PatientSummary WHERE PatientID = @p0", PatientB)));
            // Each note shows the interaction time in its patient's office: 02:00 UTC is 05:00 on
            // 1 March for PatientB at UTC+3, and 21:00 on 28 February for PatientA at UTC-5.
            string toNote = string.Format("<EncorePro2> Interaction reassignment to #PATNAME. Interaction date {0}.", new DateTime(2026, 3, 1));
            string fromNote = string.Format("<EncorePro2> Interaction reassignment from #PATNAME. Interaction date {0}.", new DateTime(2026, 2, 28));
            Assert.Equal(1, Count("FROM ClinicianNote WHERE PatientID = @p0 AND PersonID = @p1 AND NoteType = @p3 AND NoteText = @p2", PatientB, UserId, toNote, "COMPLIANCE"));
            Assert.Equal(1, Count("FROM ClinicianNote WHERE PatientID = @p0 AND PersonID = @p1 AND NoteType = @p3 AND NoteText = @p2", PatientA, UserId, fromNote, "COMPLIANCE"));
            // Under these settings both the moved interaction and PatientB's DEVICERX interaction
            // must be PENDING.
            Assert.True(IsPending(moved));
            Assert.True(IsPending(deviceRx));

            // The settings change before the interaction is moved back, with the results trigger
            // in lower case; the moved interaction's HL7 status is then expected to be SENT.
            EnableHL7(true, false, true, "com");
            Cim.ReassignPatientDownloadCompliance(PatientA, PatientB, (int)moved, InteractionDate);
            Assert.Equal("SENT", Sql("SELECT Status FROM HL7Interaction WHERE InteractionID = @p0", moved));
        }

        [Fact]
        public void ReassignPatientDownloadCompliance_FailsWithoutChangesForAnUnknownPatientOrAnotherPatientsInteraction()
        {
            long interactionOfA = AddInteraction(PatientA, "SC", InteractionDate);
            long interactionOfB = AddInteraction(PatientB, "SC", InteractionDate);
            // Patient 404 has no Patient row, so the call must fail.
            EncoreNetException unknownPatient = Assert.Throws<EncoreNetException>(() =>
                Cim.ReassignPatientDownloadCompliance(404, PatientA, (int)interactionOfA, InteractionDate));
            Assert.Contains("from patient : " + PatientA + "to patient 404", unknownPatient.Message);
            // interactionOfB belongs to PatientB, so it cannot be moved away from PatientA.
            EncoreNetException notTheirs = Assert.Throws<EncoreNetException>(() =>
                Cim.ReassignPatientDownloadCompliance(PatientB, PatientA, (int)interactionOfB, InteractionDate));
            Assert.Contains("from patient : " + PatientA + "to patient " + PatientB, notTheirs.Message);

            // Neither failure may leave a partial change: the interaction stays with PatientA, and
            // no note or summary row is written.
            Assert.Equal(1, Count("FROM Interaction WHERE InteractionID = @p0 AND PatientID = @p1", interactionOfA, PatientA));
            Assert.Equal(0, Count("FROM ClinicianNote"));
            Assert.Equal(0, Count("FROM PatientSummary"));
        }
    }
}
