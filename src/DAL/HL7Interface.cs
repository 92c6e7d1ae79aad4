using Obtedex.HL7.HL7Encore.DataContainers;

namespace Obtedex.HL7.HL7Encore.DAL.Interface
{
    /// <summary>
    /// Data access for HL7 settings, orders and export flags.
    /// </summary>
    public interface IHL7DataAccess
    {
        /// <summary>
        /// The company's settings; HL7Enabled false when the company has none
        /// </summary>
        HL7Settings GetHL7Settings(int companyId);

        /// <summary>
        /// The patient's active order id, 0 when none
        /// </summary>
        int GetActiveOrder(int patientId);

        void MarkInteractionAsPending(int interactionId);
        bool IsInteractionPending(int interactionId);
        void MarkInteractionAsSent(int interactionId);

        /// <summary>
        /// Drops the pending mark of the patient's DeviceRx interactions
        /// </summary>
        void DeletePendingPrescriptionInteractions(int patientId);
    }
}
