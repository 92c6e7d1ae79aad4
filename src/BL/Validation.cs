using Encore.BL.Validation.Interface;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DI;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Validation
{
    /// <summary>
    /// Validates a phone-in compliance interaction.
    /// </summary>
    public class PhoneInComplianceValidator : IPhoneInComplianceValidator
    {
        public ValidationResults Validate(PhoneInComplianceInteractionData picd)
        {
            return PatientValidator.Validate(picd.PatientID);
        }
    }

    /// <summary>
    /// Validates a compliance VIC interaction.
    /// </summary>
    public class ComplianceVICValidator : IComplianceVICValidator
    {
        public ValidationResults Validate(ComplianceVICInteractionData complianceVICData)
        {
            return PatientValidator.Validate(complianceVICData.PatientID);
        }
    }

    /// <summary>
    /// The rule that data belongs to an existing patient.
    /// </summary>
    internal static class PatientValidator
    {
        /// <summary>
        /// Invalid when the patient does not exist
        /// </summary>
        internal static ValidationResults Validate(int patientId)
        {
            ValidationResults results = new ValidationResults();
            IPatientDataAccess ipda = (IPatientDataAccess)DIContext.GetObject("PatientDataAccess");
            if (!ipda.PatientExists(patientId))
            {
                results.AddResult(new ValidationResult("Patient " + patientId + " does not exist"));
            }
            return results;
        }
    }
}
