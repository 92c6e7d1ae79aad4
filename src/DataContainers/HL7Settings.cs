/*
 * Holds a company's HL7 flags and results trigger as plain settable properties; nothing here
 * checks or links them.
 */
namespace Obtedex.HL7.HL7Encore.DataContainers
{
    /// <summary>
    /// A company's HL7 export settings.
    /// </summary>
    public class HL7Settings
    {
        public bool HL7Enabled { get; set; }
        public bool OnlyActiveOrders { get; set; }
        public bool PollForPrescriptions { get; set; }
        public bool PollForComplianceData { get; set; }
        public string ResultsTrigger { get; set; }
    }
}
