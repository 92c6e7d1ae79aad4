using System;
using Encore.DataContainers;
using Encore.DataContainers.Communications;
using Encore.DataContainers.People;

namespace Encore.DAL.Interface
{
    /// <summary>
    /// Data access for a patient's therapy data and interactions.
    /// </summary>
    public interface IPatientTherapyDataDataAccess
    {
        /// <summary>
        /// Stores a phone-in interaction and sets its new InteractionID
        /// </summary>
        void InsertPhoneInData(PhoneInComplianceInteractionData picd);

        /// <summary>
        /// Stores a VIC interaction and sets its new InteractionID
        /// </summary>
        void InsertComplianceVICData(ComplianceVICInteractionData complianceVICData);

        /// <summary>
        /// Moves an interaction of the from patient to the to patient
        /// </summary>
        void ReassignPatientDownloadCompliance(int toPatientId, int fromPatientId, int interactionId);

        /// <summary>
        /// Stores data read from media as a new interaction and returns its id
        /// </summary>
        int InsertDeviceData(TransportTypes transport, int patientId, byte[] data, string deviceSN, string deviceModel, string firmwareVersion, uint appSessionId);

        /// <summary>
        /// The id of the patient's smart card interaction holding this image, 0 when none
        /// </summary>
        int GetSmartCardInteractionID(int patientId, byte[] image);

        /// <summary>
        /// The id of the patient's device log interaction of this device and session, 0 when none
        /// </summary>
        int GetDeviceLogInteractionID(int patientId, string deviceSN, uint appSessionId);

        /// <summary>
        /// The highest app session stored for the patient and device, 0 when none
        /// </summary>
        uint GetLatestAppSessionID(Guid patientGuid, string deviceSN);

        /// <summary>
        /// Stores a property of the patient's device, replacing an earlier value
        /// </summary>
        void SaveDeviceProperty(int patientId, string deviceSN, string deviceModel, string firmwareVersion, string name, string value);

        /// <summary>
        /// The id of the patient's latest DeviceRx interaction, 0 when none
        /// </summary>
        int GetLatestDeviceRxInteractionID(int patientId);

        /// <summary>
        /// Writes the date of the patient's last interaction into the patient's summary
        /// </summary>
        void UpdateLastInteractionDate(int patientId);
    }

    /// <summary>
    /// Data access for patients.
    /// </summary>
    public interface IPatientDataAccess
    {
        /// <summary>
        /// The patient; throws EncoreNetException for an unknown patient
        /// </summary>
        Patient GetPatientDetail(int patientId, string userName);

        /// <summary>
        /// Whether the patient exists
        /// </summary>
        bool PatientExists(int patientId);

        /// <summary>
        /// The time zone of the patient's office
        /// </summary>
        OfficeTimeZoneData GetTzOffsetByPatient(int patientId);

        /// <summary>
        /// Stores a note on a patient
        /// </summary>
        void AddNote(ClinicianNote note);
    }

    /// <summary>
    /// A database transaction shared by the data access calls of the thread.
    /// </summary>
    public interface IDALTransaction
    {
        void BeginTransaction();
        void CommitTransaction();
        void RollbackTransaction();
    }
}
