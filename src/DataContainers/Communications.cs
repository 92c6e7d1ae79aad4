namespace Encore.DataContainers.Communications
{
    /// <summary>
    /// A note that a clinician leaves on a patient.
    /// </summary>
    public class ClinicianNote
    {
        /// <summary>
        /// Creates a note by a person on a patient
        /// </summary>
        public ClinicianNote(int personId, NoteType noteType, string noteText, int patientId)
        {
            PersonID = personId;
            NoteType = noteType;
            NoteText = noteText;
            PatientID = patientId;
        }

        public int PersonID { get; set; }
        public NoteType NoteType { get; set; }
        public string NoteText { get; set; }
        public int PatientID { get; set; }
    }
}
