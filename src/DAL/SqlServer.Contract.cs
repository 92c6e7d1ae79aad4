using Encore.SqlServer;

namespace Encore.SqlServer.Contract
{
    /// <summary>
    /// What a recalculation recomputes.
    /// </summary>
    public enum RecalculationTypes
    {
        COMPLIANCE
    }

    /// <summary>
    /// How a recalculation ended.
    /// </summary>
    public enum RecalculationErrorStatus
    {
        SUCCESS,
        PATIENT_NOT_FOUND
    }

    /// <summary>
    /// Recomputes a patient's summarized therapy data.
    /// </summary>
    public static class PatientRecalculation
    {
        /// <summary>
        /// Counts the interactions that the patient now has into the patient's summary
        /// </summary>
        public static void RecalculateTherapyDataByPatient(int patientId, RecalculationTypes recalculationType, out RecalculationErrorStatus status)
        {
            if (!new PatientDataAccess().PatientExists(patientId))
            {
                status = RecalculationErrorStatus.PATIENT_NOT_FOUND;
                return;
            }
            Database.NonQuery(
                "INSERT INTO PatientSummary (PatientID, InteractionCount) SELECT @p0, COUNT(*) FROM Interaction WHERE PatientID = @p0 " +
                "ON CONFLICT (PatientID) DO UPDATE SET InteractionCount = excluded.InteractionCount", patientId);
            status = RecalculationErrorStatus.SUCCESS;
        }
    }
}
