using Encore.BL.Validation;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.Communications;
using Encore.DataContainers.People;
using Encore.DI;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Infrastructure
{
    /// <summary>
    /// A business object that holds its data.
    /// </summary>
    public class BusinessLogicObject<T>
    {
        public T Data { get; set; }
    }

    /// <summary>
    /// Business operations on patients.
    /// </summary>
    public class PatientFacade
    {
        private IPatientDataAccess _ipda = (IPatientDataAccess)DIContext.GetObject("PatientDataAccess");

        public static PatientFacade Factory()
        {
            return new PatientFacade();
        }

        /// <summary>
        /// The patient; throws EncoreNetException for an unknown patient
        /// </summary>
        public Patient GetPatientDetail(int patientId, string userName)
        {
            return _ipda.GetPatientDetail(patientId, userName);
        }

        /// <summary>
        /// Stores the note when it has text and its patient exists
        /// </summary>
        public ValidationResults AddNoteWithValidation(ClinicianNote note)
        {
            ValidationResults results = PatientValidator.Validate(note.PatientID);
            if (string.IsNullOrEmpty(note.NoteText))
            {
                results.AddResult(new ValidationResult("The note has no text"));
            }
            if (results.IsValid)
            {
                _ipda.AddNote(note);
            }
            return results;
        }
    }

    /// <summary>
    /// Business operations on a patient's therapy data.
    /// </summary>
    public class PatientTherapyDataFacade
    {
        private IPatientTherapyDataDataAccess _iptdda = (IPatientTherapyDataDataAccess)DIContext.GetObject("PatientTherapyDataDataAccess");

        public static PatientTherapyDataFacade Factory()
        {
            return new PatientTherapyDataFacade();
        }

        /// <summary>
        /// Rebuilds the patient's summarized data: the date of the last interaction
        /// </summary>
        public void UpdateAllPatientSummarizedData(int patientId)
        {
            _iptdda.UpdateLastInteractionDate(patientId);
        }
    }

    /// <summary>
    /// Business operations on offices.
    /// </summary>
    public class OfficeFacade
    {
        private IPatientDataAccess _ipda = (IPatientDataAccess)DIContext.GetObject("PatientDataAccess");

        public static OfficeFacade Factory()
        {
            return new OfficeFacade();
        }

        /// <summary>
        /// The time zone of the patient's office
        /// </summary>
        public OfficeTimeZoneData GetTzOffsetByPatient(int patientId)
        {
            return _ipda.GetTzOffsetByPatient(patientId);
        }
    }
}
