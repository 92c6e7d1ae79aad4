/*
 * Maps a fixed set of registration names to new instances of data access, validator, transaction
 * and business classes. Each call builds a fresh object, so callers share no instance state
 * through it, and an unregistered name throws EncoreNetException carrying that name.
 */
using Encore.Exception;

namespace Encore.DI
{
    /// <summary>
    /// Creates the objects registered under a name.
    /// </summary>
    public static class DIContext
    {
        /// <summary>
        /// Returns a new instance of the class registered under the name
        /// </summary>
        public static object GetObject(string name)
        {
            // Names match by exact, case-sensitive string comparison, so "patientdataaccess" falls
            // to the default branch.
            switch (name)
            {
                case "PhoneInComplianceValidator":
                    return new Encore.BL.Validation.PhoneInComplianceValidator();
                case "ComplianceVICValidator":
                    return new Encore.BL.Validation.ComplianceVICValidator();
                case "PatientTherapyDataDataAccess":
                    return new Encore.SqlServer.PatientTherapyDataDataAccess();
                case "PatientDataAccess":
                    return new Encore.SqlServer.PatientDataAccess();
                // Each call returns a new DALTransaction, but the transaction it begins is kept
                // per thread in Database, not in this object.
                case "DALTransaction":
                    return new Encore.SqlServer.DALTransaction();
                case "HL7DataAccess":
                    return new Obtedex.HL7.HL7Encore.DAL.HL7DataAccess();
                case "DeviceRxBO":
                    return new Encore.BL.Prescription.DeviceRxBO();
                default:
                    throw new EncoreNetException("No object is registered under the name " + name);
            }
        }
    }
}
