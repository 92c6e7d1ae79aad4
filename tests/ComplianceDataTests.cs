/*
 * Checks how Cim stores phone-in and VIC compliance interactions in the database that TestDatabase
 * supplies. Each insert is expected to record the signed-in UserId as creator, whatever
 * CreatedByPersonID the caller set. The validating calls must report invalid and write no row for
 * PatientID 404, a patient these tests treat as missing. One test checks which interactions a
 * phone-in marks pending for HL7, depending on the arguments given to EnableHL7.
 */
using Encore.DataContainers;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Xunit;

namespace Encore.BL.ComplianceInformation.Tests
{
    public class ComplianceDataTests : TestDatabase
    {
        [Fact]
        public void InsertAndValidatePhoneInData_StoresForAnExistingPatientOnly()
        {
            PhoneInComplianceInteractionData picd = new PhoneInComplianceInteractionData { PatientID = PatientA, CreatedByPersonID = 99 };
            Assert.True(Cim.InsertAndValidatePhoneInData(picd).IsValid);
            Assert.True(picd.InteractionID > 0);
            // Sql hands back integer columns as long, as the cast at the DEVICERX insert also
            // shows, so UserId is cast to long for the two values to compare equal.
            Assert.Equal((long)UserId, Sql("SELECT CreatedByPersonID FROM Interaction WHERE InteractionID = @p0 AND PatientID = @p1 AND InteractionType = @p2", picd.InteractionID, PatientA, "PHONEIN"));

            ValidationResults invalid = Cim.InsertAndValidatePhoneInData(new PhoneInComplianceInteractionData { PatientID = 404 });
            Assert.False(invalid.IsValid);
            // One row in all means the rejected call wrote nothing.
            Assert.Equal(1, Count("FROM Interaction"));
        }

        [Fact]
        public void InsertPhoneInData_MarksHL7ItemsPendingAsTheCompanySettingsSay()
        {
            // The DEVICERX row goes in straight through SQL so the test can check that a later
            // phone-in marks it pending too.
            long deviceRx = (long)Sql("INSERT INTO Interaction (PatientID, InteractionType, InteractionDate) VALUES (@p0, @p1, @p2) RETURNING InteractionID", PatientA, "DEVICERX", "2026-01-01");
            EnableHL7(false, true, true, "com");
            PhoneInComplianceInteractionData picd = new PhoneInComplianceInteractionData { PatientID = PatientA };
            Cim.InsertPhoneInData(picd);
            Assert.True(IsPending(picd.InteractionID));
            Assert.True(IsPending(deviceRx));

            EnableHL7(true, true, true, "com");
            PhoneInComplianceInteractionData noOrder = new PhoneInComplianceInteractionData { PatientID = PatientA };
            Cim.InsertPhoneInData(noOrder);
            Assert.Equal(2, Count("FROM HL7Interaction"));
        }

        [Fact]
        public void ComplianceVICData_IsStoredByTheSignedInUserOnBothPaths()
        {
            ComplianceVICInteractionData validated = new ComplianceVICInteractionData { PatientID = PatientA, CreatedByPersonID = 99 };
            Assert.True(Cim.InsertAndValidateComplianceVICData(validated).IsValid);
            ComplianceVICInteractionData direct = new ComplianceVICInteractionData { PatientID = PatientB, CreatedByPersonID = 99 };
            Cim.InsertComplianceVICData(direct);
            // @pN names the Nth argument after the SQL text, so @p3 is "VIC" even though it is
            // passed last.
            Assert.Equal(2, Count("FROM Interaction WHERE InteractionType = @p3 AND CreatedByPersonID = @p0 AND InteractionID IN (@p1, @p2)", UserId, validated.InteractionID, direct.InteractionID, "VIC"));

            Assert.False(Cim.InsertAndValidateComplianceVICData(new ComplianceVICInteractionData { PatientID = 404 }).IsValid);
            Assert.Equal(2, Count("FROM Interaction"));
        }
    }
}
