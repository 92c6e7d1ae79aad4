namespace Encore.DataContainers
{
    /// <summary>
    /// A compliance interaction reported by phone.
    /// </summary>
    public class PhoneInComplianceInteractionData
    {
        public int PatientID { get; set; }
        public int InteractionID { get; set; }
        public int CreatedByPersonID { get; set; }
    }

    /// <summary>
    /// A compliance VIC interaction.
    /// </summary>
    public class ComplianceVICInteractionData
    {
        public int PatientID { get; set; }
        public int InteractionID { get; set; }
        public int CreatedByPersonID { get; set; }
    }

    /// <summary>
    /// The time zone of a patient's office.
    /// </summary>
    public class OfficeTimeZoneData
    {
        /// <summary>
        /// Offset from UTC, in hours
        /// </summary>
        public double TimeZoneOffset { get; set; }
    }

    /// <summary>
    /// What a download from a device stored.
    /// </summary>
    public enum DeviceDataUploadStatus
    {
        NoData,
        NewDataImported,
        OldData
    }

    /// <summary>
    /// How device data reached the system.
    /// </summary>
    public enum TransportTypes
    {
        SC,
        UDF
    }

    /// <summary>
    /// The kind of a clinician note.
    /// </summary>
    public enum NoteType
    {
        COMPLIANCE
    }
}
