namespace Encore.BL.Interface.Prescription
{
    /// <summary>
    /// The business object of a patient's device prescription.
    /// </summary>
    public interface IDeviceRxBO
    {
        /// <summary>
        /// Loads the patient's latest device prescription
        /// </summary>
        void LoadByPatientID(int patientId);
    }
}
