/*
 * Carries a patient's numeric ID and GUID; System supplies the Guid type.
 */
using System;

namespace Encore.DataContainers.People
{
    /// <summary>
    /// A patient.
    /// </summary>
    public class Patient
    {
        public int PatientID { get; set; }
        public Guid GUID { get; set; }
    }
}
